/*
 * Hosts one control in a ToolStripDropDown sized exactly to that control. The popup opens under
 * another control, or above it when there is no room below.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BatteryBar.Utilities.Controls.PopupControl
{
    public enum PopupAnimations
    {
        None
    }

    public class Popup : ToolStripDropDown
    {
        private readonly ToolStripControlHost _host;

        public Popup(Control content)
        {
            Content = content;
            Font = content.Font;
            // AutoSize is off so the dropdown keeps the size set in Show instead of fitting its
            // items.
            AutoSize = false;
            Padding = Padding.Empty;
            // Zero margin and padding on the host let the content fill the dropdown with no border
            // gap.
            _host = new ToolStripControlHost(content) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty, ControlAlign = ContentAlignment.TopLeft };
            Items.Add(_host);
        }

        public Control Content { get; }
        public bool FocusOnOpen { get; set; }
        public int AnimationDuration { get; set; }
        public PopupAnimations ShowingAnimation { get; set; }
        public PopupAnimations HidingAnimation { get; set; }

        /// <summary>
        /// Opens the popup just below the control, or above it where below would leave the screen.
        /// </summary>
        public void Show(Control control)
        {
            // Sizes are taken from Content on each show, so resizing the content between shows is
            // honoured.
            Size = Content.Size;
            _host.Size = Content.Size;
            Rectangle bounds = control.RectangleToScreen(control.ClientRectangle);
            // Example: a control with its bottom at 1000 and a 150 px popup on a screen ending at
            // 1080 gives 1150 > 1080, so the popup opens at Top − 150.
            bool below = bounds.Bottom + Height <= Screen.FromControl(control).Bounds.Bottom;
            Show(new Point(bounds.Left, below ? bounds.Bottom : bounds.Top - Height));
            if (FocusOnOpen)
            {
                Content.Focus();
            }
        }
    }
}
