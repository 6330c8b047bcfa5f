using System.Drawing;

namespace BatteryBar.Utilities.Properties
{
    public static class Resources
    {
        public static Bitmap error => SystemIcons.Error.ToBitmap();
    }
}
