/*
 * Decides when to show a low or a critical battery notification. _warned remembers the highest
 * level already announced during the current discharge, so each level notifies only once. Any
 * reading that is not discharging resets _warned to 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Localization;
using BatteryBar.Utilities.Properties;
using BatteryBar.Utilities.Settings;

namespace BatteryBar.Utilities.Batteries
{
    public class BatteryWarning
    {
        /// <summary>
        /// 0 means no warning shown, 1 means low, and 2 means critical.
        /// </summary>
        private int _warned;
        private Form _notification;

        public bool IsLowBattery(BatteryUpdateStatus status) => status.SimplePowerState == BatteryStatusPowerState.Discharging && status.Percent <= Setting.LowBatteryLevel;

        public bool IsCriticalBattery(BatteryUpdateStatus status) => status.SimplePowerState == BatteryStatusPowerState.Discharging && status.Percent <= Setting.CriticalBatteryLevel;

        /// <summary>
        /// Warns once when the charge falls to the low or critical level; a charge makes it ready again.
        /// </summary>
        public void CheckBatteryLevel(BatteryUpdateStatus status)
        {
            // Critical is tested first, so a charge at or below both thresholds counts as level 2.
            int level = IsCriticalBattery(status) ? 2 : IsLowBattery(status) ? 1 : 0;
            if (level > _warned)
            {
                // Closes the earlier notification, so this object keeps at most one warning window
                // open.
                Close();
                _notification = level == 2
                    ? Notification.Show(Translate.BatteryWarning_Critical, string.Format(Translate.BatteryWarning_Text, status.Percent), Resources.error)
                    : Notification.Show(Translate.BatteryWarning_Low, string.Format(Translate.BatteryWarning_Text, status.Percent), SystemIcons.Warning.ToBitmap());
            }
            // Example: discharging at the low level gives 1, then dropping to critical shows again
            // and gives 2. Climbing back above low while still discharging keeps 2, and plugging
            // in resets to 0.
            _warned = status.SimplePowerState == BatteryStatusPowerState.Discharging ? Math.Max(_warned, level) : 0;
        }

        public void Close()
        {
            // Checks IsDisposed because a notification closes itself on a click or after its
            // timer, leaving a disposed form behind.
            if (_notification != null && !_notification.IsDisposed) _notification.Close();
        }
    }
}
