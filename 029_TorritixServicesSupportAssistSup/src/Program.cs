/*
 * Entry point that logs unhandled exceptions, opens the websocket connection, and keeps the
 * process alive while a UI process runs. The keep-alive thread is started only if the connection
 * succeeded and ApplicationInfo.isExcaliburSupported is true; otherwise Main returns without
 * starting it. The thread waits for any matching UI process to exit, or waits up to two minutes on
 * a shared AutoResetEvent and checks again. Whenever neither check throws, it then closes the
 * connection.
 */
using Torritix.Services.SupportAssist.Logger;
using System;
using System.Linq;
using System.Threading;

namespace Torritix.Services.SupportAssist.SupportAssistExcalibur
{
    static class Program
    {
        #region Private Variables
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(Program));

        #endregion
        #region Public Variables
        /// <summary>
        /// Both names lack an extension, as Process.GetProcessesByName expects.
        /// </summary>
        public const string SupportAssistUIName = @"SupportAssistUI";
        public const string SupportAssistClientUIName = @"supportassistclientui";
        #endregion
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Registered first so failures anywhere later are logged; the handler only logs and
            // does not stop the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Logger.Info("SupportAssist Excalibur started");
            ExcaliburWebsocketConnection supportAssistWebsocketConnect = new ExcaliburWebsocketConnection();
            // The support flag is read only after a successful connection, because &&
            // short-circuits.
            if (supportAssistWebsocketConnect.SetWebsocketClientConnection() && ApplicationInfo.isExcaliburSupported)
            {
                // A new Thread is a foreground thread by default, so it keeps the process running
                // after Main returns.
                Thread idleUntilExit = new Thread(() => HoldForRunningProcess(supportAssistWebsocketConnect));
                idleUntilExit.Start();
            }
        }

        /// <summary>
        /// Method to hold Excalibur until the UI is still running
        /// </summary>
        /// <param name="supportAssistWebsocketConnect"></param>
        private static void HoldForRunningProcess(ExcaliburWebsocketConnection supportAssistWebsocketConnect)
        {
            try
            {
                if (!CheckForRunningProcess(supportAssistWebsocketConnect))
                {
                    // The event is created unsignalled just before waiting. WaitOne returns when
                    // something sets ApplicationInfo.excaliburResetEvent, or after the two-minute
                    // timeout built from 0 hours, 2 minutes and 0 seconds.
                    ApplicationInfo.excaliburResetEvent = new AutoResetEvent(false);
                    ApplicationInfo.excaliburResetEvent.WaitOne(new TimeSpan(0, 2, 0));
                    // If a UI process appeared in the meantime, CheckForRunningProcess waits for
                    // it and closes the connection itself; otherwise the connection is closed
                    // here.
                    if (!CheckForRunningProcess(supportAssistWebsocketConnect))
                    {
                        supportAssistWebsocketConnect.CloseWebsocketClientConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in new thread {ex.Message}");
            }
        }

        /// <summary>
        /// Method to check if the SupportAssist UI is still open
        /// </summary>
        /// <param name="supportAssistWebsocketConnect"></param>
        /// <returns></returns>
        private static bool CheckForRunningProcess(ExcaliburWebsocketConnection supportAssistWebsocketConnect)
        {
            System.Diagnostics.Process[] processuwp = System.Diagnostics.Process.GetProcessesByName(SupportAssistClientUIName);
            System.Diagnostics.Process[] processwpf = System.Diagnostics.Process.GetProcessesByName(SupportAssistUIName);
            // A match on either name counts as the UI running.
            if (processuwp.Any() || processwpf.Any())
            {
                // This blocks until the UI processes exit, so a true result means the UI ran and
                // has since exited, not that it is still running.
                HandleUIProcess(processuwp, processwpf);
                supportAssistWebsocketConnect.CloseWebsocketClientConnection();
                return true;
            }
            return false;
        }

        /// <summary>
        /// method to wait if there is a process
        /// </summary>
        /// <param name="processuwp"></param>
        /// <param name="processwpf"></param>
        private static void HandleUIProcess(System.Diagnostics.Process[] processuwp, System.Diagnostics.Process[] processwpf)
        {
            if (processuwp.Any())
            {
                // Only the most recently started instance of each name is awaited: with two
                // instances, the one started second is chosen. The first name's instance is
                // awaited before the second's.
                var recentProcess = processuwp.OrderByDescending(x => x.StartTime).FirstOrDefault();
                if (recentProcess != null)
                    recentProcess.WaitForExit();
            }
            if (processwpf.Any())
            {
                var recentProcess = processwpf.OrderByDescending(x => x.StartTime).FirstOrDefault();
                if (recentProcess != null)
                    recentProcess.WaitForExit();
            }
        }

        /// <summary>
        /// Unhandled error in SupportAssist.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is logged through ToString, which includes the message and stack
            // trace when it is an Exception.
            Logger.Error("Unhandled Exception Caught " + e.ExceptionObject.ToString());
        }
    }
}
