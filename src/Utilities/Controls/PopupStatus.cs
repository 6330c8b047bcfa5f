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

    /// <summary>
    /// A row of the popup; a row with an empty label is hidden.
    /// </summary>
    public class PopupStatusItem
    {
        public string Label { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// The battery details of the hover popup: a title, a bar of the present charge and up to seven rows.
    /// </summary>
    public class PopupStatus : Control
    {
        private const int Gap = 6;
        private const int BarHeight = 12;

        public PopupStatus()
        {
            Title = "";
            Item1 = new PopupStatusItem();
            Item2 = new PopupStatusItem();
            Item3 = new PopupStatusItem();
            Item4 = new PopupStatusItem();
            Item5 = new PopupStatusItem();
            Item6 = new PopupStatusItem();
            Item7 = new PopupStatusItem();
            BackColor = SystemColors.Window;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public string Title { get; set; }
        public bool BatteriesInstalled { get; set; }
        public VistaProgressBarTheme ProgressBarTheme { get; set; }
        public PopupStatusItem Item1 { get; private set; }
        public PopupStatusItem Item2 { get; private set; }
        public PopupStatusItem Item3 { get; private set; }
        public PopupStatusItem Item4 { get; private set; }
        public PopupStatusItem Item5 { get; private set; }
        public PopupStatusItem Item6 { get; private set; }
        public PopupStatusItem Item7 { get; private set; }

        internal PopupStatusItem[] VisibleItems
        {
            get { return new[] { Item1, Item2, Item3, Item4, Item5, Item6, Item7 }.Where(item => !String.IsNullOrEmpty(item.Label)).ToArray(); }
        }

        private int RowsTop
        {
            get { return Gap + Font.Height + Gap + (BatteriesInstalled ? BarHeight + Gap : 0); }
        }

        private int LabelWidth
        {
            get { return VisibleItems.Select(item => TextRenderer.MeasureText(item.Label, Font).Width).DefaultIfEmpty(0).Max(); }
        }

        /// <summary>
        /// Sizes the control to its title and visible rows in its font.
        /// </summary>
        public void AdjustSize()
        {
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                int rowsWidth = LabelWidth + Gap + VisibleItems.Select(item => TextRenderer.MeasureText(item.Data, Font).Width).DefaultIfEmpty(0).Max();
                Size = new Size(2 * Gap + Math.Max(TextRenderer.MeasureText(Title, bold).Width, rowsWidth), RowsTop + VisibleItems.Length * Font.Height + Gap);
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
                Rectangle bar = new Rectangle(Gap, Gap + Font.Height + Gap, Width - 2 * Gap, BarHeight);
                Color color = ProgressBarTheme == VistaProgressBarTheme.Error ? Color.Firebrick : ProgressBarTheme == VistaProgressBarTheme.Normal ? Color.ForestGreen : SystemColors.Highlight;
                using (SolidBrush brush = new SolidBrush(color))
                {
                    e.Graphics.FillRectangle(brush, bar.X, bar.Y, (int)(bar.Width * Math.Min(100.0, BatteryManager.GetInstance().Status.Percent) / 100.0), bar.Height);
                }
                e.Graphics.DrawRectangle(SystemPens.ControlDark, bar);
            }

            int top = RowsTop, labelWidth = LabelWidth;
            foreach (PopupStatusItem item in VisibleItems)
            {
                TextRenderer.DrawText(e.Graphics, item.Label, Font, new Point(Gap, top), ForeColor);
                TextRenderer.DrawText(e.Graphics, item.Data, Font, new Point(Gap + labelWidth + Gap, top), ForeColor);
                top += Font.Height;
            }
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
        }
    }
}
