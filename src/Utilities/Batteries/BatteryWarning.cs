using System.Drawing;
using System.Windows.Forms;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Localization;
using BatteryBar.Utilities.Properties;
using BatteryBar.Utilities.Settings;

namespace BatteryBar.Utilities.Batteries
{
    /// <summary>
    /// Warns once when the charge falls to the low level and once when it falls to the critical level.
    /// </summary>
    public class BatteryWarning
    {
        private enum Level { None, Low, Critical }

        private Level _warned = Level.None;
        private Form _notification;

        public bool IsLowBattery(BatteryUpdateStatus status)
        {
            return status.SimplePowerState == BatteryStatusPowerState.Discharging && status.Percent <= Setting.LowBatteryLevel;
        }

        public bool IsCriticalBattery(BatteryUpdateStatus status)
        {
            return status.SimplePowerState == BatteryStatusPowerState.Discharging && status.Percent <= Setting.CriticalBatteryLevel;
        }

        /// <summary>
        /// Shows a warning when the charge first falls to a level; a charge makes it ready to warn again.
        /// </summary>
        public void CheckBatteryLevel(BatteryUpdateStatus status)
        {
            if (status.SimplePowerState != BatteryStatusPowerState.Discharging)
            {
                _warned = Level.None;
                return;
            }

            if (IsCriticalBattery(status) && _warned < Level.Critical)
            {
                Close();
                _notification = Notification.Show(Translate.BatteryWarning_Critical, string.Format(Translate.BatteryWarning_CriticalText, status.Percent), Resources.error);
                _warned = Level.Critical;
            }
            else if (IsLowBattery(status) && _warned < Level.Low)
            {
                _notification = Notification.Show(Translate.BatteryWarning_Low, string.Format(Translate.BatteryWarning_LowText, status.Percent), SystemIcons.Warning.ToBitmap());
                _warned = Level.Low;
            }
        }

        /// <summary>
        /// Closes a warning that is still showing.
        /// </summary>
        public void Close()
        {
            if (_notification != null && !_notification.IsDisposed)
            {
                _notification.Close();
            }
        }
    }
}
