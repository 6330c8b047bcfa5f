using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BatteryBar.Solo;
using BatteryBar.Utilities;
using BatteryBar.Utilities.Batteries;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Controls.PopupControl;
using BatteryBar.Utilities.Controls.Themes;
using BatteryBar.Utilities.Licensing;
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
            Form box = null;
            using (Timer timer = new Timer { Interval = 100, Enabled = true })
            {
                timer.Tick += (sender, e) => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "BatteryBar Error"))?.Close();
                typeof(BatteryBarForm).Assembly.GetType("BatteryBar.Solo.Program").GetMethod("currentDomain_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new InvalidOperationException("boom"), false) });
            }
            Assert.NotNull(box);
            Assert.Contains("InvalidOperationException: boom", File.ReadAllText(DebugLog.Filename));
        }

        internal static void WriteHebrew()
        {
            Directory.CreateDirectory("Translations");
            File.WriteAllLines("Translations/he.txt", new[] { "BatteryBar_NoBattery=אין סוללה", "PopupStatus_Battery=סוללה:" });
        }

        [Fact]
        public void ATranslationTurnsTheTextsAndTheirDirectionAndLacksFallBackToEnglish()
        {
            WriteHebrew();
            Setting.Translation = "he";
            BatteryBarForm form = Start();
            Assert.Equal("אין סוללה", Bar(form).Text);
            Assert.Equal(RightToLeft.Yes, Bar(form).RightToLeft);
            Assert.Equal(new[] { "סוללה:", "AC:" }, Field<PopupStatus>(form, "_popupStatus").VisibleItems.Select(item => item.Label));

            Translate.SetActiveTranslation("xx");
            Assert.Equal("No battery", Translate.BatteryBar_NoBattery);
            Assert.False(Translate.GetCurrentTranslation().TextInfo.IsRightToLeft);
        }

    }

    public class BatteryTests : TestBase
    {
        [Fact]
        public void BatteriesAreSummedAndTheTimerFollowsTheFile()
        {
            Batteries("50000 45000 30000 -10000 2", "40000 40000 20000 0 2");
            BatteryUpdateStatus status = Manager.Status;
            Assert.Equal(new[] { 50000L, 85000, -10000 }, new[] { status.Capacity, status.FullCapacity, status.Rate });
            Assert.Equal("58.8%", status.Percent.ToString());
            Assert.Equal(18000.0, status.EstimatedSecondsRemaining);
            Assert.Equal("8:30", Manager.FullLifetime);
            Assert.Equal(new[] { 10.0, 0.0 }, Manager.Batteries.Select(battery => battery.Details.BatteryWear.Percentage));

            File.WriteAllLines(BatteriesFile, new[] { "50000 45000 40000 5000 5", "40000 40000 20000 0 1" });
            bool ticked = false;
            Manager.TimerTick += (sender, e) => ticked = true;
            Manager.TimerEnabled = true;
            for (DateTime until = DateTime.Now.AddSeconds(5); !ticked && DateTime.Now < until;) Pump();
            Manager.TimerEnabled = false;
            Assert.Equal(60000, Manager.Status.Capacity);

            File.WriteAllText(BatteriesFile, "");
            Tick();
            Assert.Equal(BatteryStatusPowerState.Unknown, Manager.Status.SimplePowerState);
            Assert.Equal(0, Manager.Status.Capacity);
        }
    }

    public class BarTests : TestBase
    {
        private static BatteryBarControl StartWith(string battery)
        {
            Batteries(battery);
            return Bar(Start());
        }

        private static void Mouse(Form form, string method, int x, int y, int clicks = 1) => Call(Bar(form), method, new MouseEventArgs(MouseButtons.Left, clicks, x, y, 0));

        [Fact]
        public void TheBarShowsTheTextAndColourOfTheState()
        {
            BatteryBarControl bar = StartWith("50000 50000 25000 -10000 2");
            Assert.Equal(0xFF2EA043, (uint)bar.Image.GetPixel(2, 2).ToArgb());
            string Shown(string battery) => (bar = StartWith(battery)).Text + " " + bar.ThemeState;
            Assert.Equal("2:30 Discharging", Shown("50000 50000 25000 -10000 2"));
            Assert.Equal("50% Discharging", Shown("50000 50000 25000 0 2"));
            Assert.Equal("2:00 Charging", Shown("50000 50000 25000 12500 5"));
            Assert.Equal("100% NoBattery", Shown("50000 50000 50000 0 1"));
            Assert.Equal("No battery NoBattery", Shown(""));
        }

        [Fact]
        public void ADoubleClickOrATickWhileAlternatingTogglesAndTheModeAtExitIsTheNextStart()
        {
            BatteryBarControl bar = StartWith("50000 50000 25000 -10000 2");
            Mouse(bar.FindForm(), "OnMouseDoubleClick", 5, 5, 2);
            Assert.Equal("50%", bar.Text);
            bar.FindForm().Close();
            Setting.Load();
            bar = Bar(Start());
            Assert.Equal("50%", bar.Text);
            Setting.AlternateTimeAndPercent = true;
            Tick();
            Assert.Equal("2:30", bar.Text);
        }

        [Fact]
        public void ADragMovesTheBarAndTheCornerResizesItNoSmallerThanItsText()
        {
            BatteryBarForm form = Start();
            form.Location = new Point(100, 100);
            Size size = form.Size;
            Mouse(form, "OnMouseDown", 10, 10);
            Mouse(form, "OnMouseMove", 30, 20);
            Mouse(form, "OnMouseUp", 30, 20);
            Assert.Equal(new Point(120, 110), form.Location);

            Mouse(form, "OnMouseDown", size.Width - 5, size.Height - 5);
            Mouse(form, "OnMouseMove", size.Width + 45, size.Height + 5);
            Assert.Equal(new Size(size.Width + 50, size.Height + 10), form.Size);
            Mouse(form, "OnMouseMove", 1, 1);
            Assert.Equal(form.MinimumSize, form.Size);
        }

        [Fact]
        public void HoveringShowsTheDetailsOfEachBatteryAndLeavingClosesThem()
        {
            Batteries("50000 40000 30000 -10000 2");
            BatteryBarForm form = Start();
            Popup popup = Field<Popup>(form, "_popup");
            Call(Bar(form), "OnMouseHover", EventArgs.Empty);
            Assert.True(popup.Visible);
            Assert.Equal(new[] { "75%", "30,000 of 40,000 mWh", "-10,000 mW", "3:00 (Discharging)", "4:00", "Disconnected", "20% (designed for 50,000 mWh)" },
                ((PopupStatus)popup.Content).VisibleItems.Select(item => item.Data));
            Call(Bar(form), "OnMouseLeave", EventArgs.Empty);
            Assert.False(popup.Visible);

            Setting.ShowTooltip = false;
            Call(Bar(form), "OnMouseHover", EventArgs.Empty);
            Assert.False(popup.Visible);

            Batteries("50000 40000 30000 -10000 2", "40000 40000 20000 0 2");
            Assert.Equal("#0: 20%  #1: 0%", Field<PopupStatus>(Start(), "_popupStatus").Item7.Data);
        }

   }

    public class MenuTests : TestBase
    {
        private static ToolStripItem Open(Form form, string item)
        {
            Call(form.ContextMenuStrip, "OnOpening", new System.ComponentModel.CancelEventArgs());
            return form.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == item);
        }

        [Fact]
        public void TheMenuHoldsOneExitHoweverOftenItOpensAndExitEnds()
        {
            BatteryBarForm form = Start();
            Open(form, "E&xit");
            Assert.Equal(new[] { "Preferences...", "Themes", "", "E&xit" }, form.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(item => item.Text));
            ContextMenu classic = BatteryBarContextMenu.GetContextMenu();
            Call(classic, "OnPopup", EventArgs.Empty);
            Call(classic, "OnPopup", EventArgs.Empty);
            Assert.Equal(new[] { "Preferences...", "Themes" }, classic.MenuItems.Cast<MenuItem>().Select(item => item.Text));

            Open(form, "E&xit").PerformClick();
            Assert.False(form.Visible);
            // Mono's Application.Exit, unlike Windows', raises no Closed event: the form's cleanup runs as on Windows.
            Call(form, "OnClosed", EventArgs.Empty);
        }

        [Fact]
        public void AChosenThemeRecoloursTheBarAndIsKept()
        {
            string red = Path.Combine(ThemeManager.Folder, "Red.theme");
            File.WriteAllText(red, "Normal.Discharging=FFFF0000");
            Batteries("50000 50000 25000 -10000 2");
            BatteryBarForm form = Start();
            ((ToolStripMenuItem)Open(form, "Themes")).DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "Red").PerformClick();
            Assert.Equal(Color.Red.ToArgb(), Bar(form).Image.GetPixel(2, 2).ToArgb());
            form.Close();
            Setting.Load();
            Assert.Equal(Color.Red.ToArgb(), Bar(Start()).Image.GetPixel(2, 2).ToArgb());
            File.Delete(red);
        }

        [Fact]
        public void PreferencesChangeTheBarOnOkAndNotOnCancel()
        {
            UtilitiesTests.WriteHebrew();
            BatteryBarForm form = Start();
            float size = Bar(form).Font.Size;
            foreach (bool ok in new[] { false, true })
            {
                Open(form, "Preferences...").PerformClick();
                PreferencesForm preferences = Application.OpenForms.OfType<PreferencesForm>().Single();
                Assert.Same(form, preferences.Owner);
                preferences.SelectFont(new Font(FontFamily.GenericSansSerif, 20f));
                preferences.Translation.SelectedItem = "he";
                (ok ? preferences.AcceptButton : preferences.CancelButton).PerformClick();
                Assert.Equal(ok ? 20f : size, Bar(form).Font.Size);
                Assert.Equal(ok ? "אין סוללה" : "No battery", Bar(form).Text);
            }
        }
    }

    public class NoticeTests : TestBase
    {
        private static ThemeState Battery(int remaining, int rate, int flags)
        {
            File.WriteAllText(BatteriesFile, "100000 100000 " + remaining + " " + rate + " " + flags);
            Tick();
            return Bar(Application.OpenForms[0]).ThemeState;
        }

        [Fact]
        public void LowAndCriticalWarnOnceEachAndAgainAfterACharge()
        {
            Batteries("100000 100000 50000 -10000 2");
            Start();
            Assert.Equal(ThemeState.Low, Battery(15000, -10000, 2));
            Assert.Equal(ThemeState.Low, Battery(14000, -10000, 2));
            Assert.Equal(new[] { "Low battery: The battery is at 15%." }, Notices());
            Assert.Equal(ThemeState.Critical, Battery(4000, -10000, 2));
            Assert.Equal(new[] { "Critical battery: The battery is at 4%." }, Notices());
            Assert.Equal(ThemeState.Charging, Battery(4000, 20000, 5));
            Battery(15000, -10000, 2);
            Assert.Equal(new[] { "Low battery: The battery is at 15%." }, Notices());
        }

        [Fact]
        public void AThemeThatCantBeReadShowsTheError()
        {
            File.WriteAllText(Path.Combine(ThemeManager.Folder, "Broken.theme"), "Normal.Text=not a colour");
            Setting.Theme = "Broken";
            Start();
            File.Delete(Path.Combine(ThemeManager.Folder, "Broken.theme"));
            Assert.NotEmpty(Notices());
            Assert.All(Notices(), notice => Assert.StartsWith("Error loading theme: ", notice));
        }

        private string[] StartWithServer(string answer, int requests = 1)
        {
            Dispose();
            Setting.LicenseServer = Setting.UpdateServer = ServerUrl;
            using (Server server = new Server(answer))
            {
                Start();
                for (DateTime until = DateTime.Now.AddSeconds(5); server.Requests < requests && DateTime.Now < until;) Pump();
                Pump(1000);
                Assert.Equal(requests, server.Requests);
            }
            return Notices();
        }

        [Fact]
        public void RefusalsBeforeInvalidaShowTheirNoticeAndNoLicenceTypeAsksNothing()
        {
            Setting.LicenseType = LicenseType.Personal;
            Assert.Equal(new[] { "BatteryBar licence: The licence key is not valid." }, StartWithServer("INVALID_KEY"));
            Assert.Single(StartWithServer("EXPIRED"));
            Assert.Empty(StartWithServer("SUCCESS"));
            Assert.Empty(StartWithServer("INVALIDA"));
            Setting.LicenseServer = "http://127.0.0.1:8755/";
            Start();
            Pump(1000);
            Assert.Empty(Notices());
            Assert.Contains("WebException", File.ReadAllText(DebugLog.Filename));
            Setting.LicenseType = LicenseType.None;
            Assert.Empty(StartWithServer("INVALID_KEY", 0));
        }

        [Fact]
        public void ANewerVersionIsAnnouncedAndTheSameIsNot()
        {
            Setting.Update_AutoUpdateEnabled = true;
            Assert.Equal(new[] { "Update available: BatteryBar 9.1 is available." }, StartWithServer("9.1"));
            Assert.Empty(StartWithServer("1.0.0.0"));
        }
    }
}
