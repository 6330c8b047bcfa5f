using System;
using System.IO;

namespace BatteryBar.Utilities
{
    public static class DebugLog
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// The program's folder in the user's application data, which holds the log and the settings.
        /// </summary>
        public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BatteryBar");

        public static string Filename => Path.Combine(Folder, "debug.log");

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
