/*
 * Holds one logged event as a plain record: when it happened, its text, its ER_Type and its
 * Event_Level. Every property is a plain get/set with no checks, so any value is kept as given,
 * including a null description.
 */
using System;

namespace RalteNor
{
    public class DataOntapDSMEvent
    {
        private DateTime timeStamp;
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }


        private string description;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private DataOntapDSMConstants.ER_Type type;
        public DataOntapDSMConstants.ER_Type Type
        {
            get { return type; }
            set { type = value; }
        }

        private DataOntapDSMConstants.Event_Level level;

        public DataOntapDSMConstants.Event_Level Level
        {
            get { return level; }
            set { level = value; }
        }

        /// <summary>
        /// Stores the four arguments unchanged; mCatagory becomes Level. The logger in this
        /// document computes that level from the type before constructing.
        /// </summary>
        public DataOntapDSMEvent(DateTime mTimeStamp,
                                 string mDescription,
                                 DataOntapDSMConstants.ER_Type mType,
                                 DataOntapDSMConstants.Event_Level mCatagory)
        {
            timeStamp = mTimeStamp;
            description = mDescription;
            type = mType;
            level = mCatagory;
        }
    }
}
