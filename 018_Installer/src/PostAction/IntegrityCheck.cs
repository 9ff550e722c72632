/*
 * Checks the installed files against the INTEGRITY file in the install directory using
 * FileIntegrity.checkDirectoryIntegrity, and returns that result. When the check reports false, it
 * also pushes a failure telemetry record and logs an error. Any exception is logged, sent to
 * telemetry and turned into false.
 */
using static Installer.Logging;
using System;
using System.IO;
using Common.IntegrityCheck.CSharp;

namespace Installer.PostAction
{
    /// <summary>
    /// This class contains the post installation action for performing the file integrity check
    /// </summary>
    internal class IntegrityCheck
    {
        [PostInstallAction(10)]
        public static bool ActionIntegrityCheck(string installDirectory)
        {
            Log.Trace("ActionIntegrityCheck");

            try
            {
                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_integrity_check", "Started");
                string integrityPath = Path.Combine(installDirectory, "INTEGRITY");
                // The shared installer logger is passed in, so the check writes its details into
                // the installer's own log.
                bool success = FileIntegrity.checkDirectoryIntegrity(Log, integrityPath, installDirectory);
                if (!success)
                {
                    TelemetryHelper.pushTelemetryInstallRecord("failure_post_install_action_integrity_check", "1 or more files failed integrity check");
                    Log.Error("File integrity check failed for 1 or more files");
                }
                // This line is reached on both outcomes, so in telemetry the failure record pushed
                // before it is what marks a failed check.
                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_integrity_check", "Completed successfully");
                return success;
            }
            catch (Exception e)
            {
                var msg = "Exception occurred during integrity check";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, Common.optionalString.makeOptional(msg));
                return false;
            }
        }
    }
}
