/*
 * Shows a borderless, topmost notification window that appears without taking focus. It draws an
 * icon, a bold title and a word-wrapped message. An 8-second timer or a click closes it. Show
 * creates and displays the window and returns it, so a caller can close it earlier.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BatteryBar.Utilities.Controls
{
    /// <summary>
    /// A small topmost window at the bottom-right of the working area, closed by a click or after some seconds.
    /// </summary>
    public class Notification : Form
    {
        private readonly Timer _timer = new Timer { Interval = 8000 };
        private readonly Image _image;
        /// <summary>
        /// Kept apart from Text because Text holds the title.
        /// </summary>
        internal readonly string Message;

        private Notification(string title, string text, Image image)
        {
            _image = image;
            Text = title;
            Message = text;
            FormBorderStyle = FormBorderStyle.None;
            BackColor = SystemColors.Info;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(320, 80);
            // The new window is not yet among the open forms when counted. Example: with one
            // notification open, (80 + 8) × 2 places this one 88 px above the first.
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // A new notification stands above those still open.
            Location = new Point(area.Right - Width - 8, area.Bottom - (Height + 8) * (1 + Application.OpenForms.OfType<Notification>().Count()));
            Click += (sender, e) => Close();
            _timer.Tick += (sender, e) => Close();
            // The timer is disposed on any close, whether by click or by tick, so it never fires
            // on a closed form.
            FormClosed += (sender, e) => _timer.Dispose();
            _timer.Start();
        }

        protected override bool ShowWithoutActivation => true;

        public static Notification Show(string title, string text, Image image)
        {
            Notification notification = new Notification(title, text, image);
            notification.Show();
            return notification;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
            // The icon is scaled into a 32 px square, and the text starts at x = 52 to clear it.
            e.Graphics.DrawImage(_image, 10, 10, 32, 32);
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                TextRenderer.DrawText(e.Graphics, Text, bold, new Point(52, 10), SystemColors.InfoText);
            }
            // The message wraps within the width left after the icon.
            TextRenderer.DrawText(e.Graphics, Message, Font, new Rectangle(52, 30, Width - 60, Height - 36), SystemColors.InfoText, TextFormatFlags.WordBreak);
        }
    }
}
