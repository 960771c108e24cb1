/*
 * Keeps the last disk load in two maps keyed by disk id, the paths and the serial numbers, and
 * redraws the grids from them. The grids show the disks, the selected disk's paths, that disk's
 * history looked up by serial, and the events grid only while it is shown. LoadDisks runs on
 * Initialize, on UserRefresh and after DSM/MPIO properties change. For each disk it loads the
 * paths, compares each path's OperationalState with the previous load to add events and history
 * entries, and adds the disk's I/O errors to its history. A failed command is logged and shown in
 * a message box, and loading goes on with what was read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Management.Automation;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using RalteNor.Properties;

namespace RalteNor
{
    /// <summary>
    /// The control of the DSM form view: the disks, the paths and the history of the selected disk,
    /// and the events list while it is shown.
    /// </summary>
    public class DataOntapDSMUserControl : UserControl
    {
        /// <summary>The saved path history is read back once per process.</summary>
        private static bool historyImported = false;

        /// <summary>
        /// Holds the logged events and a display index that ShowNewEvents advances as rows are
        /// shown.
        /// </summary>
        private DataOntapDSMEventLogger eventLogger = new DataOntapDSMEventLogger();
        private DataOntapDSMHistoryLogger historyLogger = new DataOntapDSMHistoryLogger();
        /// <summary>Initiator name and address by "port-bus-target".</summary>
        private Dictionary<string, string[]> initiatorCache = new Dictionary<string, string[]>();
        /// <summary>OperationalState of each "disk#path" at the last load.</summary>
        private Dictionary<string, string> lastStates = new Dictionary<string, string>();
        private Dictionary<string, List<DataOntapDSMPath>> diskPaths = new Dictionary<string, List<DataOntapDSMPath>>();
        private Dictionary<string, string> diskSerials = new Dictionary<string, string>();
        private string selectedDisk;
        /// <summary>
        /// Set only by ViewEventsReports and HideEventsReports. LoadDisks appends new events to the
        /// grid only while it is true.
        /// </summary>
        private bool eventsShown = false;

        /// <summary>
        /// The Disk column is the icon column, and its text is the disk id that
        /// DisksGrid_SelectionChanged reads back from Cells[0].
        /// </summary>
        private DataGridView disksGrid = NewGrid("disks", "Disk", "Serial Number", "Paths");
        private DataGridView pathsGrid = NewGrid("paths", "Path Id", "Operational State", "Admin State", "Weight", "Preferred",
                                                 "Initiator Name", "Initiator Address", "Target Adapter", "Target Group Id",
                                                 "Target Port Id", "DSM Id", "Protocol");
        private DataGridView historyGrid = NewGrid("history", "Level", "Time", "Type", "Path Id", "Description",
                                                   "NT Status", "SCSI Status", "SRB Status");
        private DataGridView eventsGrid = NewGrid("events", "Level", "Time", "Type", "Description");

        public DataOntapDSMUserControl()
        {
            disksGrid.Dock = DockStyle.Top;
            disksGrid.Height = 120;
            pathsGrid.Dock = DockStyle.Top;
            pathsGrid.Height = 150;
            eventsGrid.Dock = DockStyle.Bottom;
            eventsGrid.Height = 150;
            eventsGrid.Visible = false;
            historyGrid.Dock = DockStyle.Fill;
            // Docking is laid out from the last-added control back. Disks therefore takes the top
            // edge first and paths goes under it, events takes the bottom, and history, added
            // first, fills the space that remains; reordering these adds changes the stacking.
            Controls.Add(historyGrid);
            Controls.Add(eventsGrid);
            Controls.Add(pathsGrid);
            Controls.Add(disksGrid);
            disksGrid.SelectionChanged += DisksGrid_SelectionChanged;
        }

        public void Initialize(FormView view)
        {
            if (!historyImported)
            {
                // The flag is set before the import, so a failing import is not retried by a later
                // control.
                historyImported = true;
                historyLogger.ImportPathHistoryDictionaryFromFile();
            }
            LoadDisks();
        }

        public void Shutdown(FormView view)
        {
            // Every shutdown writes the whole history dictionary, including the entries added
            // while this view was open.
            historyLogger.ExportPathHistoryDictionaryToFile();
        }

        public void UserRefresh()
        {
            LoadDisks();
        }

        public void ViewEventsReports()
        {
            eventsShown = true;
            eventsGrid.Visible = true;
            // The grid becomes visible first and then receives the events not yet displayed.
            ShowNewEvents();
        }

        public void HideEventsReports()
        {
            eventsShown = false;
            eventsGrid.Visible = false;
            // Rows are cleared and the display index is reset together. ShowNewEvents appends from
            // GetEventsToDisplay and advances the index, so the grid and the index must stay in
            // step.
            eventsGrid.Rows.Clear();
            eventLogger.resetDisplayIndex();
        }

        public void DSM_MPIOPropertiesChanged(object sender, EventArgs e)
        {
            // The event is logged before the reload, so LoadDisks shows it right away if the
            // events grid is visible.
            eventLogger.LogEvent(DataOntapDSMConstants.ER_Type.PROPERTIES_CHANGED, "DSM/MPIO properties changed");
            LoadDisks();
        }

        public void DSMSettingsChanged(object sender, EventArgs e)
        {
            // Only the history grid is redrawn; no disk data is reloaded.
            ShowHistory();
        }

        /// <summary>
        /// Loads the disks, their paths and I/O errors, records path state changes, and completes
        /// the root node's pending status.
        /// </summary>
        private void LoadDisks()
        {
            DataOntapDSMStatusNode node = DataOntapDSMStatusNode.getInstance();
            // With no root node instance, progress reporting and completion are skipped.
            AsyncStatus status = node == null ? null : node.getMyStatus();
            // An empty collection means a failed Get-SanDisk still clears the grids and completes
            // the status with "Loaded 0 disks".
            Collection<PSObject> disks = new Collection<PSObject>();
            try
            {
                disks = DataOntapDSMUtils.GetSanDisks();
            }
            catch (Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: LoadDisks, exception " + ex.Message);
                DataOntapDSMDiskMessageBox.Show("Unable to get the disks: " + ex.Message);
            }

            // Both maps are rebuilt, so disks gone since the last load drop out. lastStates and
            // initiatorCache are not cleared and carry over between loads.
            diskPaths.Clear();
            diskSerials.Clear();
            for (int i = 0; i < disks.Count; i++)
            {
                string diskId = DataOntapDSMUtils.GetPropertyValue<string>(disks[i], "DiskId");
                string serial = DataOntapDSMUtils.GetPropertyValue<string>(disks[i], "SerialNumber");
                // Progress is reported before each disk, as 0 of 3, 1 of 3 and 2 of 3 for three
                // disks.
                if (status != null)
                    status.ReportProgress(i, disks.Count, "Loading disk " + diskId);
                // A repeated DiskId overwrites the earlier entry in both maps.
                diskSerials[diskId] = serial;
                diskPaths[diskId] = LoadPaths(diskId, serial);
                // Errors are added after the path state changes of the same disk.
                LoadErrors(diskId, serial);
            }
            if (status != null)
                status.Complete("Loaded " + disks.Count + " disks", true);

            // ShowDisks runs only after both maps are complete, because it reads diskSerials for
            // every key in diskPaths.
            ShowDisks();
            if (eventsShown)
                ShowNewEvents();
        }

        private List<DataOntapDSMPath> LoadPaths(string diskId, string serial)
        {
            List<DataOntapDSMPath> paths = new List<DataOntapDSMPath>();
            List<DataOntapDSMHistory> changes = new List<DataOntapDSMHistory>();
            try
            {
                foreach (PSObject sanPath in DataOntapDSMUtils.GetSanPaths(diskId))
                {
                    DataOntapDSMPath path = new DataOntapDSMPath(sanPath, diskId);
                    string name = null, address = null, lastState;
                    string[] initiator;
                    // Port 3, bus 0, target 1 gives the key "3-0-1". A path without PBT gets no
                    // key and is neither looked up nor cached.
                    string pbt = path.PBT == null ? null : path.PBT.Port + "-" + path.PBT.Bus + "-" + path.PBT.Target;
                    if (pbt != null && initiatorCache.TryGetValue(pbt, out initiator))
                    {
                        name = initiator[0];
                        address = initiator[1];
                    }
                    // Cached values are passed in by reference, and whatever comes back with a
                    // non-null name is cached for later paths with the same port, bus and target.
                    path.UpdateInitiatorNameAndAddress(ref name, ref address);
                    if (pbt != null && name != null)
                        initiatorCache[pbt] = new string[] { name, address };
                    paths.Add(path);

                    string key = diskId + "#" + path.PathId;
                    // A path's first load only records its state. A later load with a different
                    // state adds a change, for example a state that becomes "Failed".
                    if (lastStates.TryGetValue(key, out lastState) && lastState != path.OperationalState)
                        changes.Add(RecordStateChange(path, lastState));
                    // Stored even when unchanged, so each comparison is against the previous load
                    // only.
                    lastStates[key] = path.OperationalState;
                }
            }
            catch (Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: LoadPaths, exception " + ex.Message + " for disk " + diskId);
                DataOntapDSMPathMessageBox.Show("Unable to get the paths of disk " + diskId + ": " + ex.Message);
            }
            // History is stored under the disk's serial number, which is also the key ShowHistory
            // uses to read it.
            if (changes.Count > 0)
                historyLogger.AddToPathHistoryDisctionary(serial, changes);
            return paths;
        }

        private DataOntapDSMHistory RecordStateChange(DataOntapDSMPath path, string lastState)
        {
            // Only an exact "Failed" counts as a failure; any other new state is a plain state
            // change.
            bool failed = path.OperationalState == "Failed";
            string description = "Path " + path.PathId + " changed from " + lastState + " to " + path.OperationalState;
            // A single reading supplies both the ticks and the time of the entry.
            DateTime now = DateTime.Now;
            eventLogger.LogEvent(failed ? DataOntapDSMConstants.ER_Type.PATH_FAILED : DataOntapDSMConstants.ER_Type.PATH_STATE_CHANGE,
                                 "Disk " + path.DiskId + ": " + description);
            // State changes carry no NT, SCSI or SRB status, so those three are null.
            return new DataOntapDSMHistory(path.DiskId, path.PathId,
                                           failed ? DataOntapDSMConstants.History_Type.PATH_FAILED : DataOntapDSMConstants.History_Type.PATH_STATE_CHANGE,
                                           description, null, null, null, (UInt64)now.Ticks, now);
        }

        private void LoadErrors(string diskId, string serial)
        {
            List<DataOntapDSMHistory> errors = new List<DataOntapDSMHistory>();
            try
            {
                foreach (PSObject row in DataOntapDSMUtils.GetSanPathErrors(diskId))
                {
                    string pathId = DataOntapDSMUtils.GetPropertyValue<string>(row, "PathId");
                    // The inner try skips one row that cannot be converted, such as a Ticks value
                    // that is not a UInt64. The outer catch handles a failure of the command
                    // itself.
                    try
                    {
                        errors.Add(new DataOntapDSMHistory(diskId, pathId, DataOntapDSMConstants.History_Type.IO_ERROR,
                                                           "I/O error on path " + pathId,
                                                           DataOntapDSMUtils.GetPropertyValue<string>(row, "NTStatus"),
                                                           DataOntapDSMUtils.GetPropertyValue<string>(row, "SCSIStatus"),
                                                           DataOntapDSMUtils.GetPropertyValue<string>(row, "SRBStatus"),
                                                           DataOntapDSMUtils.GetPropertyValue<UInt64>(row, "Ticks"),
                                                           DataOntapDSMUtils.GetPropertyValue<string>(row, "TimeStamp")));
                    }
                    catch (Exception ex)
                    {
                        DataOntapDSMUtils.logUtility.WriteLine("ERROR: LoadErrors, skipped an I/O error of disk " + diskId + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: LoadErrors, exception " + ex.Message + " for disk " + diskId);
                DataOntapDSMPathMessageBox.Show("Unable to get the I/O errors of disk " + diskId + ": " + ex.Message);
            }
            if (errors.Count > 0)
                historyLogger.AddToPathErrorDisctionary(serial, errors);
        }

        private void ShowDisks()
        {
            // Copied first because the selection handler can change selectedDisk while the rows
            // are cleared and rebuilt.
            string selected = selectedDisk;
            disksGrid.Rows.Clear();
            foreach (KeyValuePair<string, List<DataOntapDSMPath>> disk in diskPaths)
            {
                // A disk gets the normal icon if at least one path's state begins with "Active".
                // Otherwise, including when it has no paths, it gets the failure icon.
                bool active = disk.Value.Any(p => IsActive(p.OperationalState));
                AddRow(disksGrid, active ? Resources.Disk : Resources.DiskFail, disk.Key, diskSerials[disk.Key], disk.Value.Count);
                if (disk.Key == selected)
                    disksGrid.CurrentCell = disksGrid.Rows[disksGrid.Rows.Count - 1].Cells[0];
            }
            disksGrid.AutoResizeColumns();
            // The previous disk is kept if it still exists; otherwise the first disk is used, or
            // null when there are none. The ?? "" avoids passing null to ContainsKey, which throws
            // on a null key.
            selectedDisk = diskPaths.ContainsKey(selected ?? "") ? selected : diskPaths.Keys.FirstOrDefault();
            ShowPaths();
            ShowHistory();
        }

        private void DisksGrid_SelectionChanged(object sender, EventArgs e)
        {
            // A row being added is current before its values are set, disposing the grids clears
            // the selection, and ShowDisks shows the disk it selects again itself.
            string disk = disksGrid.CurrentRow == null ? null : disksGrid.CurrentRow.Cells[0].Value as string;
            if (Disposing || disk == null || disk == selectedDisk || !diskPaths.ContainsKey(disk))
                return;
            selectedDisk = disk;
            ShowPaths();
            ShowHistory();
        }

        private void ShowPaths()
        {
            pathsGrid.Rows.Clear();
            if (selectedDisk == null)
                return;
            foreach (DataOntapDSMPath p in diskPaths[selectedDisk])
            {
                // Green for any state beginning with "Active", red for exactly "Failed", and
                // yellow for anything else, including null.
                Image icon = IsActive(p.OperationalState) ? Resources.Green : p.OperationalState == "Failed" ? Resources.Red : Resources.Yellow;
                AddRow(pathsGrid, icon, p.PathId, p.OperationalState, p.AdminState, p.PathWeight, p.Preferred, p.InitiatorName,
                       p.InitiatorAddress, p.TargetAdapter, p.TargetGroupId, p.TargetPortId, p.DsmId, p.Protocol);
            }
            pathsGrid.AutoResizeColumns();
        }

        private void ShowHistory()
        {
            historyGrid.Rows.Clear();
            // History is looked up by the selected disk's serial. When no disk is selected or the
            // logger returns null, the grid stays empty.
            List<DataOntapDSMHistory> history = selectedDisk == null ? null : historyLogger.GetPathHistory(diskSerials[selectedDisk]);
            if (history == null)
                return;
            foreach (DataOntapDSMHistory h in history)
            {
                AddRow(historyGrid, LevelIcon(h.Level), h.Level, h.TimeStamp, h.Type, h.PathId, h.Description,
                       h.NTStatus, h.SCSIStatus, h.SRBStatus);
            }
            historyGrid.AutoResizeColumns();
        }

        /// <summary>Appends the events not shown yet.</summary>
        private void ShowNewEvents()
        {
            List<DataOntapDSMEvent> events = eventLogger.GetEventsToDisplay();
            if (events == null)
                return;
            foreach (DataOntapDSMEvent e in events)
                AddRow(eventsGrid, LevelIcon(e.Level), e.Level, e.TimeStamp, e.Type, e.Description);
            eventsGrid.AutoResizeColumns();
            // The index advances by the number of rows just added, so the next call appends only
            // later events.
            eventLogger.UpdateDisplayIndex(events.Count);
        }

        private static bool IsActive(string operationalState)
        {
            // A prefix match: any state beginning with "Active" counts, and null never does.
            return operationalState != null && operationalState.StartsWith("Active");
        }

        private static Image LevelIcon(DataOntapDSMConstants.Event_Level level)
        {
            // Any level other than error or warning gets the information icon.
            switch (level)
            {
                case DataOntapDSMConstants.Event_Level.error:
                    return Resources.StatusError;
                case DataOntapDSMConstants.Event_Level.warning:
                    return Resources.StatusWarning;
                default:
                    return Resources.StatusInformation;
            }
        }

        /// <summary>
        /// The first header becomes the icon column and the rest become plain text columns in the
        /// order given.
        /// </summary>
        private static DataGridView NewGrid(string name, string iconColumn, params string[] columns)
        {
            DataGridView grid = new DataGridView();
            grid.Name = name;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.RowHeadersVisible = false;
            grid.MultiSelect = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            // AddRow casts the first cell of every row to TextAndImageCell, so column 0 must stay
            // this column type.
            grid.Columns.Add(new DataOntapDSMImageAndTextColumn { HeaderText = iconColumn, MinimumWidth = 110 });
            foreach (string column in columns)
                grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = column });
            return grid;
        }

        /// <summary>Adds a row whose first cell shows the icon beside its text.</summary>
        private static void AddRow(DataGridView grid, Image icon, params object[] values)
        {
            // Values fill the cells in order, so the first value is the text beside the icon.
            int index = grid.Rows.Add(values);
            ((TextAndImageCell)grid.Rows[index].Cells[0]).Image = icon;
        }
    }
}
