using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BatteryBar.Solo;
using BatteryBar.Utilities;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Localization;
using BatteryBar.Utilities.Settings;
using Xunit;

namespace BatteryBar.Tests
{
    public class UtilitiesTests : TestBase
    {
        [Fact]
        public void AnUnhandledExceptionShowsTheDialogAndIsLogged()
        {
            string caption = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text.StartsWith("BatteryBar"));
                caption = box?.Text;
                box?.Close();
            };
            timer.Start();
            typeof(BatteryBarForm).Assembly.GetType("BatteryBar.Solo.Program").GetMethod("currentDomain_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new InvalidOperationException("boom"), false) });
            timer.Dispose();

            Assert.Equal("BatteryBar Error", caption);
            Assert.Contains("InvalidOperationException: boom", File.ReadAllText(DebugLog.Filename));
        }

        [Fact]
        public void SettingsWrittenAreReadBackAndMissingOnesDefault()
        {
            Assert.True(Setting.ShowTooltip);
            Assert.Equal(20, Setting.LowBatteryLevel);
            Setting.ShowTooltip = false;
            Setting.Font = new Font(FontFamily.GenericSansSerif, 14f);

            Setting.Load();

            Assert.False(Setting.ShowTooltip);
            Assert.Equal(14f, Setting.Font.Size);
            Assert.Equal(20, Setting.LowBatteryLevel);
        }

        [Fact]
        public void AChosenTranslationTurnsTheTextsAndDirection()
        {
            WriteHebrew();
            Setting.Translation = "he";

            BatteryBarForm form = Start();

            Assert.Equal("אין סוללה", Bar(form).Text);
            Assert.Equal(RightToLeft.Yes, Bar(form).RightToLeft);
            PopupStatus popup = Field<PopupStatus>(form, "_popupStatus");
            Assert.Equal("סוללה:", popup.Item1.Label);
            Assert.Equal("AC:", popup.Item2.Label);

            Translate.SetActiveTranslation("xx");
            Assert.Equal("No battery", Translate.BatteryBar_NoBattery);
            Assert.False(Translate.GetCurrentTranslation().TextInfo.IsRightToLeft);
        }

        internal static void WriteHebrew()
        {
            Directory.CreateDirectory("Translations");
            File.WriteAllLines("Translations/he.txt", new[] { "BatteryBar_NoBattery=אין סוללה", "PopupStatus_Battery=סוללה:" });
            Translate.LoadTranslations();
        }

        [Fact]
        public void PercentAndTimeAreWrittenShort()
        {
            Assert.Equal("100%", new Percent(100.0).ToString());
            Assert.Equal("88.9%", new Percent(88.8888).ToString());
            Assert.Equal("50%", new Percent(20.0) { Maximum = 40.0 }.ToString());
            Assert.Equal("2:05", TimeToString.SecondsToString(7500));
            Assert.Equal("", TimeToString.SecondsToString(0));
        }
    }
}
