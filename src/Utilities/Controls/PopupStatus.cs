/*
 * Owner-drawn popup body showing a bold title, an optional charge bar and two columns of label and
 * data rows. AdjustSize measures the same layout that OnPaint draws, so it has to be called after
 * Title, the items, BatteriesInstalled or Font change for the size to fit. The bar's fill is read
 * from the BatteryManager instance's current status, not from a property of this control.
 * ProgressBarTheme only chooses the bar colour.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BatteryBar.Utilities.Batteries;

namespace BatteryBar.Utilities.Controls
{
    public enum VistaProgressBarTheme
    {
        Default,
        Normal,
        Error
    }

    public class PopupStatusItem
    {
        public string Label { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// The hover popup: a title, a bar of the present charge and rows; a row without a label is hidden.
    /// </summary>
    public class PopupStatus : Control
    {
        /// <summary>
        /// Gap serves both as the outer padding and as the spacing between title, bar, rows and
        /// columns.
        /// </summary>
        private const int Gap = 6;
        private const int BarHeight = 12;

        public PopupStatus()
        {
            BackColor = SystemColors.Window;
        }

        public string Title { get; set; } = "";
        public bool BatteriesInstalled { get; set; }
        public VistaProgressBarTheme ProgressBarTheme { get; set; }
        public PopupStatusItem Item1 { get; } = new PopupStatusItem();
        public PopupStatusItem Item2 { get; } = new PopupStatusItem();
        public PopupStatusItem Item3 { get; } = new PopupStatusItem();
        public PopupStatusItem Item4 { get; } = new PopupStatusItem();
        public PopupStatusItem Item5 { get; } = new PopupStatusItem();
        public PopupStatusItem Item6 { get; } = new PopupStatusItem();
        public PopupStatusItem Item7 { get; } = new PopupStatusItem();

        /// <summary>
        /// Builds a fresh array on each call, keeps the order Item1 to Item7, and drops rows whose
        /// label is empty even if they have data.
        /// </summary>
        internal PopupStatusItem[] VisibleItems => new[] { Item1, Item2, Item3, Item4, Item5, Item6, Item7 }.Where(item => !String.IsNullOrEmpty(item.Label)).ToArray();

        /// <summary>
        /// Example: with Font.Height 15 and batteries, the rows start at 12 + 15 + 12 + 6 = 45;
        /// without batteries they start at 27.
        /// </summary>
        private int RowsTop => 2 * Gap + Font.Height + (BatteriesInstalled ? BarHeight + Gap : 0);

        /// <summary>
        /// DefaultIfEmpty(0) makes the width 0 when no row is visible, since Max throws on an empty
        /// sequence.
        /// </summary>
        private int Widest(Func<PopupStatusItem, string> text) => VisibleItems.Select(item => TextRenderer.MeasureText(text(item), Font).Width).DefaultIfEmpty(0).Max();

        public void AdjustSize()
        {
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                // Width is the wider of the title and the label column + Gap + data column, plus a
                // Gap on each side. Example: widest label 80 and widest data 60 give 146 + 12 =
                // 158 unless the title is wider. Height adds one font line per row and a bottom
                // Gap.
                Size = new Size(2 * Gap + Math.Max(TextRenderer.MeasureText(Title, bold).Width, Widest(item => item.Label) + Gap + Widest(item => item.Data)),
                    RowsTop + VisibleItems.Length * Font.Height + Gap);
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                TextRenderer.DrawText(e.Graphics, Title, bold, new Point(Gap, Gap), ForeColor);
            }

            if (BatteriesInstalled)
            {
                // The bar sits just under the title, at the same offset RowsTop reserves for it.
                Rectangle bar = new Rectangle(Gap, 2 * Gap + Font.Height, Width - 2 * Gap, BarHeight);
                Color color = ProgressBarTheme == VistaProgressBarTheme.Error ? Color.Firebrick : ProgressBarTheme == VistaProgressBarTheme.Normal ? Color.ForestGreen : SystemColors.Highlight;
                using (SolidBrush brush = new SolidBrush(color))
                {
                    // Percent is capped at 100 so the fill never overruns the bar. Example: a 146
                    // px bar at 50% fills 73 px.
                    e.Graphics.FillRectangle(brush, bar.X, bar.Y, (int)(bar.Width * Math.Min(100.0, BatteryManager.GetInstance().Status.Percent) / 100.0), bar.Height);
                }
                e.Graphics.DrawRectangle(SystemPens.ControlDark, bar);
            }

            // The data column starts at the same x that AdjustSize allowed for: Gap, the widest
            // label, then Gap.
            int top = RowsTop, dataLeft = 2 * Gap + Widest(item => item.Label);
            foreach (PopupStatusItem item in VisibleItems)
            {
                TextRenderer.DrawText(e.Graphics, item.Label, Font, new Point(Gap, top), ForeColor);
                TextRenderer.DrawText(e.Graphics, item.Data, Font, new Point(dataLeft, top), ForeColor);
                top += Font.Height;
            }
            // The border is drawn last so it stays on top of everything else.
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
        }
    }
}
