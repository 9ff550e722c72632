/*
 * Creates the installer window and runs extraction and the install actions on a background worker,
 * keeping the UI thread free. When the worker finishes, the application shuts down with the
 * worker's exit code. If the work threw or the worker could not be started, it logs, sends
 * telemetry and shuts down with 1.
 */
using Common;
using NLog;
using System;
using System.Windows;
using Installer;
using System.ComponentModel;
using System.Timers;

namespace Installer.Views
{
    public partial class MainWindow : Window
    {

        Logger Log;

        public MainWindow(string installDir, string lang)
        {
            Log = LogManager.GetCurrentClassLogger();
            InitializeComponent();
            Log.Info("MainWindow initialized");

            try
            {
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (s1, e1) =>
                {
                    // Only the first item of the returned tuple is kept, and it becomes e1.Result.
                    e1.Result = Extract.ExtractAndRunActions(installDir, false, null).Item1;
                };

                backgroundWorker.RunWorkerCompleted += (s1, e1) =>
                {
                    Log.Info("Install actions complete, closing installer");
                    // RunWorkerCompleted runs on the UI thread; if DoWork threw, reading Result
                    // would throw, so the error is handled first.
                    if (e1.Error != null)
                    {
                        var msg = "General failure when running installation worker";
                        Log.Error(e1.Error, msg);
                        TelemetryHelper.pushTelemetryExceptionRecord(e1.Error, optionalString.makeOptional(msg));
                        System.Windows.Application.Current.Shutdown(1);
                        return;
                    }
                    // The unboxing cast requires Result to hold an ExitCode, and its integer value
                    // becomes the process exit code passed to Shutdown.
                    int returnCode = (int)(ExitCode)e1.Result;
                    TelemetryHelper.pushTelemetryInstallRecord("run_install", string.Format("Completed gracefully with exit code: {0}", returnCode));
                    System.Windows.Application.Current.Shutdown(returnCode);
                };
                // This returns at once, so the constructor finishes while the work runs, and the
                // result arrives later through RunWorkerCompleted.
                backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                var msg = "General failure when running installation worker";
                Log.Error(ex, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, optionalString.makeOptional(msg));
                System.Windows.Application.Current.Shutdown(1);
            }
        }

    }
}
