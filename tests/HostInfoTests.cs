/*
 * Checks HBAAPIWrapper against a fixed pair of adapters. The constructor runs before each test: it
 * writes fc0 (port 4, FC) and sw-iscsi (port 5, iSCSI) to adapters.txt in a new SANHOST_DIR
 * folder, then refreshes the wrapper. Calls that show message boxes run inside Dialogs.Answer,
 * which closes the boxes and returns their texts for the assertions. Together the tests cover
 * counting, naming, opening by name, reading attributes, the initiators of a port, and the
 * statuses shown for unknown indexes, handles and ports.
 */
using System.IO;
using System.Text;
using HostInfo;
using Xunit;

namespace Tests
{
    public class HostInfoTests
    {
        public HostInfoTests()
        {
            // The # line names the fields of each |-separated row below. The tests find values by
            // those positions: the port is first, the initiator address is fourth, and the vendor
            // id is tenth.
            File.WriteAllText(Path.Combine(Dialogs.NewHost(), "adapters.txt"),
                "# port|protocol|name|address|initiator name|node WWN|model|description|driver|vendor id|ports\n" +
                "4|FC|fc0|10:00:00:00:c9:00:00:01|fc0 port|2000000000c9aa01|M8|Fibre adapter|1.2.3|0x10df|2\n" +
                "5|iSCSI|sw-iscsi|127.0.0.1:3260|iqn.2000-01.test:host|0000000000000000|iSCSI|Software initiator|6.1|0|1\n");
            // This runs after the file is written because every test expects the wrapper to report
            // exactly these two adapters.
            HBAAPIWrapper.HBA_RefreshInformation(0);
        }

        [Fact]
        public void CountsAdaptersAndNamesEach()
        {
            string[] names = new string[2];
            Assert.Equal(2, HBAAPIWrapper.GetNumberOfAdapters());
            // Each GetAdapterName call shows a message box naming its index. Answer closes the
            // boxes, and the test checks only the text for index 1.
            Assert.Contains("Inside GetAdapterName Index 1", Dialogs.Answer(() =>
            {
                names[0] = HBAAPIWrapper.GetAdapterName(0);
                names[1] = HBAAPIWrapper.GetAdapterName(1);
            }));
            Assert.Equal(new[] { "fc0", "sw-iscsi" }, names);
        }

        [Fact]
        public void OpensAdapterByNameAndReadsItsAttributes()
        {
            HBAAPIWrapper.HBA_AdapterAttributes attrs = null;
            var messages = Dialogs.Answer(() => attrs = HBAAPIWrapper.GetAdapterAttributes(HBAAPIWrapper.OpenAdapter("fc0")));
            Assert.Equal("M8", attrs.Model);
            Assert.Equal("Fibre adapter", attrs.ModelDescription);
            Assert.Equal("1.2.3", attrs.DriverVersion);
            // The vendor id column holds the hex text 0x10df, which comes back as the number
            // 0x10df (4319).
            Assert.Equal(0x10dfu, attrs.VendorSpecificID);
            Assert.Equal(2u, attrs.NumberOfPorts);
            // The node WWN text 2000000000c9aa01 is split into eight bytes of two hex digits each.
            // The second message below shows the same bytes in uppercase, separated by dashes.
            Assert.Equal(new byte[] { 0x20, 0, 0, 0, 0, 0xc9, 0xaa, 1 }, attrs.NodeWWN.wwn);
            Assert.Contains("Handle for adapter fc0 1", messages);
            Assert.Contains("WWN 20-00-00-00-00-C9-AA-01", messages);
        }

        [Fact]
        public void ReadsFcInitiatorOfPort()
        {
            StringBuilder wwn = new StringBuilder(256), name = new StringBuilder(256);
            // The first argument is matched against the port column. 4 is fc0's row, so its
            // initiator address and name are returned.
            HBAAPIWrapper.GetFcpAdapterInfo(4, 0, 0, wwn, name);
            Assert.Equal("10:00:00:00:c9:00:00:01", wwn.ToString());
            Assert.Equal("fc0 port", name.ToString());
        }

        [Fact]
        public void ReadsIscsiInitiatorOfPort()
        {
            StringBuilder address = new StringBuilder(256), name = new StringBuilder(256);
            HBAAPIWrapper.GetIscsiAdapterInfo(5, 0, 0, address, name);
            Assert.Equal("127.0.0.1:3260", address.ToString());
            Assert.Equal("iqn.2000-01.test:host", name.ToString());
        }

        [Fact]
        public void UnknownIndexOrHandleShowsNonzeroStatus()
        {
            var messages = Dialogs.Answer(() =>
            {
                // Index 9, the name none and handle 7 match no adapter. The result is an empty
                // name and a zero handle, and the boxes report status 6 and error 3.
                Assert.Equal("", HBAAPIWrapper.GetAdapterName(9));
                Assert.Equal(0u, HBAAPIWrapper.OpenAdapter("none"));
                HBAAPIWrapper.GetAdapterAttributes(7);
            });
            Assert.Contains("HBA_GetAdapterName returned status 6", messages);
            Assert.Contains("Error 3 from HBA_GetAdapterAttributes", messages);
        }

        [Fact]
        public void UnknownPortGivesEmptyInitiator()
        {
            // The builders start out holding old, so the assertions show that the calls empty
            // them. Port 5 is iSCSI rather than FC, and there is no port 9.
            StringBuilder wwn = new StringBuilder("old", 256), name = new StringBuilder("old", 256);
            HBAAPIWrapper.GetFcpAdapterInfo(5, 0, 0, wwn, name);
            Assert.Equal("", wwn.ToString() + name.ToString());
            HBAAPIWrapper.GetIscsiAdapterInfo(9, 0, 0, wwn, name);
            Assert.Equal("", wwn.ToString() + name.ToString());
        }
    }
}
