using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Answers the modal windows that a call opens, as a user would: message boxes are read and
    /// closed with OK, any other dialog is handed to the test's answer.
    /// </summary>
    public static class Dialogs
    {
        public static List<string> Answer(System.Action call, Action<Form> answer = null)
        {
            List<string> messages = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(form));
                        form.Close();
                    }
                    else if (answer != null)
                        form.BeginInvoke(answer, form); // after this Tick, so the timer can answer boxes the answer opens
                    else
                        form.Close();
                }
            };
            timer.Start();
            try { call(); }
            finally { timer.Dispose(); }
            return messages;
        }

        public static T Find<T>(Control parent, Func<T, bool> match = null) where T : Control
        {
            return All<T>(parent).First(c => match == null || match(c));
        }

        public static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T inner in All<T>(child))
                    yield return inner;
            }
        }

        /// <summary>A new empty folder that SANHOST_DIR points at.</summary>
        public static string NewHost()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sanhost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("SANHOST_DIR", dir);
            return dir;
        }
    }
}
