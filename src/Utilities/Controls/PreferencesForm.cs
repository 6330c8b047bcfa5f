/*
 * Dialog whose controls take their starting values from Setting when the form is constructed. OK
 * writes every value back and closes; Cancel only closes. A font picked in the FontDialog is held
 * in _selectedFont until it is saved. The language list has English first and then the known
 * translations, and choosing English saves an empty string.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BatteryBar.Utilities.Localization;
using BatteryBar.Utilities.Settings;

namespace BatteryBar.Utilities.Controls
{
    /// <summary>
    /// Edits the settings that the program reads; OK saves them, Cancel leaves them as they were.
    /// </summary>
    internal class PreferencesForm : Form
    {
        /// <summary>
        /// Field initializers run when the form is built, so an open form shows the settings as
        /// they were at that moment.
        /// </summary>
        private readonly CheckBox _showTooltip = new CheckBox { Text = "Show battery details on hover", Checked = Setting.ShowTooltip, AutoSize = true };
        private readonly CheckBox _alternate = new CheckBox { Text = "Alternate time and percent", Checked = Setting.AlternateTimeAndPercent, AutoSize = true };
        private readonly CheckBox _autoUpdate = new CheckBox { Text = "Check for updates at start", Checked = Setting.Update_AutoUpdateEnabled, AutoSize = true };
        private readonly Button _font = new Button { AutoSize = true };
        /// <summary>
        /// NumericUpDown defaults to a 0–100 range, and a stored level outside it makes setting
        /// Value throw while the form is built.
        /// </summary>
        private readonly NumericUpDown _low = new NumericUpDown { Value = Setting.LowBatteryLevel };
        private readonly NumericUpDown _critical = new NumericUpDown { Value = Setting.CriticalBatteryLevel };
        private Font _selectedFont;
        /// <summary>
        /// English is fixed at index 0, and the translations are appended after it in the
        /// constructor.
        /// </summary>
        internal readonly ComboBox Translation = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Items = { "English" } };

        public PreferencesForm()
        {
            Text = "Preferences";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AutoSize = true;
            SelectFont(Setting.Font);
            _font.Click += (sender, e) =>
            {
                // The dialog starts from the font picked last, not the saved one, so repeated
                // picks build on each other.
                using (FontDialog dialog = new FontDialog { Font = _selectedFont })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) SelectFont(dialog.Font);
                }
            };
            Translation.Items.AddRange(Translate.Translations.ToArray());
            // IndexOf gives −1 when the saved name is not listed, including the empty string saved
            // for English, and Max turns that into 0.
            Translation.SelectedIndex = System.Math.Max(0, Translation.Items.IndexOf(Setting.Translation));
            Button ok = new Button { Text = "OK" }, cancel = new Button { Text = "Cancel" };
            ok.Click += (sender, e) => Save();
            cancel.Click += (sender, e) => Close();
            // Enter acts as OK and Escape as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            panel.Controls.AddRange(new Control[] { _showTooltip, _alternate, _autoUpdate, new Label { Text = "Language:" }, Translation, new Label { Text = "Font:" }, _font,
                new Label { Text = "Low level (%):" }, _low, new Label { Text = "Critical level (%):" }, _critical, ok, cancel });
            Controls.Add(panel);
        }

        internal void SelectFont(Font font)
        {
            _selectedFont = font;
            // Example: a 9-point font named X shows as "X, 9pt".
            _font.Text = font.Name + ", " + font.SizeInPoints + "pt";
        }

        private void Save()
        {
            Setting.ShowTooltip = _showTooltip.Checked;
            Setting.AlternateTimeAndPercent = _alternate.Checked;
            Setting.Update_AutoUpdateEnabled = _autoUpdate.Checked;
            // Index 0 is saved as an empty string instead of "English", so English means no
            // translation.
            Setting.Translation = Translation.SelectedIndex > 0 ? (string)Translation.SelectedItem : "";
            Setting.Font = _selectedFont;
            // The decimal is cast to int; with the default of zero decimal places the value is
            // already whole.
            Setting.LowBatteryLevel = (int)_low.Value;
            Setting.CriticalBatteryLevel = (int)_critical.Value;
            Close();
        }
    }
}
