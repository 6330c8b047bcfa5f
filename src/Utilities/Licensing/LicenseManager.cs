/*
 * Checks the licence against a server in the background. SystemInfoInit.Init builds a machine
 * identity and queues Validate on the thread pool. Validate sends the licence type, key and
 * identity as query values to the server URL from the settings and parses the trimmed reply as a
 * status code. It then raises PlimusLicenseValidationReceived on that pool thread, so handlers
 * must move to the UI thread themselves. Any failure is only logged and raises no event.
 * LicenseNotification turns a refusal code into a notification.
 */
using System;
using System.Net;
using System.Threading;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Localization;
using BatteryBar.Utilities.Properties;
using BatteryBar.Utilities.Settings;

namespace BatteryBar.Utilities.Licensing
{
    public enum LicenseType
    {
        None,
        Personal,
        Business
    }

    /// <summary>
    /// The licence server's answers: 0 for a valid licence, then the refusals that earn a notice, then INVALIDA.
    /// </summary>
    public enum PlimusLicenseValidationStatusCode
    {
        SUCCESS = 0,
        INVALID_KEY,
        EXPIRED,
        MACHINE_LIMIT,
        INVALIDA
    }

    public class PlimusLicenseValidationEventArgs : EventArgs
    {
        public PlimusLicenseValidationEventArgs(PlimusLicenseValidationStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public PlimusLicenseValidationStatusCode StatusCode { get; }
    }

    public static class LicenseManager
    {
        public static event EventHandler<PlimusLicenseValidationEventArgs> PlimusLicenseValidationReceived;

        /// <summary>
        /// Asks the licence server and raises its answer; a failure is logged.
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
                    // Trim strips whitespace such as a trailing newline. Enum.Parse takes a member
                    // name or a number, and it accepts a number that names no member.
                    statusCode = (PlimusLicenseValidationStatusCode)Enum.Parse(typeof(PlimusLicenseValidationStatusCode), client.DownloadString(Setting.LicenseServer).Trim());
                }
                // Raised with a null sender from the worker thread that ran Validate.
                PlimusLicenseValidationReceived?.Invoke(null, new PlimusLicenseValidationEventArgs(statusCode));
            }
            catch (Exception ex)
            {
                // Network errors and replies that cannot be parsed both end here, so listeners
                // hear nothing in those cases.
                DebugLog.LogException(ex);
            }
        }
    }

    public static class SystemInfoInit
    {
        /// <summary>
        /// Gathers the machine identity and validates the licence with it in the background.
        /// </summary>
        public static void Init()
        {
            // Example: machine PC1 and user user1 give "PC1/user1/" followed by the OS version
            // string.
            string machineIdentity = Environment.MachineName + "/" + Environment.UserName + "/" + Environment.OSVersion.VersionString;
            // Queued on the thread pool so the network call does not block the caller.
            ThreadPool.QueueUserWorkItem(state => LicenseManager.Validate(machineIdentity));
        }
    }

    public static class LicenseNotification
    {
        public static Notification Show(PlimusLicenseValidationStatusCode statusCode)
        {
            // EXPIRED and MACHINE_LIMIT each get their own text; any other code, SUCCESS included,
            // gets the invalid-key text.
            string text = statusCode == PlimusLicenseValidationStatusCode.EXPIRED ? Translate.License_Expired
                : statusCode == PlimusLicenseValidationStatusCode.MACHINE_LIMIT ? Translate.License_MachineLimit : Translate.License_InvalidKey;
            return Notification.Show(Translate.License_Title, text, Resources.error);
        }
    }
}
