/*
 * Tests that drive the snap-in end to end from the console window: the constructor writes fake
 * adapter and command CSV files into a fresh host directory, then resets the static logger state
 * and the saved history file. Each test calls Open to install the snap-in and show the console. It
 * then clicks action buttons or answers modal forms through Dialogs.Answer, and checks grids by
 * control name, the params CSV or the static loggers. Because logger state is static, the
 * constructor's resets must run before every test for the single-entry and count assertions to
 * hold.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HostInfo;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using RalteNor;
using Xunit;

namespace Tests
{
    /// <summary>The snap-in's jobs, each started from the console stand-in as a user would.</summary>
    public class SnapInTests
    {
        /// <summary>
        /// Column order of the Get-SanPath CSV; WritePaths rows must match it field for field.
        /// </summary>
        private const string PathsHeader = "Disk,PathId,OperationalState,AdminState,Weight,Preferred,TargetAdapter,TargetGroupId,TargetPortId,DsmId,Protocol";
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own host directory for the
        /// command CSV files.
        /// </summary>
        private readonly string host = Dialogs.NewHost();
        /// <summary>
        /// Set only by Open; it stays null in tests that never open the console.
        /// </summary>
        private ConsoleWindow console;

        public SnapInTests()
        {
            // Two pipe-separated adapters; the Open test expects the fifth and sixth paths columns
            // to show the name and address taken from these lines.
            File.WriteAllText(Path.Combine(host, "adapters.txt"),
                "2|FC|fc0|10:00:00:00:c9:00:00:01|fc0 port|2000000000c9aa01|M|D|1|0|1\n" +
                "3|iSCSI|sw|127.0.0.1:3260|iqn.2000-01.test:host|0000000000000000|M|D|1|0|1\n");
            // Called only after adapters.txt exists, so the refresh has both adapters to read.
            HBAAPIWrapper.HBA_RefreshInformation(0);
            // Two disks, matching the expected "Loaded 2 disks" status.
            Write("Get-SanDisk", "DiskId,SerialNumber", "Disk1,SN1", "Disk2,SN2");
            // P1 starts Active/Optimized, so rewriting it as Failed later gives a state change for
            // Refresh to record.
            WritePaths("Active/Optimized");
            // Two error records for P2, but the Open test expects a single IO_ERROR row in
            // history; the second record's TimeStamp is not a time.
            Write("Get-SanPathError", "Disk,PathId,NTStatus,SCSIStatus,SRBStatus,Ticks,TimeStamp",
                  "Disk1,P2,0xC0000185,0x02,0x04,100,12/01/2026 9:15:02 AM", "Disk1,P2,0xC0000185,0x02,0x04,101,yesterday");
            Write("Get-DSMParams", "DefaultLBP,EventLogLevel,ReservationTimeout,ReservationRetryInterval,ReservationRetryCount,ReservationKey," +
                  "PathVerifyEnabled,PathVerificationPeriod,RetryCount,RetryInterval,PDORemovalPeriod,MajorVersion,MinorVersion,ProductBuild,QfeNumber",
                  "LQD,1,60,2,5,0x1A2B,0,30,6,1,130,4,1,7,2");
            // These are static, so they are cleared here; otherwise counts such as the single
            // logged event would include earlier tests' entries.
            DataOntapDSMHistoryLogger.pathHistoryDictionary.Clear();
            DataOntapDSMHistoryLogger.pathErrorDictionary.Clear();
            new DataOntapDSMEventLogger().ClearEvenList();
            new DataOntapDSMEventLogger().resetDisplayIndex();
            // Restored because the settings test lowers it to 1.
            DataOntapDSMUtils.MaxHistoryEntries = 50;
            // Removed so the close test reads back only what its own run saved.
            File.Delete(DataOntapDSMUtils.InstallDir + "GUIHistoryFile.csv");
        }

        /// <summary>
        /// The first string is the header row; the file name is the command plus ".csv".
        /// </summary>
        private void Write(string command, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(host, command + ".csv"), lines);
        }

        /// <summary>
        /// Only P1's state varies; P2 and P3 stay fixed, and P3 belongs to Disk2.
        /// </summary>
        private void WritePaths(string p1State)
        {
            Write("Get-SanPath", PathsHeader, "Disk1,P1," + p1State + ",Enabled,0,True,0c,1,1,0x02000100,FC",
                  "Disk1,P2,Standby,Enabled,1,False,e0a,1,2,0x03000100,iSCSI", "Disk2,P3,Failed,Enabled,0,True,0c,1,1,0x02000101,FC");
        }

        /// <summary>
        /// The snap-in is registered before the console is shown.
        /// </summary>
        private void Open()
        {
            new InstallUtilSupport().Install(new Hashtable());
            console = new ConsoleWindow();
            console.Show();
        }

        /// <summary>
        /// Searches all child controls; a missing name throws on the [0] index.
        /// </summary>
        private DataGridView Grid(string name)
        {
            return (DataGridView)console.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Uses FormattedValue, so values compare as displayed text.
        /// </summary>
        private string[] Column(string grid, int column)
        {
            return Grid(grid).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].FormattedValue.ToString()).ToArray();
        }

        private Button Action(string text)
        {
            // Matched by caption, which changes: "View Events" reads "Hide Events" while events
            // are shown.
            return Dialogs.Find<Button>(console, b => b.Text == text);
        }

        private static void Click(Form form, string name)
        {
            ((Button)form.Controls.Find(name, true)[0]).PerformClick();
        }

        private string Param(int column)
        {
            // Index 1 skips the header to the single data row; for example, Param(2) starts as
            // "60".
            return File.ReadAllLines(Path.Combine(host, "Get-DSMParams.csv"))[1].Split(',')[column];
        }

        [Fact]
        public void InstallUtilRegistersAndUnregistersSnapIn()
        {
            string key = @"SOFTWARE\Microsoft\MMC\SnapIns\FX:{6F0D8A52-3B1E-4C77-9E25-8D4A1F6C2B90}";
            // Install must create the key with the snap-in type name, and Uninstall must delete
            // it.
            new InstallUtilSupport().Install(new Hashtable());
            using (RegistryKey snapIn = Registry.LocalMachine.OpenSubKey(key))
                Assert.Equal("RalteNor.DataOntapDSMSnapIn", snapIn.GetValue("Type"));
            new InstallUtilSupport().Uninstall(new Hashtable());
            Assert.Null(Registry.LocalMachine.OpenSubKey(key));
        }

        [Fact]
        public void OpenShowsDisksPathsAndInitiatorsAndCompletesStatus()
        {
            Open();
            Assert.Equal(DataOntapDSMSnapIn.Name, console.Text);
            // The paths grid lists only Disk1's P1 and P2, not Disk2's P3.
            Assert.Equal(new[] { "Disk1", "Disk2" }, Column("disks", 0));
            Assert.Equal(new[] { "P1", "P2" }, Column("paths", 0));
            Assert.Equal(new[] { "fc0 port", "iqn.2000-01.test:host" }, Column("paths", 5));
            Assert.Equal(new[] { "10:00:00:00:c9:00:00:01", "127.0.0.1:3260" }, Column("paths", 6));
            // Only one IO_ERROR row is expected from the two P2 records.
            Assert.Equal(new[] { "IO_ERROR" }, Column("history", 2));
            AsyncStatus status = DataOntapDSMStatusNode.getInstance().getMyStatus();
            Assert.True(status.IsCompleted);
            Assert.Equal("Loaded 2 disks", status.Text);
            console.Close();
        }

        [Fact]
        public void PathsThatFailToLoadAreReported()
        {
            // Without this file, loading paths fails; Answer collects the message shown and the
            // paths grid stays empty.
            File.Delete(Path.Combine(host, "Get-SanPath.csv"));
            Assert.Contains(Dialogs.Answer(Open), m => m.StartsWith("Unable to get the paths of disk Disk1"));
            Assert.Empty(Column("paths", 0));
            console.Close();
        }

        [Fact]
        public void RefreshRecordsPathStateChangeInHistoryAndEvents()
        {
            Open();
            // P1 now changes from Active/Optimized to Failed, so Refresh must log it.
            WritePaths("Failed");
            Action("Refresh").PerformClick();
            Assert.Equal("Failed", Column("paths", 1)[0]);
            Assert.Contains("Path P1 changed from Active/Optimized to Failed", Column("history", 4));
            DataOntapDSMEvent logged = new DataOntapDSMEventLogger().GetEventsToDisplay().Single();
            Assert.Equal(DataOntapDSMConstants.Event_Level.error, logged.Level);
            // The event description is the history text prefixed with the disk.
            Assert.Equal("Disk Disk1: Path P1 changed from Active/Optimized to Failed", logged.Description);
            console.Close();
        }

        [Fact]
        public void ViewEventsTogglesAndAppendsOnlyNewEvents()
        {
            Open();
            WritePaths("Failed");
            Action("Refresh").PerformClick();
            Action("View Events").PerformClick();
            Assert.True(Grid("events").Visible);
            // After View Events, the grid holds the one event from the first Refresh.
            Assert.Single(Column("events", 3));
            WritePaths("Active/Optimized");
            Action("Refresh").PerformClick();
            // The second change adds one row, giving 2, rather than listing all events again.
            Assert.Equal(2, Column("events", 3).Length);
            Action("Hide Events").PerformClick();
            Assert.False(Grid("events").Visible);
            // Hiding also empties the grid, and the caption goes back to "View Events".
            Assert.Empty(Column("events", 3));
            Assert.Equal("View Events", Action("View Events").Text);
            console.Close();
        }

        [Fact]
        public void PropertiesOKsWriteTheirTabAndRefuseNonNumbers()
        {
            Open();
            string refusedValue = null;
            bool stayedOpen = false;
            var messages = Dialogs.Answer(() => Action("Properties").PerformClick(), form =>
            {
                // "ten" must be refused: a message, the CSV still "60", and the form left open.
                form.Controls.Find("ReservationTimeout", true)[0].Text = "ten";
                Click(form, "dsmOK");
                refusedValue = Param(2);
                stayedOpen = form.Visible;
                // The same form then accepts "90", which is written to ReservationTimeout.
                form.Controls.Find("ReservationTimeout", true)[0].Text = "90";
                Click(form, "dsmOK");
            });
            Assert.Equal(new[] { "ReservationTimeout must be a whole number." }, messages);
            Assert.Equal("60", refusedValue);
            Assert.True(stayedOpen);
            Assert.Equal("90", Param(2));

            Dialogs.Answer(() => Action("Properties").PerformClick(), form =>
            {
                // The second tab has its own OK button, mpioOK, which writes the checkbox as 1.
                Dialogs.Find<TabControl>(form).SelectedIndex = 1;
                ((CheckBox)form.Controls.Find("PathVerifyEnabled", true)[0]).Checked = true;
                form.Controls.Find("RetryCount", true)[0].Text = "7";
                Click(form, "mpioOK");
            });
            Assert.Equal("1", Param(6));
            Assert.Equal("7", Param(8));
            // Two events are expected, one for each accepted OK across the two dialogs.
            Assert.Equal(2, new DataOntapDSMEventLogger().GetEventsToDisplay().Count(e => e.Type == DataOntapDSMConstants.ER_Type.PROPERTIES_CHANGED));
            console.Close();
        }

        [Fact]
        public void SettingsTrimShownHistoryAndRefuseZero()
        {
            Open();
            WritePaths("Failed");
            Action("Refresh").PerformClick();
            // Two rows: the startup IO_ERROR plus the PATH_FAILED from this Refresh.
            Assert.Equal(2, Column("history", 0).Length);
            var messages = Dialogs.Answer(() => Action("Settings").PerformClick(), form =>
            {
                // 0 must be refused with a message; the same form then accepts 1, which trims the
                // shown history to the later entry.
                form.Controls.Find("MaxHistoryEntries", true)[0].Text = "0";
                ((Button)form.AcceptButton).PerformClick();
                form.Controls.Find("MaxHistoryEntries", true)[0].Text = "1";
                ((Button)form.AcceptButton).PerformClick();
            });
            Assert.Equal(new[] { "Maximum history entries must be a whole number above 0." }, messages);
            Assert.Equal(1, DataOntapDSMUtils.MaxHistoryEntries);
            Assert.Equal(new[] { "PATH_FAILED" }, Column("history", 2));
            console.Close();
        }

        [Fact]
        public void AboutShowsNameAndVersions()
        {
            Open();
            string[] labels = null;
            Dialogs.Answer(() => Action("About Data ONTAP(R) DSM Management").PerformClick(), form =>
            {
                labels = Dialogs.All<Label>(form).Select(l => l.Text).ToArray();
                form.Close();
            });
            // The labels are expected in this order: snap-in name, assembly version, then the DSM
            // version built from the last four params fields.
            Assert.Equal(new[] { DataOntapDSMSnapIn.Name, "Version " + typeof(DataOntapDSMSnapIn).Assembly.GetName().Version, "DSM version 4.1.7.2" }, labels);
            console.Close();
        }

        [Fact]
        public void CloseSavesPathHistoryThatIsReadBack()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German culture covers the session from Open to Close, so the save runs under it; the
            // previous culture is restored before the file is read.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Open();
            WritePaths("Failed");
            Action("Refresh").PerformClick();
            console.Close();
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            string saved = File.ReadAllLines(DataOntapDSMUtils.InstallDir + "GUIHistoryFile.csv")[1];
            // Fields are '#'-separated: serial, disk, path, type and description, then NA for the
            // three empty status fields; the remaining fields are not checked.
            Assert.StartsWith("SN1#Disk1#P1#PATH_FAILED#Path P1 changed from Active/Optimized to Failed#NA#NA#NA#", saved);

            // Cleared so the import is the only source; entries are keyed by serial number, here
            // SN1.
            DataOntapDSMHistoryLogger.pathHistoryDictionary.Clear();
            DataOntapDSMHistoryLogger history = new DataOntapDSMHistoryLogger();
            history.ImportPathHistoryDictionaryFromFile();
            DataOntapDSMHistory readBack = DataOntapDSMHistoryLogger.pathHistoryDictionary["SN1"].Single();
            Assert.Equal(DataOntapDSMConstants.History_Type.PATH_FAILED, readBack.Type);
            // A saved NA must read back as null, and the level must come back as error.
            Assert.Null(readBack.NTStatus);
            Assert.Equal(DataOntapDSMConstants.Event_Level.error, readBack.Level);
        }
    }
}
