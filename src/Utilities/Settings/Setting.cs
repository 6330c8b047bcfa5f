using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BatteryBar.Utilities.Licensing;

namespace BatteryBar.Utilities.Settings
{
    /// <summary>
    /// The user's settings: key=value lines in settings.ini beside the debug log. A setter writes the file at once.
    /// </summary>
    public static class Setting
    {
        private static Dictionary<string, string> _values;

        static Setting()
        {
            Load();
        }

        public static string Filename => Path.Combine(DebugLog.Folder, "settings.ini");

        /// <summary>
        /// The bar's form, which shows the notices of background work. Not saved.
        /// </summary>
        public static Form BatteryBar { get; set; }

        public static bool ShowTooltip { get => Get(true); set => Set(value); }
        public static bool AlternateTimeAndPercent { get => Get(false); set => Set(value); }
        public static bool Update_AutoUpdateEnabled { get => Get(true); set => Set(value); }
        public static bool ShowTimeRemainingOnStartup { get => Get(true); set => Set(value); }
        public static string Translation { get => Get(""); set => Set(value); }
        public static Font Font { get => Get(SystemFonts.DefaultFont); set => Set(value); }
        public static string Theme { get => Get(""); set => Set(value); }
        public static int LowBatteryLevel { get => Get(20); set => Set(value); }
        public static int CriticalBatteryLevel { get => Get(5); set => Set(value); }
        public static LicenseType LicenseType { get => Get(LicenseType.None); set => Set(value); }
        public static string LicenseKey { get => Get(""); set => Set(value); }
        public static string LicenseServer { get => Get("http://127.0.0.1:8753/license"); set => Set(value); }
        public static string UpdateServer { get => Get("http://127.0.0.1:8753/version"); set => Set(value); }

        public static void Load()
        {
            _values = File.Exists(Filename) ? KeyValueFile.Read(Filename) : new Dictionary<string, string>();
        }

        private static T Get<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            string value;
            return _values.TryGetValue(key, out value) ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value) : defaultValue;
        }

        private static void Set(object value, [CallerMemberName] string key = null)
        {
            _values[key] = TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
            Directory.CreateDirectory(DebugLog.Folder);
            File.WriteAllLines(Filename, _values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
