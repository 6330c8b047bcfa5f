/*
 * Lists the *.theme files in the Themes folder beside the program and tracks the current theme by
 * name in Setting.Theme. Themes rescans the folder on every access and sorts by full path, so
 * files added while the program runs show up the next time it is read. CurrentTheme falls back to
 * a Default.theme path without checking that the file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BatteryBar.Utilities.Settings;

namespace BatteryBar.Utilities.Controls.Themes
{
    public enum ThemeState
    {
        NoBattery,
        Charging,
        Discharging,
        Low,
        Critical
    }

    public enum DisplayState
    {
        Normal
    }

    /// <summary>
    /// A theme file: lines "DisplayState.Name=AARRGGBB", Name a ThemeState, Background or Text.
    /// </summary>
    public class ThemeInfo
    {
        public ThemeInfo(string themeFilename)
        {
            ThemeFilename = themeFilename;
        }

        /// <summary>
        /// The file name without its extension serves as the key saved in settings, so
        /// Default.theme becomes "Default".
        /// </summary>
        public string Name => Path.GetFileNameWithoutExtension(ThemeFilename);

        public string ThemeFilename { get; }
    }

    public class ThemeChangedEventArgs : EventArgs
    {
        public ThemeChangedEventArgs(ThemeInfo themeInfo)
        {
            ThemeInfo = themeInfo;
        }

        public ThemeInfo ThemeInfo { get; }
    }

    public static class ThemeManager
    {
        public static string Folder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes");

        /// <summary>
        /// Directory.GetFiles throws DirectoryNotFoundException when the Themes folder does not
        /// exist.
        /// </summary>
        public static List<ThemeInfo> Themes => Directory.GetFiles(Folder, "*.theme").OrderBy(f => f).Select(f => new ThemeInfo(f)).ToList();

        /// <summary>
        /// The theme that the settings name, else Default; setting it saves its name.
        /// </summary>
        public static ThemeInfo CurrentTheme
        {
            // Matching is an exact, case-sensitive comparison of names.
            get => Themes.FirstOrDefault(theme => theme.Name == Setting.Theme) ?? new ThemeInfo(Path.Combine(Folder, "Default.theme"));
            // Only the name is saved; the getter finds the file again by that name.
            set => Setting.Theme = value.Name;
        }
    }
}
