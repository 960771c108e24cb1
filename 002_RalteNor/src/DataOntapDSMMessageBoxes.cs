/*
 * Shows modal text message boxes for three categories (disk, path, stats). Each category has its
 * own static flag, so a second request in the same category is dropped while one of its boxes is
 * still showing.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalteNor
{
    public class DataOntapDSMMessageBoxWrapper
    {
        /// <summary>
        /// Win32 lookup of a top-level window by class name and title; a null class name matches
        /// any class.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode, SetLastError = true)]
        private extern static IntPtr FindWindow(String lpClassName, String lpWindowName);

        public static void ShowMessage(String messageBoxText)
        {
            // MessageBox.Show is modal and blocks until the user dismisses the box.
            MessageBox.Show(messageBoxText);
        }

        public static void Close()
        {
            IntPtr wHandle = DataOntapDSMMessageBoxWrapper.FindWindow(null, "MyDialogConstant");
        }
    }

    public class DataOntapDSMDiskMessageBox : DataOntapDSMMessageBoxWrapper
    {
        /// <summary>
        /// True only while a disk box is on screen. Each category keeps its own flag, so boxes from
        /// different categories can overlap.
        /// </summary>
        public static bool IsOpen = false;

        public static void Show(String Message)
        {
            // A call made while a disk box is still open is dropped, not queued.
            if (!IsOpen)
            {
                IsOpen = true;
                DataOntapDSMMessageBoxWrapper.ShowMessage(Message);
                // Cleared only after the box closes, letting the next message through.
                IsOpen = false;
            }
        }
    }

    public class DataOntapDSMPathMessageBox : DataOntapDSMMessageBoxWrapper
    {
        /// <summary>
        /// Same guard as the disk flag, for path messages only.
        /// </summary>
        public static bool IsOpen = false;

        public static void Show(String Message)
        {
            if (!IsOpen)
            {
                IsOpen = true;
                DataOntapDSMMessageBoxWrapper.ShowMessage(Message);
                IsOpen = false;
            }
        }
    }

    public class DataOntapDSMStatsMessageBox : DataOntapDSMMessageBoxWrapper
    {
        /// <summary>
        /// Same guard as the disk flag, for stats messages only.
        /// </summary>
        public static bool IsOpen = false;

        public static void Show(String Message)
        {
            if (!IsOpen)
            {
                IsOpen = true;
                DataOntapDSMMessageBoxWrapper.ShowMessage(Message);
                IsOpen = false;
            }
        }
    }
}
