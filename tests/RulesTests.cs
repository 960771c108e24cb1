/*
 * Tests the DSM helper rules on their own: parsing DSM ids and PowerShell properties, levels by
 * event and history type, initiator filtering, the event display window, time formats, history
 * caps and merging, log rollover, one-at-a-time message boxes, and the image-and-text grid column.
 * The history and error dictionaries and MaxHistoryEntries are static, so the constructor resets
 * them, together with the event list and display index, before each test. Adapter tests point
 * SANHOST_DIR at a new folder and refresh the wrapper. Message boxes run inside Dialogs.Answer,
 * which closes them and returns their texts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Windows.Forms;
using HostInfo;
using RalteNor;
using Xunit;

namespace Tests
{
    public class RulesTests
    {
        private readonly DataOntapDSMEventLogger events = new DataOntapDSMEventLogger();
        private readonly DataOntapDSMHistoryLogger history = new DataOntapDSMHistoryLogger();

        public RulesTests()
        {
            events.ClearEvenList();
            events.resetDisplayIndex();
            DataOntapDSMHistoryLogger.pathHistoryDictionary.Clear();
            DataOntapDSMHistoryLogger.pathErrorDictionary.Clear();
            // Some tests lower the cap, and because the static setting would otherwise carry over
            // into later tests, it is set back here.
            DataOntapDSMUtils.MaxHistoryEntries = 50;
        }

        /// <summary>
        /// Takes alternating name and value arguments and adds each pair as a string note property,
        /// which matches the shape of the rows the runspace stub returns. An odd count throws on
        /// the last, unpaired name.
        /// </summary>
        private static PSObject Row(params string[] namesAndValues)
        {
            PSObject row = new PSObject();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row.Properties.Add(new PSNoteProperty(namesAndValues[i], namesAndValues[i + 1]));
            return row;
        }

        /// <summary>
        /// The entries differ only in type, minute, ticks and NT status. Every timestamp falls on
        /// one fixed day, so the tests can read the order back through the minute.
        /// </summary>
        private static DataOntapDSMHistory Entry(DataOntapDSMConstants.History_Type type, int minute, ulong ticks = 0, string ntStatus = null)
        {
            return new DataOntapDSMHistory("Disk1", "P1", type, "d", ntStatus, null, null, ticks, new DateTime(2026, 1, 1, 0, minute, 0));
        }

        [Fact]
        public void DsmIdGivesPortBusTargetLunOrNull()
        {
            // The id is read as four hex byte pairs: port, bus, target, LUN. For example,
            // 0x030A01FF gives 03, 0A, 01, FF, which is 3, 10, 1, 255. The 0x prefix is optional,
            // and null, seven digits or a non-hex G all give null.
            PathPortBusTargetLun pbtl = DataOntapDSMUtils.GetPBTLFromDsmId("0x030A01FF");
            Assert.Equal(new uint[] { 3, 10, 1, 255 }, new[] { pbtl.Port, pbtl.Bus, pbtl.Target, pbtl.Lun });
            Assert.Equal(2u, DataOntapDSMUtils.GetPBTLFromDsmId("02000100").Port);
            Assert.Null(DataOntapDSMUtils.GetPBTLFromDsmId(null));
            Assert.Null(DataOntapDSMUtils.GetPBTLFromDsmId("0x0200010"));
            Assert.Null(DataOntapDSMUtils.GetPBTLFromDsmId("0x02000G00"));
        }

        [Fact]
        public void MissingPropertyGivesDefaultAndPresentOneIsConverted()
        {
            PSObject row = Row("Weight", "7");
            // A value that is present is converted from its string text. A missing one gives
            // default(T), which is 0 for UInt32 and null for string.
            Assert.Equal(7u, DataOntapDSMUtils.GetPropertyValue<UInt32>(row, "Weight"));
            Assert.Equal(0u, DataOntapDSMUtils.GetPropertyValue<UInt32>(row, "Missing"));
            Assert.Null(DataOntapDSMUtils.GetPropertyValue<string>(row, "Missing"));
        }

        [Fact]
        public void LevelFollowsType()
        {
            // PATH_FAILED maps to error in both enums and IO_ERROR maps to warning. State and
            // property changes map to information.
            Assert.Equal(DataOntapDSMConstants.Event_Level.error, DataOntapDSMUtils.GetLevelByHistoryType(DataOntapDSMConstants.History_Type.PATH_FAILED));
            Assert.Equal(DataOntapDSMConstants.Event_Level.warning, DataOntapDSMUtils.GetLevelByHistoryType(DataOntapDSMConstants.History_Type.IO_ERROR));
            Assert.Equal(DataOntapDSMConstants.Event_Level.information, DataOntapDSMUtils.GetLevelByHistoryType(DataOntapDSMConstants.History_Type.PATH_STATE_CHANGE));
            Assert.Equal(DataOntapDSMConstants.Event_Level.error, DataOntapDSMUtils.GetLevelByEventType(DataOntapDSMConstants.ER_Type.PATH_FAILED));
            Assert.Equal(DataOntapDSMConstants.Event_Level.information, DataOntapDSMUtils.GetLevelByEventType(DataOntapDSMConstants.ER_Type.PATH_STATE_CHANGE));
            Assert.Equal(DataOntapDSMConstants.Event_Level.information, DataOntapDSMUtils.GetLevelByEventType(DataOntapDSMConstants.ER_Type.PROPERTIES_CHANGED));
        }

        [Fact]
        public void InitiatorOfAllZerosIsDroppedButALastNonzeroDigitCounts()
        {
            // The adapter on port 6 has the address 0001 and the initiator name 0000. Port 6 is
            // the first byte of the path's DsmId 0x06000000, which ties the path to this adapter.
            // The all-zero name gives a null InitiatorName, 0001 is kept as InitiatorAddress, and
            // the ref address stays null.
            File.WriteAllText(Path.Combine(Dialogs.NewHost(), "adapters.txt"), "6|FC|fc6|0001|0000|0000000000000000|M|D|1|0|1\n");
            HBAAPIWrapper.HBA_RefreshInformation(0);
            DataOntapDSMPath path = new DataOntapDSMPath(Row("PathId", "P1", "Preferred", "True", "DsmId", "0x06000000", "Protocol", "FC"), "Disk1");
            string name = null, address = null;
            path.UpdateInitiatorNameAndAddress(ref name, ref address);
            Assert.Equal("0001", path.InitiatorAddress);
            Assert.Null(path.InitiatorName);
            Assert.Null(address);
        }

        [Fact]
        public void EventsToDisplayStartAtTheDisplayIndex()
        {
            // Before anything is logged the display list is null. UpdateDisplayIndex adds to the
            // index. With three events, an index of 1 shows e1 and e2, 1+2=3 equals the count and
            // gives an empty list, and 4 is past the end and gives null. After a reset, removing 4
            // of the 3 events removes nothing, and removing 2 drops the two oldest.
            Assert.Null(events.GetEventsToDisplay());
            for (int i = 0; i < 3; i++)
                events.LogEvent(DataOntapDSMConstants.ER_Type.PATH_STATE_CHANGE, "e" + i);
            events.UpdateDisplayIndex(1);
            Assert.Equal(new[] { "e1", "e2" }, events.GetEventsToDisplay().Select(e => e.Description));
            events.UpdateDisplayIndex(2);
            Assert.Empty(events.GetEventsToDisplay());
            events.UpdateDisplayIndex(1);
            Assert.Null(events.GetEventsToDisplay());
            events.resetDisplayIndex();
            events.RemoveFromEventList(4);
            Assert.Equal(3, events.GetEventsToDisplay().Count);
            events.RemoveFromEventList(2);
            Assert.Equal("e2", events.GetEventsToDisplay().Single().Description);
        }

        [Fact]
        public void EventTimeMustBeInTheExactFormat()
        {
            // A two-digit month with a one-digit hour is accepted. A one-digit month gets
            // DSM_ERROR and is not logged, so only the first event shows. A history entry with an
            // ISO time throws FormatException.
            Assert.Equal(DataOntapDSMConstants.DSM_STATUS.DSM_SUCCESS,
                         events.LogEvent(DataOntapDSMConstants.ER_Type.PATH_FAILED, "ok", "03/15/2024 2:05:09 PM"));
            Assert.Equal(DataOntapDSMConstants.DSM_STATUS.DSM_ERROR,
                         events.LogEvent(DataOntapDSMConstants.ER_Type.PATH_FAILED, "bad", "3/15/2024 2:05:09 PM"));
            DataOntapDSMEvent logged = events.GetEventsToDisplay().Single();
            Assert.Equal(new DateTime(2024, 3, 15, 14, 5, 9), logged.TimeStamp);
            Assert.Equal(DataOntapDSMConstants.Event_Level.error, logged.Level);
            Assert.Throws<FormatException>(() => new DataOntapDSMHistory("D", "P", DataOntapDSMConstants.History_Type.IO_ERROR,
                                                                        "d", null, null, null, 0, "2024-03-15 14:05:09"));
        }

        [Fact]
        public void PathHistoryKeepsTheNewestMaxEntries()
        {
            // With a cap of 2, minutes 9, 1 and 5 are added and only 5 and 9 remain, oldest first.
            // The entries are kept by timestamp, not by the order in which they arrived.
            DataOntapDSMUtils.MaxHistoryEntries = 2;
            history.AddToPathHistoryDisctionary("SN", new List<DataOntapDSMHistory> { Entry(DataOntapDSMConstants.History_Type.PATH_FAILED, 9) });
            history.AddToPathHistoryDisctionary("SN", new List<DataOntapDSMHistory> { Entry(DataOntapDSMConstants.History_Type.PATH_FAILED, 1),
                                                                                      Entry(DataOntapDSMConstants.History_Type.PATH_FAILED, 5) });
            Assert.Equal(new[] { 5, 9 }, DataOntapDSMHistoryLogger.pathHistoryDictionary["SN"].Select(h => h.TimeStamp.Minute));
        }

        [Fact]
        public void RepeatedIOErrorsAreDropped()
        {
            // The second call repeats the stored entry (minute 1, ticks 100, same status), and
            // that entry is not added again. Only the entry with ticks 101 is new.
            history.AddToPathErrorDisctionary("SN", new List<DataOntapDSMHistory> { Entry(DataOntapDSMConstants.History_Type.IO_ERROR, 1, 100, "0xC0000185") });
            history.AddToPathErrorDisctionary("SN", new List<DataOntapDSMHistory> { Entry(DataOntapDSMConstants.History_Type.IO_ERROR, 1, 100, "0xC0000185"),
                                                                                    Entry(DataOntapDSMConstants.History_Type.IO_ERROR, 2, 101, "0xC0000185") });
            Assert.Equal(new ulong[] { 100, 101 }, DataOntapDSMHistoryLogger.pathErrorDictionary["SN"].Select(h => h.Ticks));
        }

        [Fact]
        public void PathHistoryMergesErrorsByTimeAndKeepsNewest()
        {
            // A serial number with no entries gives null. History minutes 3 and 1 merge with error
            // minute 2 into the order 1, 2, 3. Because the cap is applied when reading, the newest
            // two are returned: IO_ERROR at 2 and PATH_FAILED at 3.
            Assert.Null(history.GetPathHistory("SN"));
            history.AddToPathHistoryDisctionary("SN", new List<DataOntapDSMHistory> { Entry(DataOntapDSMConstants.History_Type.PATH_FAILED, 3),
                                                                                      Entry(DataOntapDSMConstants.History_Type.PATH_STATE_CHANGE, 1) });
            history.AddToPathErrorDisctionary("SN", new List<DataOntapDSMHistory> { Entry(DataOntapDSMConstants.History_Type.IO_ERROR, 2) });
            DataOntapDSMUtils.MaxHistoryEntries = 2;
            Assert.Equal(new[] { DataOntapDSMConstants.History_Type.IO_ERROR, DataOntapDSMConstants.History_Type.PATH_FAILED },
                         history.GetPathHistory("SN").Select(h => h.Type).ToArray());
            System.Threading.Tasks.Task<List<DataOntapDSMHistory>> read;
            // While this test holds the error dictionary's lock, GetPathHistory cannot finish,
            // which shows that it reads the errors under that lock. Once the lock is released, the
            // read completes with its two entries.
            lock (DataOntapDSMHistoryLogger.pathErrorDictionary)
            {
                read = System.Threading.Tasks.Task.Run(() => history.GetPathHistory("SN"));
                Assert.False(read.Wait(300), "errors read while their add holds the lock");
            }
            Assert.Equal(2, read.Result.Count);
        }

        [Fact]
        public void LogFileRollsOverWhenFull()
        {
            // The log sits beside LogUtility's assembly. Deleting any backup from an earlier run
            // makes the size check belong to this run. A log already at 20 MiB is moved whole to
            // rollover001.log, and the new line starts a fresh, short log.
            string dir = Path.GetDirectoryName(typeof(LogUtility).Assembly.Location);
            string log = Path.Combine(dir, "rollover.log"), backup = Path.Combine(dir, "rollover001.log");
            File.Delete(backup);
            using (FileStream full = File.Create(log))
                full.SetLength(20 * 1024 * 1024);
            new LogUtility("rollover.log").WriteLine("after rollover");
            Assert.Equal(20 * 1024 * 1024, new FileInfo(backup).Length);
            Assert.EndsWith("after rollover\r\n", File.ReadAllText(log));
            Assert.True(new FileInfo(log).Length < 200);
        }

        [Fact]
        public void MessageBoxOfAKindIsShownOneAtATime()
        {
            // With the path box's static flag set, its Show drops the message. The disk box has
            // its own flag, so its message is shown, and that flag is false again once the box
            // closes. The path flag is cleared afterwards so that later tests are not affected.
            DataOntapDSMPathMessageBox.IsOpen = true;
            var messages = Dialogs.Answer(() =>
            {
                DataOntapDSMPathMessageBox.Show("dropped");
                DataOntapDSMDiskMessageBox.Show("shown");
            });
            DataOntapDSMPathMessageBox.IsOpen = false;
            Assert.Equal(new[] { "shown" }, messages);
            Assert.False(DataOntapDSMDiskMessageBox.IsOpen);
        }

        [Fact]
        public void IconColumnCellsShowOwnImageOrTheColumns()
        {
            // The icons are 16 and 20 pixels wide. Clone keeps the column image. A cell without
            // its own image shows the column's. The cell's left padding follows the width of the
            // image it shows: 20 with its own image, and 16 once it falls back to the column's.
            Bitmap columnIcon = new Bitmap(16, 16), cellIcon = new Bitmap(20, 20);
            DataGridView grid = new DataGridView();
            DataOntapDSMImageAndTextColumn column = new DataOntapDSMImageAndTextColumn();
            grid.Columns.Add(column);
            column.Image = columnIcon;
            Assert.Same(columnIcon, ((DataOntapDSMImageAndTextColumn)column.Clone()).Image);
            grid.Rows.Add("a");
            grid.Rows.Add("b");
            TextAndImageCell cell = (TextAndImageCell)grid.Rows[1].Cells[0];
            cell.Image = cellIcon;
            Assert.Same(cellIcon, cell.Image);
            Assert.Same(columnIcon, ((TextAndImageCell)grid.Rows[0].Cells[0]).Image);
            Assert.Equal(20, cell.Style.Padding.Left);
            cell.Image = null;
            Assert.Same(columnIcon, cell.Image);
            Assert.Equal(16, cell.Style.Padding.Left);
        }
    }
}
