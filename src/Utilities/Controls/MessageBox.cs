/*
 * Shows an OK-only message box with the error icon under the MessageBox name.
 */
using System.Windows.Forms;

namespace BatteryBar.Utilities.Controls
{
    public static class MessageBox
    {
        public static DialogResult Show(string text, string caption) => System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
