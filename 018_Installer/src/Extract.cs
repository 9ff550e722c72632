/*
 * Runs one installation in a fixed order: an optional system-wide single-instance check,
 * pre-install actions, payload extraction through Payload.ExtractPayload, then post-install
 * actions or, for a combined installer, a registry lookup of where the product now lives, and
 * finally ProgramData permissions. Progress goes to an optional BackgroundWorker in steps from 10
 * to 100. Every failure is logged, sent as a telemetry record and turned into an ExitCode. The
 * directory returned with the code is the one later steps should treat as the install location.
 */
using Common;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Installer.Properties;
using Installer.PreAction;
using Installer.PostAction;
using NLog;

namespace Installer
{
    class Extract
    {
        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Held in a static field so the named event stays open for as long as this process runs,
        /// and any installer started meanwhile finds the name already taken.
        /// </summary>
        private static EventWaitHandle g_MultipleInstancesEvent;     // MultipleInstanceCheckEvent handle


        // ************************* Helper Functions *************************

        // Returns true if there are no other instances of the Installer
        // And creates synchronization object
        static bool ObtainInstanceLock()
        {           
            bool createdNew;
            string mutexName = "Global\\MELDANIX_Installer_Event";
            // createdNew is false when an event with this name already exists anywhere on the
            // machine. The Global prefix makes the name shared across all sessions rather than
            // only the current one.
            g_MultipleInstancesEvent = new EventWaitHandle(false, EventResetMode.ManualReset, mutexName, out createdNew);
            return createdNew;
        }


        private static void UpdateProgBar(int percent, BackgroundWorker backgroundWorker, String text = "")
        {
            // Without a worker, for example in a run with no progress UI, reporting is skipped.
            // The text is passed along as the progress UserState.
            if (backgroundWorker != null)
            {
                backgroundWorker.ReportProgress(percent, text);
            }
        }

        // Returns (ExitCode, ActionResult) where action result contains the
        // directory that the payload was extracted into.
        public static (ExitCode, string) ExtractAndRunActions(string installDir, bool skipMultipleInstanceCheck, BackgroundWorker backgroundWorker = null)
        {
            Log.Trace("ExtractAndRunActions");
            Log.Info("Installation directory for extraction: {0}", installDir);
            Log.Info("SkipMultipleInstanceCheck: {0}", skipMultipleInstanceCheck);
            UpdateProgBar(10, backgroundWorker, "installation.page.preparing");

            // When the check is skipped, no event is created, so this run neither blocks other
            // installers nor is blocked by them.
            if (!skipMultipleInstanceCheck)
            {
                bool instanceLocked = ObtainInstanceLock();
                Log.Info("Instance locked obtained: {0}", instanceLocked);
                if (!instanceLocked)
                {
                    // Discovered another setup appears to be running, bail out.
                    Log.Error("Another Installer appears to be running, exiting...");
                    TelemetryHelper.pushTelemetryInstallRecord("failure_extract_payload", "Installer already running");
                    return (ExitCode.InstallerAlreadyRunning, null);
                }
            }

            // if it is a combined installer this has to be done inside the full installer (after the MSI is extracted)
            Log.Info("Combined installer is: "+Payload.isCombinedInstaller().ToString());
            // Payload.isCombinedInstaller is true only when no full or delta compressed resource
            // is embedded, so pre-install actions here run only for builds that carry a compressed
            // payload.
            if (!Payload.isCombinedInstaller())
            {
                Log.Info("Determined installer is not a combined installer, executing pre install actions");
                if (!PreAction.PreAction.RunPreInstallActions(installDir))
                {
                    Log.Error("One or more pre install actions failed");
                    TelemetryHelper.pushTelemetryInstallRecord("failure_pre_install_action", "Pre install action failed");
                    // A pre-install failure returns the requested directory. Later failures return
                    // whatever ExtractPayload produced instead.
                    return (ExitCode.GeneralFailure, installDir);
                }
            }

            UpdateProgBar(40, backgroundWorker, "installation.page.title");

            // variables needed to handle traditional installs and combined installs
            (bool extractionSuccessful, string installDirectory, bool isCombinedInstaller) = Payload.ExtractPayload(installDir);

            // ExtractPayload returns a null directory on each of its failure paths, so this
            // failure result carries null as its directory.
            if (!extractionSuccessful)
            {
                string v = Payload.isCombinedInstaller() ? "extracting or running combined installer" : "extracting";
                Log.Error("There was an error {0} payload", v);
                TelemetryHelper.pushTelemetryInstallRecord("failure_extract_payload", "General failure");
                return (ExitCode.GeneralFailure, installDirectory);
            }

            UpdateProgBar(70, backgroundWorker, "installation.page.title");


            Log.Info("Payload extraction successful");
            TelemetryHelper.pushTelemetryInstallRecord("extract_payload", "Payload extraction successful");

            // ExtractPayload sets this flag only on its executable route, which it takes under the
            // same resource-name test as Payload.isCombinedInstaller, so the two checks agree.
            if (!isCombinedInstaller)
            {
                Log.Info("Determined installer is not a combined installer, executing post install actions");
                UpdateProgBar(80, backgroundWorker, "installation.page.post");

                if (!PostAction.PostAction.RunPostInstallActions(installDirectory))
                {
                    Log.Error("One or more post install actions failed");
                    TelemetryHelper.pushTelemetryInstallRecord("failure_post_install_action", "Post install action failed");
                    return (ExitCode.GeneralFailure, installDirectory);
                }
            }
            else
            {
                Log.Info("Determined installer is a combined installer, skipping post install actions");

                // The combined installer owns the app state so it must retain the proper path so 
                // it can be found by those processes (like checking if it is running or stopping 
                // services on upgrade)
                using (RegistryKey localMChklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // Opened through the 64-bit view so the lookup reaches the native Uninstall
                    // key even when this process is 32-bit.
                    using (RegistryKey uninsLocal64 = localMChklm64.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Constants.Codegen_Uninstall_ProductName))
                    {
                        installDirectory = Path.GetDirectoryName(uninsLocal64 == null ? null : (string)uninsLocal64.GetValue("UninstallString")) ?? installDirectory;
                    }
                }
                
            }

            UpdateProgBar(80, backgroundWorker, "installation.page.updating");
            // Runs on both routes after extraction. An exception thrown here is not caught in this
            // method.
            Security.SetProgramDataPermissions();

            UpdateProgBar(90, backgroundWorker, "installation.page.finishing");

            Log.Info("All post install actions succeeded");
            TelemetryHelper.pushTelemetryInstallRecord("extract_payload", "Completed successfully");
            UpdateProgBar(100, backgroundWorker, "installation.page.finished");

            // The non-combined route reports the 80 step twice, once before post-install actions
            // and once here before permissions.
            return (ExitCode.Success, installDirectory);
        }
    }
}
