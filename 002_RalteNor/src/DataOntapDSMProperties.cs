/*
 * Holds a flat set of settings as get/set properties, each backed by its own field. No member
 * reads or combines another, so values can be filled and read in any order. Only DefaultLBP checks
 * its input, by ignoring a null assignment. The uint values start at zero and the strings at null
 * until they are set.
 */
namespace RalteNor {
    public class DataOntapDSMProperties {

        private string defaultLBP;

        public string DefaultLBP {
            get { return defaultLBP; }
            // A null value leaves the previous string in place, so once DefaultLBP is set, this
            // setter can't clear it back to null.
            set { 
                if (value != null)
                {
                    defaultLBP = value;
                }
            }
        }

        private uint eventLogLevel;

        public uint EventLogLevel {
            get { return eventLogLevel; }
            set { eventLogLevel = value; }
        }
        
        private uint reservationTimeout;

        public uint ReservationTimeout
        {
            get { return reservationTimeout; }
            set { reservationTimeout = value; }
        }

        /// <summary>
        /// Backs ReservationRetryCount, declared below. Fields and properties here are paired by
        /// name, not by position.
        /// </summary>
        private uint reservationRetryCount;

        public uint ReservationRetryInterval
        {
            get { return reservationRetryInterval; }
            set { reservationRetryInterval = value; }
        }

        /// <summary>
        /// Backs ReservationRetryInterval, declared above.
        /// </summary>
        private uint reservationRetryInterval;

        public uint ReservationRetryCount
        {
            get { return reservationRetryCount; }
            set { reservationRetryCount = value; }
        }

        /// <summary>
        /// Public, so callers can write it directly or through ReservationKey, and both routes
        /// share one value.
        /// </summary>
        public string reservationKey;

        public string ReservationKey
        {
            get { return reservationKey; }
            set { reservationKey = value; }
        }
        
        private uint pathVerifyEnabled;
        public uint PathVerifyEnabled
        {
            get { return pathVerifyEnabled; }
            set { pathVerifyEnabled = value; }
        }

        private uint pathVerificationPeriod;

        public uint PathVerificationPeriod
        {
            get { return pathVerificationPeriod; }
            set { pathVerificationPeriod = value; }
        }

        private uint retryCount;

        public uint RetryCount
        {
            get { return retryCount; }
            set { retryCount = value; }
        }

        private uint retryInterval;

        public uint RetryInterval
        {
            get { return retryInterval; }
            set { retryInterval = value; }
        }

        /// <summary>
        /// Backs PDORemovalPeriod despite the different spelling.
        /// </summary>
        private uint pdoRemovePeriod;

        public uint PDORemovalPeriod
        {
            get { return pdoRemovePeriod; }
            set { pdoRemovePeriod = value; }
        }

        private uint majorVersion;

        public uint MajorVersion
        {
            get { return majorVersion; }
            set { majorVersion = value; }
        }
        
        private uint minorVersion;

        public uint MinorVersion
        {
            get { return minorVersion; }
            set { minorVersion = value; }
        }

        private uint productBuild;
        
        public uint ProductBuild
        {
            get { return productBuild; }
            set { productBuild = value; }
        }

        private uint qfeNumber;

        public uint QfeNumber
        {
            get { return qfeNumber; }
            set { qfeNumber = value; }
        }

    }
}
