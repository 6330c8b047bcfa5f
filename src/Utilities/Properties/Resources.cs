using System.Drawing;

namespace BatteryBar.Utilities.Properties
{
    /// <summary>
    /// The library's images.
    /// </summary>
    public static class Resources
    {
        public static Bitmap error
        {
            get { return SystemIcons.Error.ToBitmap(); }
        }
    }
}
