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
        private const string English = "English";

        internal readonly CheckBox ShowTooltip = new CheckBox { Text = "Show battery details on hover", Checked = Setting.ShowTooltip, AutoSize = true };
        internal readonly CheckBox AlternateTimeAndPercent = new CheckBox { Text = "Alternate time and percent", Checked = Setting.AlternateTimeAndPercent, AutoSize = true };
        internal readonly CheckBox AutoUpdate = new CheckBox { Text = "Check for updates at start", Checked = Setting.Update_AutoUpdateEnabled, AutoSize = true };
        internal readonly ComboBox Translation = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly Button FontButton = new Button { AutoSize = true };
        internal readonly NumericUpDown LowLevel = new NumericUpDown { Value = Setting.LowBatteryLevel };
        internal readonly NumericUpDown CriticalLevel = new NumericUpDown { Value = Setting.CriticalBatteryLevel };
        internal readonly Button OK = new Button { Text = "OK" };
        internal Font SelectedFont;

        public PreferencesForm()
        {
            Text = "Preferences";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            SelectFont(Setting.Font);
            FontButton.Click += (sender, e) =>
            {
                using (FontDialog dialog = new FontDialog { Font = SelectedFont })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        SelectFont(dialog.Font);
                    }
                }
            };
            Translation.Items.Add(English);
            Translation.Items.AddRange(Translate.Translations.ToArray());
            Translation.SelectedItem = Setting.Translation == "" ? English : Setting.Translation;
            OK.Click += (sender, e) => Save();
            Button cancel = new Button { Text = "Cancel" };
            cancel.Click += (sender, e) => Close();
            AcceptButton = OK;
            CancelButton = cancel;

            FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { ShowTooltip, AlternateTimeAndPercent, AutoUpdate, new Label { Text = "Language:" }, Translation,
                new Label { Text = "Font:" }, FontButton, new Label { Text = "Low battery level (%):", AutoSize = true }, LowLevel,
                new Label { Text = "Critical battery level (%):", AutoSize = true }, CriticalLevel, OK, cancel });
            Controls.Add(panel);
        }

        internal void SelectFont(Font font)
        {
            SelectedFont = font;
            FontButton.Text = font.Name + ", " + font.SizeInPoints + "pt";
        }

        private void Save()
        {
            Setting.ShowTooltip = ShowTooltip.Checked;
            Setting.AlternateTimeAndPercent = AlternateTimeAndPercent.Checked;
            Setting.Update_AutoUpdateEnabled = AutoUpdate.Checked;
            Setting.Translation = (string)Translation.SelectedItem == English ? "" : (string)Translation.SelectedItem;
            Setting.Font = SelectedFont;
            Setting.LowBatteryLevel = (int)LowLevel.Value;
            Setting.CriticalBatteryLevel = (int)CriticalLevel.Value;
            Close();
        }
    }
}
