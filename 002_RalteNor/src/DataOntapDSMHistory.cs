/*
 * Holds one disk/path history entry: the disk and path it concerns, its History_Type and a level
 * derived from it, a description, three status strings, and both a tick count and a timestamp. The
 * two constructors differ only in whether the time arrives as a DateTime or as text to parse. The
 * level is computed from the type at construction and is not recomputed if Type is set later.
 */
using System;
using System.Globalization;


namespace RalteNor
{
    public class DataOntapDSMHistory
    {
        private String diskId;
        /// <summary>
        /// Assigning null is ignored and keeps the previous value; PathId and Description behave
        /// the same way. The constructors bypass this guard and can store null directly.
        /// </summary>
        public String DiskId
        {
            get { return diskId; }
            set 
            {
                if (value != null)
                {
                    diskId = value;
                }
            }
        }

        private String pathId;
        public String PathId
        {
            get { return pathId; }
            set 
            {
                if (value != null)
                {
                    pathId = value;
                }
            }
        }

        private DataOntapDSMConstants.Event_Level level;
        public DataOntapDSMConstants.Event_Level Level
        {
            get { return level; }
            set { level = value; }
        }

        private DataOntapDSMConstants.History_Type type;
        public DataOntapDSMConstants.History_Type Type
        {
            get { return type; }
            set { type = value; }
        }

        private String description;
        public String Description
        {
            get { return description; }
            set 
            {
                if (value != null)
                {
                    description = value;
                }
            }
        }

        /// <summary>
        /// The three status strings have no null guard, unlike the identifiers and the description.
        /// </summary>
        private String ntStatus;
        public String NTStatus
        {
            get { return ntStatus; }
            set { ntStatus = value; }
        }

        private String scsiStatus;
        public String SCSIStatus
        {
            get { return scsiStatus; }
            set { scsiStatus = value; }
        }

        private String srbStatus;
        public String SRBStatus
        {
            get { return srbStatus; }
            set { srbStatus = value; }
        }

        DateTime timeStamp;
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        /// <summary>
        /// Kept separate from TimeStamp and stored as given; nothing here converts one into the
        /// other.
        /// </summary>
        UInt64 ticks;
        public UInt64 Ticks
        {
            get { return ticks; }
            set { ticks = value; }
        }

        public DataOntapDSMHistory(String disk,
                                   String path,                                    
                                   DataOntapDSMConstants.History_Type HType,
                                   String HDescription,
                                   String NTStatus,
                                   String SCSIStatus,
                                   String SRBStatus,
                                   UInt64 t,
                                   DateTime time)
        {
            diskId = disk;
            pathId = path;
            type = HType;
            // Level is looked up from the history type rather than passed in by the caller.
            level = DataOntapDSMUtils.GetLevelByHistoryType(type);
            ntStatus = NTStatus;
            scsiStatus = SCSIStatus;
            srbStatus = SRBStatus;
            description = HDescription;
            timeStamp = time;
            ticks = t;
        }

        public DataOntapDSMHistory(String disk,
                                   String path,
                                   DataOntapDSMConstants.History_Type HType,
                                   String HDescription,
                                   String NTStatus,
                                   String SCSIStatus,
                                   String SRBStatus,
                                   UInt64 t,
                                   String timeStr)
        {
            
            // Uses the same exact pattern as the event logger. Unlike there, a malformed or null
            // string throws out of the constructor, and no object is created.
            DateTime time = DateTime.ParseExact(timeStr, "MM/dd/yyyy h:mm:ss tt", 
                                                CultureInfo.InvariantCulture);
            diskId = disk;
            pathId = path;
            type = HType;
            level = DataOntapDSMUtils.GetLevelByHistoryType(type);
            ntStatus = NTStatus;
            scsiStatus = SCSIStatus;
            srbStatus = SRBStatus;
            description = HDescription;
            timeStamp = time;
            ticks = t;
        }

    }
}
