/*
 * Holds a path's port, bus, target and LUN as unsigned numbers; DataOntapDSMPath gets one from the
 * DSM id and drops the LUN to build its PathPortBusTarget.
 */
namespace RalteNor
{
    public class PathPortBusTargetLun
    {
        /// <Summary> The port </Summary>
        uint port;

        /// <Summary> The bus </Summary>
        uint bus;

        /// <Summary> The target </Summary>
        uint target;

        /// <Summary> The lun </Summary>
        uint lun;

        public PathPortBusTargetLun(uint Port, uint Bus, uint Target, uint Lun)
        {
            this.port = Port;
            this.bus = Bus;
            this.target = Target;
            this.lun = Lun;
        }

        /// <summary>
        /// The &gt;= 0 checks always pass for uint, so any value is stored.
        /// </summary>
        public uint Port { get { return this.port; } set { if (value >= 0) this.port = value; } }
        public uint Bus { get { return this.bus; } set { if (value >= 0) this.bus = value; } }
        public uint Target { get { return this.target; } set { if (value >= 0) this.target = value; } }
        public uint Lun { get { return this.lun; } set { if (value >= 0) this.lun = value; } }
    }
}
