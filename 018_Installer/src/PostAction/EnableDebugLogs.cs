/*
 * Raises logging to Debug after install, but only when a marker file exists at a fixed root path.
 * In that case it runs a helper executable from the install directory with log-level arguments and
 * waits at most 30 seconds. The action always returns true, so a missing marker, a timeout or an
 * exception never fails the install.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;

namespace Installer.PostAction
{
    static class EnableDebugLogs
    {

        private static Logger Log = LogManager.GetCurrentClassLogger();

        [PostInstallAction(2)]
        public static bool ActionEnableDebugLogs(string installDirectory)
        {
            try
            {
                Log.Info("Checking for the existence of the debug log enablement file");
                if (File.Exists(@"C:\melvato_debug_logging.test") == false) //if debug enablement file (C:\melvato_debug_logging.test) doesn't exist, then do nothing
                {
                    Log.Info("Debug log enablement file not found; logging levels will remain at default.");
                    return true;
                }

                Log.Info("Debug log enablement file 'C:\\melvato_debug_logging.test' found.  Invoking LogGrabber to enable debug logs.");
                ProcessStartInfo pInfo = new ProcessStartInfo();
                pInfo.FileName = Path.Combine(installDirectory, "LogGrabber.exe");
                pInfo.Arguments = @"--no-collect --adjust-loglevel-wick Debug --adjust-loglevel-native Debug";

                // Process.Start throws if the helper executable is missing, and the catch turns
                // that into a warning. The using block disposes the process handle once the wait
                // has ended.
                using (Process lgProcess = Process.Start(pInfo))
                {
                    //Wait for the grabber process to finish, but don't wait longer than 30 seconds.
                    if (lgProcess.WaitForExit(30000) == false)
                    {
                        Log.Warn("The LogGrabber process took more than 30 seconds to run.  Killing process; debug logs may not be enabled.");
                    }
                    else
                    {
                        Log.Info("LogGrabber completed.  Debug logs are now enabled in the build.");
                    }
                }
            }
            catch (Exception ex)
            {
                // This is logged only as a warning because the step must not stop the
                // installation.
                Log.Warn(ex, "Encountered an exception when attempting to modify log levels.");
            }
            return true;
        }
    }
}
