using System.Windows.Forms;

namespace BatteryBar.Utilities.Controls
{
    /// <summary>
    /// The program's error message box.
    /// </summary>
    public static class MessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
