/*
 * Runs a small always-on-top window that shows battery charge through a themed control and
 * repaints it by pushing the control's image to the base form with SetBitmap. BatteryManager
 * events drive UpdateBatteryBar, which sets the theme colour, the label text and the hover popup's
 * rows. The label shows either a time estimate or a percent, and both a double-click and the timer
 * tick flip that choice. Mouse handlers share the IsMouseDown, IsResizing and MouseDownPosition
 * state to move the window, or to resize it from the bottom-right grip. OnLoad subscribes to the
 * menu and battery events and OnClosed unsubscribes them again.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using BatteryBar.Utilities;
using BatteryBar.Utilities.Batteries;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Controls.PopupControl;
using BatteryBar.Utilities.Controls.Themes;
using BatteryBar.Utilities.Localization;
using BatteryBar.Utilities.Settings;
using BatteryBar.Utilities.Properties;
using BatteryBar.Utilities.Win32;
using BatteryBar.Utilities.Licensing;
using BatteryBar.Utilities.Update;

namespace BatteryBar.Solo
{
    internal class BatteryBarForm : PerPixelAlphaForm
    {
        private System.ComponentModel.IContainer components;
        private BatteryBarControl themedButton;
        private BatteryManager _battery;

        /// <summary>
        /// Selects time-remaining text over percent text; the constructor overwrites it from
        /// Setting.ShowTimeRemainingOnStartup, and OnClosed writes it back there.
        /// </summary>
        private bool _showTimeRemaining = true;

        /// <summary>
        /// Instantiates a new instance of the BatteryBarForm class.
        /// </summary>
        public BatteryBarForm()
        {
            // Order matters here: InitializeComponent must run before Refresh, because Refresh
            // reads themedButton.Image. _popupStatus must exist before LoadSettings, because
            // SetTooltipTitle writes its Title. Any exception logs, shows the load-error message
            // and exits the application.
            try
            {
                LicenseManager.PlimusLicenseValidationReceived += LicenseManager_PlimusLicenseValidationReceived;
                Setting.BatteryBar = this;

                if (Setting.LicenseType != LicenseType.None)
                {
                    SystemInfoInit.Init();
                }

                _battery = BatteryManager.GetInstance();
                Text = "";

                InitializeComponent();
                Refresh();

                _batteryWarning = new BatteryWarning();
            
                _popupStatus = new PopupStatus();
                _popup = new Popup(_popupStatus)
                {
                    AutoClose = false,
                    FocusOnOpen = false,
                    AnimationDuration = 250,
                    ShowingAnimation = PopupAnimations.None,
                    HidingAnimation = PopupAnimations.None
                };

                themedButton.MouseEnter += themedButton_MouseEnter;
                themedButton.MouseHover += themedButton_MouseHover;
                themedButton.MouseLeave += themedButton_MouseLeave;
                themedButton.MouseClick += themedButton_MouseClick;
                // MouseDoubleClick shares the click handler, which acts only when Clicks is 2.
                themedButton.MouseDoubleClick += themedButton_MouseClick;
                themedButton.MouseDown += themedButton_MouseDown;
                themedButton.MouseUp += themedButton_MouseUp;
                themedButton.MouseMove += themedButton_MouseMove;

                LoadSettings();

                _showTimeRemaining = Setting.ShowTimeRemainingOnStartup;

                Translate.SetActiveTranslation(Setting.Translation);
            }
            catch (Exception ex)
            {
                DebugLog.LogException(ex);
                BatteryBar.Utilities.Controls.MessageBox.Show(Translate.Settings_LoadError, Translate.MessageBox_Error);
                Application.Exit();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.themedButton = new BatteryBarControl();
            this.SuspendLayout();
            // 
            // themedButton
            // 
            this.themedButton.Dock = DockStyle.Fill;
            this.themedButton.Location = new System.Drawing.Point(0, 0);
            this.themedButton.Name = "themedButton";
            this.themedButton.Size = new System.Drawing.Size(99, 36);
            this.themedButton.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(99, 36);
            this.Controls.Add(this.themedButton);
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.Text = "BatteryBar";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion

        protected bool IsMouseDown { get; set; }
        protected bool IsMouseHovering { get; set; }
        protected bool IsResizing { get; set; }
        /// <summary>
        /// Hit area for starting a resize: the 15 by 15 pixel square in the control's bottom-right
        /// corner, taken in control coordinates.
        /// </summary>
        protected Rectangle SizeGripRectangle
        {
            get
            {
                return new Rectangle(themedButton.Width-15, themedButton.Height-15, 15, 15);
            }
        }
        protected Point MouseDownPosition { get; set; }
        protected Point MouseDownPositionFromEdge { get; set; }

        private VisualStyleRenderer sizeGripRenderer;  

        /// <summary>
        /// Hides the Refresh method from the Form class and redraws the window bitmap.
        /// </summary>
        private new void Refresh()
        {
            // Draws the grip straight onto the control's current image while the mouse hovers,
            // then hands that bitmap to SetBitmap, which updates what the window shows.
            Bitmap currentBitmap = themedButton.Image;
            Graphics gfx = Graphics.FromImage(currentBitmap);

            if (IsMouseHovering)
            {
                DrawSizeGripper(gfx);
            }

            gfx.Save();
            gfx.Dispose();

            SetBitmap(currentBitmap);
        }

        private void DrawSizeGripper(Graphics gfx)
        {
            // Renders a 16 by 16 grip into a scratch bitmap first, so the visual-style and plain
            // paths produce the same image size before it is copied.
            using (Bitmap bmp = new Bitmap(16, 16))
            {
                using (Graphics gripGfx = Graphics.FromImage(bmp))
                {
                    if (Application.RenderWithVisualStyles)
                    {
                        // The renderer is created on first use and cached for later repaints.
                        if (sizeGripRenderer == null)
                        {
                            sizeGripRenderer =
                                new VisualStyleRenderer(VisualStyleElement.Status.Gripper.Normal);
                        }
                        sizeGripRenderer.DrawBackground(gripGfx, new Rectangle(0, 0, 16, 16));
                    }
                    else
                    {
                        // Fallback when visual styles are off, using the plain ControlPaint grip
                        // in black.
                        ControlPaint.DrawSizeGrip(gripGfx, Color.Black, 0, 0, 16, 16);
                    }
                }

                GraphicsState state = gfx.Save();

                // Clears any transform on the target so the grip lands at fixed pixel offsets, and
                // the saved state is restored afterwards.
                gfx.ResetTransform();

                // Inset 3 pixels from the bottom-right corner; for a 99 by 36 control the grip is
                // drawn at (80, 17).
                gfx.DrawImage(bmp, themedButton.Width-16-3, themedButton.Height-16-3, 16, 16);

                gfx.Restore(state);
            }
        }

        void themedButton_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.Clicks == 2)
            {
                // Only a left double-click inside the client area flips between time and percent,
                // and then redraws at once from the current status.
                if (ClientRectangle.Contains(e.Location))
                {
                    _showTimeRemaining = !_showTimeRemaining;
                    UpdateBatteryBar(_battery.Status);
                }
            }
        }

        /// <summary>
        /// Updates the battery bar control properties.
        /// </summary>
        /// <param name="status">The BatteryUpdateStatus object containing the current charging status.</param>
        private void UpdateBatteryBar(BatteryUpdateStatus status)
        {
            // Skips all work once the form is being disposed, so late battery events don't touch
            // released controls.
            if (Disposing)
            {
                return;
            }

            try
            {
                // Mirrors the layout when the active translation's culture reads right to left.
                if (Translate.GetCurrentTranslation().TextInfo.IsRightToLeft)
                {
                    RightToLeft = RightToLeft.Yes;
                }
                else
                {
                    RightToLeft = RightToLeft.No;
                }

                UpdateBatteryBarColor(status);
                UpdateBatteryBarText(status);
                UpdateTooltipText(status);
            }
            catch (Exception ex)
            {
                themedButton.Text = Translate.MessageBox_Error;
                DebugLog.LogException(ex);
            }

            Refresh();
        }

        private void UpdateBatteryBarText(BatteryUpdateStatus status)
        {
            // The percent always goes to the control for its fill level; only the caption text
            // depends on the mode.
            themedButton.Percent = status.Percent;

            if (_showTimeRemaining)
            {
                // Discharging shows the remaining-time string, and falls back to the percent when
                // SecondsToString returns null or empty.
                if (status.SimplePowerState == BatteryStatusPowerState.Discharging)
                {
                    string text = TimeToString.SecondsToString((int)status.EstimatedSecondsRemaining);
                    themedButton.Text = String.IsNullOrEmpty(text) ? status.Percent.ToString() : text;
                }
                else if (status.Capacity == 0 && status.SimplePowerState == BatteryStatusPowerState.Unknown)
                {
                    // Zero capacity together with an unknown state is treated as no battery
                    // installed.
                    themedButton.Text = Translate.BatteryBar_NoBattery;
                }
                else if (status.SimplePowerState == BatteryStatusPowerState.Charging)
                {
                    string text = TimeToString.SecondsToString((int)status.EstimatedSecondsRemaining);

                    if (String.IsNullOrEmpty(text))
                    {
                        // When charging without a usable estimate, the percent is shown, or the
                        // on-AC text when the percent is zero.
                        text = status.Percent > 0.0 ? status.Percent.ToString() : Translate.BatteryBar_OnAC;
                    }

                    themedButton.Text = text;
                }
                else
                {
                    // Covers every other state, including Charged: the percent when positive,
                    // otherwise the on-AC text.
                    if (status.Percent > 0.0)
                    {
                        themedButton.Text = status.Percent.ToString();
                    }
                    else
                    {
                        themedButton.Text = Translate.BatteryBar_OnAC;
                    }
                }
            }
            else
            {
                // In percent mode the caption is always the percent, whatever the power state.
                themedButton.Text = status.Percent.ToString();
            }
        }

        private BatteryWarning _batteryWarning;
        private PopupStatus _popupStatus;
        private Popup _popup;

        private void UpdateBatteryBarColor(BatteryUpdateStatus status)
        {
            // Maps the simplified power state to a theme state. Charged and any unlisted state
            // both use the NoBattery look.
            switch (status.SimplePowerState)
            {
                case BatteryStatusPowerState.Charged:
                    themedButton.ThemeState = ThemeState.NoBattery;
                    break;
                case BatteryStatusPowerState.Charging:
                    themedButton.ThemeState = ThemeState.Charging;
                    break;
                case BatteryStatusPowerState.Discharging:
                    // Critical is tested before low, so a level that meets both thresholds shows
                    // as Critical.
                    if (_batteryWarning.IsCriticalBattery(_battery.Status))
                    {
                        themedButton.ThemeState = ThemeState.Critical;
                    }
                    else if (_batteryWarning.IsLowBattery(_battery.Status))
                    {
                        themedButton.ThemeState = ThemeState.Low;
                    }
                    else
                    {
                        themedButton.ThemeState = ThemeState.Discharging;
                    }
                    break;
                default:
                    themedButton.ThemeState = ThemeState.NoBattery;
                    break;
            }
        }

        private void UpdateTooltipText(BatteryUpdateStatus status)
        {
            // With at least one battery the popup fills seven labelled rows; with none it shows
            // only battery and AC rows.
            if (_battery.Batteries.Count > 0)
            {
                _popupStatus.BatteriesInstalled = true;

                _popupStatus.Item1.Label = Translate.PopupStatus_Percent;
                _popupStatus.Item2.Label = Translate.PopupStatus_Capacity;
                // A negative rate is labelled as discharge, and zero or positive as charge.
                _popupStatus.Item3.Label = status.Rate < 0 ? Translate.PopupStatus_DischargeRate : Translate.PopupStatus_ChargeRate;
                _popupStatus.Item4.Label = Translate.PopupStatus_Battery;
                _popupStatus.Item5.Label = Translate.PopupStatus_FullLifetime;
                _popupStatus.Item6.Label = Translate.PopupStatus_AC;
                _popupStatus.Item7.Label = Translate.PopupStatus_BatteryWear;

                _popupStatus.Item1.Data = status.Percent.ToString();
                _popupStatus.Item2.Data = String.Format(Translate.PopupStatus_CapacityData, status.Capacity.ToString("N0"), status.FullCapacity.ToString("N0"));
                _popupStatus.Item3.Data = status.Rate.ToString("N0") + " mW";
                switch (status.SimplePowerState)
                {
                    case BatteryStatusPowerState.Charged:
                        _popupStatus.Item4.Data = Translate.PopupStatus_Charged;
                        break;
                    case BatteryStatusPowerState.Charging:
                        // Prefixes the state with a time estimate only when the estimate truncates
                        // to a positive whole number of seconds.
                        if ((int)status.EstimatedSecondsRemaining > 0)
                        {
                            _popupStatus.Item4.Data = String.Format("{0} ({1})", TimeToString.SecondsToString((int)status.EstimatedSecondsRemaining), Translate.PopupStatus_Charging);
                        }
                        else
                        {
                            _popupStatus.Item4.Data = Translate.PopupStatus_Charging;
                        }
                        break;
                    case BatteryStatusPowerState.Discharging:
                        if ((int)status.EstimatedSecondsRemaining > 0)
                        {
                            _popupStatus.Item4.Data = String.Format("{0} ({1})", TimeToString.SecondsToString((int)status.EstimatedSecondsRemaining), Translate.PopupStatus_Discharging);
                        }
                        else
                        {
                            _popupStatus.Item4.Data = Translate.PopupStatus_Discharging;
                        }
                        break;
                    default:
                        _popupStatus.Item4.Data = Translate.BatteryBar_NoBattery;
                        break;
                }
                _popupStatus.Item5.Data = String.IsNullOrEmpty(_battery.FullLifetime) ? Translate.PopupStatus_Calculating : _battery.FullLifetime;
                // AC is reported as connected only when the AC_ONLINE flag is set in the raw
                // power-state bits.
                _popupStatus.Item6.Data = (status.PowerState & PowerState.AC_ONLINE) == PowerState.AC_ONLINE ? Translate.PopupStatus_Connected : Translate.PopupStatus_Disconnected;

                System.Text.StringBuilder batteryWears = new System.Text.StringBuilder(15);
                // Builds one wear entry per battery. With two batteries the text reads "#0: a  #1:
                // b", with a two-space gap and no trailing separator.
                for (int i = 0; i < _battery.Batteries.Count; ++i)
                {
                    // Percent is capped at a maximum of 100 before the wear percentage is
                    // assigned.
                    Percent percent = new Percent(0.0);
                    percent.Maximum = 100.0;
                    BatteryDetails details = _battery.Batteries[i].Details;

                    percent.Value = details.BatteryWear.Percentage;

                    if (_battery.Batteries.Count > 1)
                    {
                        batteryWears.Append("#" + i + ": ");
                    }
                    batteryWears.Append(percent.ToString());

                    if (i < _battery.Batteries.Count - 1)
                    {
                        batteryWears.Append("  ");
                    }
                }
                // A single battery gets the longer wear text that also names the designed
                // capacity; several batteries get only the joined list.
                if (_battery.Batteries.Count == 1)
                {
                    _popupStatus.Item7.Data = String.Format(Translate.PopupStatus_BatteryWearData, batteryWears.ToString(), _battery.Batteries[0].Details.DesignedCapacity.ToString("N0"));
                }
                else
                {
                    _popupStatus.Item7.Data = batteryWears.ToString();
                }

                // A connected AC supply takes precedence over the critical check when choosing the
                // progress bar style.
                if ((status.PowerState & PowerState.AC_ONLINE) == PowerState.AC_ONLINE)
                {
                    _popupStatus.ProgressBarTheme = VistaProgressBarTheme.Normal;
                }
                else if (_batteryWarning.IsCriticalBattery(status))
                {
                    _popupStatus.ProgressBarTheme = VistaProgressBarTheme.Error;
                }
                else
                {
                    _popupStatus.ProgressBarTheme = VistaProgressBarTheme.Default;
                }
            }
            else
            {
                // Without a battery the rows read battery disconnected and AC connected, and the
                // remaining rows are blanked so old values don't linger.
                _popupStatus.BatteriesInstalled = false;

                _popupStatus.Item1.Label = Translate.PopupStatus_Battery;
                _popupStatus.Item2.Label = Translate.PopupStatus_AC;
                _popupStatus.Item3.Label = "";
                _popupStatus.Item4.Label = "";
                _popupStatus.Item5.Label = "";
                _popupStatus.Item6.Label = "";
                _popupStatus.Item7.Label = "";

                _popupStatus.Item1.Data = Translate.PopupStatus_Disconnected;
                _popupStatus.Item2.Data = Translate.PopupStatus_Connected;
                _popupStatus.Item3.Data = "";
                _popupStatus.Item4.Data = "";
                _popupStatus.Item5.Data = "";
                _popupStatus.Item6.Data = "";
                _popupStatus.Item7.Data = "";
            }

            ((PopupStatus)_popup.Content).AdjustSize();

            // Only an already open popup is shown again; a closed one waits for the next hover.
            if (_popup.Visible)
            {
                _popup.Show(this);
            }
        }

        private void SetTooltipTitle()
        {
            try
            {
                // The title combines the executing assembly's major and minor numbers with the
                // build number of the assembly that defines Setting.
                Version applicationVersion = Assembly.GetExecutingAssembly().GetName().Version;
                Version pluginVersion = Assembly.GetAssembly(typeof(BatteryBar.Utilities.Settings.Setting)).GetName().Version;
                _popupStatus.Title = String.Format(Translate.PopupStatus_Title, applicationVersion.Major.ToString(), applicationVersion.Minor.ToString(), pluginVersion.Build.ToString());
            }
            catch
            {
                // Any failure, such as a missing version, falls back to a fixed title when the
                // popup content exists.
                if (_popupStatus != null)
                {
                    _popupStatus.Title = "BatteryBar";
                }
            }
        }

        private void LoadSettings()
        {
            // Settings are loaded before the font and theme are read from them, and the control
            // may be absent if this runs before InitializeComponent.
            Setting.Load();

            if (themedButton != null)
            {
                themedButton.Font = Setting.Font;
                try
                {
                    // A theme that fails to load is logged and reported, and the control keeps
                    // whatever theme it had.
                    themedButton.ThemeFilename = ThemeManager.CurrentTheme.ThemeFilename;
                }
                catch (Exception ex)
                {
                    DebugLog.LogException(ex);
                    Notification.Show(Translate.Themes_ErrorLoadingTheme, ex.Message, Resources.error);
                }
            }

            ResizeToFit();
            SetTooltipTitle();
        }

        private void ResizeToFit()
        {
            // Measures both the full 100 percent text and a wide sample value, so the minimum fits
            // whichever renders larger in the current font.
            Size hundredPercentSize = TextRenderer.MeasureText(new Percent(100.0).ToString(), themedButton.Font);
            Percent sample = new Percent(88.8888);
            Size sampleSize = TextRenderer.MeasureText(sample.ToString(), themedButton.Font == null ? Setting.Font : themedButton.Font);

            // For example, text widths of 30 and 34 with horizontal padding 4 and margin 6 give a
            // minimum width of 44.
            MinimumSize = new Size(Math.Max(hundredPercentSize.Width, sampleSize.Width) + themedButton.Padding.Horizontal + themedButton.Margin.Horizontal,
                                   Math.Max(hundredPercentSize.Height, sampleSize.Height) + themedButton.Padding.Vertical + themedButton.Margin.Vertical);

            // Grows the window only when it is below the new minimum; a larger size the user chose
            // is kept.
            if (Width < MinimumSize.Width)
            {
                Width = MinimumSize.Width;
            }

            if (Height < MinimumSize.Height)
            {
                Height = MinimumSize.Height;
            }

            Refresh();
        }

        private void ReloadSettings()
        {
            // Settings come first because the active translation is taken from
            // Setting.Translation; the battery data is reloaded last.
            LoadSettings();

            Translate.LoadTranslations();
            Translate.SetActiveTranslation(Setting.Translation);
            _battery.LoadData();
        }

        private void themedButton_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the control ends hover and any press, closes the popup and repaints without
            // the grip.
            IsMouseHovering = false;
            IsMouseDown = false;
            _popup.Close();
            Refresh();
        }

        private void themedButton_MouseHover(object sender, EventArgs e)
        {
            IsMouseHovering = true;
            // The popup is sized to its content before showing, and only when tooltips are enabled
            // in settings.
            if (Setting.ShowTooltip)
            {
                _popupStatus.AdjustSize();
                _popup.Size = _popupStatus.Size;
                _popup.Show(this);
            }

            Refresh();
        }

        private void themedButton_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves apply only while the left button is held, and the popup is closed during the
            // drag.
            if (IsMouseDown)
            {
                _popup.Close();
                Point curPos = PointToScreen(e.Location);

                if (IsResizing)
                {
                    // Keeps the cursor at the same distance from the bottom-right corner. With an
                    // offset of 9 and the cursor at client x 120, the new width is 129.
                    Size = new Size(curPos.X - Location.X + MouseDownPositionFromEdge.X, curPos.Y - Location.Y + MouseDownPositionFromEdge.Y);
                    Refresh();
                }
                else
                {
                    // Keeps the grabbed point under the cursor: grabbing at (10, 5) with the
                    // cursor at screen (500, 300) places the window at (490, 295).
                    Location = new Point(curPos.X - MouseDownPosition.X, curPos.Y - MouseDownPosition.Y);
                }
            }
        }

        private void themedButton_MouseUp(object sender, MouseEventArgs e)
        {
            IsMouseDown = false;
            IsResizing = false;
            Refresh();
        }

        private void themedButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                IsMouseDown = true;

                // A press inside the grip square starts a resize and records the gap to the
                // corner; any other spot starts a move and records the offset within the window.
                IsResizing = SizeGripRectangle.Contains(e.Location);
                if (IsResizing)
                {
                    MouseDownPositionFromEdge = new Point(themedButton.Width - e.Location.X, themedButton.Height-e.Location.Y);
                    MouseDownPosition = PointToScreen(e.Location);
                }
                else
                {
                    MouseDownPosition = e.Location;
                }
            }
        }

        private void themedButton_MouseEnter(object sender, EventArgs e)
        {
            Refresh();
        }

        private void _battery_StatusUpdated(object sender, BatteryStatusEventArgs e)
        {
            UpdateBatteryBar(e.BatteryStatus);
            _batteryWarning.CheckBatteryLevel(e.BatteryStatus);
            Refresh();
        }

        private void _battery_TimerTick(object sender, BatteryStatusEventArgs e)
        {
            // With alternation on, every tick flips the mode and rewrites only the caption; colour
            // and popup wait for the next status update.
            if (Setting.AlternateTimeAndPercent)
            {
                _showTimeRemaining = !_showTimeRemaining;
                UpdateBatteryBarText(e.BatteryStatus);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            _batteryWarning.Close();
            // Hands the current display mode to the setting the constructor reads on the next
            // start.
            Setting.ShowTimeRemainingOnStartup = _showTimeRemaining;

            // Stops the timer and detaches every handler that OnLoad and the constructor attached,
            // so later events don't reach a closed form.
            if (_battery != null)
            {
                _battery.TimerEnabled = false;
                _battery.StatusUpdated -= _battery_StatusUpdated;
                _battery.TimerTick -= _battery_TimerTick;
            }

            LicenseManager.PlimusLicenseValidationReceived -= LicenseManager_PlimusLicenseValidationReceived;
            BatteryBarContextMenu.PreferencesFormClosed -= BatteryBarContextMenu_PreferencesFormClosed;
            BatteryBarContextMenu.ThemeChanged -= BatteryBarContextMenu_ThemeChanged;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (Setting.Update_AutoUpdateEnabled)
            {
                AutoUpdateManager.CheckForUpdate();
            }
            SetTooltipTitle();

            // Menu events are attached here and detached in OnClosed; ParentWindowHandle is given
            // this window's handle.
            BatteryBarContextMenu.PreferencesFormClosed += BatteryBarContextMenu_PreferencesFormClosed;
            BatteryBarContextMenu.ThemeChanged += BatteryBarContextMenu_ThemeChanged;

            BatteryBarContextMenu.ParentWindowHandle = Handle;

            //Build the context menu.
            if (OSHelper.IsVistaOrGreater)
            {
                ContextMenu = BatteryBarContextMenu.GetContextMenu();
                ContextMenu.Popup += ContextMenu_Popup;
            }
            else
            {
                ContextMenuStrip = BatteryBarContextMenu.GetContextMenuStrip();
                ContextMenuStrip.Opening += ContextMenuStrip_Opening;
            }

            //Start the timer delegates.
            ResizeToFit();

            // Handlers are attached before the timer is enabled, so no status event is missed.
            _battery.StatusUpdated += _battery_StatusUpdated;
            _battery.TimerTick += _battery_TimerTick;
            _battery.TimerEnabled = true;

            ReloadSettings();
            // Paints once from the current status instead of waiting for the first event.
            UpdateBatteryBar(_battery.Status);
            Invalidate();

            base.OnLoad(e);
        }

        /// <summary>
        /// Each opening appends a separator and an Exit item to the strip.
        /// </summary>
        private void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((ContextMenuStrip)sender).Items.Add(new ToolStripSeparator());
            ((ContextMenuStrip)sender).Items.Add(new ToolStripMenuItem("E&xit", null, ContextMenu_Exit));
        }

        /// <summary>
        /// Same Exit addition for the classic menu, done on every popup.
        /// </summary>
        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            ((ContextMenu)sender).MenuItems.Add(new MenuItem("-"));
            ((ContextMenu)sender).MenuItems.Add(new MenuItem("E&xit", ContextMenu_Exit));
        }

        private void ContextMenu_Exit(object sender, EventArgs e)
        {
            Application.Exit();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Keeps the control filling the form after any resize, but not during disposal.
            if (!Disposing)
            {
                if (themedButton != null)
                {
                    themedButton.Location = new Point(0, 0);
                    themedButton.Height = Height;
                    themedButton.Width = Width;
                }
            }

            base.OnSizeChanged(e);
        }

        private void BatteryBarContextMenu_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // A change without theme info is ignored. After a theme failure the display state is
            // still reset and the minimum size recalculated.
            if (e.ThemeInfo != null)
            {
                try
                {
                    themedButton.ThemeFilename = e.ThemeInfo.ThemeFilename;
                }
                catch (Exception ex)
                {
                    DebugLog.LogException(ex);
                    Notification.Show(Translate.Themes_ErrorLoadingTheme, ex.Message, Resources.error);
                }

                themedButton.DisplayState = DisplayState.Normal;
                ResizeToFit();
            }
        }

        private void BatteryBarContextMenu_PreferencesFormClosed(object sender, FormClosedEventArgs e)
        {
            // The event may arrive on another thread, so the reload and redraw are marshalled onto
            // the form's thread with Invoke.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                    {
                        ReloadSettings();
                        UpdateBatteryBar(_battery.Status);
                    }));
                return;
            }

            ReloadSettings();
            UpdateBatteryBar(_battery.Status);
        }

        private void LicenseManager_PlimusLicenseValidationReceived(object sender, PlimusLicenseValidationEventArgs e)
        {
            // Switches to the UI thread with Invoke, since the handler updates the popup title.
            if (InvokeRequired)
            {
                Invoke(new EventHandler<PlimusLicenseValidationEventArgs>(LicenseManager_Handler), sender, e);
                return;
            }

            LicenseManager_Handler(sender, e);
        }

        private void LicenseManager_Handler(object sender, PlimusLicenseValidationEventArgs e)
        {
            // Shows a notification only for status codes greater than zero and below INVALIDA; the
            // title is refreshed for every code.
            if ((int)e.StatusCode < (int)PlimusLicenseValidationStatusCode.INVALIDA && (int)e.StatusCode > 0)
            {
                LicenseNotification.Show(e.StatusCode);
            }

            SetTooltipTitle();
        }
    }
}
