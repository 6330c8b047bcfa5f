using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BatteryBar.Utilities.Settings;

namespace BatteryBar.Utilities.Controls.Themes
{
    /// <summary>
    /// The state of the battery that the bar's colour shows.
    /// </summary>
    public enum ThemeState
    {
        NoBattery,
        Charging,
        Discharging,
        Low,
        Critical
    }

    /// <summary>
    /// How the bar is drawn; each theme colour is kept per display state.
    /// </summary>
    public enum DisplayState
    {
        Normal
    }

    /// <summary>
    /// A theme file: key=value lines of "DisplayState.Name" and an AARRGGBB colour, Name being a ThemeState,
    /// Background or Text.
    /// </summary>
    public class ThemeInfo
    {
        public ThemeInfo(string themeFilename)
        {
            ThemeFilename = themeFilename;
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(ThemeFilename); }
        }

        public string ThemeFilename { get; private set; }
    }

    public class ThemeChangedEventArgs : EventArgs
    {
        public ThemeChangedEventArgs(ThemeInfo themeInfo)
        {
            ThemeInfo = themeInfo;
        }

        public ThemeInfo ThemeInfo { get; private set; }
    }

    /// <summary>
    /// The theme files (*.theme) in the Themes folder beside the program.
    /// </summary>
    public static class ThemeManager
    {
        public static string Folder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes"); }
        }

        public static List<ThemeInfo> Themes
        {
            get { return Directory.GetFiles(Folder, "*.theme").OrderBy(f => f).Select(f => new ThemeInfo(f)).ToList(); }
        }

        /// <summary>
        /// The theme that the settings name, else Default; setting it saves its name.
        /// </summary>
        public static ThemeInfo CurrentTheme
        {
            get { return Themes.FirstOrDefault(theme => theme.Name == Setting.Theme) ?? new ThemeInfo(Path.Combine(Folder, "Default.theme")); }
            set { Setting.Theme = value.Name; }
        }
    }
}
