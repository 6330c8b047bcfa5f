namespace BatteryBar.Utilities.Batteries
{
    /// <summary>
    /// A battery's designed and full-charged capacity, in mWh.
    /// </summary>
    public class BatteryDetails
    {
        public BatteryDetails(long designedCapacity, long fullChargedCapacity)
        {
            DesignedCapacity = designedCapacity;
            FullChargedCapacity = fullChargedCapacity;
            BatteryWear = new BatteryWear(designedCapacity == 0 ? 0.0 : (designedCapacity - fullChargedCapacity) * 100.0 / designedCapacity);
        }

        public long DesignedCapacity { get; private set; }
        public long FullChargedCapacity { get; private set; }
        public BatteryWear BatteryWear { get; private set; }
    }

    /// <summary>
    /// How much of its designed capacity a battery has lost.
    /// </summary>
    public class BatteryWear
    {
        public BatteryWear(double percentage)
        {
            Percentage = percentage;
        }

        public double Percentage { get; private set; }
    }
}
