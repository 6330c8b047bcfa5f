/*
 * Builds either a classic ContextMenu or a ContextMenuStrip with the same entries. The items are
 * filled in the Popup or Opening handler, so the theme list reflects the Themes folder and the
 * saved theme each time the menu opens. Both menus route to ShowPreferences and ChangeTheme, which
 * raise static events for the host. ParentWindowHandle has to name a WinForms control for the
 * preferences form to get an owner.
 */
using System;
using System.Windows.Forms;
using BatteryBar.Utilities.Controls.Themes;

namespace BatteryBar.Utilities.Controls
{
    /// <summary>
    /// The bar's right-click menu: Preferences and Themes, rebuilt each time it opens.
    /// </summary>
    public static class BatteryBarContextMenu
    {
        public static IntPtr ParentWindowHandle { get; set; }

        public static event FormClosedEventHandler PreferencesFormClosed;
        public static event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        public static ContextMenu GetContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            menu.Popup += (sender, e) =>
            {
                // Clearing first stops repeated openings from appending a second copy of every
                // item.
                menu.MenuItems.Clear();
                menu.MenuItems.Add("Preferences...", (s, a) => ShowPreferences());
                MenuItem themes = menu.MenuItems.Add("Themes");
                // Read once per opening, because each read of CurrentTheme rescans the folder.
                string current = ThemeManager.CurrentTheme.Name;
                foreach (ThemeInfo theme in ThemeManager.Themes)
                {
                    // Each click handler captures its own theme instead of sharing the loop
                    // variable.
                    ThemeInfo chosen = theme;
                    // The check mark is matched by name, which is how the current theme is stored
                    // in the settings.
                    themes.MenuItems.Add(new MenuItem(theme.Name, (s, a) => ChangeTheme(chosen)) { Checked = theme.Name == current });
                }
            };
            return menu;
        }

        public static ContextMenuStrip GetContextMenuStrip()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Opening += (sender, e) =>
            {
                menu.Items.Clear();
                menu.Items.Add("Preferences...", null, (s, a) => ShowPreferences());
                ToolStripMenuItem themes = new ToolStripMenuItem("Themes");
                string current = ThemeManager.CurrentTheme.Name;
                foreach (ThemeInfo theme in ThemeManager.Themes)
                {
                    ThemeInfo chosen = theme;
                    // As in the classic menu, each item gets its own captured theme and a check
                    // mark matched by name.
                    themes.DropDownItems.Add(new ToolStripMenuItem(theme.Name, null, (s, a) => ChangeTheme(chosen)) { Checked = theme.Name == current });
                }
                menu.Items.Add(themes);
            };
            return menu;
        }

        private static void ShowPreferences()
        {
            // Opens a new form on each click, so several preferences forms can be open at once.
            PreferencesForm form = new PreferencesForm();
            form.FormClosed += (sender, e) => PreferencesFormClosed?.Invoke(sender, e);
            // Control.FromHandle yields null when the handle is not a control of this process, and
            // the form then has no owner.
            form.Show(Control.FromHandle(ParentWindowHandle));
        }

        private static void ChangeTheme(ThemeInfo theme)
        {
            // The choice is saved before the event fires, so handlers that read CurrentTheme
            // already see the new theme; the sender is null.
            ThemeManager.CurrentTheme = theme;
            ThemeChanged?.Invoke(null, new ThemeChangedEventArgs(theme));
        }
    }
}
