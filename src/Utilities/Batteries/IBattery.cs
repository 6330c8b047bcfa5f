namespace BatteryBar.Utilities.Batteries
{
    /// <summary>
    /// A battery of this computer.
    /// </summary>
    public interface IBattery
    {
        BatteryDetails Details { get; }
    }
}
