/*
 * Reads the DSM version when the dialog is constructed. If Get-DSMParams fails, it logs the error
 * and shows "unknown". The version is shown under the snap-in name and this assembly's version
 * number.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalteNor
{
    /// <summary>The snap-in's name, its assembly version and the DSM version.</summary>
    public class DataOntapDSMAbout : Form
    {
        public DataOntapDSMAbout()
        {
            string dsmVersion = "unknown";
            try
            {
                dsmVersion = DataOntapDSMUtils.GetDSMVersion(DataOntapDSMUtils.GetDSMProperties());
            }
            catch (Exception ex)
            {
                DataOntapDSMUtils.logUtility.WriteLine("ERROR: DataOntapDSMAbout, exception " + ex.Message);
            }

            Text = "About " + DataOntapDSMSnapIn.Name;
            ClientSize = new Size(360, 120);
            // A button with a DialogResult closes a dialog shown with ShowDialog, so no Click
            // handler is needed.
            Button ok = new Button { Text = "OK", Location = new Point(270, 85), DialogResult = DialogResult.OK };
            AcceptButton = ok;
            Controls.Add(new Label { Name = "title", Text = DataOntapDSMSnapIn.Name, Location = new Point(10, 10), AutoSize = true });
            // The version comes from this assembly's metadata, not from the DSM.
            Controls.Add(new Label { Name = "version", Text = "Version " + typeof(DataOntapDSMAbout).Assembly.GetName().Version, Location = new Point(10, 35), AutoSize = true });
            Controls.Add(new Label { Name = "dsmVersion", Text = "DSM version " + dsmVersion, Location = new Point(10, 60), AutoSize = true });
            Controls.Add(ok);
        }
    }
}
