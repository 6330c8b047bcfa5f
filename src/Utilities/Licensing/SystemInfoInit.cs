using System;
using System.Threading;

namespace BatteryBar.Utilities.Licensing
{
    public static class SystemInfoInit
    {
        /// <summary>
        /// Gathers the machine identity and validates the licence with it in the background.
        /// </summary>
        public static void Init()
        {
            string machineIdentity = Environment.MachineName + "/" + Environment.UserName + "/" + Environment.OSVersion.VersionString;
            ThreadPool.QueueUserWorkItem(state => LicenseManager.Validate(machineIdentity));
        }
    }
}
