/*
 * Builds a two-tab dialog from the DSM parameters, which are read once in the constructor; if that
 * read fails, the error is logged and shown, and the fields start from a new, unfilled properties
 * object. Each name in dsmNames and mpioNames becomes a labelled text box. The box is filled by
 * reflection from the property of that name and kept in fields under the same name. On a tab's OK,
 * Apply checks that tab's names and sends them all in one Set-DSMParams call. The tab's event is
 * raised and the form closed only when that call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalteNor
{
    /// <summary>
    /// The DSM and MPIO parameters, one tab each. Each tab's OK checks and writes that tab's values
    /// with Set-DSMParams, raises its event and closes the dialog.
    /// </summary>
    public class DSMPropertiesForm : Form
    {
        /// <summary>
        /// Each name must match a DataOntapDSMProperties property exactly, because GetProperty is
        /// looked up by it and returns null for an unknown name.
        /// </summary>
        private static readonly string[] dsmNames = { "DefaultLBP", "EventLogLevel", "ReservationTimeout",
                                                      "ReservationRetryInterval", "ReservationRetryCount", "ReservationKey" };
        private static readonly string[] mpioNames = { "PathVerificationPeriod", "RetryCount", "RetryInterval", "PDORemovalPeriod" };

        public event EventHandler eventDSMOK_Clicked;
        public event EventHandler eventMPIOOK_Clicked;

        private Dictionary<string, TextBox> fields = new Dictionary<string, TextBox>();
        /// <summary>
        /// The check box takes row 0 of the MPIO tab, which is why the MPIO fields start at row 1.
        /// </summary>
        private CheckBox pathVerifyEnabled = new CheckBox { Name = "PathVerifyEnabled", Text = "PathVerifyEnabled", Location = new Point(10, 10), AutoSize = true };

        public DSMPropertiesForm()
        {
            DataOntapDSMProperties properties = new DataOntapDSMProperties();
            try
            {
                properties = DataOntapDSMUtils.GetDSMProperties();
            }
            catch (Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: DSMPropertiesForm, exception " + ex.Message);
                MessageBox.Show("Unable to get the DSM parameters: " + ex.Message);
            }

            Text = "DSM/MPIO Properties";
            ClientSize = new Size(420, 300);
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            TabPage dsmTab = new TabPage("DSM");
            TabPage mpioTab = new TabPage("MPIO");
            tabs.TabPages.Add(dsmTab);
            tabs.TabPages.Add(mpioTab);
            Controls.Add(tabs);

            int row = 0;
            foreach (string name in dsmNames)
                AddField(dsmTab, name, typeof(DataOntapDSMProperties).GetProperty(name).GetValue(properties), row++);
            AddLabel(dsmTab, "DSM version", row);
            // A second label on the same row, moved to x 200 so it lines up with the text boxes
            // above it.
            AddLabel(dsmTab, DataOntapDSMUtils.GetDSMVersion(properties), row).Left = 200;
            AddOK(dsmTab, "dsmOK", row + 1).Click += DSMOK_Click;

            // Any nonzero value shows as checked.
            pathVerifyEnabled.Checked = properties.PathVerifyEnabled != 0;
            mpioTab.Controls.Add(pathVerifyEnabled);
            row = 1;
            foreach (string name in mpioNames)
                AddField(mpioTab, name, typeof(DataOntapDSMProperties).GetProperty(name).GetValue(properties), row++);
            // After the loop, row is 1 + 4 = 5, so the MPIO OK button sits at y = 16 + 5 * 28 =
            // 156.
            AddOK(mpioTab, "mpioOK", row).Click += MPIOOK_Click;
        }

        private void DSMOK_Click(object sender, EventArgs e)
        {
            // The DSM tab sends only its own six fields, starting from an empty dictionary.
            if (Apply(dsmNames, new Dictionary<string, object>()))
            {
                eventDSMOK_Clicked?.Invoke(this, e);
                Close();
            }
        }

        private void MPIOOK_Click(object sender, EventArgs e)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            // The check box is sent as an unsigned 1 or 0, together with the four MPIO fields that
            // Apply adds.
            values["PathVerifyEnabled"] = pathVerifyEnabled.Checked ? 1u : 0u;
            if (Apply(mpioNames, values))
            {
                eventMPIOOK_Clicked?.Invoke(this, e);
                Close();
            }
        }

        /// <summary>
        /// Writes the named fields; every whole-number field must hold one, or nothing is written.
        /// </summary>
        private bool Apply(string[] names, Dictionary<string, object> values)
        {
            // Every name of the tab is checked before anything is written.
            foreach (string name in names)
            {
                uint number;
                // The property's declared type decides the handling: string properties pass the
                // box text as it is, even when empty, and all others must parse as uint.
                if (typeof(DataOntapDSMProperties).GetProperty(name).PropertyType == typeof(string))
                    values[name] = fields[name].Text;
                else if (uint.TryParse(fields[name].Text, out number))
                    values[name] = number;
                else
                {
                    MessageBox.Show(name + " must be a whole number.");
                    // Stops at the first bad field. Set-DSMParams is not called, so nothing from
                    // this tab is written and the dialog stays open.
                    return false;
                }
            }
            try
            {
                // One call carries every value. If it throws, false keeps the dialog open so the
                // user can correct the values.
                DataOntapDSMUtils.SetDSMParams(values);
                return true;
            }
            catch (Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: DSMPropertiesForm, Set-DSMParams exception " + ex.Message);
                MessageBox.Show("Unable to set the DSM parameters: " + ex.Message);
                return false;
            }
        }

        private void AddField(TabPage page, string name, object value, int row)
        {
            AddLabel(page, name, row);
            // Convert.ToString gives an empty string for a null value, so a missing parameter
            // shows as an empty box.
            TextBox box = new TextBox { Name = name, Text = Convert.ToString(value), Location = new Point(200, 10 + row * 28), Width = 180 };
            page.Controls.Add(box);
            // Apply reads the boxes back through this dictionary by property name.
            fields[name] = box;
        }

        private static Label AddLabel(TabPage page, string text, int row)
        {
            // Labels sit 3 pixels lower than the boxes on the same row.
            Label label = new Label { Text = text, Location = new Point(10, 13 + row * 28), AutoSize = true };
            page.Controls.Add(label);
            return label;
        }

        private static Button AddOK(TabPage page, string name, int row)
        {
            Button ok = new Button { Name = name, Text = "OK", Location = new Point(300, 16 + row * 28) };
            page.Controls.Add(ok);
            return ok;
        }
    }
}
