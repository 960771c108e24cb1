// Stand-in for the management console program: opens the first snap-in registered by
// SnapInInstaller, expands its root node, creates its form view and control, and shows the
// control with one button per action and a status line. Closing the window shuts the view down.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// Only the first registered snap-in is opened here; the real console lets the user choose
    /// which snap-ins to add.
    /// </summary>
    public class ConsoleWindow : Form
    {
        private readonly Label statusLine = new Label { Dock = DockStyle.Bottom, Height = 22 };

        public ConsoleWindow()
        {
            SnapIn = LoadRegisteredSnapIn();
            Text = SnapIn.RootNode.DisplayName;
            Size = new System.Drawing.Size(1100, 700);
            SnapIn.RootNode.Expand(Track(new AsyncStatus()));

            FormViewDescription description = SnapIn.RootNode.ViewDescriptions[0];
            View = (FormView)Activator.CreateInstance(description.ViewType);
            View.Control = (Control)Activator.CreateInstance(description.ControlType);
            View.Control.Dock = DockStyle.Fill;
            Controls.Add(View.Control);
            Controls.Add(statusLine);
            View.Initialize(Track(new AsyncStatus()));

            FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            foreach (Action action in View.ActionsPaneItems)
            {
                Button button = new Button { Text = action.DisplayName, AutoSize = true };
                button.Click += (sender, e) =>
                {
                    View.DoAction(action, Track(new AsyncStatus()));
                    button.Text = action.DisplayName;
                };
                actions.Controls.Add(button);
            }
            Controls.Add(actions);
            FormClosed += (sender, e) => View.Shutdown(new SyncStatus());
        }

        public SnapIn SnapIn { get; private set; }
        public FormView View { get; private set; }

        [STAThread]
        public static void Main()
        {
            Application.Run(new ConsoleWindow());
        }

        private static SnapIn LoadRegisteredSnapIn()
        {
            using (RegistryKey snapIns = Registry.LocalMachine.OpenSubKey(SnapInInstaller.SnapInsKey))
            {
                string[] names = snapIns == null ? new string[0] : snapIns.GetSubKeyNames();
                if (names.Length == 0)
                    throw new InvalidOperationException("No snap-in is registered; register one with installutil.");
                using (RegistryKey key = snapIns.OpenSubKey(names[0]))
                {
                    Assembly assembly = Assembly.LoadFrom(Path.Combine((string)key.GetValue("ApplicationBase"), (string)key.GetValue("AssemblyName")));
                    return (SnapIn)Activator.CreateInstance(assembly.GetType((string)key.GetValue("Type"), true));
                }
            }
        }

        private AsyncStatus Track(AsyncStatus status)
        {
            status.Changed += (sender, e) => statusLine.Text = status.Text;
            return status;
        }
    }
}
