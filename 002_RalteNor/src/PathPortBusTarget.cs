/*
 * Holds a path's port, bus and target numbers, the form DataOntapDSMPath builds from a
 * PathPortBusTargetLun.
 */
namespace RalteNor
{
    public class PathPortBusTarget
    {
        /// <Summary> The port </Summary>
        uint port;

        /// <Summary> The bus </Summary>
        uint bus;

        /// <Summary> The target </Summary>
        uint target;

        public PathPortBusTarget(uint Port, uint Bus, uint Target)
        {
            this.port = Port;
            this.bus = Bus;
            this.target = Target;

        }

        /// <summary>
        /// A uint is never negative, so these setters accept every value.
        /// </summary>
        public uint Port { get { return this.port; } set { if (value >= 0) this.port = value; } }
        public uint Bus { get { return this.bus; } set { if (value >= 0) this.bus = value; } }
        public uint Target { get { return this.target; } set { if (value >= 0) this.target = value; } }

    }
}
