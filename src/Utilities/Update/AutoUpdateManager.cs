using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Localization;
using BatteryBar.Utilities.Settings;

namespace BatteryBar.Utilities.Update
{
    public static class AutoUpdateManager
    {
        /// <summary>
        /// Asks the update server in the background; a newer version gets a notice, a failure is logged.
        /// </summary>
        public static void CheckForUpdate()
        {
            Form bar = Setting.BatteryBar;
            Version current = bar.GetType().Assembly.GetName().Version;
            string server = Setting.UpdateServer;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Version latest;
                    using (WebClient client = new WebClient())
                    {
                        latest = new Version(client.DownloadString(server).Trim());
                    }
                    if (latest > current)
                    {
                        bar.Invoke(new MethodInvoker(() => Notification.Show(Translate.Update_Title, String.Format(Translate.Update_Available, latest), SystemIcons.Information.ToBitmap())));
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.LogException(ex);
                }
            });
        }
    }
}
