using System;
using System.IO;

namespace BatteryBar.Utilities
{
    /// <summary>
    /// The debug log in the user's application-data folder.
    /// </summary>
    public static class DebugLog
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// The program's folder in the user's application data, which holds the log and the settings.
        /// </summary>
        public static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BatteryBar"); }
        }

        public static string Filename
        {
            get { return Path.Combine(Folder, "debug.log"); }
        }

        /// <summary>
        /// Appends the time and the exception's full text to the log.
        /// </summary>
        public static void LogException(Exception exception)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Filename, DateTime.Now.ToString("u") + " " + exception + Environment.NewLine);
            }
        }
    }
}
