namespace RalteNor
{
    public class DataOntapDSMConstants
    {
        public enum DSM_STATUS
        {
            DSM_SUCCESS,
            DSM_ERROR
        }

        public enum Event_Level
        {
            information,
            warning,
            error
        }

        /// <summary>Kinds of event in the events list.</summary>
        public enum ER_Type
        {
            PATH_STATE_CHANGE,
            PATH_FAILED,
            PROPERTIES_CHANGED
        }

        /// <summary>Kinds of entry in a disk's history.</summary>
        public enum History_Type
        {
            PATH_STATE_CHANGE,
            PATH_FAILED,
            IO_ERROR
        }
    }
}
