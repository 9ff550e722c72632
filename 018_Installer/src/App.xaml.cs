/*
 * Drives the installer's startup. OnStartup sets up logging, parses the command line into
 * CommandLineOptions, and then does one of three things: runs an existing uninstaller, runs a
 * patch, or runs an install that is either shown in MainWindow or done silently through
 * Extract.ExtractAndRunActions. In patch mode it first checks that a prior product folder exists
 * and stops the running DSAPI service. After a silent patch, PostPatchCleanup either deletes the
 * older folders or rolls back to the prior DSAPI. For MSM or MSI installs it backs up its own
 * executable, waits for uninstaller processes to exit, and restores the copy if it vanished.
 * Telemetry records are pushed throughout, and the process ends through Shutdown with an ExitCode
 * value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using CommandLine;
using Installer.Views;
using NLog;

namespace Installer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared by BackupInstallerExecutable, which sets these, and RestoreInstallerExecutable,
        /// which reads them. A null backupFilePath means no backup was made, so the restore does
        /// nothing.
        /// </summary>
        private string backupFilePath;
        private string originalFilePath;
        /// <summary>
        /// Holds the DSAPI executable chosen by the first StopExistingDsapiService call. Later
        /// stops and the rollback in PostPatchCleanup reuse it instead of picking the first path
        /// found again.
        /// </summary>
        private string _dsapiPath;

        /// <summary>
        /// Set from --lang in OnStartup. When it is null, the UI language comes from the current UI
        /// culture.
        /// </summary>
        internal static string LanguageOverride { get; set; }
        /// <summary>
        /// Both flags live on InstallOptions, so any reader of InstallOptions sees the same value.
        /// OnStartup changes them only when the matching option parses as a boolean.
        /// </summary>
        internal static bool DownloadsAllowed { get => InstallOptions.DownloadsAllowed; set => InstallOptions.DownloadsAllowed = value; }
        internal static bool UploadsAllowed { get => InstallOptions.UploadsAllowed; set => InstallOptions.UploadsAllowed = value; }

        /// <summary>
        /// Registered in OnStartup after logging is configured. It logs the exception and pushes it
        /// to telemetry, but does not end the process itself.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception unhandledException = (Exception)e.ExceptionObject;
            string contextOrOperation = "Unhandled exception occurred";
            LogManager.GetCurrentClassLogger().Error(unhandledException, contextOrOperation);
            TelemetryHelper.pushTelemetryExceptionRecord(unhandledException, Common.optionalString.makeOptional(contextOrOperation));
        }

        /// <summary>
        /// Expands environment variables and turns forward slashes into the platform separator,
        /// e.g. "%ProgramFiles%/Torritix" becomes "C:\Program Files\Torritix".
        /// </summary>
        private string SanitizePath(string unsanitizedPath)
        {
            return Environment.ExpandEnvironmentVariables(unsanitizedPath)
                                .Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Every exit goes through Shutdown with an ExitCode, and each Shutdown is followed by
        /// return because Shutdown does not end this method. The steps run in a fixed order:
        /// logging, parsing, patch checks, telemetry setup, then the parse-failure exit.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logging.configureLogging(LogLevel.Info);
            Logging.Log.Info("Logging configured successfully");
            // Hooked after logging is configured so the handler can log. Exceptions thrown before
            // this line do not reach it.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

            CommandLineOptions options = new CommandLineOptions();

            string[] sargs = Environment.GetCommandLineArgs();

            // A parse failure is not acted on here. The patch checks and telemetry setup below
            // still run, and the failure exit comes only after the arguments have been recorded in
            // telemetry.
            bool success = Parser.Default.ParseArguments(sargs, options);
            if(success)
            {
                // upload and download are strings that default to "true". A value TryParse
                // rejects, such as "1", leaves the InstallOptions value unchanged instead of
                // failing the run.
                if (Boolean.TryParse(options.DownloadsAllowed, out bool downloadsAllowed))
                {
                    DownloadsAllowed = downloadsAllowed;
                    Logging.Log.Info($"Downloads are allowed:  {DownloadsAllowed}");
                }
                if (Boolean.TryParse(options.UploadsAllowed, out bool uploadsAllowed))
                {
                    UploadsAllowed = uploadsAllowed;
                    Logging.Log.Info($"Uploads are allowed:  {UploadsAllowed}");
                }
                if(options.Lang != null)
                {
                    LanguageOverride = options.Lang;
                    Logging.Log.Info("Language override is:  " + LanguageOverride);
                }
            }

            // In patch mode the DSAPI service must be stopped before extraction. If either check
            // fails, the run exits with GeneralFailure before telemetry is initialized.
            if (options.PatchByMsm)
            {
                if(!PerformPrePatchSanityChecks())
                {
                    Logging.Log.Error("One or more pre-patch checks failed.  Not patching.");
                    Shutdown((int)ExitCode.GeneralFailure);
                    return;
                }

                if(!StopExistingDsapiService())
                {
                    Logging.Log.Error("Couldn't stop the running DSAPI service.  The patch installer for Torritix won't run correctly if the product is running.");
                    Shutdown((int)ExitCode.GeneralFailure);
                    return;
                }
            }

            // Runs before telemetry is initialized, so an earlier build's telemetry files, if any,
            // are already in this build's data folder when initializeTelemetry runs.
            TryCopyExistingTelemetryDb();

            // In a factory environment telemetry is not initialized, yet the push and shutdown
            // calls below still run.
            if (!FactoryHelper.isFactoryEnvironment(options))
            {
                Logging.Log.Info("Installer is not running in a factory environment, initializing Telemetry...");
                TelemetryHelper.initializeTelemetry(true);
                TelemetryHelper.setDataUploadEnabled(UploadsAllowed);
            }
            else
            {
                Logging.Log.Info("Installer is running in a factory environment, Telemetry has not been initialized");
            }
            
            // Index 0 of GetCommandLineArgs is the executable path, so the segment from index 1
            // holds only the user arguments. For example, {"installer.exe", "--silent", "--lang",
            // "ja"} gives "--silent --lang ja".
            string programArgs = String.Join(" ", new ArraySegment<string>(sargs, 1, sargs.Length-1));
            TelemetryHelper.pushTelemetryInstallRecord("launched_with_args", programArgs);

            if(!success)
            {
                Logging.Log.Error("Failure parsing the commandline arguments");
                TelemetryHelper.pushTelemetryInstallRecord("failure_command_line_args", programArgs);
                Shutdown((int)ExitCode.GeneralFailure);
                return;
            }

            // Uninstall mode skips the whole install flow. LocateAndRunUninstaller makes its own
            // Shutdown call.
            if (options.LaunchUninstaller)
            {                
                LocateAndRunUninstaller();
            }
            else
            {
                Logging.Log.Info("Installer successfully parsed commandline arguments: '{0}'", string.Join(" ", sargs));

                string installDirectory;

                // A direct MSM or MSI install may follow an uninstaller that removes this very
                // executable. The backup is taken before the wait and the restore after it, so the
                // file is put back once any uninstaller has finished.
                if ((options.InstallByMsm || options.InstallByMsi) && !options.InvokedByCombinedInstaller && !options.InvokedByUpdater)
                {
                    BackupInstallerExecutable();
                    WaitForUninstallerExit();
                    RestoreInstallerExecutable();

                    // The target is the parent of the folder holding this executable, e.g.
                    // "...\MelvaTo\Installer\installer.exe" gives "...\MelvaTo".
                    installDirectory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName;
                    Logging.Log.Info("Installing from the " + (options.InstallByMsi ? "MSI" : "MSM") + ".  The directory we will install to is the parent of the 'Installer' directory.");
                }
                else
                {
                    // With neither internal invocation flag set, this is a top-level run rather
                    // than one launched by the combined installer or updater.
                    if(!options.InvokedByCombinedInstaller && !options.InvokedByUpdater)
                    {
                        Logging.Log.Info("This is combined installer");
                        
                        if(options.InstallDirectory != null)
                        {
                            Logging.Log.Info("Combine installer commandline for InstallDirectory is: " + options.InstallDirectory);
                        }
                        
                        // A custom base directory gets the top-level tail appended, e.g. "D:\Apps"
                        // becomes "D:\Apps\MelvaTo"; with no base the default full path is used.
                        installDirectory = options.InstallDirectory != null ? Path.Combine(options.InstallDirectory, $"{Constants.Codegen_Payload_TopLevelDirectoryTail.Replace("/", "\\")}") : null;
                        installDirectory = installDirectory ?? Constants.Codegen_Payload_FullTopLevelDirectory;
                    }
                    else
                    {
                        // When launched by the combined installer or updater, --installDirectory
                        // is used as given without the top-level tail, because the payload
                        // directory name is appended below.
                        installDirectory = options.InstallDirectory ?? Constants.Codegen_Payload_FullTopLevelDirectory;
                    }
                }

                Logging.Log.Info("Initial install directory: {0}", installDirectory);

                // For nested runs and patches, Codegen_Payload_DirectoryName is appended to the
                // directory chosen above. The joining happens before SanitizePath, so the forward
                // slashes in the default path and the backslash added by Path.Combine are
                // normalised in one place.
                if (options.InvokedByCombinedInstaller || options.InvokedByUpdater || options.PatchByMsm)
                {
                    string invokingInstaller = options.InvokedByCombinedInstaller ? "combined installer" : "updater installer";
                    Logging.Log.Info("Installer invoked by {0}", invokingInstaller);

                    try
                    {
                        installDirectory = Path.Combine(installDirectory, Constants.Codegen_Payload_DirectoryName);
                    }
                    catch (Exception ex)
                    {
                        Logging.Log.Error(ex, "Failed to construct the installation directory");
                    }
                }

                Logging.Log.Info("Raw installation directory: '{0}'", installDirectory);

                // This is the only place where %ProgramFiles% and similar tokens are expanded,
                // after all path pieces are joined.
                var sanitizedInstallDirectory = SanitizePath(installDirectory);

                Logging.Log.Info("Using installation directory: '{0}'", sanitizedInstallDirectory);

                bool startInSilentMode = options.Silent;
                // This is a plain substring test on the whole command line, so /noui anywhere in
                // it, even inside another argument, turns on silent mode as --silent does.
                if (Environment.CommandLine.Contains("/noui"))
                {
                    Logging.Log.Info("Silent flag /noui found.");
                    startInSilentMode = true;
                }

                Logging.Log.Info("Silent install: {0}", startInSilentMode);

                var skipMultiInstanceCheck = options.SkipMultipleInstancesCheck;

                Logging.Log.Info($"SkipMultipleInstanceCheck: {skipMultiInstanceCheck}");

                // With no --lang, the lower-cased two-letter ISO code of the current UI culture is
                // used; for example, a Japanese UI culture gives "ja".
                var uiLanguage = LanguageOverride != null ? LanguageOverride : System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

                Logging.Log.Info("UI language detected: {0}", uiLanguage);

                if (!startInSilentMode)
                {
                    Logging.Log.Info("UI will be shown.");
                    // ShowDialog blocks until the window closes. Control then falls through to the
                    // telemetry record and Shutdown below, which always report ExitCode.Success.
                    new MainWindow(sanitizedInstallDirectory, uiLanguage).ShowDialog();
                }
                else
                {
                    Logging.Log.Info("No UI will be shown.");

                    // Only Item1 of the returned tuple, the exit code, is used; the exit code then
                    // feeds the patch cleanup, telemetry and Shutdown.
                    var exitCode = Extract.ExtractAndRunActions(sanitizedInstallDirectory, skipMultiInstanceCheck, null).Item1;

                    // Patch cleanup or rollback happens only in this silent branch.
                    if(options.PatchByMsm)
                    {
                        PostPatchCleanup(exitCode);
                    }

                    // The final record carries the exit code as an integer, and telemetry is shut
                    // down before the process exits.
                    TelemetryHelper.pushTelemetryInstallRecord("run_install", $"Gracefully shutdown with exitcode: {(int)exitCode}");
                    TelemetryHelper.shutdownTelemetry();

                    Logging.Log.Info("Shutting down application...");

                    Shutdown((int)exitCode);
                    return;
                }

                // Since we are gracefully exiting the installer we can log telemetry events here
                TelemetryHelper.pushTelemetryInstallRecord("run_install", $"Gracefully shutdown with exitcode: {ExitCode.Success}");
                TelemetryHelper.shutdownTelemetry();
                Logging.Log.Info("Shutting down application...");

                Shutdown((int)ExitCode.Success);
            }
        }

        /// <summary>
        /// Searches everything below the folder that holds this executable's folder for
        /// uninstaller.exe files. It keeps those whose parent folder name parses as a Version and
        /// runs the highest version with --silent for up to one minute. That process's exit code
        /// becomes this one's; a timeout gives GeneralFailure.
        /// </summary>
        private void LocateAndRunUninstaller()
        {
            string installerPayloadDir = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            //Find all of the uninstaller exes that should be available to run
            var uninstallerFiles = Directory.GetFiles(installerPayloadDir, "uninstaller.exe", SearchOption.AllDirectories);
            //Order them in decending order so that the first one should be the most recent one
            List<(Version version, string path)> uninstallers = new List<(Version version, string path)>();
            foreach (var uninstallerFile in uninstallerFiles)
            {
                if (Version.TryParse(Path.GetDirectoryName(uninstallerFile).Split(Path.DirectorySeparatorChar).LastOrDefault(), out Version uninstallerVersion))
                {
                    uninstallers.Add((uninstallerVersion, uninstallerFile));
                }
            }
            if (uninstallers.Count < 1)
            {
                Logging.Log.Error("Failed to locate an uninstaller executable to run.");
                TelemetryHelper.pushTelemetryInstallRecord("failure_locate_uninstaller", "Could not find an uninstaller to run when requested by the MSM.");
                Shutdown((int)ExitCode.Success);  // We exit with success, as we want the MSM to allow an installation of whatever is next.
                return;
            }
            else
            {
                // Version comparison is numeric, so 10.0 ranks above 9.9, where string ordering
                // would put 9.9 first.
                string pathToUninstaller = uninstallers.OrderByDescending(u => u.version).First().path;

                //Run the most recent one
                ProcessStartInfo startinfo = new ProcessStartInfo
                {
                    FileName = pathToUninstaller,
                    Arguments = "--silent",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                Process p = Process.Start(startinfo);
                if (p.WaitForExit(60000))
                {
                    Logging.Log.Info($"Uninstaller completed and exited with error code {p.ExitCode}");
                    Shutdown(p.ExitCode);
                }
                else
                {
                    Logging.Log.Error("Uninstaller did not complete within one minute of running");
                    TelemetryHelper.pushTelemetryInstallRecord("uninstall_timed_out", "Uninstaller still running after one minute");
                    Shutdown((int)ExitCode.GeneralFailure);
                }
            }
        }

        /// <summary>
        /// Waits for running processes named uninstaller whose main module path contains the
        /// matched text, then lets installation continue whether or not they exited. Any exception,
        /// including one from reading MainModule of a process this one cannot inspect, ends the
        /// whole wait and is only logged.
        /// </summary>
        private void WaitForUninstallerExit()
        {
            try
            {
                var runningProcesses = Process.GetProcessesByName("uninstaller");

                List<Process> sameNameProcesses = new List<Process>();

                foreach(var runningProcess in runningProcesses)
                {
                    if( (runningProcess.MainModule?.FileName ?? "").IndexOf("melvato", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        sameNameProcesses.Add(runningProcess);
                    }
                }

                // Parallel.ForEach waits on the matched processes at the same time, so several
                // slow uninstallers cost about one minute in total rather than one minute each.
                Parallel.ForEach(sameNameProcesses,
                        p =>
                        {
                            if (!p.HasExited)
                            {
                                if (!p.WaitForExit((int)TimeSpan.FromMinutes(1).TotalMilliseconds))
                                {
                                    Logging.Log.Warn($"uninstaller process ID '{p.Id}' did not exit after waiting for 1 minute.  We will continue with the installation regardless.");
                                }
                            }
                        });
            }
            catch (Exception e)
            {
                Logging.Log.Warn(e, "Error when waiting for any pending uninstallers to exit.  This is logged for information only; installation will now continue.");
            }
        }

        /// <summary>
        /// Copies this executable to a new temp file. GetTempFileName has already created an empty
        /// file at that path, which is why the copy overwrites. On failure, backupFilePath is reset
        /// to null so the restore is skipped.
        /// </summary>
        private void BackupInstallerExecutable()
        {
            try
            {
                originalFilePath = Assembly.GetExecutingAssembly().Location;
                backupFilePath = Path.GetTempFileName();

                Logging.Log.Info("Creating installer EXE backup at path '" + backupFilePath + "'");
                File.Copy(originalFilePath, backupFilePath, true);
            }
            catch(Exception e)
            {
                Logging.Log.Warn(e, "Error when trying to back up executable.  This is logged for information only; installation will now continue.");
                backupFilePath = null;
            }
        }

        /// <summary>
        /// Copies the backup back only when a backup exists and the original path is now missing;
        /// an executable still in place is left alone. Errors are logged and installation
        /// continues.
        /// </summary>
        private void RestoreInstallerExecutable()
        {
            try
            {
                if (backupFilePath == null || File.Exists(originalFilePath))
                {
                    Logging.Log.Info("Skipping installer EXE restore.  Installation will continue.");
                    return;
                }

                Logging.Log.Info("Restoring installer executable, as it appears to have been uninstalled by the prior uninstaller.  Restoring file to '" + originalFilePath + "'");
                File.Copy(backupFilePath, originalFilePath, true);
            }
            catch (Exception e)
            {
                Logging.Log.Warn(e, "Error when trying to restore the executable from backup.  This is logged for information only; installation will now continue.");
            }
        }

        /// <summary>
        /// Perform a few sanity checks before starting the patch process.
        /// </summary>
        private bool PerformPrePatchSanityChecks()
        {
            // Product folders are the directories that hold each dsapi.exe found below the parent
            // of this executable's folder. Patching needs at least one, and none may already end
            // with this build's suffix; for example, build 100 revision 5 rejects a folder ending
            // in ".100.5".
            string[] productPaths = GetProductPaths();
            if (productPaths.Length < 1)
            {
                Logging.Log.Error("No current version of the PelviMex files for SupportAssist appear to be installed.  Cannot patch.");
                return false;
            }

            if(productPaths.Any(p => p.EndsWith($".{BuildIds.Current}.{BuildIds.CurrentRevision}")))
            {
                Logging.Log.Error("A version of the PelviMex files for SupportAssist appears to be installed that matches this patch's version.  Cannot patch.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only Success and GeneralFailure are handled; any other exit code does nothing. Every
        /// exception is logged and pushed to telemetry, never rethrown.
        /// </summary>
        private void PostPatchCleanup(ExitCode exitCode)
        {
            try
            {
                switch(exitCode)
                {
                    case ExitCode.Success:
                        // Cleanup the prior directories, which is what the patch was there for
                        foreach (var priorPath in GetProductPaths().Where(p => !p.EndsWith($".{BuildIds.Current}.{BuildIds.CurrentRevision}")))
                        {
                            Logging.Log.Info("Cleaning up prior product path '" + priorPath +"'");
                            DirectoryDeletor.DeleteDirectoryTree(priorPath);
                        }

                        // We successfully patched, and can remove the old directories
                        // We DON'T remove any directory marked as the CURRENT BDID (list is on BuildIds.cs)
                        foreach (var priorBdid in BuildIds.Previous)
                        {
                            if(priorBdid == BuildIds.Current)
                            {
                                Logging.Log.Warn($"The current BDID '{priorBdid}' is in the list of previous BDIDs.  This should not be configured this way.");
                            }
                            else
                            {
                                // Program-data folders are named by build ID only, e.g.
                                // "...\MelvaTo\7106".
                                var possiblePriorPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MelvaTo", priorBdid.ToString());
                                if (Directory.Exists(possiblePriorPath))
                                {
                                    Logging.Log.Info("Cleaning up prior product %programdata% path '" + possiblePriorPath + "'");
                                    DirectoryDeletor.DeleteDirectoryTree(possiblePriorPath);
                                }
                            }
                        }
                        break;

                    case ExitCode.GeneralFailure:
                        // Patch failed right now we're assuming it's because something went wrong with the DSAPI cutover.
                        // We're going to try restoring the DSAPI service to its previous state.
                        // Stop the current DSAPI that is (most likely) from the patch attempt.
                        StopExistingDsapiService();

                        // Clean up the patch path that we just tried.
                        var attemptedPatchPath = GetProductPaths().Where(p => p.EndsWith($".{BuildIds.Current}.{BuildIds.CurrentRevision}")).SingleOrDefault();
                        // SingleOrDefault gives null when no folder matches and throws when more
                        // than one does; the outer catch logs that exception.
                        if (attemptedPatchPath != null)
                        {
                            Logging.Log.Info("Removing failed patch product folder '" + attemptedPatchPath + "'");
                            DirectoryDeletor.DeleteDirectoryTree(attemptedPatchPath);
                        }

                        // Explicitly start the prior DSAPI service.
                        var priorDsapiPath = string.IsNullOrWhiteSpace(_dsapiPath) ? GetDsapiExecutablePaths().First() : _dsapiPath;

                        // _dsapiPath holds the executable chosen by the pre-patch stop, so the
                        // rollback reinstalls from that same path. Only when it is empty does the
                        // code fall back to the first path in descending order.
                        Logging.Log.Info("Restoring DSAPI service from previous version at '" + priorDsapiPath + "'");
                        ProcessStartInfo startinfo = new ProcessStartInfo
                        {
                            FileName = priorDsapiPath,
                            Arguments = "--install",
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            WindowStyle = ProcessWindowStyle.Hidden
                        };

                        // The prior DSAPI gets 60 seconds to run with --install. A timeout is
                        // reported as dsapi_rollback_error and anything else as dsapi_rollback;
                        // the exit code is not read.
                        using (Process p = Process.Start(startinfo))
                        {
                            if (!p.WaitForExit((int)TimeSpan.FromSeconds(60).TotalMilliseconds))
                            {
                                var failureDescription = $"Could not restore DSAPI service '{priorDsapiPath}':  Timed out on --install";
                                Logging.Log.Error(failureDescription);
                                TelemetryHelper.pushTelemetryInstallRecord("dsapi_rollback_error", failureDescription);
                            }
                            else
                            {
                                var successDescription = $"Successfully restored DSAPI service '{priorDsapiPath}'";
                                Logging.Log.Info(successDescription);
                                TelemetryHelper.pushTelemetryInstallRecord("dsapi_rollback", successDescription);
                            }
                        }

                        break;
                }
            }
            catch(Exception e)
            {
                var errorMsg = $"Error encountered when performing post-patch cleanup";
                Logging.Log.Error(e, errorMsg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, Common.optionalString.makeOptional(errorMsg));
            }
        }

        /// <summary>
        /// Runs a DSAPI executable with --uninstall and waits up to 60 seconds. Finding no
        /// executable counts as success, while a timeout or any exception counts as failure. The
        /// exit code is not read, so a process that exits in time counts as stopped.
        /// </summary>
        private bool StopExistingDsapiService()
        {
            try
            {
                // We're going to stop any DSAPI we find.  Pretty much the only way more than 1 would
                // exist is in our upgrade-patch scenarios.
                var dsapiPaths = GetDsapiExecutablePaths();
                if (dsapiPaths.Length < 1)
                {
                    Logging.Log.Info("No existing DSAPI service found to stop.  Continuing with installation.");
                    return true;
                }

                Logging.Log.Info("Stopping the existing DSAPI service...");

                // The first pick is cached in _dsapiPath, so later calls and the rollback in
                // PostPatchCleanup use the same executable. That first path is the greatest in
                // descending string order.
                var dsapiPath = string.IsNullOrWhiteSpace(_dsapiPath) ? dsapiPaths.First() : _dsapiPath;
                _dsapiPath = dsapiPath;

                ProcessStartInfo startinfo = new ProcessStartInfo
                {
                    FileName = dsapiPath,
                    Arguments = "--uninstall",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using (Process p = Process.Start(startinfo))
                {
                    if (!p.WaitForExit((int)TimeSpan.FromSeconds(60).TotalMilliseconds))
                    {
                        Logging.Log.Error("Could not stop the existing DSAPI service.");
                        return false;
                    }
                }

                Logging.Log.Info("DSAPI service stopped.");
                return true;
            }
            catch (Exception e)
            {
                Logging.Log.Error(e, "Could not stop the existing DSAPI service");
                return false;
            }
        }

        /// <summary>
        /// Enumerate all installations on the system for which we have a DSAPI.exe that we can use.
        /// </summary>
        private string[] GetProductPaths()
        {
            // Replaces each executable path, in the same array, with its containing folder and
            // keeps the order from GetDsapiExecutablePaths; for example, "...\app.100.5\dsapi.exe"
            // becomes "...\app.100.5".
            var allExecutablePaths = GetDsapiExecutablePaths();

            for (int i = 0; i < allExecutablePaths.Length; i++)
            {
                allExecutablePaths[i] = Path.GetDirectoryName(allExecutablePaths[i]);
            }

            return allExecutablePaths;
        }

        /// <summary>
        /// Searches recursively below the parent of this executable's folder for dsapi.exe and
        /// returns the paths in descending string order. The order compares characters, not
        /// numbers, so ".9." sorts ahead of ".10.". Returns an empty array when nothing is found or
        /// the search throws.
        /// </summary>
        private string[] GetDsapiExecutablePaths()
        {
            try
            {
                var currentInstallationPath = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName;
                var priorPaths = Directory.GetFiles(currentInstallationPath, "dsapi.exe", SearchOption.AllDirectories);

                if (priorPaths != null && priorPaths.Length > 0)
                {
                    return priorPaths.OrderByDescending(s => s).ToArray();
                }
            }
            catch(Exception e)
            {
                Logging.Log.Error(e, "Error when looking for DSAPI service executables");
            }

            return new string[0];
        }

        /// <summary>
        /// Carries telemetry state over from the newest previous build. When this build's datastore
        /// has no telemetry.db but the most recent previous program-data folder does, every
        /// top-level telemetry.* file there is copied in, overwriting same-named files. Nothing is
        /// copied if the current database exists or no previous folder or database is found, and
        /// errors are only logged.
        /// </summary>
        private void TryCopyExistingTelemetryDb()
        {
            try
            {
                var currentDirectory = Path.Combine(Directories.ProgramDataFolder, "datastore");
                var currentTelemetryDb = Path.Combine(currentDirectory, "telemetry.db");

                if(File.Exists(currentTelemetryDb))
                {
                    Logging.Log.Info("A telemetry database file exists for the current build.");
                    return;
                }

                string priorDirectory = Directories.PreviousProgramDataFolder;
                if (priorDirectory == null)
                {
                    Logging.Log.Info("No previously-installed product detected.  This installation will get a new system ID for telemetry.");
                    return;
                }

                var priorTelemetryDb = Path.Combine(priorDirectory, "datastore", "telemetry.db");
                if(!File.Exists(priorTelemetryDb))
                {
                    Logging.Log.Info($"The previous product did not appear to use telemetry (under '{priorDirectory}').  Telemetry will use the Tonopah GUID.");
                    return;
                }
                
                Directory.CreateDirectory(currentDirectory);
                // The telemetry.* pattern copies telemetry.db together with any other file that
                // shares that base name.
                var telemetryFiles = Directory.GetFiles(Path.Combine(priorDirectory, "datastore"), "telemetry.*", SearchOption.TopDirectoryOnly);
                foreach (var telemetryFile in telemetryFiles)
                {
                    var currentFilePath = Path.Combine(currentDirectory, Path.GetFileName(telemetryFile));
                    File.Copy(telemetryFile, currentFilePath, true);
                }
            }
            catch(Exception e)
            {
                Logging.Log.Error(e, "Could not load the previously-used system ID");
            }
        }
    }
}
