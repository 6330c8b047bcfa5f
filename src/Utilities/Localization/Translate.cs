using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace BatteryBar.Utilities.Localization
{
    /// <summary>
    /// The program's texts, from the active translation (Translations/CULTURE.txt beside the program), else English.
    /// </summary>
    public static class Translate
    {
        private static readonly CultureInfo _english = new CultureInfo("en");
        private static Dictionary<string, Dictionary<string, string>> _translations;
        private static Dictionary<string, string> _active = new Dictionary<string, string>();
        private static CultureInfo _culture = _english;

        static Translate()
        {
            LoadTranslations();
        }

        public static IEnumerable<string> Translations => _translations.Keys;

        public static void LoadTranslations()
        {
            _translations = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Translations");
            if (Directory.Exists(folder))
            {
                foreach (string filename in Directory.GetFiles(folder, "*.txt"))
                {
                    _translations[Path.GetFileNameWithoutExtension(filename)] = KeyValueFile.Read(filename);
                }
            }
        }

        /// <summary>
        /// Makes the named translation active; an empty or unknown name makes English active.
        /// </summary>
        public static void SetActiveTranslation(string name)
        {
            Dictionary<string, string> strings;
            if (!String.IsNullOrEmpty(name) && _translations.TryGetValue(name, out strings))
            {
                _active = strings;
                _culture = new CultureInfo(name);
            }
            else
            {
                _active = new Dictionary<string, string>();
                _culture = _english;
            }
        }

        public static CultureInfo GetCurrentTranslation() => _culture;

        private static string Get(string english, [CallerMemberName] string key = null)
        {
            string value;
            return _active.TryGetValue(key, out value) ? value : english;
        }

        public static string UnhandledException => Get("An unexpected error occurred. See the debug log: {0}");
        public static string MessageBox_Error => Get("Error");
        public static string Settings_LoadError => Get("The settings could not be loaded.");
        public static string Themes_ErrorLoadingTheme => Get("Error loading theme");
        public static string BatteryBar_NoBattery => Get("No battery");
        public static string BatteryBar_OnAC => Get("On AC");
        public static string PopupStatus_Title => Get("BatteryBar {0}.{1} (build {2})");
        public static string PopupStatus_Percent => Get("Percent:");
        public static string PopupStatus_Capacity => Get("Capacity:");
        public static string PopupStatus_CapacityData => Get("{0} of {1} mWh");
        public static string PopupStatus_DischargeRate => Get("Discharge rate:");
        public static string PopupStatus_ChargeRate => Get("Charge rate:");
        public static string PopupStatus_Battery => Get("Battery:");
        public static string PopupStatus_FullLifetime => Get("Full lifetime:");
        public static string PopupStatus_AC => Get("AC:");
        public static string PopupStatus_BatteryWear => Get("Battery wear:");
        public static string PopupStatus_BatteryWearData => Get("{0} (designed for {1} mWh)");
        public static string PopupStatus_Charged => Get("Charged");
        public static string PopupStatus_Charging => Get("Charging");
        public static string PopupStatus_Discharging => Get("Discharging");
        public static string PopupStatus_Calculating => Get("Calculating...");
        public static string PopupStatus_Connected => Get("Connected");
        public static string PopupStatus_Disconnected => Get("Disconnected");
        public static string BatteryWarning_Low => Get("Low battery");
        public static string BatteryWarning_Text => Get("The battery is at {0}.");
        public static string BatteryWarning_Critical => Get("Critical battery");
        public static string License_Title => Get("BatteryBar licence");
        public static string License_InvalidKey => Get("The licence key is not valid.");
        public static string License_Expired => Get("The licence has expired.");
        public static string License_MachineLimit => Get("The licence is in use on too many computers.");
        public static string Update_Title => Get("Update available");
        public static string Update_Available => Get("BatteryBar {0} is available.");
    }
}
