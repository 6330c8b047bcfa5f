using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BatteryBar.Solo;
using BatteryBar.Utilities;
using BatteryBar.Utilities.Batteries;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Settings;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BatteryBar.Tests
{
    // Each test starts with fresh settings, no debug log and no battery; the forms it opens are closed after it.
    public abstract class TestBase : IDisposable
    {
        protected const string ServerUrl = "http://127.0.0.1:8754/";
        protected static readonly string BatteriesFile = Path.GetTempFileName();

        protected TestBase()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "batterybar-tests"));
            Environment.SetEnvironmentVariable("BATTERYBAR_BATTERIES", BatteriesFile);
            File.Delete(Setting.Filename);
            File.Delete(DebugLog.Filename);
            Setting.Load();
            Setting.Update_AutoUpdateEnabled = false;
            Batteries();
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
        }

        protected static BatteryManager Manager => BatteryManager.GetInstance();

        protected static void Batteries(params string[] lines)
        {
            File.WriteAllLines(BatteriesFile, lines);
            Manager.LoadData();
        }

        internal static BatteryBarForm Start()
        {
            BatteryBarForm form = new BatteryBarForm();
            form.Show();
            Pump();
            return form;
        }

        protected static BatteryBarControl Bar(Form form) => (BatteryBarControl)form.Controls[0];

        protected static void Pump(int milliseconds = 100)
        {
            for (DateTime until = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < until;) Application.DoEvents();
        }

        protected static void Tick() => Call(Manager, "_timer_Tick", null, EventArgs.Empty);

        protected static object Call(object target, string method, params object[] arguments) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);

        protected static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        protected static string[] Notices() => Application.OpenForms.OfType<Notification>().Select(n => n.Text + ": " + n.Message).ToArray();

        protected sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener { Prefixes = { ServerUrl } };
            public int Requests;

            public Server(string answer)
            {
                _listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerResponse response = _listener.GetContext().Response;
                            Requests++;
                            response.Close(System.Text.Encoding.UTF8.GetBytes(answer), false);
                        }
                    }
                    catch (Exception)
                    {
                        // The listener was closed.
                    }
                }).Start();
            }

            public void Dispose() => _listener.Close();
        }
    }
}
