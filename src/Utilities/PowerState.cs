using System;

namespace BatteryBar
{
    [Flags]
    public enum PowerState
    {
        AC_ONLINE = 1,
        DISCHARGING = 2,
        CHARGING = 4,
        CRITICAL = 8
    }
}
