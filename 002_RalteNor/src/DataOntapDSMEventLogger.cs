/*
 * Keeps an in-memory queue of events that every logger instance shares, because both the list and
 * the display position are static. LogEvent builds an event, derives its level from the type, and
 * appends it through AddToEventList under a lock on the list. A viewer reads everything from
 * displayIndex onward with GetEventsToDisplay, then advances the position with UpdateDisplayIndex.
 * RemoveFromEventList drops the oldest entries, and ClearEvenList or resetDisplayIndex start over.
 * Most failures are written to the utility log and reported as DSM_ERROR rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RalteNor
{
    
    public class DataOntapDSMEventLogger
    {
        /// <summary>
        /// Static, so every instance reads and writes the same list. It is also the lock object
        /// used by AddToEventList, GetEventsToDisplay, RemoveFromEventList and ClearEvenList.
        /// </summary>
        private static List<DataOntapDSMEvent> eventsList = new List<DataOntapDSMEvent>();
        /// <summary>
        /// Position of the first event not yet shown; it moves forward by UpdateDisplayIndex and
        /// back to zero by resetDisplayIndex and ClearEvenList.
        /// </summary>
        private static int displayIndex = 0;

        /// <summary>
        /// Stamps the event with the current local time; the returned status is whatever
        /// AddToEventList reports.
        /// </summary>
        public DataOntapDSMConstants.DSM_STATUS LogEvent(DataOntapDSMConstants.ER_Type type,
                                         string description)
        {
           
            DataOntapDSMConstants.DSM_STATUS status = DataOntapDSMConstants.DSM_STATUS.DSM_SUCCESS;
            DataOntapDSMEvent message =  new DataOntapDSMEvent(DateTime.Now,
                                                               description,
                                                               type,
                                                               DataOntapDSMUtils.GetLevelByEventType(type));

            if (message != null)
            {
                status = AddToEventList(message);
            }
            else
            {
                status = DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
            }

            return status;
        }

        /// <summary>
        /// Same as the other overload but takes the time as text. The raw string is logged first,
        /// so a rejected value can still be seen in the log.
        /// </summary>
        public DataOntapDSMConstants.DSM_STATUS LogEvent(DataOntapDSMConstants.ER_Type type,
                                 string description,
                                 string timeStamp)
        {
            DataOntapDSMConstants.DSM_STATUS status = DataOntapDSMConstants.DSM_STATUS.DSM_SUCCESS;
            DataOntapDSMUtils.logUtility.WriteLine("timestamp :"+timeStamp);
            try
            {
                // The text must match this exact pattern under invariant culture: two-digit month
                // and day, four-digit year, hour without a leading zero, then minutes, seconds and
                // AM or PM. A mismatch or a null string throws, and the catch below turns that
                // into DSM_ERROR without adding anything.
                DateTime eventTime = DateTime.ParseExact(timeStamp, "MM/dd/yyyy h:mm:ss tt",
                                                  CultureInfo.InvariantCulture);
                DataOntapDSMEvent message = new DataOntapDSMEvent(eventTime,
                                                                  description,
                                                                  type,
                                                                  DataOntapDSMUtils.GetLevelByEventType(type));
                if (message != null)
                {
                    status = AddToEventList(message);
                }
                else
                {
                    status = DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
                }

            }
            catch (Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: LogEvent, exception " + ex.Message);
                DataOntapDSMUtils.logUtility.WriteLine(ex.StackTrace);
                status = DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
            }
            return status;
        }
        /// <summary>
        /// Appends under the list lock so concurrent writers and readers see a consistent list. A
        /// null message is skipped and the status still comes back DSM_SUCCESS, because only an
        /// exception from Add sets DSM_ERROR.
        /// </summary>
        public DataOntapDSMConstants.DSM_STATUS AddToEventList(DataOntapDSMEvent message)
        {
            DataOntapDSMConstants.DSM_STATUS status = DataOntapDSMConstants.DSM_STATUS.DSM_SUCCESS;
            if (eventsList != null && message != null)
            {
                lock (eventsList)
                {
                    try
                    {
                        eventsList.Add(message);
                    }
                    catch (Exception ex)
                    {
                        DataOntapDSMUtils.logUtility.WriteLine("ERROR: Caught exception " + ex.Message + " while adding to the eventList");
                        DataOntapDSMUtils.logUtility.WriteLine(ex.StackTrace);
                        status = DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
                    }
                }
            }
            return status;
        }


        public List<DataOntapDSMEvent> GetEventsToDisplay()
        {
            List<DataOntapDSMEvent> currentEvents = new List<DataOntapDSMEvent>(); 
            lock (eventsList)
            {
                DataOntapDSMUtils.logUtility.WriteLine("DEBUG: GetEventsTODisplay count " + eventsList.Count + " displayindex " + displayIndex);
                // For example, with 5 events and displayIndex 3, GetRange(3, 2) returns the last
                // two. When displayIndex equals Count the result is an empty list, but an empty
                // event list or an index past the end yields null, so callers must handle both.
                if (eventsList.Count > 0 && (displayIndex <= eventsList.Count))
                {
                    // GetRange copies the references into a new list, so the caller can iterate it
                    // after the lock is released.
                    currentEvents = eventsList.GetRange(displayIndex, eventsList.Count - displayIndex);
                }
                else
                {
                    currentEvents = null;
                }

                return currentEvents; 
            }
        }

        /// <summary>
        /// Drops the oldest events from the front of the list. If the request exceeds the current
        /// count, nothing is removed at all, and a zero or negative count also does nothing.
        /// displayIndex is left unchanged.
        /// </summary>
        public void RemoveFromEventList(int numEventsToRemove)
        {
            if (eventsList != null)
            {
                lock (eventsList)
                {
                    DataOntapDSMUtils.logUtility.WriteLine("DEBUG: RemoveFromEventList # " + numEventsToRemove + " count " + eventsList.Count + " displayIndex " + displayIndex);
                    if(numEventsToRemove <= eventsList.Count)
                    { 
                        for (int i = 0; i < numEventsToRemove;i++)
                        {
                            try
                            {
                                // RemoveAt(0) shifts every remaining element, so removing n events
                                // costs roughly n times the list length.
                                eventsList.RemoveAt(0);
                            }
                            catch (Exception ex)
                            {
                                DataOntapDSMUtils.logUtility.WriteLine("ERROR: Caught exception " + ex.Message + " while removing from the eventList");
                                DataOntapDSMUtils.logUtility.WriteLine(ex.StackTrace);
                                DataOntapDSMUtils.logUtility.WriteLine("ERROR: Exception " + ex.Message + " while removing event from eventlist");
                            }

                        } 
                    }
                }
            }
        }
        /// <summary>
        /// Clears under the list lock and moves displayIndex back to the start, so events logged
        /// afterwards are shown.
        /// </summary>
        public DataOntapDSMConstants.DSM_STATUS ClearEvenList()
        {
            try
            {
                lock (eventsList)
                {
                    eventsList.Clear();
                    displayIndex = 0;
                }
                DataOntapDSMUtils.logUtility.WriteLine("DEBUG: eventList is cleared");
                return DataOntapDSMConstants.DSM_STATUS.DSM_SUCCESS;
            }
            catch(Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: Caught exception " + ex.Message + " while clearing the eventsList");
                DataOntapDSMUtils.logUtility.WriteLine(ex.StackTrace);
                return DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
            }
        }
        /// <summary>
        /// Advances the read position by the number of events just shown. For example, index 3 plus
        /// 2 displayed gives 5, so the next read starts after them. No bound is applied, and a
        /// position past Count makes GetEventsToDisplay return null.
        /// </summary>
        public void UpdateDisplayIndex(int numEventsDisplayed)
        {
            displayIndex += numEventsDisplayed;
            DataOntapDSMUtils.logUtility.WriteLine("DEBUG: UpdateDisplayIndex, Updated displayindex to " + displayIndex + " eventList count " + eventsList.Count);
        }

        /// <summary>
        /// Moves the read position back to the start without removing anything, so the next
        /// GetEventsToDisplay returns every stored event.
        /// </summary>
        public void resetDisplayIndex()
        {
            displayIndex = 0;
            DataOntapDSMUtils.logUtility.WriteLine("DEBUG: displayIndex set to 0. eventList count " + eventsList.Count);
        }
        /// <summary>
        /// Writes the event's fields and the current total count to the debug log; message must not
        /// be null.
        /// </summary>
        public void printMessage(DataOntapDSMEvent message)
        {

            DataOntapDSMUtils.logUtility.WriteLine("DEBUG: Message Type: " + message.Type.ToString() + " Level: " + message.Level.ToString() + 
                                                                        " DateTime: " + message.TimeStamp.ToString());
            DataOntapDSMUtils.logUtility.WriteLine("DEBUG: Message Description " + message.Description);
            DataOntapDSMUtils.logUtility.WriteLine("DEBUG: Total events " + eventsList.Count);
        }

    }
}
