using System;

namespace BatteryBar
{
    /// <summary>
    /// The power-state flags that Windows reports for a battery.
    /// </summary>
    [Flags]
    public enum PowerState
    {
        AC_ONLINE = 1,
        DISCHARGING = 2,
        CHARGING = 4,
        CRITICAL = 8
    }
}
