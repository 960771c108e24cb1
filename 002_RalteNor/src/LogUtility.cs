/*
 * Appends timestamped log lines to a file in the executing assembly's directory, rolling it over
 * to a single backup once it reaches 20 MB. Each WriteLine call takes a per-instance lock and
 * closes any open stream. It then reopens or creates the file through CreateStreamWriter, formats
 * the message with time, process id and thread id, and writes it as UTF-8. The Writer field is
 * opened and closed within each call, so no stream stays open between lines.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections.Generic;





namespace RalteNor
{
    // Summary:
    // Provides Log utility methods
    //
    // Remarks:
    // This class writes formatted log messages into a file beside the executing assembly.
    public class LogUtility
    {

        // Summary:
        // Parameterised constructor for class.LogUtility.
        //
        // Returns:
        //     A new instance of the class LogUtility.
        //
        //
        // Remarks:
        // By calling this methiod we initialize the instance of the logger type with default Log Directory
        //
        //
        public LogUtility(string sFileName)
        {
            fileName = sFileName;
            Writer = null;

            String s = Assembly.GetExecutingAssembly().Location;
            sdir = Path.GetDirectoryName(s);
            // The full path is built in the directory of the executing assembly; FileName rebuilds it.
            szFullFileName = sdir + "\\" + fileName;
        }

        private string FormatMessage(string szLogMessage)
        {
            String sMessage;
            DateTime dt = DateTime.Now;
            // Month/day/year with 24-hour time. The milliseconds follow after a colon, padded to
            // three digits, so 7 ms becomes "007".
            String szDateTime = dt.ToString("MM/dd/yyyy HH:mm:ss");
            int Milliseconds = dt.Millisecond;
            sMessage = szDateTime + ":" + Milliseconds.ToString("000");
            sMessage = sMessage + " :  ProcessID= " + Process.GetCurrentProcess().Id.ToString()
                                + " ThreadID= " + Thread.CurrentThread.ManagedThreadId.ToString()
                                + " " + szLogMessage;

            return sMessage;

        }


        private void Close()
        {
            if (Writer != null)
            {
                Writer.Flush();
                Writer.Close();
                Writer = null;
            }

        }
        private void CreateStreamWriter()
        {
            FileInfo curFileName = new FileInfo(szFullFileName);
            // A missing file is created fresh instead of opened for append.
            if (false == curFileName.Exists)
            {
                CreateNewfile(curFileName);
                return;
            }
            else
            {
                long icurFileSize = curFileName.Length;

                // MAX_LENGTH is 20 * 1024 * 1024 = 20,971,520 bytes. The size is checked before
                // writing, so a file at 20,971,519 bytes still takes one more line.
                if (icurFileSize >= MAX_LENGTH)
                {
                    //Backup up the file 
                    BackpLogFile(curFileName);
                    CreateNewfile(curFileName);
                    return;
                }
            }
            Writer = curFileName.Open(FileMode.Append, FileAccess.Write);
        }


        private void BackpLogFile(FileInfo file)
        {
            // Releases Writer so the file is not held open while it is copied and deleted.
            Close();
            string logextension = scambled ? ".dat" : ".log";
            // The extension comes from scambled, not from the original name. With scambled false,
            // "trace.txt" becomes "trace001.log".
            string backfilename = Path.GetFileNameWithoutExtension(file.Name) + "001" + logextension;

            string szBackupfilelocation = sdir + "\\" + backfilename;

            FileInfo backUpFile = new FileInfo(szBackupfilelocation);
            // Only one backup is kept. The old one is removed first because CopyTo without an
            // overwrite flag throws if the target exists.
            if (true == backUpFile.Exists)
            {
                backUpFile.Delete();
            }
            file.CopyTo(szBackupfilelocation);
            file.Delete();

        }

        private void CreateNewfile(FileInfo file)
        {
            Writer = file.Create();
        }

        private void WriteText(String message)
        {
            // GetBytes does not include the byte-order mark, so none is written even though the
            // encoding is constructed to emit one.
            UTF8Encoding encoding = new UTF8Encoding(true);
            byte[] encodedText = encoding.GetBytes(message + "\r\n");
            Writer.Write(encodedText, 0, encodedText.Length);

        }
        public string FileName
        {

            get
            {
                return this.fileName;
            }

            set
            {
                this.fileName = value;
                // Takes effect on the next WriteLine, since the file is reopened on every call.
                this.szFullFileName = sdir + "\\" + value;
            }

        }

        public void WriteLine(String sMessage)
        {
            lock (obj)
            {
                try
                {
                    // Reopening per line means the size check and any FileName change apply to
                    // each message.
                    Close();
                    CreateStreamWriter();
                    string logMessage = FormatMessage(sMessage);
                    WriteText(logMessage);
                    Writer.Flush();
                }
                catch (Exception ex)
                {
                    // Failures are only reported to Trace listeners, and the caller never sees
                    // them.
                    Trace.WriteLine(ex.Message);
                    Close();
                }
                finally
                {
                    Close();
                }
            }

        }
        /// <summary>
        /// Static, so the limit is shared by all instances.
        /// </summary>
        private static long MAX_LENGTH = (20 * 1024 * 1024);
        /// <summary>
        /// Public and static, so setting it changes the backup extension for every instance.
        /// </summary>
        public static bool scambled = false;
        private FileStream Writer;
        private String fileName;
        private String szFullFileName;
        private String sdir;
        /// <summary>
        /// The lock is per instance, so two instances writing the same file do not serialize
        /// against each other.
        /// </summary>
        private object obj = new object();
    }



}
