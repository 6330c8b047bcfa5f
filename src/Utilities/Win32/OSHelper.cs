using System;

namespace BatteryBar.Utilities.Win32
{
    /// <summary>
    /// Tells which Windows the program runs on.
    /// </summary>
    public static class OSHelper
    {
        /// <summary>
        /// True on Windows NT 6 (Vista) or later.
        /// </summary>
        public static bool IsVistaOrGreater
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }
    }
}
