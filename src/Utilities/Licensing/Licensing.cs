using System;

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

        public PlimusLicenseValidationStatusCode StatusCode { get; private set; }
    }
}
