/*
 * Holds one battery's design and full-charge capacities and derives its wear as the percentage of
 * design capacity it has lost.
 */
namespace BatteryBar.Utilities.Batteries
{
    public class BatteryDetails
    {
        public BatteryDetails(long designedCapacity, long fullChargedCapacity)
        {
            DesignedCapacity = designedCapacity;
            FullChargedCapacity = fullChargedCapacity;
            // Example: design 50000 and full 40000 give (10000 × 100) / 50000 = 20%. A design
            // capacity of zero yields 0 instead of a division by zero, and a full capacity above
            // design yields a negative wear.
            BatteryWear = new BatteryWear(designedCapacity == 0 ? 0.0 : (designedCapacity - fullChargedCapacity) * 100.0 / designedCapacity);
        }

        public long DesignedCapacity { get; }
        public long FullChargedCapacity { get; }
        public BatteryWear BatteryWear { get; }
    }

    public class BatteryWear
    {
        public BatteryWear(double percentage)
        {
            Percentage = percentage;
        }

        public double Percentage { get; }
    }
}
