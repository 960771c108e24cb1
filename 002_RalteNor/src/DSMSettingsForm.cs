/*
 * Shows the static DataOntapDSMUtils.MaxHistoryEntries in a text box and, on OK or Enter, writes
 * back a whole number above 0, raises eventOK_Clicked and closes. Any other input shows a message
 * and leaves both the setting and the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalteNor
{
    /// <summary>The snap-in's settings: how many entries a disk's history keeps.</summary>
    public class DSMSettingsForm : Form
    {
        public event EventHandler eventOK_Clicked;

        private TextBox maxHistoryEntries = new TextBox { Name = "MaxHistoryEntries", Location = new Point(200, 12), Width = 80 };

        public DSMSettingsForm()
        {
            Text = "Settings";
            ClientSize = new Size(300, 80);
            maxHistoryEntries.Text = DataOntapDSMUtils.MaxHistoryEntries.ToString();
            Button ok = new Button { Text = "OK", Location = new Point(205, 45) };
            ok.Click += OK_Click;
            // Pressing Enter clicks this button, so Enter goes through the same check in OK_Click.
            AcceptButton = ok;
            Controls.Add(new Label { Text = "Maximum history entries", Location = new Point(10, 15), AutoSize = true });
            Controls.Add(maxHistoryEntries);
            Controls.Add(ok);
        }

        private void OK_Click(object sender, EventArgs e)
        {
            int entries;
            // Input such as "0", "-5" or "abc" is rejected here.
            if (!int.TryParse(maxHistoryEntries.Text, out entries) || entries <= 0)
            {
                MessageBox.Show("Maximum history entries must be a whole number above 0.");
                return;
            }
            // The field is static, so every later reader in the process sees the new value.
            DataOntapDSMUtils.MaxHistoryEntries = entries;
            eventOK_Clicked?.Invoke(this, e);
            Close();
        }
    }
}
