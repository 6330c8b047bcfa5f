using System;

namespace BatteryBar.Utilities.Win32
{
    public static class OSHelper
    {
        public static bool IsVistaOrGreater => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
    }
}
