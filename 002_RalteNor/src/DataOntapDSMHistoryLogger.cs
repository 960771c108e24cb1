/*
 * Keeps per-disk history and error entries in two static dictionaries keyed by srNo, which every
 * instance shares, and trims each list to the newest DataOntapDSMUtils.MaxHistoryEntries by
 * TimeStamp. Each add method locks only its own dictionary, while GetPathHistory locks both and
 * returns a merged, sorted and trimmed copy. Error adds for a known srNo skip entries that match
 * on all four status and tick fields; history adds append with no such check. The history
 * dictionary is saved to and read from a '#'-separated file in the install directory, and import
 * replays each row through the history add, so imported rows are added to what is already held and
 * trimmed the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ManagementConsole;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Principal;
using System.IO;


namespace RalteNor
{
    public class DataOntapDSMHistoryLogger
    {
        /// <summary>
        /// Maps each srNo to its history entries; being static, it is shared by every instance, and
        /// the methods here lock this dictionary object before touching it.
        /// </summary>
        public static Dictionary<string, List<DataOntapDSMHistory>> pathHistoryDictionary = new Dictionary<string, List<DataOntapDSMHistory>>();
        /// <summary>
        /// Holds error entries per srNo apart from the history, so that GetPathHistory can merge
        /// the two; the methods here lock it before use.
        /// </summary>
        public static Dictionary<string, List<DataOntapDSMHistory>> pathErrorDictionary = new Dictionary<string, List<DataOntapDSMHistory>>();

        public DataOntapDSMHistoryLogger()
        {
        }

        /// <summary>Add history to the pathhistory dictionary
        /// Keep the most recent MaxHistoryEntries entries</summary>
        public DataOntapDSMConstants.DSM_STATUS AddToPathHistoryDisctionary(String srNo, List<DataOntapDSMHistory> historyList)
        {
            DataOntapDSMConstants.DSM_STATUS retVal = DataOntapDSMConstants.DSM_STATUS.DSM_SUCCESS;
            List<DataOntapDSMHistory> currentHistoryList = null;
            int removeMax = 0;
            // A null list is refused before any lock is taken; a null srNo is not checked here,
            // but it makes ContainsKey throw, and the catch turns that into DSM_ERROR.
            if (historyList == null)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: AddToPathHistoryDisctionary, null historyList");
                return DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
            }
            try
            {
                lock (pathHistoryDictionary)
                {
                    if (pathHistoryDictionary.ContainsKey(srNo))
                    {
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG:  AddToPathHistoryDisctionary, Found srNo " + srNo + " in pathHistoryDictionary");
                        currentHistoryList = pathHistoryDictionary[srNo];
                        if (currentHistoryList != null)
                        {
                            // Appends into the stored list in place; that list may be the very
                            // object an earlier caller passed in, since the new-key branch stores
                            // the reference without copying it.
                            currentHistoryList.AddRange(historyList);
                        }
                        else
                        {
                            // Nothing is added here, and the Count read below then throws on the
                            // null list, so the call ends in the catch with DSM_ERROR.
                            DataOntapDSMUtils.logUtility.WriteLine("ERROR: AddToPathHistoryDisctionary, Invalid entry with null list. SrNo: " + srNo);
                        }

                    }
                    else
                    {
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG:  AddToPathHistoryDisctionary, Created new entry for srNo " + srNo);
                        pathHistoryDictionary.Add(srNo, historyList);
                    }
                    // The list is sorted only when it is over the limit, so below
                    // MaxHistoryEntries it stays in insertion order.
                    if (pathHistoryDictionary[srNo].Count > DataOntapDSMUtils.MaxHistoryEntries)
                    {
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG: AddToPathHistoryDisctionary, List Count greater than max by " + (pathHistoryDictionary[srNo].Count - DataOntapDSMUtils.MaxHistoryEntries));
                        // OrderBy sorts oldest first and is stable, so the loop below drops the
                        // oldest entries; ToList builds a new list, so the removals do not touch
                        // the old list object.
                        currentHistoryList = pathHistoryDictionary[srNo].OrderBy(o => o.TimeStamp).ToList();
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG: AddToPathHistoryDisctionary, printing sorted list");
                        printHistoryList(currentHistoryList);

                        // For example, with MaxHistoryEntries 10, a stored list of 8 and 5 new
                        // entries gives 13, so removeMax is 3 and the three oldest entries go.
                        removeMax = currentHistoryList.Count - DataOntapDSMUtils.MaxHistoryEntries;
                        for (int i = 0; i < removeMax; i++)
                        {
                            currentHistoryList.RemoveAt(0);
                        }
                        // The trimmed, sorted copy replaces the stored list, so after trimming the
                        // entry no longer shares an object with any caller's list.
                        pathHistoryDictionary[srNo] = currentHistoryList;
                    }
                    DataOntapDSMUtils.logUtility.WriteLine("DEBUG: AddToPathHistoryDisctionary, printing final list before exit");
                    printHistoryList(pathHistoryDictionary[srNo]);

                }
            }
            catch (Exception exc)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: Exception " + exc.Message + " during AddToPathHistoryDisctionary");
                DataOntapDSMUtils.logUtility.WriteLine(exc.StackTrace);

                retVal = DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
            }
            return retVal;
        }

        /// <summary>
        /// Merges the srNo's history and error entries into a new list, sorts it oldest first and
        /// keeps the newest MaxHistoryEntries; it returns null, not an empty list, when neither
        /// dictionary holds entries for srNo.
        /// </summary>
        public List<DataOntapDSMHistory> GetPathHistory(string srNo)
        {
            List<DataOntapDSMHistory> finalHistoryList = new List<DataOntapDSMHistory>();
            List<DataOntapDSMHistory> currentHistoryList = null;
            // Both dictionaries are locked, in this order, so neither add can change a list
            // while it is read.
            lock (pathHistoryDictionary)
            lock (pathErrorDictionary)
            {
                try
                {
                    if (pathHistoryDictionary.ContainsKey(srNo))
                    {
                        // AddRange copies the references into the new list, so the sorting and
                        // trimming below never change the stored lists.
                        finalHistoryList.AddRange(pathHistoryDictionary[srNo]);
                    }
                    if (pathErrorDictionary.ContainsKey(srNo))
                    {
                        // Both branches append the errors the same way; history comes first, and
                        // because the sort is stable, history entries stay ahead of error entries
                        // that have an equal TimeStamp.
                        if (finalHistoryList.Count > 0)
                        {
                            finalHistoryList.AddRange(pathErrorDictionary[srNo]);
                        }
                        else
                        {
                            finalHistoryList.AddRange(pathErrorDictionary[srNo]);
                        }

                    }
                    if (finalHistoryList.Count > 0)
                    {
                        /// Return only the MaxHistoryEntries many entries.
                        currentHistoryList = finalHistoryList.OrderBy(o => o.TimeStamp).ToList();
                        if (currentHistoryList.Count > DataOntapDSMUtils.MaxHistoryEntries)
                        {
                            DataOntapDSMUtils.logUtility.WriteLine("DEBUG: GetPathHistory, removing #items " + (currentHistoryList.Count - DataOntapDSMUtils.MaxHistoryEntries));
                            // For example, 8 history and 6 error entries with MaxHistoryEntries 10
                            // give 14, and RemoveRange(0, 4) drops the four oldest.
                            currentHistoryList.RemoveRange(0, (currentHistoryList.Count - DataOntapDSMUtils.MaxHistoryEntries));
                        }
                    }
                }
                catch (Exception exc)
                {
                    DataOntapDSMUtils.logUtility.WriteLine("ERROR: Caught exception " + exc.Message + " in GetPathHistory");
                    DataOntapDSMUtils.logUtility.WriteLine(exc.StackTrace);
                }
            }

            // After an exception, this is null if the failure came before the sort, or else the
            // sorted list as far as trimming got.
            return currentHistoryList;
        }

        /// <summary>Add/update the path error dictionary
        /// Keep the most recent MaxHistoryEntries entries</summary>
        public DataOntapDSMConstants.DSM_STATUS AddToPathErrorDisctionary(string srNo, List<DataOntapDSMHistory> errorList)
        {
            DataOntapDSMConstants.DSM_STATUS retVal = DataOntapDSMConstants.DSM_STATUS.DSM_SUCCESS;
            List<DataOntapDSMHistory> currentErrorList = null;
            int removeMax = 0;
            if (errorList == null)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: AddToPathHistoryDisctionary, null errorList");
                return DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
            }

            try
            {
                // Only the error dictionary is locked here, so a history add for the same srNo can
                // run at the same time.
                lock (pathErrorDictionary)
                {
                    if (pathErrorDictionary.ContainsKey(srNo))
                    {
                        currentErrorList = pathErrorDictionary[srNo];
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG: AddToPathHistoryDisctionary, Found srno " + srNo);

                        /// It is very possible that a disk may be refreshed again - due to IO errors arriving to the
                        /// GUI in multiple attempts - in this case we need to add the new errors to the currenet list
                        if (currentErrorList != null)
                        {
                            DataOntapDSMUtils.logUtility.WriteLine("DEBUG:  AddToPathErrorDisctionary, List before ");
                            printHistoryList(currentErrorList);
                            // Appends the new errors in place and skips any that match an entry
                            // already held; see AddToErrorList.
                            AddToErrorList(currentErrorList, errorList);
                            DataOntapDSMUtils.logUtility.WriteLine("DEBUG:  AddToPathErrorDisctionary, List after append ");
                            printHistoryList(currentErrorList);
                        }
                        else
                        {
                            // The null entry is left in place; the Count read below then throws,
                            // and the call returns DSM_ERROR from the catch.
                            DataOntapDSMUtils.logUtility.WriteLine("ERROR: AddToPathErrorDisctionary, Invalid entry with null list. SrNo: " + srNo);
                        }

                    }
                    else
                    {
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG:  AddToPathErrorDisctionary, Created new entry for srNo " + srNo);
                        // A new srNo stores the caller's list as it is, so duplicates inside that
                        // first list are not removed, and later appends change the caller's list
                        // object.
                        pathErrorDictionary.Add(srNo, errorList);

                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG:  AddToPathErrorDisctionary, List ");
                        printHistoryList(pathErrorDictionary[srNo]);
                    }

                    DataOntapDSMUtils.logUtility.WriteLine("DEBUG:  AddToPathErrorDisctionary, srNo: " + srNo);
                    DataOntapDSMUtils.logUtility.WriteLine("DEBUG:  AddToPathErrorDisctionary, count: " + pathErrorDictionary[srNo].Count);
                    currentErrorList = pathErrorDictionary[srNo];


                    DataOntapDSMUtils.logUtility.WriteLine("DEBUG: AddToPathErrorDisctionary, list count: " + currentErrorList.Count + " Max: " + DataOntapDSMUtils.MaxHistoryEntries);
                    // Trimming works as in AddToPathHistoryDisctionary: the list is sorted oldest
                    // first, the surplus is dropped from the front, and the new list is stored.
                    if (pathErrorDictionary[srNo].Count > DataOntapDSMUtils.MaxHistoryEntries)
                    {
                        currentErrorList = pathErrorDictionary[srNo].OrderBy(o => o.TimeStamp).ToList();
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG: AddToPathErrorDisctionary, List Count greater than max by " + (currentErrorList.Count - DataOntapDSMUtils.MaxHistoryEntries));
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG: AddToPathErrorDisctionary, printing sorted list");
                        printHistoryList(currentErrorList);
                        removeMax = currentErrorList.Count - DataOntapDSMUtils.MaxHistoryEntries;
                        for (int i = 0; i < removeMax; i++)
                        {
                            currentErrorList.RemoveAt(0);
                        }
                        pathErrorDictionary[srNo] = currentErrorList;
                        DataOntapDSMUtils.logUtility.WriteLine("DEBUG: AddToPathErrorDisctionary, printing final list");
                        printHistoryList(pathErrorDictionary[srNo]);
                    }

                }
            }
            catch (Exception exc)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: Exception " + exc.Message + " during AddToPathHistoryDisctionary");
                DataOntapDSMUtils.logUtility.WriteLine(exc.StackTrace);

                retVal = DataOntapDSMConstants.DSM_STATUS.DSM_ERROR;
            }
            return retVal;
        }
        /// <summary>
        /// Logs one line per entry; a null list throws, and the callers here catch that inside
        /// their own try blocks.
        /// </summary>
        public void printHistoryList(List<DataOntapDSMHistory> historyList)
        {
            for (int i = 0; i < historyList.Count; i++)
            {
                DataOntapDSMUtils.logUtility.WriteLine("History DiskId: " + historyList[i].DiskId + " PathId: " + historyList[i].PathId + " Type " + historyList[i].Type + " TimeStamp: " + historyList[i].TimeStamp.ToString());
            }
        }
        /// <summary>
        /// Appends to errList each new entry whose NTStatus, SCSIStatus, SRBStatus and Ticks do not
        /// all match an entry already there; TimeStamp and the ids are not compared.
        /// </summary>
        public void AddToErrorList(List<DataOntapDSMHistory> errList, List<DataOntapDSMHistory> newList)
        {
            foreach (DataOntapDSMHistory newErr in newList)
            {
                // Entries added earlier in this loop are already in errList, so a repeat within
                // newList is skipped too; each check scans the whole list.
                if (!errList.Any(item => ((item.NTStatus == newErr.NTStatus) && (item.SCSIStatus == newErr.SCSIStatus) &&
                                          (item.SRBStatus == newErr.SRBStatus) && (item.Ticks == newErr.Ticks))))
                {
                    DataOntapDSMUtils.logUtility.WriteLine("DEBUG:AddToErrorList, Adding new item to error list. ntStatus " + newErr.NTStatus +
                                                            " scsi " + newErr.SCSIStatus + " srb " + newErr.SRBStatus + " time " + newErr.TimeStamp.ToString());
                    errList.Add(newErr);
                }
            }
        }
        public void ExportPathHistoryDictionaryToFile()
        {
            // The file name is appended to InstallDir directly, with no separator added between
            // them.
            string logFileName = DataOntapDSMUtils.InstallDir + "GUIHistoryFile.csv";
            StreamWriter logFile = null;
            string entrytoLog = "";
            List<DataOntapDSMHistory> currentHistoryList = null;
            string header = "";

            try
            {
                // Passing false overwrites any earlier export instead of appending to it.
                logFile = new StreamWriter(logFileName, false);
                // Fields are separated by '#', not commas, and the importer reads them by position
                // after splitting on the same character, so this column order is what it expects.
                header = "SrNo#DiskID#PathID#HType#HDescription#NtStatus#SCSIStatus#SRBStatus#Ticks#Time";
                logFile.WriteLine(header);

                // Only the history dictionary is written, and error entries are not exported; the
                // lock is held across the writes so that no add changes a list while it is
                // enumerated.
                lock (pathHistoryDictionary)
                {
                    if (pathHistoryDictionary.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<DataOntapDSMHistory>> pair in pathHistoryDictionary)
                        {
                            currentHistoryList = pair.Value;
                            foreach (DataOntapDSMHistory historyItem in currentHistoryList)
                            {

                                entrytoLog = "";
                                // Values are joined without escaping, so a '#' inside DiskId,
                                // PathId or Description would shift the columns the importer sees.
                                entrytoLog = pair.Key + '#' + historyItem.DiskId + '#' + historyItem.PathId + '#' + historyItem.Type + '#' + historyItem.Description + '#';
                                // Null or empty statuses are written as NA so every row keeps ten
                                // columns; on import NullIfNA turns NA back into null, so an empty
                                // status comes back as null.
                                entrytoLog = entrytoLog + ((historyItem.NTStatus == null) || (historyItem.NTStatus == "") ? "NA" : historyItem.NTStatus) + '#' +
                                             ((historyItem.SCSIStatus == null) || (historyItem.SCSIStatus == "") ? "NA" : historyItem.SCSIStatus) + '#' +
                                             ((historyItem.SRBStatus == null) || (historyItem.SRBStatus == "") ? "NA" : historyItem.SRBStatus) + '#';
                                // The invariant culture keeps the timestamp text the same whatever
                                // the machine's regional settings are.
                                entrytoLog = entrytoLog + historyItem.Ticks + '#' + historyItem.TimeStamp.ToString("MM/dd/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                                logFile.WriteLine(entrytoLog);

                            }
                        }
                    }
                }
                // Close runs only when every write succeeds; after an exception, the finally block
                // disposes the writer instead.
                logFile.Flush();
                logFile.Close();
            }
            catch (Exception exc)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: ExportEventsToCSVFile exception " + exc.Message);
                DataOntapDSMUtils.logUtility.WriteLine(exc.StackTrace);
            }
            finally
            {
                // Releases the file when a write above threw; after Close this does nothing.
                try { if (logFile != null) logFile.Dispose(); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Reads GUIHistoryFile.csv back into the path history, as ExportPathHistoryDictionaryToFile
        /// wrote it; "NA" statuses become null again. A row that does not parse is logged and
        /// skipped, and a missing file leaves the history as it is.
        /// </summary>
        public void ImportPathHistoryDictionaryFromFile()
        {
            string logFileName = DataOntapDSMUtils.InstallDir + "GUIHistoryFile.csv";
            try
            {
                if (!File.Exists(logFileName))
                {
                    return;
                }
                // Skip(1) drops the header row that the exporter writes first; the whole file is
                // read before any row is added.
                foreach (string line in File.ReadAllLines(logFileName).Skip(1))
                {
                    string[] fields = line.Split('#');
                    try
                    {
                        // Type is parsed back from the enum name that the export wrote, and Ticks
                        // is parsed as UInt64; the other columns are passed on as text.
                        DataOntapDSMHistory historyItem = new DataOntapDSMHistory(fields[1], fields[2],
                            (DataOntapDSMConstants.History_Type)Enum.Parse(typeof(DataOntapDSMConstants.History_Type), fields[3]),
                            fields[4], NullIfNA(fields[5]), NullIfNA(fields[6]), NullIfNA(fields[7]), UInt64.Parse(fields[8]), fields[9]);
                        // Each row is added on its own, so trimming to MaxHistoryEntries runs per
                        // row and keeps the newest by TimeStamp; with no duplicate check,
                        // importing twice, or into a dictionary that already holds these entries,
                        // repeats them.
                        AddToPathHistoryDisctionary(fields[0], new List<DataOntapDSMHistory> { historyItem });
                    }
                    catch (Exception exc)
                    {
                        DataOntapDSMUtils.logUtility.WriteLine("ERROR: ImportPathHistoryDictionaryFromFile, skipped line " + line + ": " + exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: ImportPathHistoryDictionaryFromFile exception " + exc.Message);
                DataOntapDSMUtils.logUtility.WriteLine(exc.StackTrace);
            }
        }

        /// <summary>
        /// Reverses the NA placeholder from the export; any other text, including an empty string,
        /// passes through unchanged.
        /// </summary>
        private static string NullIfNA(string status)
        {
            return status == "NA" ? null : status;
        }

    }
}
