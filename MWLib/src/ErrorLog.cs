using System;
using System.IO;
using System.Windows.Forms;

namespace MWLib
{
    /// <summary>
    /// The error log: a text file (LogFilePath, MW.ERRORLOG when not set) of dated entries.
    /// </summary>
    public static class ErrorLog
    {
        public static string LogFilePath;

        /// <summary>
        /// Logs an exception: log type "0" logs nothing, any other type appends to the log file.
        /// showMessage also shows its message.
        /// </summary>
        public static void ErrorRoutine(string logType, Exception ex, bool showMessage)
        {
            if (logType != "0")
            {
                try
                {
                    string path = string.IsNullOrEmpty(LogFilePath) ? MW.ERRORLOG : LogFilePath;
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex.GetType().FullName + " (" + ex.Source + "): " + ex.Message +
                        Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
            if (showMessage)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
