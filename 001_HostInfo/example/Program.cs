/*
 * Prints how many adapters the wrapper reports and, for each index, opens the adapter by name and
 * prints its attributes; then, for each command-line argument read as a SCSI port number, fills
 * text buffers with that port's FC and then iSCSI initiator address and name and prints them.
 */
using System;
using System.Text;
using HostInfo;

namespace HostInfoExample
{
    /// <summary>
    /// Lists the host's HBA adapters with their attributes, then the FC and iSCSI initiator of each
    /// SCSI port given as an argument. The wrapper's message boxes wait for OK as they appear.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int adapters = HBAAPIWrapper.GetNumberOfAdapters();
            Console.WriteLine("Adapters: " + adapters);
            for (int i = 0; i < adapters; i++)
            {
                string name = HBAAPIWrapper.GetAdapterName(i);
                UInt32 handle = HBAAPIWrapper.OpenAdapter(name);
                HBAAPIWrapper.HBA_AdapterAttributes attrs = HBAAPIWrapper.GetAdapterAttributes(handle);
                Console.WriteLine("Adapter " + i + ": " + name + ", handle " + handle);
                Console.WriteLine("  model " + attrs.Model + ", " + attrs.ModelDescription);
                Console.WriteLine("  driver version " + attrs.DriverVersion);
                // BitConverter.ToString prints the WWN bytes as hex pairs joined by dashes.
                Console.WriteLine("  node WWN " + BitConverter.ToString(attrs.NodeWWN.wwn));
                Console.WriteLine("  ports " + attrs.NumberOfPorts);
            }
            foreach (string arg in args)
            {
                // UInt32.Parse throws on an argument that is not a whole number in range, which
                // ends the run.
                UInt32 port = UInt32.Parse(arg);
                StringBuilder address = new StringBuilder(256);
                StringBuilder name = new StringBuilder(256);
                HBAAPIWrapper.GetFcpAdapterInfo(port, 0, 0, address, name);
                Console.WriteLine("SCSI port " + port + " FC: WWN '" + address + "', name '" + name + "'");
                // Fresh buffers keep the FC call's text from appearing on the iSCSI line if the
                // iSCSI call writes nothing.
                address = new StringBuilder(256);
                name = new StringBuilder(256);
                HBAAPIWrapper.GetIscsiAdapterInfo(port, 0, 0, address, name);
                Console.WriteLine("SCSI port " + port + " iSCSI: address '" + address + "', name '" + name + "'");
            }
        }
    }
}
