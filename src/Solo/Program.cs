/*
 * Starts the main form only after exception handlers are attached, so exceptions from the UI
 * thread, from other threads, or thrown during startup all reach one handler. That handler logs
 * the exception and shows an error box naming the debug log file. The handlers are detached once
 * Run returns.
 */
using System;
using System.Windows.Forms;

namespace BatteryBar.Solo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Exceptions thrown out of the form constructor or out of Application.Run end up in
            // the catch below and are reported the same way.
            try
            {
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(currentDomain_UnhandledException);
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                // CatchException sends UI-thread exceptions to ThreadException instead of letting
                // them end the process, so the app keeps running after the error box.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new BatteryBarForm());
            }
            catch (Exception exception)
            {
                // Sender is passed as null because the handler never reads it.
                currentDomain_UnhandledException(null, new UnhandledExceptionEventArgs(exception, false));
            }

            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(currentDomain_UnhandledException);
            Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            currentDomain_UnhandledException(sender, new UnhandledExceptionEventArgs(e.Exception, false));
        }

        private static void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject == null) return;
            if (e.ExceptionObject.GetType() != typeof(Exception) && !e.ExceptionObject.GetType().IsSubclassOf(typeof(Exception))) { return; } // Only catch Exceptions, not certain system exceptions
            // Thread aborts are skipped, so aborting a thread shows no error box.
            if (e.ExceptionObject.GetType() == typeof(System.Threading.ThreadAbortException)) return;

            Exception exception = (Exception)e.ExceptionObject;
            Utilities.DebugLog.LogException(exception);

            // The format string takes the debug log filename as its first argument.
            string msg = string.Format(Utilities.Localization.Translate.UnhandledException, Utilities.DebugLog.Filename);
            MessageBox.Show(msg, "BatteryBar " + Utilities.Localization.Translate.MessageBox_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
