/*
 * Keeps one shared instance that holds the found batteries and their summed status. Constructing
 * it finds the batteries and reads their status once. When enabled, a 3-second WinForms timer
 * rereads the status, rediscovers the batteries after a Win32Exception, and then raises
 * StatusUpdated and TimerTick with the same status object. The ticks arrive through the WinForms
 * message loop of the thread that owns the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BatteryBar.Utilities.Batteries
{
    public class BatteryManager
    {
        private static BatteryManager _instance;
        /// <summary>
        /// Created disabled; the timer only runs once TimerEnabled is set to true.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 3000 };

        private BatteryManager()
        {
            FullLifetime = "";
            _timer.Tick += _timer_Tick;
            LoadData();
        }

        /// <summary>
        /// The first call constructs the instance, which finds batteries and can throw. A throw
        /// leaves _instance null, so the next call tries again.
        /// </summary>
        public static BatteryManager GetInstance() => _instance ?? (_instance = new BatteryManager());

        public List<IBattery> Batteries { get; private set; }
        public BatteryUpdateStatus Status { get; private set; }

        /// <summary>
        /// How long a full battery lasts at the last discharge rate; empty until one is known.
        /// </summary>
        public string FullLifetime { get; private set; }

        public bool TimerEnabled { get => _timer.Enabled; set => _timer.Enabled = value; }

        public event EventHandler<BatteryStatusEventArgs> StatusUpdated;
        public event EventHandler<BatteryStatusEventArgs> TimerTick;

        public void LoadData()
        {
            // Replaces the whole list before reading, so ReadStatus only sees batteries found just
            // now.
            Batteries = Battery.FindAll();
            ReadStatus();
        }

        private void ReadStatus()
        {
            BatteryUpdateStatus status = new BatteryUpdateStatus();
            // Each IBattery is cast to Battery here, since ReadStatus exists only on the concrete
            // class.
            foreach (Battery battery in Batteries)
            {
                Win32.NativeMethods.BATTERY_STATUS batteryStatus = battery.ReadStatus();
                status.Capacity += batteryStatus.Capacity;
                status.FullCapacity += battery.Details.FullChargedCapacity;
                status.Rate += batteryStatus.Rate;
                // Power-state flags are ORed, so one charging battery is enough to set the
                // charging flag on the total.
                status.PowerState |= (PowerState)batteryStatus.PowerState;
            }

            // Lifetime is recomputed only while the summed rate is negative, so a zero rate never
            // reaches the division and charging keeps the last value. Example: 40000 mWh full at
            // -10000 mW gives 40000 × 3600 / 10000 = 14400 s.
            if (status.Rate < 0)
            {
                FullLifetime = TimeToString.SecondsToString((int)(status.FullCapacity * 3600L / -status.Rate));
            }
            // Assigned only after every battery has answered, so a throw midway leaves the
            // previous Status in place.
            Status = status;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            try
            {
                ReadStatus();
            }
            catch (Win32Exception)
            {
                // A battery was removed since the batteries were found.
                LoadData();
            }
            // If LoadData throws inside the catch, the exception leaves the tick and neither event
            // is raised.
            StatusUpdated?.Invoke(this, new BatteryStatusEventArgs(Status));
            TimerTick?.Invoke(this, new BatteryStatusEventArgs(Status));
        }
    }
}
