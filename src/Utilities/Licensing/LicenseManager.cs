using System;
using System.Net;
using BatteryBar.Utilities.Settings;

namespace BatteryBar.Utilities.Licensing
{
    /// <summary>
    /// Validates the licence key with the licence server.
    /// </summary>
    public static class LicenseManager
    {
        public static event EventHandler<PlimusLicenseValidationEventArgs> PlimusLicenseValidationReceived;

        /// <summary>
        /// Sends the key and the machine identity to the licence server and raises its answer; a failure is logged.
        /// </summary>
        internal static void Validate(string machineIdentity)
        {
            try
            {
                PlimusLicenseValidationStatusCode statusCode;
                using (WebClient client = new WebClient())
                {
                    client.QueryString["type"] = Setting.LicenseType.ToString();
                    client.QueryString["key"] = Setting.LicenseKey;
                    client.QueryString["machine"] = machineIdentity;
                    statusCode = (PlimusLicenseValidationStatusCode)Enum.Parse(typeof(PlimusLicenseValidationStatusCode), client.DownloadString(Setting.LicenseServer).Trim());
                }
                PlimusLicenseValidationReceived?.Invoke(null, new PlimusLicenseValidationEventArgs(statusCode));
            }
            catch (Exception ex)
            {
                DebugLog.LogException(ex);
            }
        }
    }
}
