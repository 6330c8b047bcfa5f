using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using BatteryBar.Utilities.Controls.Themes;

namespace BatteryBar.Utilities.Controls
{
    /// <summary>
    /// The battery gauge: renders the theme's colours, a fill as wide as its percent and its text into Image.
    /// </summary>
    public class BatteryBarControl : Control
    {
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private string _themeFilename;
        private Percent _percent = new Percent(0.0);
        private ThemeState _themeState;
        private DisplayState _displayState;

        public BatteryBarControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// The rendered bar, as large as the control.
        /// </summary>
        public Bitmap Image { get; private set; }

        public Percent Percent
        {
            get { return _percent; }
            set { _percent = value; Render(); }
        }

        public ThemeState ThemeState
        {
            get { return _themeState; }
            set { _themeState = value; Render(); }
        }

        public DisplayState DisplayState
        {
            get { return _displayState; }
            set { _displayState = value; Render(); }
        }

        /// <summary>
        /// The theme file whose colours the bar uses; setting one that can't be read throws.
        /// </summary>
        public string ThemeFilename
        {
            get { return _themeFilename; }
            set
            {
                _colors = KeyValueFile.Read(value).ToDictionary(pair => pair.Key, pair => Color.FromArgb(int.Parse(pair.Value, NumberStyles.HexNumber)));
                _themeFilename = value;
                Render();
            }
        }

        private Color GetColor(string name)
        {
            Color color;
            _colors.TryGetValue(DisplayState + "." + name, out color);
            return color;
        }

        private void Render()
        {
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            Bitmap image = new Bitmap(Width, Height);
            bool rightToLeft = RightToLeft == RightToLeft.Yes;
            using (Graphics gfx = Graphics.FromImage(image))
            using (SolidBrush brush = new SolidBrush(GetColor("Background")))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                gfx.FillRectangle(brush, ClientRectangle);
                int fill = (int)(Width * Math.Max(0.0, Math.Min(100.0, _percent)) / 100.0);
                brush.Color = GetColor(ThemeState.ToString());
                gfx.FillRectangle(brush, rightToLeft ? Width - fill : 0, 0, fill, Height);
                brush.Color = GetColor("Text");
                if (rightToLeft)
                {
                    format.FormatFlags = StringFormatFlags.DirectionRightToLeft;
                }
                gfx.DrawString(Text, Font, brush, ClientRectangle, format);
            }

            if (Image != null)
            {
                Image.Dispose();
            }
            Image = image;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Image != null)
            {
                e.Graphics.DrawImage(Image, 0, 0);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Render();
            base.OnTextChanged(e);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            Render();
            base.OnFontChanged(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            Render();
            base.OnSizeChanged(e);
        }

        protected override void OnRightToLeftChanged(EventArgs e)
        {
            Render();
            base.OnRightToLeftChanged(e);
        }
    }
}
