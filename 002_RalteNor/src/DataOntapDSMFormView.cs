/*
 * Hosts the DSM management user control inside an MMC form view and turns actions-pane clicks into
 * calls on that control. OnInitialize registers five actions, each carrying a string tag, and then
 * hands the view to the control. OnAction switches on that tag to open a modal dialog, or forwards
 * a refresh or an event-view toggle to the control. Dialog forms report confirmed changes back
 * through handlers on the control. The installer class lets installation tooling register the
 * snap-in.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using System.Management.Automation;
using Action = Microsoft.ManagementConsole.Action;

namespace RalteNor
{
    /// <summary>
    /// RunInstaller(true) makes installer tooling pick up this SnapInInstaller when the assembly is
    /// installed.
    /// </summary>
    [RunInstaller(true)]
    public class InstallUtilSupport : SnapInInstaller
    {
        public InstallUtilSupport()
        {
        }
    }
    public class DataOntapDSMFormView : FormView
    {
        DataOntapDSMUserControl dsmControl;

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);

            // The cast assumes the view was configured with a DataOntapDSMUserControl; any other
            // control type throws here.
            dsmControl = (DataOntapDSMUserControl)Control;
            Control.Cursor = System.Windows.Forms.Cursors.WaitCursor;

            // The last argument is the tag that OnAction switches on, so it must match a case
            // label there; -1 means no image.
            ActionsPaneItems.Add(new Action("Properties", "DSM/MPIO Properties", -1, "DisplayDSMProperties"));
            ActionsPaneItems.Add(new Action("Refresh", "Refresh", -1, "Refresh"));
            ActionsPaneItems.Add(new Action("View Events", "View Events", -1, "Events"));
            ActionsPaneItems.Add(new Action("About Data ONTAP(R) DSM Management", "About Data ONTAP(R) DSM Management", -1, "AboutDSMManagement"));
            ActionsPaneItems.Add(new Action("Settings", "Settings", -1, "Settings"));
            dsmControl.Initialize(this);
            Control.Cursor = System.Windows.Forms.Cursors.Default;
        }
        
        protected override void OnShutdown(SyncStatus status)
        {
            dsmControl.Shutdown(this);
        }


        public void DisplayDSMProperties()
        {
            RalteNor.DSMPropertiesForm dsmProp = new DSMPropertiesForm();
            // Both OK events route to the same handler on the control, which is how property
            // changes reach the main view. ShowDialog blocks until the dialog closes, and the form
            // is disposed afterwards.
            dsmProp.eventDSMOK_Clicked += new EventHandler(dsmControl.DSM_MPIOPropertiesChanged);
            dsmProp.eventMPIOOK_Clicked += new EventHandler(dsmControl.DSM_MPIOPropertiesChanged);
            dsmProp.ShowDialog();
            dsmProp.Dispose();
        }

        public void DisplaySettings()
        {
            RalteNor.DSMSettingsForm dsmsettingsform = new DSMSettingsForm();
            dsmsettingsform.eventOK_Clicked += new EventHandler(dsmControl.DSMSettingsChanged);
            dsmsettingsform.ShowDialog();
            dsmsettingsform.Dispose();
        }
        public void AboutDSMManagement()
        {
            DataOntapDSMAbout DSMManagement = new DataOntapDSMAbout();
            DSMManagement.ShowDialog();
            DSMManagement.Dispose();
        }
        public void UserRefresh()
        {
            dsmControl.UserRefresh();
        }
		


        /// <summary>
        /// The action's display name doubles as its state: each call shows or hides the events
        /// report and flips the label. A name matching neither text does nothing.
        /// </summary>
        public void Events(Action action)
        {
            if (string.Compare(action.DisplayName, "View Events") == 0)
            {
                dsmControl.ViewEventsReports();
                action.DisplayName = "Hide Events";
            }
            else if (string.Compare(action.DisplayName, "Hide Events") == 0)
            {
                dsmControl.HideEventsReports();
                action.DisplayName = "View Events";
            }
        }

        /// <summary>
        /// Exceptions from any action are logged and swallowed, so execution reaches the cursor
        /// reset at the end.
        /// </summary>
        protected override void OnAction(Action action, AsyncStatus status)
        {
            Control.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                switch (action.Tag.ToString())
                {
                    case "DisplayDSMProperties":
                        DisplayDSMProperties();
                        break;
                    case "AboutDSMManagement":
                        AboutDSMManagement();
                        break;
                    case "Settings":
                        DisplaySettings();
                        break;
                    case "Refresh":
                        UserRefresh();
                        break;
                    case "Events":
                        Events(action);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("Caught exception " + ex.Message + " during DataOntapDSMFormView::OnAction");
                DataOntapDSMUtils.logUtility.WriteLine(ex.StackTrace);
            }
            Control.Cursor = System.Windows.Forms.Cursors.Default;
        }

    }
}
