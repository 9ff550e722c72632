/*
 * Runs DSAPI.exe from the install directory with --install, hidden and without the shell, and
 * blocks until it exits. The exit code is logged and sent to telemetry. A nonzero code or an
 * exception makes the action return false, and only a zero exit reaches the completion record.
 */
using Common;
using NLog;
using System;
using System.Diagnostics;
using System.IO;

namespace Installer.PostAction
{
    static class InstallDSAPIService
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        [PostInstallAction(1)]
        public static bool ActionInstallDSAPIService(string installDirectory)
        {
            Log.Trace("ActionInstallDSAPIService");

            try
            {
                Log.Info("Attempting to install the DSAPI service...");
                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_install_dsapi_service", "Started");

                //Create the new process info
                ProcessStartInfo arg = new ProcessStartInfo();
                arg.FileName = Path.Combine(installDirectory, "DSAPI.exe");
                arg.Arguments = "--install";
                arg.CreateNoWindow = true; //don't create a console window
                arg.UseShellExecute = false; //don't use a shell

                //Create a new process and run the service install
                using (Process process = Process.Start(arg))
                {
                    // There is no timeout, so installation waits for as long as the service
                    // installer runs.
                    process.WaitForExit();

                    int exitCode = process.ExitCode;
                    Log.Info("DSAPI service install returned exit code: {0}", exitCode);
                    TelemetryHelper.pushTelemetryInstallRecord("post_install_action_install_dsapi_service", string.Format("DSAPI service install exit code: {0}", exitCode));

                    // Returning here skips the completion telemetry record, so only exit code 0
                    // reports success. For example, exit code 5 is logged and sent to telemetry,
                    // then the action returns false.
                    if (exitCode != 0)
                        return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to install DSAPI service");
                TelemetryHelper.pushTelemetryExceptionRecord(ex, optionalString.makeOptional("Failed to install DSAPI service"));
                return false;
            }

            TelemetryHelper.pushTelemetryInstallRecord("post_install_action_install_dsapi_service", "Completed successfully");
            return true;
        }
    }
}
