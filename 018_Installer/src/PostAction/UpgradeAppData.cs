/*
 * Migrates settings and data from a previous build's folder under the common application data
 * directory into the new installation's folder after install. ActionUpgradeAppData picks the
 * newest previous build id whose datastore folder exists. For a newer-layout build it duplicates
 * the whole folder. For an older build it creates a fresh SQLite appstate.db and translates
 * individual keys from the old database into it through GetAppstateValue, WriteAppstateValue and
 * CopyAppStateSetting. For older builds it also runs the old product's registered uninstaller from
 * a temp copy, copies event, snapshot and cached sysinfo files, and deletes the old folder. Each
 * database helper opens its own connection per call, so the only state shared between steps is the
 * files themselves and the static logger. Most helpers catch, log and report their own exceptions,
 * so the migration can continue past a failed step.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Common;
using Microsoft.Win32;
using NLog;


namespace Installer.PostAction
{
    static class UpgradeAppData
    {
        /// <summary>
        /// Class-wide NLog logger used by every method here; status messages and caught exceptions
        /// are written through it alongside the telemetry records.
        /// </summary>
        static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the whole migration for the new install. Returns false only when the new
        /// appstate.db cannot be created or the internet permission settings cannot be copied into
        /// it. Every other outcome returns true, including an exception caught by the outermost
        /// handler, so a migration problem does not fail the install.
        /// </summary>
        [PostInstallAction(20)]
        public static bool ActionUpgradeAppData(string installDirectory)
        {
            Log.Info("ActionUpgradeAppData");

            try
            {
                // Progress is reported to telemetry at each milestone under the same
                // post_install_action_upgrade_app_data name, so the last record received shows how
                // far a run got.
                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_upgrade_app_data", "Started");

                var previousBdids = BuildIds.Previous;

                var firstWickBdid = BuildIds.FirstWickBuild;
                // True when the process command line contains INTERNAL_PatchFromMsm anywhere; it
                // is a plain substring test, and it is only consulted in the newer-layout branch,
                // where it keeps the old folder from being deleted.
                var fromMsm = System.Environment.CommandLine.Contains("INTERNAL_PatchFromMsm");

                // Search for the latest BDID that has a corresponding %programdata% folder and database
                Log.Info("Searching for BDID to upgrade from...");
                // Sorts the previous build ids from highest to lowest and keeps the first one
                // whose MelvaTo\{id}\datastore folder exists under the common application data
                // folder. If none qualifies, FirstOrDefault yields 0, which the check below treats
                // as no prior install. Example: ids 5, 9 and 7 where only 7 and 5 have datastore
                // folders give 7.
                var bdid = previousBdids.OrderByDescending(bdid2 =>
                {
                    return bdid2;
                }).FirstOrDefault(bdid2 =>
                {
                    return Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("MelvaTo\\{0}\\datastore", bdid2)));
                });

                // Built before the zero check, so when no build was found it names a MelvaTo\0
                // folder; on that path it is never used because the method returns first.
                var oldAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("MelvaTo\\{0}", bdid));
                var newAppDataPath = TelemetryHelper.appDataDirectory();

                if (bdid == 0)
                {
                    Log.Info("There does not appear to be a previous SupportAssist product installed.  Skipping upgrade.");
                    return true;
                }

                // Plain string equality, so the skip only happens when
                // TelemetryHelper.appDataDirectory() returns exactly the same text, with the same
                // casing and separators.
                if (oldAppDataPath == newAppDataPath)
                {
                    Log.Info("The programdata folder is not changing in this installation (bdid is the same).  Skipping upgrade.");
                    return true;
                }


                // Builds at or above the first Wick build share the current folder layout, so
                // their folder is handed over whole and the key-by-key translation below is
                // skipped. Because this block always returns, everything after it runs only for
                // builds older than firstWickBdid.
                if (bdid >= firstWickBdid)
                {
                    Log.Info($"Merging data from the previous Wick build {bdid} into the new installation");
                    var dc = new DirectoryDuplicator(oldAppDataPath, newAppDataPath, new[] { "telemetry.db" });
                    // CopyFiles runs on a DirectoryDuplicator built from the old folder, the new
                    // folder and a list holding telemetry.db; no appstate.db is created or
                    // translated in this branch.
                    dc.CopyFiles();

                    if (!fromMsm)
                    {
                        // Recursive delete of the old folder, left in place when the patch comes
                        // from the MSM. An exception here reaches the outermost catch, which still
                        // returns true.
                        Directory.Delete(oldAppDataPath, true);
                    }

                    return true;
                }

                Log.Info("Attempting upgrade from build ID " + bdid);

                // Prepare the new product's %programdata% folder for data
                TryCreateDirectory(newAppDataPath);

                // The new folder and its datastore subfolder must exist before the database file
                // is created in it. TryCreateDirectory swallows its own failures, so a failure
                // here surfaces as a failed database creation just below.
                TryCreateDirectory(Path.Combine(newAppDataPath, "datastore"));

                // The whole appstate translation happens only when the new appstate.db is absent.
                // If it already exists, no settings are carried over, but the uninstaller run and
                // the file copies further down still take place.
                if (!File.Exists(Path.Combine(newAppDataPath, @"datastore\appstate.db")))
                {
                    Log.Info("New appstate DB does not yet exist.  Creating file at " + Path.Combine(newAppDataPath, @"datastore\appstate.db"));
                    // Create a new Appstate db
                    if (!CreateNewAppstateDb(Path.Combine(newAppDataPath, @"datastore\appstate.db")))
                    {
                        TelemetryHelper.pushTelemetryInstallRecord("failure_post_install_action_upgrade_app_data", "Failure creating appstate.db");

                        // If new appstate.db create fails then skip the rest of the data migration
                        return false;
                    }

                    var oldAppStateDbPath = Path.Combine(oldAppDataPath, @"datastore\appstate.db");

                    // A missing old database is not an error: the new, empty database is kept and
                    // the method moves on to the uninstall and file-copy steps.
                    if (!File.Exists(oldAppStateDbPath))
                    {
                        Log.Info("The previous build's appstate data store does not exist.  Skipping the data upgrade.");
                    }
                    else
                    {
                        var appstateFile = new FileInfo(oldAppStateDbPath);
                        // A zero-length file cannot hold the AppState table, so the settings copy
                        // is skipped exactly as for a missing file.
                        if (appstateFile.Length == 0)
                        {
                            Log.Info("The previous build's appstate data store appears to be corrupted.  Skipping the data upgrade.");
                        }
                        else
                        {
                            Log.Info("Upgrading permissions settings...");

                            var newAppStateDbPath = Path.Combine(newAppDataPath, @"datastore\appstate.db");
                            // This is the only settings step whose failure stops the migration. It
                            // returns false before proxy, schedule and other settings are touched
                            // and before the old product is uninstalled.
                            if (!CopyAppStateInternetSettings(oldAppStateDbPath, newAppStateDbPath))
                            {
                                TelemetryHelper.pushTelemetryInstallRecord("failure_post_install_action_upgrade_app_data", "Failure copying appstate.db internet settings");

                                // If new appstate.db Internet setting copy fails then skip the rest of the data migration
                                return false;
                            }

                            Log.Info("Copying proxy settings...");

                            // The proxy and schedule copies report their own failures and return
                            // nothing, so their outcome does not affect the steps after them.
                            CopyProxySettings(oldAppStateDbPath, newAppStateDbPath);

                            Log.Info("Copying the hardware scan schedule...");

                            // Takes only the new database path, because the schedule is read from
                            // the old product's scheduled task file under the Windows folder
                            // rather than from the old database.
                            CopyMonthlyTaskSchedule(newAppStateDbPath);

                            Log.Info("Copying the AWR-related settings...");

                            // AWR
                            CopyAppStateSetting(oldAppStateDbPath, newAppStateDbPath, "Scriptlet.State.AwrLastCheckDate", "dsapi.awr.last.check.time");
                            // Each AWR value is copied under its new dsapi key, keeping the old
                            // row's filter and timestamp; a key absent from the old database is
                            // silently skipped.
                            CopyAppStateSetting(oldAppStateDbPath, newAppStateDbPath, "Scriptlet.State.UtcWarrantyEndDate", "dsapi.awr.cached.end.date");

                            try
                            {
                                // Language
                                var oldLanguageFile = Path.Combine(oldAppDataPath, @"datastore\language.txt");
                                // Language handling has its own try, so a bad or unreadable
                                // language.txt only logs a warning and the remaining settings are
                                // still copied.
                                if (File.Exists(oldLanguageFile))
                                {
                                    Log.Info("Copying the language setting from SA 2.0 to 2.2...");

                                    // Surrounding whitespace and line breaks are trimmed, so a
                                    // file containing en-US followed by a newline yields en-US.
                                    var languageInFile = File.ReadAllText(oldLanguageFile)?.Trim();

                                    if (string.IsNullOrEmpty(languageInFile))
                                    {
                                        Log.Info("The SA 2.0 language.txt file existed but had no contents.  Not setting the language in 2.2");
                                    }
                                    else
                                    {
                                        Log.Info("SA 2.0 used the language {0}, setting key 'dsapi.locale' accordingly", languageInFile);

                                        // This will throw CultureNotFoundException if the language tag in
                                        // the language.txt file isn't valid.
                                        CultureInfo.CreateSpecificCulture(languageInFile);

                                        // The language code is stored in an appstate value.  Since the language code is
                                        // validated above, it is safe to write it to the db directly.
                                        WriteAppstateValue(newAppStateDbPath, new AppstateValue { Key = "dsapi.locale", Value = languageInFile });
                                    }
                                }
                            }
                            catch (CultureNotFoundException ex)
                            {
                                // This handler must come before the general one. It catches tags
                                // that CreateSpecificCulture rejects, while other failures, such
                                // as file access errors, fall to the next handler.
                                Log.Warn(ex, "The SA 2.0 language setting does not appear to be valid.  Not setting the language in 2.2");
                            }
                            catch (Exception ex)
                            {
                                Log.Warn(ex, "Encountered an error when copying the language file from SA 2.0 to the 2.2 folder");
                            }

                            Log.Info("Copying the notification level settings...");

                            var notificationLevels = GetAppstateValue(oldAppStateDbPath, "Scriptlet.State.EnabledAlertNotificationLevels");
                            if (notificationLevels != null)
                            {
                                // Each flag is a case-sensitive substring test on the stored text.
                                // Example: a value of "Fail, Warning" yields True for Fail and
                                // Warning and False for Pass, written as the strings True, True
                                // and False to the high, medium and low keys. When the old key is
                                // absent, none of the three keys is written.
                                var failLevel = notificationLevels.Value.Contains("Fail");
                                var warnLevel = notificationLevels.Value.Contains("Warning");
                                var passLevel = notificationLevels.Value.Contains("Pass");

                                WriteAppstateValue(newAppStateDbPath, "dsapi.notificationhigh", failLevel.ToString());
                                WriteAppstateValue(newAppStateDbPath, "dsapi.notificationmedium", warnLevel.ToString());
                                WriteAppstateValue(newAppStateDbPath, "dsapi.notificationlow", passLevel.ToString());
                            }

                            // Runs last among the settings steps; it copies the per-addon keys one
                            // by one and ignores which of them were missing.
                            HelperCopyAddonAppStateSettings(oldAppStateDbPath, newAppStateDbPath);
                        }
                    }
                }

                // When the WSSAT 2.2 build installer is run, it runs the previous product installation's
                // uninstaller to clean up all the stuff that newer installers don't track (like
                // extra registry keys and startmenu shortcuts, etc).
                // Now finally, we have a build (Castlevania) that does uninstalls w/ the WiX installer and is now
                // leaving the SA 2.0 artifacts hanging around that conflict with the installer (because the SA 2.0 uninstaller
                // is no longer ran by the installer).  We'll need to programmatically upgrade their SA 2.0 installation just like we did for WSSAT 2.0

                // Run uninstaller
                var registryUninstallString = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\PelviMex for Windows", "UninstallString", null);
                // The uninstall step runs only when the old product's Uninstall registry entry has
                // a non-blank UninstallString; otherwise the data copy below still continues.
                // Before running it, three values under the product's HKLM key are removed. Each
                // removal is independent and no-throw, so a missing key or value is ignored.
                if (!string.IsNullOrWhiteSpace(registryUninstallString))
                {
                    // Delete SA2.0/WSSAT-standing registry values to pretend like the product never existed.  This way the product will install as a normal fresh install
                    Array.ForEach(new[]
                    {
                        "StartMenuFolder",
                        "StartMenuShortcut",
                        "DesktopShortcut"
                    }, v => DeleteRegistryValueNoThrow(Registry.LocalMachine, @"Software\PelviMex\PelviMex for Windows", v));

                    // The registry value holds the uninstaller path plus arguments, but we simply want the installation folder

                    var spacelessPieces = registryUninstallString.ToLowerInvariant().IndexOf("uninstaller.exe");

                    // IndexOf runs on a lowercased copy only to find uninstaller.exe regardless of
                    // case; both substrings are cut from the original string, so its casing is
                    // kept. Example: C:\Program Files\App\Uninstaller.exe /x gives the directory
                    // C:\Program Files\App\ and the path C:\Program Files\App\Uninstaller.exe.
                    var uninstallerDirectory = registryUninstallString.Substring(0, spacelessPieces);
                    var oldUninstallerPath = registryUninstallString.Substring(0, spacelessPieces + "uninstaller.exe".Length);
                    // Failures that escape the inner block, such as from Path.GetTempPath, are
                    // logged here so the event and snapshot copies below still run.
                    try
                    {
                        Log.Info("Running the SA 2.0 uninstaller...");

                        // We temporarily copy the uninstaller to the temp directory
                        // so it can do its uninstall work without being in the way (i.e. leaving a locked directory)

                        var tempUninstaller = Path.Combine(Path.GetTempPath(), "_uninst_supportassist.exe");

                        // The copy goes to a fixed name in the temp folder. File.Copy is called
                        // with overwrite true, so a leftover file from an earlier run is replaced.
                        try
                        {
                            // We must copy the uninstaller first because it won't delete itself if it is the executing module
                            File.Copy(oldUninstallerPath, tempUninstaller, true);

                            Log.Info($"Running the uninstaller for build {bdid}");

                            // The original install folder goes after _?= because the uninstaller
                            // now runs from the temp folder rather than from that folder.
                            var arguments = "/arp /S _?=" + uninstallerDirectory;

                            // UseShellExecute false with CreateNoWindow starts the executable
                            // directly without a console window.
                            var startInfo = new ProcessStartInfo
                            {
                                FileName = tempUninstaller,
                                Arguments = arguments,
                                CreateNoWindow = true,
                                UseShellExecute = false
                            };

                            TelemetryHelper.pushTelemetryInstallRecord("post_install_action_upgrade_app_data", $"Running prior uninstaller for bdid: {bdid}");

                            using (var uninstaller = Process.Start(startInfo))
                            {
                                // WaitForExit has no timeout, so the migration blocks until the
                                // old uninstaller finishes; the exit code is only logged and
                                // reported, never checked.
                                uninstaller.WaitForExit();
                                Log.Info("The previous product's uninstaller returned exit code: {0}", uninstaller.ExitCode);
                                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_upgrade_app_data", $"Prior uninstaller exitCode: {uninstaller.ExitCode}" );
                            }
                        }
                        catch (Exception ex)
                        {
                            const string message = "Error occurred while attempting to start the old uninstaller";
                            Log.Error(ex, message);
                            TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                        }
                        finally
                        {
                            // Runs whether or not the uninstaller started, removing the temp copy.
                            // A delete failure, such as the file still being locked, is logged
                            // rather than thrown.
                            try
                            {
                                Log.Info("Cleaning up temporary uninstaller copy: {0}", tempUninstaller);
                                File.Delete(tempUninstaller);
                            }
                            catch (Exception ex)
                            {
                                const string message = "Failed to delete the temporary copy of the uninstaller";
                                Log.Error(ex, message);
                                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        const string message = "Error occurred while attempting to construct temporary uninstaller path";
                        Log.Error( ex, message);
                        TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                    }
                }
                else
                {
                    Log.Info($"A %programdata% folder exists for build {bdid}, but the product itself does not appear to be installed. Continuing upgrade of data.");
                    TelemetryHelper.pushTelemetryInstallRecord("post_install_action_upgrade_app_data", $"ProgramData folder exists without product installed for bdid: {bdid}");
                }

                Log.Info("Copying the historical events...");

                // event.db is copied with overwrite, replacing any event.db already in the new
                // datastore; a missing old file just skips the copy.
                if (File.Exists(Path.Combine(oldAppDataPath, @"datastore\event.db")))
                {
                    File.Copy(Path.Combine(oldAppDataPath, @"datastore\event.db"), Path.Combine(newAppDataPath, @"datastore\event.db"), true);
                    TelemetryHelper.pushTelemetryInstallRecord("post_install_action_upgrade_app_data", "Event.db copy complete");
                }

                Log.Info("Copying snapshot data...");

                // Snapshots folder
                TryCreateDirectory(Path.Combine(newAppDataPath, "snapshots"));
                // All four snapshot subfolders are created first, because CopySnapshotFolder
                // copies files into them without creating folders itself.
                TryCreateDirectory(Path.Combine(newAppDataPath, @"snapshots\hardware"));
                TryCreateDirectory(Path.Combine(newAppDataPath, @"snapshots\performance"));
                TryCreateDirectory(Path.Combine(newAppDataPath, @"snapshots\smartdata"));
                TryCreateDirectory(Path.Combine(newAppDataPath, @"snapshots\software"));

                // Execution only reaches here for builds older than firstWickBdid, so each call
                // reads a top-level folder such as oldAppDataPath\hardware and writes into
                // snapshots\hardware. Each call fails independently, and its result is ignored.
                CopySnapshotFolder(oldAppDataPath, newAppDataPath, "hardware", bdid, firstWickBdid);
                CopySnapshotFolder(oldAppDataPath, newAppDataPath, "performance", bdid, firstWickBdid);
                CopySnapshotFolder(oldAppDataPath, newAppDataPath, "smartdata", bdid, firstWickBdid);
                CopySnapshotFolder(oldAppDataPath, newAppDataPath, "software", bdid, firstWickBdid);

                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_upgrade_app_data", "Snapshot folders copied successfully");

                // Cache folder (full sysinfo)
                TryCreateDirectory(Path.Combine(newAppDataPath, @"cache"));

                try
                {
                    // The two sysinfo files are copied under new names without overwriting.
                    // IOException covers a missing source, since FileNotFoundException and
                    // DirectoryNotFoundException derive from it, as well as an existing
                    // destination, so either case is ignored. Other exception types reach the
                    // outermost handler.
                    File.Copy(Path.Combine(oldAppDataPath, @"cache\unfilteredsysinfo.xml"), Path.Combine(newAppDataPath, @"cache\full_sysinfo.xml"), false);
                }
                catch (IOException) { }  // It probably doesn't exist, which is fine

                try
                {
                    File.Copy(Path.Combine(oldAppDataPath, @"cache\filteredsysinfo.xml"), Path.Combine(newAppDataPath, @"cache\filtered_sysinfo.xml"), false);
                }
                catch (IOException) { }  // It probably doesn't exist, which is fine


                try
                {
                    Log.Info("Cleaning up the old build's files in %programdata%...");
                    // Unlike the newer-layout branch, this recursive delete does not depend on the
                    // MSM flag; a failure is logged and the method still reports success.
                    Directory.Delete(oldAppDataPath, true);
                    TelemetryHelper.pushTelemetryInstallRecord("post_install_action_upgrade_app_data", "Removed old appdata directory");
                }
                catch (Exception ex)
                {
                    const string message = "Failed to remove previous product's %programdata% folder";
                    Log.Error(ex, message);
                    TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                }

                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_upgrade_app_data", "Completed successfully");

                return true;
            }
            catch (Exception ex)
            {
                const string message = "Failed to upgrade installation data from previous build";
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                // Returns true even after an unexpected exception, so a failed migration shows up
                // in logs and telemetry but does not fail the install.
                return true;
            }
        }

        /// <summary>
        /// Each call copies one old key into the new database under an addon.* name, keeping the
        /// old row's value, filter and timestamp. Keys absent from the old database are skipped,
        /// and the false results are ignored. A few old keys are copied to more than one new key so
        /// that each addon gets its own copy. alerts.warranty.oop.ship.date goes to three entries,
        /// and script.lasttestrun and warranty.start.forced.awr.refresh.date go to two each.
        /// </summary>
        private static void HelperCopyAddonAppStateSettings(string oldDb, string newDb)
        {
            // Note: an Addon is a now-defunct way to do what we used to do with Plugins.
            // Addons enable scripts to run, downloads, and settings before a scan executes.
            // All of the `addon.{pluginId}.{key}` settings from SA 2.0 are simply copied 1:1 to
            // SA 2.2 with the same keys.
            // Some addons are not copied because their new equivalents are implemented in 2.2 such
            // as AWR binaries.
            // Some items were renamed to have a uniform naming pattern.

            // These settings are mappings of an SA 2.0 non-internal Plugin ID to resolved settings
            // data they presumably wrote in to SA 2.0 settings over time

            // IMS000982
            CopyAppStateSetting(oldDb, newDb, "warranty.hidden.for.oop", "addon.IMS000982.warranty.hidden.for.oop");
            // Every call opens one SQLite connection to read and another to write, so this method
            // performs many short connections in sequence against both files.
            CopyAppStateSetting(oldDb, newDb, "alerts.warranty.us.npos.viewed", "addon.IMS000982.warranty.us.npos.viewed");
            CopyAppStateSetting(oldDb, newDb, "alerts.warranty.awr.ship.date", "addon.IMS000982.warranty.awr.ship.date");
            CopyAppStateSetting(oldDb, newDb, "alerts.warranty.us.npos.showin10", "addon.IMS000982.warranty.us.npos.showin10");
            CopyAppStateSetting(oldDb, newDb, "WarrantyEntitlements", "addon.IMS000982.warranty.entitlements");
            CopyAppStateSetting(oldDb, newDb, "warranty.json.check", "addon.IMS000982.warranty.json.check");
            CopyAppStateSetting(oldDb, newDb, "warranty.awr.change.found", "addon.IMS000982.warranty.awr.change.found");
            CopyAppStateSetting(oldDb, newDb, "warranty.start.forced.awr.refresh.date", "addon.IMS000982.warranty.start.forced.awr.refresh.date");
            CopyAppStateSetting(oldDb, newDb, "warranty.awr.stop.refresh", "addon.IMS000982.warranty.awr.stop.refresh");
            CopyAppStateSetting(oldDb, newDb, "alerts.warranty.oop.ship.date", "addon.IMS000982.warranty.oop.ship.date");

            // IMS000984
            CopyAppStateSetting(oldDb, newDb, "script.lasttestrun", "addon.IMS000984.script.lasttestrun");
            // Same old key as in the IMS000982 group; reading it again gives the IMS000984 entry
            // an independent row.
            CopyAppStateSetting(oldDb, newDb, "alerts.warranty.oop.ship.date", "addon.IMS000984.warranty.oop.ship.date");
            CopyAppStateSetting(oldDb, newDb, "warranty.start.forced.awr.refresh.date", "addon.IMS000984.warranty.start.forced.awr.refresh.date");

            // IMS000985
            CopyAppStateSetting(oldDb, newDb, "script.lasttestrun", "addon.IMS000985.script.lasttestrun");

            // Berlinetta
            CopyAppStateSetting(oldDb, newDb, "alerts.berlinetta.battery.etag", "addon.Berlinetta.Battery.PFR.etag");
            CopyAppStateSetting(oldDb, newDb, "alerts.berlinetta.battery.targeted", "addon.Berlinetta.Battery.PFR.targeted");
            CopyAppStateSetting(oldDb, newDb, "alerts.berlinetta.battery.targetedbyoldlist", "addon.Berlinetta.Battery.PFR.targetedbyoldlist");
            CopyAppStateSetting(oldDb, newDb, "alerts.berlinetta.battery.donotshowagain", "addon.Berlinetta.Battery.PFR.donotshowagain");

            // DB1207
            CopyAppStateSetting(oldDb, newDb, "alerts.warranty.oop.ship.date", "addon.DB1207.warranty.oop.ship.date");

            // Driver Update
            // This is the Inspiron 5720/7720, 5520 Pro Touchscreen Update
            CopyAppStateSetting(oldDb, newDb, "bb86dfdb_c5f2_448e_8027_7f6073501ff1.Executed", "addon.Driver.Update.Inspiron.Mouse.Win8Win81.executed");
            // Old keys with the same identifier prefix differ only in their property suffix, and
            // each suffix maps to a matching lowercase suffix under the new name.
            CopyAppStateSetting(oldDb, newDb, "bb86dfdb_c5f2_448e_8027_7f6073501ff1.DownloadGuid", "addon.Driver.Update.Inspiron.Mouse.Win8Win81.download.guid");
            CopyAppStateSetting(oldDb, newDb, "bb86dfdb_c5f2_448e_8027_7f6073501ff1.FileUploaded", "addon.Driver.Update.Inspiron.Mouse.Win8Win81.file.uploaded");
            CopyAppStateSetting(oldDb, newDb, "bb86dfdb_c5f2_448e_8027_7f6073501ff1.FirstDownloadAttemptDate", "addon.Driver.Update.Inspiron.Mouse.Win8Win81.first.download.attempt.date");

            // This is the Inspiron 5720/7720, 5520 Pro Touchscreen Update Win7
            CopyAppStateSetting(oldDb, newDb, "_7a7b8335_a591_4c1b_80ce_4c6ad2235a19.Executed", "addon.Driver.Update.Inspiron.Mouse.Win7.executed");
            CopyAppStateSetting(oldDb, newDb, "_7a7b8335_a591_4c1b_80ce_4c6ad2235a19.DownloadGuid", "addon.Driver.Update.Inspiron.Mouse.Win7.download.guid");
            CopyAppStateSetting(oldDb, newDb, "_7a7b8335_a591_4c1b_80ce_4c6ad2235a19.FileUploaded", "addon.Driver.Update.Inspiron.Mouse.Win7.file.uploaded");
            CopyAppStateSetting(oldDb, newDb, "_7a7b8335_a591_4c1b_80ce_4c6ad2235a19.FirstDownloadAttemptDate", "addon.Driver.Update.Inspiron.Mouse.Win7.first.download.attempt.date");

            // This is the Inspiron 3543/3443/5749 Realtek Driver (Win 8)
            CopyAppStateSetting(oldDb, newDb, "_4bdf437b_8ae8_4aac_a526_c28d4a12da6a.Executed", "addon.Driver.Update.Inspiron.Realtek.Win8Win81.executed");
            CopyAppStateSetting(oldDb, newDb, "_4bdf437b_8ae8_4aac_a526_c28d4a12da6a.DownloadGuid", "addon.Driver.Update.Inspiron.Realtek.Win8Win81.download.guid");
            CopyAppStateSetting(oldDb, newDb, "_4bdf437b_8ae8_4aac_a526_c28d4a12da6a.FileUploaded", "addon.Driver.Update.Inspiron.Realtek.Win8Win81.file.uploaded");
            CopyAppStateSetting(oldDb, newDb, "_4bdf437b_8ae8_4aac_a526_c28d4a12da6a.FirstDownloadAttemptDate", "addon.Driver.Update.Inspiron.Realtek.Win8Win81.first.download.attempt.date");

            // This is the Inspiron 5548/5448/5543/5443/ V-3148 Broadcom Driver update
            CopyAppStateSetting(oldDb, newDb, "f827542d_625e_48d6_8d0f_f2dc4f309820.Executed", "addon.Driver.Update.InspironVostro.Broadcom.executed");

            // This is the Inspiron 3543, 3443 and 5749 Touchpad Update
            CopyAppStateSetting(oldDb, newDb, "_45eaa9bf_5168_456b_bedb_b7785b8983be.Executed", "addon.Driver.Update.Inspiron.3543.3443.5749.Touchpad.executed");
            CopyAppStateSetting(oldDb, newDb, "_45eaa9bf_5168_456b_bedb_b7785b8983be.DownloadGuid", "addon.Driver.Update.Inspiron.3543.3443.5749.Touchpad.download.guid");
            CopyAppStateSetting(oldDb, newDb, "_45eaa9bf_5168_456b_bedb_b7785b8983be.FileUploaded", "addon.Driver.Update.Inspiron.3543.3443.5749.Touchpad.file.uploaded");
            CopyAppStateSetting(oldDb, newDb, "_45eaa9bf_5168_456b_bedb_b7785b8983be.FirstDownloadAttemptDate", "addon.Driver.Update.Inspiron.3543.3443.5749.Touchpad.first.download.attempt.date");

            // This is the Inspiron 5548/5448/5543/5443 Touchpad Update
            CopyAppStateSetting(oldDb, newDb, "df9b22c6_4361_4d66_8042_63469a8ff817.Executed", "addon.Driver.Update.Inspiron.5548.5448.5543.5443.Touchpad.executed");

            // This is the Inspiron 3542/3442/5748/V-3146/3446/3546 Touchpad Update
            CopyAppStateSetting(oldDb, newDb, "_79a2067b_b2db_46ad_87c6_a7ca4672e69e.Executed", "addon.Driver.Update.Inspiron.3542.3442.5748.Vostro.3446.3546.Touchpad.executed");

            // This is the Inspiron 3647 and 3847 Realtek Driver
            CopyAppStateSetting(oldDb, newDb, "_30f76ca3_c90d_41ca_bd3b_47f8054d9268.Executed", "addon.Driver.Update.Inspiron.3647.3847.Realtek.executed");

            // This is the Inspiron 5378 Touchscreen
            CopyAppStateSetting(oldDb, newDb, "Torritix5378Touchscreen.Done", "addon.Driver.Update.Inspiron.5378.Touchscreen.done");

            // This is the Astro 15 Wrong VRAM
            CopyAppStateSetting(oldDb, newDb, "alerts.astro15.vram.fixed.value", "addon.Astro.15.Wrong.VRAM.PFR.fixed.value");

            // This is the Coral2 Wifi
            CopyAppStateSetting(oldDb, newDb, "coral2wifi.addon.run.success", "addon.Coral2.Intel.WLAN.NonIndonesia.run.success");

            // Tobii
            CopyAppStateSetting(oldDb, newDb, "b3d2139d_8416_4673_936f_b3e27e824178.Guid", "addon.Driver.Update.TobiiEyeXLiteInstaller.guid");
            CopyAppStateSetting(oldDb, newDb, "b3d2139d_8416_4673_936f_b3e27e824178.ExecutableUrl", "addon.Driver.Update.TobiiEyeXLiteInstaller.executable.url");
            CopyAppStateSetting(oldDb, newDb, "b3d2139d_8416_4673_936f_b3e27e824178.OutputFile", "addon.Driver.Update.TobiiEyeXLiteInstaller.output.file");
            CopyAppStateSetting(oldDb, newDb, "b3d2139d_8416_4673_936f_b3e27e824178.StartTime", "addon.Driver.Update.TobiiEyeXLiteInstaller.start.time");

            // QVC McAfee
            CopyAppStateSetting(oldDb, newDb, "qvc.mcafee.bits_guid", "addon.QVC.McAfee.Inspiron.3052.bits.guid");
            CopyAppStateSetting(oldDb, newDb, "qvc.mcafee.complete", "addon.QVC.McAfee.Inspiron.3052.complete");
            CopyAppStateSetting(oldDb, newDb, "qvc.mcafee.not_targeted", "addon.QVC.McAfee.Inspiron.3052.not_targeted");
            CopyAppStateSetting(oldDb, newDb, "_91f4731b_03a2_4b7f_b717_263299b98ce7.Guid", "addon.QVC.McAfee.Inspiron.3052.guid");
            CopyAppStateSetting(oldDb, newDb, "_91f4731b_03a2_4b7f_b717_263299b98ce7.ExecutableUrl", "addon.QVC.McAfee.Inspiron.3052.executable.url");
            CopyAppStateSetting(oldDb, newDb, "_91f4731b_03a2_4b7f_b717_263299b98ce7.OutputFile", "addon.QVC.McAfee.Inspiron.3052.output.file");
            CopyAppStateSetting(oldDb, newDb, "_91f4731b_03a2_4b7f_b717_263299b98ce7.StartTime", "addon.QVC.McAfee.Inspiron.3052.start.time");


            // PFRs

            // Celtic - Latitude PFR
            CopyAppStateSetting(oldDb, newDb, "alerts.celticpfr.etag", "addon.Celtic.Battery.PFR.Latitude.7370.etag");
            CopyAppStateSetting(oldDb, newDb, "alerts.celticpfr.targeted", "addon.Celtic.Battery.PFR.Latitude.7370.targeted");
            CopyAppStateSetting(oldDb, newDb, "alerts.celticpfr.donotshowagain", "addon.Celtic.Battery.PFR.Latitude.7370.donotshowagain");
            CopyAppStateSetting(oldDb, newDb, "alerts.celticpfr.click", "addon.Celtic.Battery.PFR.Latitude.7370.click");

            // ET003299 - 240W AC Adapter 0MFK9
            CopyAppStateSetting(oldDb, newDb, "alerts.et003299nopowerpfr.etag", "addon.ET003299.240W.AC.Adapter.0MFK9.PFR.etag");
            CopyAppStateSetting(oldDb, newDb, "alerts.et003299nopowerpfr.targeted", "addon.ET003299.240W.AC.Adapter.0MFK9.PFR.targeted");
            CopyAppStateSetting(oldDb, newDb, "alerts.et003299nopowerpfr.donotshowagain", "addon.ET003299.240W.AC.Adapter.0MFK9.PFR.donotshowagain");
            CopyAppStateSetting(oldDb, newDb, "alerts.et003299nopowerpfr.click", "addon.ET003299.240W.AC.Adapter.0MFK9.PFR.click");

            // ET003333 - Precision 5820 (425W PSU) 3W8F7
            CopyAppStateSetting(oldDb, newDb, "alerts.et00333precisionpfr.etag", "addon.ET003333.Precision.5820.425W.PSU.3W8F7.PFR.etag");
            CopyAppStateSetting(oldDb, newDb, "alerts.et00333precisionpfr.targeted", "addon.ET003333.Precision.5820.425W.PSU.3W8F7.PFR.targeted");
            CopyAppStateSetting(oldDb, newDb, "alerts.et00333precisionpfr.donotshowagain", "addon.ET003333.Precision.5820.425W.PSU.3W8F7.PFR.donotshowagain");
            CopyAppStateSetting(oldDb, newDb, "alerts.et00333precisionpfr.click", "addon.ET003333.Precision.5820.425W.PSU.3W8F7.PFR.click");
        }


        /// <summary>
        /// Opens the subkey writable and removes one value. A missing subkey gives null from
        /// OpenSubKey, so nothing happens, and DeleteValue with false ignores a missing value.
        /// Other errors, such as access denied, are logged and reported instead of thrown.
        /// </summary>
        static void DeleteRegistryValueNoThrow(RegistryKey root, string subKeyPath, string value)
        {
            try
            {
                using (var subKey = root.OpenSubKey(subKeyPath, true))
                {
                    subKey?.DeleteValue(value, false);
                }
            }
            catch (Exception ex)
            {
                var message = $"Error deleting registry key (root = {root}, subkey = {subKeyPath}, value = {value})";
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
            }
        }

        /// <summary>
        /// Returns true only when it actually created the directory. An existing directory and a
        /// failure both return false, so the two cannot be told apart from the result.
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        private static bool TryCreateDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    return false;
                }

                Directory.CreateDirectory(path);

                return true;
            }
            catch (Exception ex)
            {
                var message = "Failed to create the directory '" + path + "'";
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());

                return false;
            }
        }

        // Where 'dbPath' is a full absolute path to a database file.
        // If the table already exists, creating it throws and this returns false.
        private static bool CreateNewAppstateDb(string dbPath)
        {
            try
            {
                // New=True with the Data Source path has the provider create the database file
                // when it does not exist yet.
                using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + dbPath + ";" + "New=True;" + "Version=3;"))
                {
                    c.Open();

                    // The four TEXT columns are in the order key, data, filterGroup, dateTime.
                    // GetAppstateValue reads them by position, and both insert statements in this
                    // file supply values in this order.
                    using (var cmd = new System.Data.SQLite.SQLiteCommand("create table `AppState` (`key` TEXT, `data` TEXT, `filterGroup` TEXT, `dateTime` TEXT)", c))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // The unique index on key is what makes insert or replace overwrite an
                    // existing row for the same key instead of adding a duplicate.
                    using (var cmd = new System.Data.SQLite.SQLiteCommand("create unique index `AppState-key` on `AppState` (`key`)", c))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                const string message = "Failed to create new appstate database during upgrade";
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                return false;
            }
        }

        /// <summary>
        /// In-memory form of one AppState row: Key, Value, Filter and Timestamp map to the key,
        /// data, filterGroup and dateTime columns in that order. Fields default to empty strings,
        /// and Timestamp defaults to the local time when the object is created plus the offset
        /// suffix.
        /// </summary>
        private class AppstateValue
        {
            public string Key = "";
            public string Value = "";
            public string Filter = "";
            // e.g. "20170710105852.833632-420"
            public string Timestamp = DateTime.Now.ToString("yyyyMMddHHmmss.ffffff") + TzOffsetStr;

            // Example: "-420"
            public static string TzOffsetStr
            {
                // Uses the zone's base offset in whole minutes, so daylight saving time is not
                // included. A plus sign is added for zero and positive offsets: UTC gives +0 and
                // UTC+5:30 gives +330, while a negative value carries its own minus sign.
                get { var min = (int)System.TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
                    if (min >= 0)
                    {
                        return string.Format("+{0}", min);
                    }
                    else
                    {
                        return string.Format("{0}", min);
                    }
                }
            }
        }

        // Where 'db' is a full absolute path to a database file
        private static AppstateValue GetAppstateValue(string db, string keyName)
        {
            // Returns the first matching row, or null when no row matches. Any error, such as a
            // missing table or file, is logged and also yields null, so callers cannot tell a
            // missing key from a failed read.
            try
            {
                AppstateValue setting = null;

                using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + db + ";"))
                {
                    c.Open();

                    // SQLite matches table names without regard to case, so appstate finds the
                    // AppState table created by CreateNewAppstateDb. The key is bound as a
                    // parameter, and select * relies on the column order key, data, filterGroup,
                    // dateTime.
                    using (var cmd = new System.Data.SQLite.SQLiteCommand("select * from appstate where key = @key", c))
                    {
                        cmd.Parameters.AddWithValue("@key", keyName);

                        using (var reader = cmd.ExecuteReader())
                        {
                            // Only the first row is read; in databases created here the unique
                            // index allows at most one row per key.
                            if (reader.Read())
                            {
                                setting = new AppstateValue
                                {
                                    Key = reader.GetString(0),
                                    Value = reader.GetString(1),
                                    Filter = reader.GetString(2),
                                    Timestamp = reader.GetString(3)
                                };
                            }
                        }
                    }
                }

                return setting;
            }
            catch (Exception ex)
            {
                var message = "Failed to read appstate setting: " + keyName;
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                return null;
            }
        }

        // Where 'db' is a full absolute path to a database file
        private static bool WriteAppstateValue(string db, AppstateValue setting)
        {
            // Returns false after logging on any error; most callers in this file ignore the
            // result.
            try
            {
                using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + db + ";"))
                {
                    c.Open();

                    // Positional insert of all four columns. With the unique key index, an
                    // existing row for the key is replaced whole, including its filter and
                    // timestamp.
                    using (var cmd = new System.Data.SQLite.SQLiteCommand(
                        "insert or replace into appstate values (@key, @value, @filter, @timestamp)", c))
                    {
                        cmd.Parameters.AddWithValue("@key", setting.Key);
                        cmd.Parameters.AddWithValue("@value", setting.Value);
                        cmd.Parameters.AddWithValue("@filter", setting.Filter);
                        cmd.Parameters.AddWithValue("@timestamp", setting.Timestamp);
                        cmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                var message = "Failed to write appstate setting: " + setting.Key;
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                return false;
            }
        }

        // This simplified variant is provided so that strings typed by hand inside the
        // application can be pushed in to the database without using the entire AppstateValue class.
        // This method will handle setting a "modified" timestamp automatically.
        // Where 'db' is a full absolute path to a database file
        private static bool WriteAppstateValue(string db, string key, string value)
        {
            // Filter stays empty, so only key and value come from the caller.
            var s = new AppstateValue();
            s.Key = key;
            s.Value = value;
            return WriteAppstateValue(db, s);
        }

        // Both oldDbPath and newDbPath are Appstate databases, but one is from a previous build, the other is new
        private static bool CopyAppStateInternetSettings(string oldDbPath, string newDbPath)
        {
            try
            {
                using (var c1 = new System.Data.SQLite.SQLiteConnection("Data Source=" + oldDbPath + ";"))
                {
                    using (var c2 = new System.Data.SQLite.SQLiteConnection("Data Source=" + newDbPath + ";"))
                    {
                        c1.Open();
                        c2.Open();

                        // Defaults are allow upload and allow download
                        var allowUpload = true;
                        var allowDownload = true;
                        var dataOfLastChange = "";

                        // Reads both permission rows from the old database. A row without the
                        // exact enabling value turns its flag off: allow_internet_access must be
                        // true, and internet_access_upload_level must be 4. Missing rows keep the
                        // default of allowed. Example: false and 4 give download False and upload
                        // True.
                        using (var cmd1 = new System.Data.SQLite.SQLiteCommand("select key,data,dateTime from appstate where key in ('allow_internet_access', 'internet_access_upload_level')", c1))
                        {
                            using (var reader = cmd1.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var setting = reader.GetString(0);
                                    var data = reader.GetString(1);
                                    // Overwritten on each row, so the timestamp kept is from
                                    // whichever row was read last. With no rows it stays empty,
                                    // and the new rows get an empty dateTime.
                                    dataOfLastChange = reader.GetString(2);

                                    if (setting == "allow_internet_access" && data != "true")
                                    {
                                        allowDownload = false;
                                    }

                                    if (setting == "internet_access_upload_level" && data != "4")
                                    {
                                        allowUpload = false;
                                    }
                                }
                            }
                        }

                        // The upload choice goes to telemetry before the new rows are written, so
                        // it takes effect even if the inserts below fail.
                        TelemetryHelper.setDataUploadEnabled(allowUpload);

                        // Written with bool.ToString(), so the stored values are True or False
                        // with a capital first letter, and filterGroup is left empty.
                        using (var cmd2 = new System.Data.SQLite.SQLiteCommand("insert or replace into appstate values ('phobos.download', @data, '', @dateTime)", c2))
                        {
                            cmd2.Parameters.AddWithValue("@data", allowDownload.ToString());
                            cmd2.Parameters.AddWithValue("@dateTime", dataOfLastChange);
                            cmd2.ExecuteNonQuery();
                        }

                        using (var cmd2 = new System.Data.SQLite.SQLiteCommand("insert or replace into appstate values ('phobos.upload', @data, '', @dateTime)", c2))
                        {
                            cmd2.Parameters.AddWithValue("@data", allowUpload.ToString());
                            cmd2.Parameters.AddWithValue("@dateTime", dataOfLastChange);
                            cmd2.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                const string message = "Failed to copy Internet upload and download permission settings";
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());

                return false;
            }
        }

        // With oldDb being the 2.0 database and newDb being the 2.2 database
        private static void CopyProxySettings(string oldDb, string newDb)
        {
            try
            {
                // Checks run in order: use system settings first, then direct connection, then
                // manual. A missing key gives null, and a null Value never equals True. An old
                // database with no proxy keys therefore falls through to the manual branch and
                // then to Direct, because no server is set.
                var useSystemSettings = GetAppstateValue(oldDb, "Scriptlet.State.ProxyUseSystemSettings");
                if (useSystemSettings?.Value == "True")
                {
                    Log.Info("Proxy is set to use system settings.  Setting to direct connection");

                    WriteAppstateValue(newDb, "phobos.proxytype", "Direct");
                }
                else
                {
                    var connectionType = GetAppstateValue(oldDb, "Scriptlet.State.ProxyDirectConnection");
                    if (connectionType?.Value == "True")
                    {
                        Log.Info("Proxy is set to use direct connection.  Setting to direct connection");
                        WriteAppstateValue(newDb, "phobos.proxytype", "Direct");
                    }
                    else
                    {
                        Log.Info("Proxy is set to use manual settings.  Setting to manual");

                        // Manual is written before server and port are checked, and each failure
                        // path below overwrites it with Direct.
                        WriteAppstateValue(newDb, "phobos.proxytype", "Manual");

                        var server = GetAppstateValue(oldDb, "Scriptlet.State.ProxyServer")?.Value;
                        var port = GetAppstateValue(oldDb, "Scriptlet.State.ProxyPort")?.Value;
                        var username = GetAppstateValue(oldDb, "Scriptlet.State.ProxyUsername")?.Value;
                        var password = GetAppstateValue(oldDb, "Scriptlet.State.ProxyPassword")?.Value;

                        // Both server and port are required; without either, the proxy type is
                        // reset to Direct and no other proxy key is written.
                        if (string.IsNullOrWhiteSpace(server) || string.IsNullOrWhiteSpace(port))
                        {
                            Log.Warn("The server and/or port was not specified in the SA 2.0 settings.  Cannot set manual proxy in this case!");
                            WriteAppstateValue(newDb, "phobos.proxytype", "Direct");
                        }
                        else
                        {
                            // Only bother going through all of this unwrapping if when it really matters, i.e. when a username/password is actually specified
                            if (!string.IsNullOrWhiteSpace(password))
                            {
                                // Unencrypt password
                                var obscuredPasswordBytes = Convert.FromBase64String(password);

                                var entropyKeyBytes = new Guid("{00000000-0000-0000-0000-000000000000}").ToByteArray();
                                // The stored password is base64 of DPAPI-protected bytes at
                                // machine scope, and Unprotect needs the same entropy that
                                // protected it. When it cannot decrypt it throws a
                                // CryptographicException, which this method's outer catch logs,
                                // and no server, port or user key is written.
                                byte[] bytesDecrypted = ProtectedData.Unprotect(obscuredPasswordBytes, entropyKeyBytes, DataProtectionScope.LocalMachine);
                                // UTF8Encoding(false, false) neither emits a byte order mark nor
                                // throws on invalid bytes, replacing them instead, so undecodable
                                // plaintext still comes back as a string.
                                password = new UTF8Encoding(false, false).GetString(bytesDecrypted);

                                // A decrypted but blank password counts as failure: Direct is
                                // written and server, port and user are not copied.
                                if (string.IsNullOrWhiteSpace(password))
                                {
                                    Log.Warn("The password from SA 2.0's proxy settings could not be decrypted.  Cannot set manual proxy in this case!");
                                    WriteAppstateValue(newDb, "phobos.proxytype", "Direct");
                                    return;
                                }
                                else
                                {
                                    try
                                    {
                                        // Encrypt the password again for SA 2.2
                                        Log.Info("Encrypting proxy password for 2.2");
                                        var entropy = new byte[32]; // key placeholder

                                        var aesCryptoProvider = new AesCryptoServiceProvider();
                                        aesCryptoProvider.Key = entropy;
                                        aesCryptoProvider.IV = new byte[16]; // IV placeholder

                                        using (aesCryptoProvider)
                                        {
                                            // Create the streams used for encryption.
                                            using (MemoryStream memoryStream = new MemoryStream())
                                            {
                                                // The StreamWriter encodes the password as UTF-8
                                                // into the CryptoStream, and Flush pushes it
                                                // through. FlushFinalBlock then pads and writes the
                                                // last block, so the memory stream holds the
                                                // complete ciphertext before it is base64-encoded
                                                // back into password.
                                                using (CryptoStream cryptStream = new CryptoStream(memoryStream, aesCryptoProvider.CreateEncryptor(), CryptoStreamMode.Write))
                                                {
                                                    using (StreamWriter streamWriter = new StreamWriter(cryptStream))
                                                    {
                                                        streamWriter.Write(password);
                                                        streamWriter.Flush();
                                                        cryptStream.FlushFinalBlock();

                                                        password = Convert.ToBase64String(memoryStream.ToArray());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // If encryption fails, the plaintext is not stored: Direct
                                        // is written and the method returns without writing server
                                        // or port.
                                        Log.Warn(ex, "The proxy password could not be encrypted for use with 2.2");
                                        WriteAppstateValue(newDb, "phobos.proxytype", "Direct");
                                        return;
                                    }
                                }
                            }

                            // Reached either with a blank password, which skipped decryption, or
                            // with a re-encrypted one; user and password keys are written only
                            // when non-blank.
                            WriteAppstateValue(newDb, "phobos.proxyurl", server);
                            WriteAppstateValue(newDb, "phobos.proxyport", port);

                            if (!string.IsNullOrWhiteSpace(username))
                            {
                                WriteAppstateValue(newDb, "phobos.proxyuser", username);
                            }

                            if (!string.IsNullOrWhiteSpace(password))
                            {
                                WriteAppstateValue(newDb, "phobos.proxypassword", password);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                const string message = "Failed to copy proxy configuration";
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
            }
        }

        /// <summary>
        /// Copy an AppstateValue (with optional key name change) from one database to the other.
        /// Returns TRUE if the old setting exist and the copy worked,
        /// Returns FALSE if the old setting doesn't exist or if there was an error in the copy
        /// </summary>
        /// <param name="oldDbPath"></param>
        /// <param name="newDbPath"></param>
        /// <param name="settingKey"></param>
        /// <param name="newSettingKey">Value is optional.  If not specified, the original key is kept.</param>
        /// <returns></returns>
        private static bool CopyAppStateSetting(string oldDbPath, string newDbPath, string settingKey, string newSettingKey = null)
        {
            // The old row object is reused with only its Key changed, so the old row's value,
            // filterGroup and dateTime are written unchanged. Example: copying warranty.json.check
            // to addon.IMS000982.warranty.json.check keeps the old timestamp.
            var oldData = GetAppstateValue(oldDbPath, settingKey);
            if (oldData != null)
            {
                oldData.Key = newSettingKey ?? settingKey;
                return WriteAppstateValue(newDbPath, oldData);
            }
            else
            {
                return false;
            }
        }

        // If the old snapshot folder exists, copy all xml files from it to the new one that has the same name
        private static bool CopySnapshotFolder(string oldAppDataPath, string newAppDataPath, string folderName, int previousBdid, int firstWickBdid)
        {
            try
            {
                // Builds before the firstWickBdid have a slightly different folder structure than our current one
                string subpath = previousBdid < firstWickBdid ? folderName : @"snapshots\" + folderName;

                // Example: for folderName hardware, a build older than firstWickBdid reads
                // oldAppDataPath\hardware, while a newer one reads
                // oldAppDataPath\snapshots\hardware. Both write to
                // newAppDataPath\snapshots\hardware, which must already exist because File.Copy
                // does not create folders. A missing old folder counts as success.
                if (Directory.Exists(Path.Combine(oldAppDataPath, subpath)))
                {
                    // Only top-level files matching *.xml are copied, overwriting same-named
                    // files. The first failing copy stops the loop and returns false, leaving the
                    // files copied before it in place.
                    foreach (var oldPath in Directory.GetFiles(Path.Combine(oldAppDataPath, subpath), "*.xml"))
                    {
                        // Takes the text after the last backslash as the file name, e.g. scan1.xml
                        // from ...\hardware\scan1.xml.
                        var lastSlash = oldPath.LastIndexOf(@"\", StringComparison.Ordinal);
                        var filename = oldPath.Substring(lastSlash + 1);
                        File.Copy(oldPath, Path.Combine(newAppDataPath, @"snapshots\" + folderName + @"\" + filename), true);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                var message = "Failed to copy snapshot folder";
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                return false;
            }
         }

        /// <summary>
        /// Read the monthly schedule from the task scheduler's XML file (based on previous builds) in the file system.
        /// 
        /// The previous build acted as a toggle for this feature, the schedule cannot be changed at runtime, and one
        /// threat in particular is that a user might enable it in the WiX installer and we would write a new file to disk
        /// using the new format while WSSAT 2.0 is running.  This would cause it to think the task wasn't enabled anymore
        /// and this therefore assume there was no schedule to be filling out.
        /// </summary>
        private static void CopyMonthlyTaskSchedule(string newAppStateDbPath)
        {
            try
            {
                // This comes from GetWindowsTaskFilePath() of the previous product
                const string taskName = @"PelviMexBackgroundMonitorTask";
                // The task file sits directly in the Windows folder's Tasks directory without an
                // extension; when it is missing, dsapi.scheduleenabled is set to False and nothing
                // else is written.
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"Tasks\" + taskName);
                if (!File.Exists(path))
                {
                    Log.Info("No scheduled task with the name 'PelviMexBackgroundMonitorTask' exists.  Not setting a schedule.");
                    WriteAppstateValue(newAppStateDbPath, "dsapi.scheduleenabled", "False");
                    return;
                }

                // Every element lookup is qualified with the root's default namespace, since
                // unqualified names would not match elements of a namespaced task document.
                var doc = XDocument.Parse(File.ReadAllText(path));
                var ns = doc.Root.GetDefaultNamespace();
                // The schedule counts as disabled when any Settings element has an Enabled
                // descendant whose text is exactly false; Enabled elements inside triggers are not
                // part of this check.
                if (doc.Descendants(ns + "Settings").Any(s => s.Descendants(ns + "Enabled").Any(value => value.Value == "false")))
                {
                    Log.Info("The hardware scan scheduled task exists but is disabled.  Disabling scan in 2.2.");
                    WriteAppstateValue(newAppStateDbPath, "dsapi.scheduleenabled", "False");
                    return;
                }

                Log.Info("The hardware scan scheduled task exists, migrating setting to 2.2");
                // True is written before the trigger is examined. The final else below overwrites
                // it with False when no known trigger shape is found, and an exception after this
                // point leaves it True.
                WriteAppstateValue(newAppStateDbPath, "dsapi.scheduleenabled", "True");

                // There are three scenarios:
                // 1. Monthly (1st of each month)
                // <TimeTrigger>
                //    <StartBoundary>2017-12-10T04:30:33</StartBoundary>
                //    <Enabled>true</Enabled>
                //    <ScheduleByMonth>
                //      <DaysOfMonth>
                //        <Day>1</Day>
                //      </DaysOfMonth>
                //      <Months>
                //        <January />
                //        <February />
                //        <March />
                //        <April />
                //        <May />
                //        <June />
                //        <July />
                //        <August />
                //        <September />
                //        <October />
                //        <November />
                //        <December />
                //      </Months>
                //    </ScheduleByMonth>
                //  </TimeTrigger>
                if (doc.Descendants(ns + "ScheduleByMonth").Any() && doc.Descendants(ns + "Months").First().Elements().Count() == 12)
                {
                    // Monthly requires ScheduleByMonth and exactly 12 children in the first Months
                    // element. The first Day value is stored as text, and the hour comes from the
                    // first StartBoundary; for the sample above that gives day 1 and hour 4.
                    var day = doc.Descendants(ns + "Day").First().Value;
                    var date = DateTime.Parse(doc.Descendants(ns + "StartBoundary").First().Value);
                    var hour = date.Hour;

                    Log.Info($"The hardware scan schedule is set to monthly.  Hardware scans will happen on day {day} at hour {hour} of each month");
                    WriteAppstateValue(newAppStateDbPath, "dsapi.schedule.monthly.day", day);
                    WriteAppstateValue(newAppStateDbPath, "dsapi.schedule.monthly.time", hour.ToString());
                }

                // 2. Weekly (Monday, Tuesday, Wednesday etc)
                // <CalendarTrigger>
                //    <StartBoundary>2017-12-05T02:00:49</StartBoundary>
                //    <Enabled>true</Enabled>
                //    <ScheduleByWeek>
                //      <WeeksInterval>1</WeeksInterval>
                //      <DaysOfWeek>
                //        <Monday />
                //      </DaysOfWeek>
                //    </ScheduleByWeek>
                //  </CalendarTrigger>
                else if (doc.Descendants(ns + "ScheduleByWeek").Any())
                {
                    // Only the first listed weekday is kept, so a Monday and Thursday schedule
                    // migrates as Monday alone. It is stored as 1, with the hour of the first
                    // StartBoundary, 2 in the sample above.
                    var dayName = doc.Descendants(ns + "DaysOfWeek").First().Elements().First().Name.LocalName;  // e.g. "Monday"
                    var day = DayNameToTorritixValue(dayName);
                    var date = DateTime.Parse(doc.Descendants(ns + "StartBoundary").First().Value);
                    var hour = date.Hour;

                    Log.Info($"The hardware scan schedule is set to weekly.  Scans will happen on {dayName} at hour {hour}");
                    WriteAppstateValue(newAppStateDbPath, "dsapi.schedule.weekly.day", day.ToString());
                    WriteAppstateValue(newAppStateDbPath, "dsapi.schedule.weekly.time", hour.ToString());
                }

                // 3. Quarterly
                //<TimeTrigger>
                //    <StartBoundary>2017-12-08T08:00:08</StartBoundary>
                //    <Enabled>true</Enabled>
                //    <ScheduleByMonth>
                //      <DaysOfMonth>
                //        <Day>9</Day>
                //      </DaysOfMonth>
                //      <Months>
                //        <March />
                //        <June />
                //        <September />
                //        <December />
                //      </Months>
                //    </ScheduleByMonth>
                //  </TimeTrigger>
                else if (doc.Descendants(ns + "ScheduleByMonth").Any() && doc.Descendants(ns + "Months").First().Elements().Count() == 4)
                {
                    // Quarterly requires ScheduleByMonth with exactly four months and is only
                    // tested when no ScheduleByWeek exists. The stored day is the Day value plus
                    // an offset chosen by the first listed month: 31 for February, 59 for March
                    // and 0 for any other name. For the sample above, March with Day 9 gives 68 at
                    // hour 8; a non-numeric Day makes Int32.Parse throw.
                    var quarterMonth = doc.Descendants(ns + "Months").First().Elements().First().Name.LocalName;
                    int quarterOffset = 0;
                    if (quarterMonth == "February") quarterOffset = 31;
                    if (quarterMonth == "March") quarterOffset = 59;

                    var day = Int32.Parse(doc.Descendants(ns + "Day").First().Value) + quarterOffset;
                    var date = DateTime.Parse(doc.Descendants(ns + "StartBoundary").First().Value);
                    var hour = date.Hour;

                    Log.Info($"The hardware scan schedule is set to quarterly.  Scans will happen on {day} at hour {hour}");
                    WriteAppstateValue(newAppStateDbPath, "dsapi.schedule.quarterly.day", day.ToString());
                    WriteAppstateValue(newAppStateDbPath, "dsapi.schedule.quarterly.time", hour.ToString());
                }

                else
                {
                    // Reached when ScheduleByMonth has a month count other than 12 or 4, or when
                    // neither monthly nor weekly scheduling is present; the earlier True is
                    // replaced with False.
                    Log.Info("The hardware scan scheduled task does not have any triggering conditions.  Disabling scheduled scans.");
                    WriteAppstateValue(newAppStateDbPath, "dsapi.scheduleenabled", "False");
                }

            }
            catch (Exception ex)
            {
                // Any parse failure, such as First() finding no element, is logged and reported
                // but does not stop the migration; keys already written stay as they are.
                const string message = "Could not parse the hardware scan scheduled task information.  Not setting a schedule";
                Log.Error(ex, message);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, message.makeOptional());
                //ignore all failures in this task
            }

        }

        // Where "dayName" is a valid name of a week, provide the Torritix "day of week" such that 0 = Sunday and 6 = Saturday
        private static int DayNameToTorritixValue(string dayName)
        {
            // Lowercases before matching, so Monday and MONDAY both give 1. Any other name,
            // including an empty one, gives 99, which the weekly branch writes as the string 99.
            switch (dayName.ToLower())
            {
                case "sunday": return 0;
                case "monday": return 1;
                case "tuesday": return 2;
                case "wednesday": return 3;
                case "thursday": return 4;
                case "friday": return 5;
                case "saturday": return 6;
                default: return 99;  //returns 99, which validation should fall over on for this scenario
        }
    }

    }
}
