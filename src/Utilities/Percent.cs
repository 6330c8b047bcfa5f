using System;

namespace BatteryBar.Utilities
{
    public class Percent
    {
        public Percent(double value)
        {
            Value = value;
        }

        public double Value { get; set; }
        public double Maximum { get; set; } = 100.0;

        /// <summary>
        /// The value as a percentage of the maximum; 0 when there is no maximum.
        /// </summary>
        public static implicit operator double(Percent percent) => percent.Maximum == 0.0 ? 0.0 : percent.Value * 100.0 / percent.Maximum;

        /// <summary>
        /// The percentage with at most one decimal, such as "88.9%".
        /// </summary>
        public override string ToString() => Math.Round((double)this, 1).ToString("0.#") + "%";
    }
}
