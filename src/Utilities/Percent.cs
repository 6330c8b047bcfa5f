using System;

namespace BatteryBar.Utilities
{
    /// <summary>
    /// A value as a share of its maximum, shown as a percentage.
    /// </summary>
    public class Percent
    {
        public Percent(double value)
        {
            Value = value;
            Maximum = 100.0;
        }

        public double Value { get; set; }
        public double Maximum { get; set; }

        /// <summary>
        /// The value as a percentage of the maximum; 0 when there is no maximum.
        /// </summary>
        public static implicit operator double(Percent percent)
        {
            return percent.Maximum == 0.0 ? 0.0 : percent.Value * 100.0 / percent.Maximum;
        }

        /// <summary>
        /// The percentage with at most one decimal, such as "88.9%".
        /// </summary>
        public override string ToString()
        {
            return Math.Round((double)this, 1).ToString("0.#") + "%";
        }
    }
}
