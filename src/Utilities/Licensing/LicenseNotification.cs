using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Localization;
using BatteryBar.Utilities.Properties;

namespace BatteryBar.Utilities.Licensing
{
    public static class LicenseNotification
    {
        /// <summary>
        /// Shows what the licence server's refusal means.
        /// </summary>
        public static Notification Show(PlimusLicenseValidationStatusCode statusCode)
        {
            string text = statusCode == PlimusLicenseValidationStatusCode.EXPIRED ? Translate.License_Expired
                : statusCode == PlimusLicenseValidationStatusCode.MACHINE_LIMIT ? Translate.License_MachineLimit : Translate.License_InvalidKey;
            return Notification.Show(Translate.License_Title, text, Resources.error);
        }
    }
}
