/*
 * Renders a battery gauge into a bitmap and paints the last one rendered. Setting ThemeFilename
 * loads colours keyed as DisplayState plus a name. Each render looks up the background, the fill
 * named by ThemeState and the text colour under the current DisplayState. Reading Image draws a
 * fresh bitmap, disposes the previous one and keeps the new one for OnPaint, so nothing is painted
 * until Image is first read.
 */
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
    /// The battery gauge: the theme's colours for its state, a fill as wide as its percent, and its text.
    /// </summary>
    public class BatteryBarControl : Control
    {
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private string _themeFilename;
        private Bitmap _image;

        public Percent Percent { get; set; } = new Percent(0.0);
        public ThemeState ThemeState { get; set; }
        public DisplayState DisplayState { get; set; }

        /// <summary>
        /// The theme file whose colours the bar uses; setting one that can't be read throws.
        /// </summary>
        public string ThemeFilename
        {
            get => _themeFilename;
            set
            {
                // Each value is parsed as hex ARGB. The dictionary is replaced before the
                // filename, so a failed read or parse leaves both unchanged.
                _colors = KeyValueFile.Read(value).ToDictionary(pair => pair.Key, pair => Color.FromArgb(int.Parse(pair.Value, NumberStyles.HexNumber)));
                _themeFilename = value;
            }
        }

        /// <summary>
        /// The bar rendered anew; the control paints it until the next one.
        /// </summary>
        public Bitmap Image
        {
            get
            {
                // Bitmap rejects a zero size, so each side is at least 1 pixel.
                Bitmap image = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
                bool rightToLeft = RightToLeft == RightToLeft.Yes;
                using (Graphics gfx = Graphics.FromImage(image))
                using (SolidBrush brush = new SolidBrush(GetColor("Background")))
                using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    gfx.FillRectangle(brush, ClientRectangle);
                    // The percent is clamped to 0–100; at width 200 and 45%, fill is 90 pixels,
                    // drawn from x 110 when right-to-left.
                    int fill = (int)(Width * Math.Max(0.0, Math.Min(100.0, Percent)) / 100.0);
                    brush.Color = GetColor(ThemeState.ToString());
                    gfx.FillRectangle(brush, rightToLeft ? Width - fill : 0, 0, fill, Height);
                    brush.Color = GetColor("Text");
                    format.FormatFlags = rightToLeft ? StringFormatFlags.DirectionRightToLeft : 0;
                    gfx.DrawString(Text, Font, brush, ClientRectangle, format);
                }

                _image?.Dispose();
                return _image = image;
            }
        }

        private Color GetColor(string name)
        {
            Color color;
            // A missing key leaves the default Color, whose alpha is zero.
            _colors.TryGetValue(DisplayState + "." + name, out color);
            return color;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_image != null)
            {
                e.Graphics.DrawImage(_image, 0, 0);
            }
        }
    }
}
