/*
 * Gives the summed battery status a percent, a simplified power state and a time estimate, and
 * carries it to event handlers in BatteryStatusEventArgs.
 */
using System;

namespace BatteryBar.Utilities.Batteries
{
    public enum BatteryStatusPowerState
    {
        Unknown,
        Charged,
        Charging,
        Discharging
    }

    /// <summary>
    /// The summed status of all batteries: capacities in mWh, rate in mW (negative when discharging).
    /// </summary>
    public class BatteryUpdateStatus
    {
        public long Capacity { get; set; }
        public long FullCapacity { get; set; }
        public int Rate { get; set; }
        public PowerState PowerState { get; set; }

        public Percent Percent => new Percent(Capacity) { Maximum = FullCapacity };

        public BatteryStatusPowerState SimplePowerState
        {
            get
            {
                // The order settles overlapping flags: charging wins over discharging and AC, and
                // AC online with neither of the others reads as Charged.
                if ((PowerState & PowerState.CHARGING) != 0) return BatteryStatusPowerState.Charging;
                if ((PowerState & PowerState.DISCHARGING) != 0) return BatteryStatusPowerState.Discharging;
                if ((PowerState & PowerState.AC_ONLINE) != 0) return BatteryStatusPowerState.Charged;
                return BatteryStatusPowerState.Unknown;
            }
        }

        /// <summary>
        /// Seconds to empty while discharging, to full while charging; 0 when not known.
        /// </summary>
        public double EstimatedSecondsRemaining
        {
            get
            {
                // Example: 20000 mWh left at -10000 mW gives 7200 s. Charging from 30000 toward
                // 40000 at 5000 mW gives 10000 × 3600 / 5000 = 7200 s. A zero rate, or a rate with
                // the wrong sign, returns 0.
                if (SimplePowerState == BatteryStatusPowerState.Discharging && Rate < 0) return Capacity * 3600.0 / -Rate;
                if (SimplePowerState == BatteryStatusPowerState.Charging && Rate > 0) return (FullCapacity - Capacity) * 3600.0 / Rate;
                return 0.0;
            }
        }
    }

    public class BatteryStatusEventArgs : EventArgs
    {
        public BatteryStatusEventArgs(BatteryUpdateStatus batteryStatus)
        {
            BatteryStatus = batteryStatus;
        }

        public BatteryUpdateStatus BatteryStatus { get; }
    }
}
