using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BatteryBar.Solo;
using BatteryBar.Utilities.Batteries;
using BatteryBar.Utilities.Controls;
using BatteryBar.Utilities.Settings;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BatteryBar.Tests
{
    /// <summary>
    /// Fresh settings and stand-in batteries for each test; the forms a test opens are closed after it.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        public const string ServerUrl = "http://127.0.0.1:8754/";
        protected static readonly string BatteriesFile = Path.GetTempFileName();

        protected TestBase()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "batterybar-tests"));
            Environment.SetEnvironmentVariable("BATTERYBAR_BATTERIES", BatteriesFile);
            File.Delete(Setting.Filename);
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

        /// <summary>
        /// Writes the stand-in's batteries file, one line a battery, and finds the batteries again.
        /// </summary>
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
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
            } while (DateTime.Now < until);
        }

        /// <summary>
        /// Runs one tick of the battery manager's timer.
        /// </summary>
        protected static void Tick() => Call(Manager, "_timer_Tick", null, EventArgs.Empty);

        protected static object Call(object target, string method, params object[] arguments) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);

        protected static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        protected static string[] Notices() => Application.OpenForms.OfType<Notification>().Select(n => n.Text + ": " + n.Message).ToArray();

        /// <summary>
        /// A local server for the licence and update checks, answering every request with Answer.
        /// </summary>
        protected sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public int Requests;

            public Server(string answer)
            {
                _listener.Prefixes.Add(ServerUrl);
                _listener.Start();
                Serve(answer);
            }

            private async void Serve(string answer)
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = await _listener.GetContextAsync();
                        Requests++;
                        byte[] body = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }

            public void Dispose() => _listener.Close();
        }
    }
}
