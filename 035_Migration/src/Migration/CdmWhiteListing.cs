/*
 * Extracts embedded executables into a data folder, runs a firewall whitelisting tool from there,
 * and assembles readiness-check results. ExtractMcAfeeBinaries writes the files,
 * WhitelistExecutables starts the tool and turns its exit code into a status update, and
 * PreCheckContext.ApplyFirewallRules chains the two when an installed application name matches.
 * The other PreCheckContext methods each copy one part of a check's result into the shared
 * Response.Precheck. Two static values, InstalledApplications and WhiteListingAttempted, carry
 * state across calls, so the application list is fetched once and whitelisting runs at most once
 * per process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using MimeLio.PreCheck.Out;
using App.Markers;
using CommonMigrationStatus = Migration.MigrationStatusCodes.CommonMigrationStatus;

namespace Migration
{
    #region White Listing Tool

    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {

        public delegate void MigrationResource();

        #region White List executable

        /// <summary>
        /// White list the executables through the McAfee firewall tool
        /// Return false when the tool reports a whitelisting failure
        /// </summary>
        /// <returns></returns>
        public static bool WhitelistExecutables()
        {
            logger.Debug(logType, "Started White Listing Executables");
            var intProcessTimeoutInMinutes = ProcessTimeout;
            // Set before the tool starts, so a run that throws or times out still counts as an
            // attempt and ApplyFirewallRules will not repeat it.
            WhiteListingAttempted = true;
            // Built the same way as the extraction destinations (CDATAFOLDER plus file name), so
            // the extracted copy is found here only if McFirewallTool.exe is listed in
            // McAfeeBinaryNames.
            WhiteListToolPath = CDATAFOLDER + "McFirewallTool.exe";

            Process process = new Process();
            try
            {
                process.StartInfo.FileName = WhiteListToolPath;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                // Shell execution must be off for the standard streams to be redirected.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardInput = true;
                ConsoleEncodingSetter.Apply(WhiteListToolPath, PriorityLevel.High);
                process.Start();
                // Closing the redirected input means any read the tool makes from it ends at once
                // instead of blocking.
                process.StandardInput.Close();
                // Asynchronous reads keep both output pipes drained, so the tool cannot stall on a
                // full pipe buffer while this method waits.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                logger.Debug(logType, "White Listing Process started");
                // Waits up to the ProcessTimeout value; if the tool is still running afterwards,
                // HasExited is false and control falls through to the timeout warning.
                process.WaitForExit(intProcessTimeoutInMinutes);
                if (process.HasExited)
                {
                    logger.Debug(logType,
                                "Whitelisting Process retuned with exit code:{0}", process.ExitCode);
                    // The result is false only for exit code 1; every other path in this method
                    // returns true, which is what limits the retry loop in ApplyFirewallRules.
                    switch (process.ExitCode)
                    {
                        case 0:
                            logger.Debug(logType, "Whitelisted Successfully with code:{0}",
                                        process.ExitCode);
                            StatusReporter.UpdateStatus(CommonMigrationStatus.WhitelistingCompleted.ToString());
                            return true;
                        case 1:
                            logger.Debug(logType, "Whitelisting Failed with code:{0}", process.ExitCode);
                            StatusReporter.UpdateStatus(CommonMigrationStatus.WhitelistingFailed.ToString());
                            return false;
                        // Codes 2, 3, 4 and any unknown code each report their own status but
                        // still return true, so none of them triggers a second run.
                        case 2:
                            logger.Debug(logType,
                                        "Whitelisting failed. Signature Check failure:{0}", process.ExitCode);
                            StatusReporter.UpdateStatus(CommonMigrationStatus.WhitelistingSignatureCheckFailed.ToString());
                            return true;
                        case 3:
                            logger.Debug(logType,
                                        "Whitelisting failed. Firewall not installed or in disabled state, exit code :{0}",
                                        process.ExitCode);
                            StatusReporter.UpdateStatus(CommonMigrationStatus.WhitelistingFirewallCheckFailed.ToString());
                            return true;
                        case 4:
                            logger.Debug(logType,
                                        "Whitelisting failed. WSS version not supported, exit code :{0}",
                                        process.ExitCode);
                            StatusReporter.UpdateStatus(CommonMigrationStatus.WhitelistingVersionNotSupported.ToString());
                            return true;
                        default:
                            logger.Debug(logType,
                                        "Whitelisting failed with unknown exit code:{0}", process.ExitCode);
                            StatusReporter.UpdateStatus(CommonMigrationStatus.WhitelistingFailedUnknown.ToString());
                            return true;
                    }
                }
                // Reached when the tool has not exited within the wait; no status is reported.
                logger.Warn(logType,
                    "WhiteListing process took longer than timeout period:{0}",
                    intProcessTimeoutInMinutes);
                return true;
            }
            catch (Exception exception)
            {
                // Any failure to start or query the tool, such as a missing executable, is logged
                // and treated as non-retryable by returning true.
                logger.Error(logType,
                    "Process threw an error while executing,Failed to whitelist executables", exception);
                return true;
            }
            finally
            {
                // Runs on every exit path, including the early returns inside the switch.
                if (process != null) process.Dispose();
            }
        }
        #endregion

        #region Mcafee Directory Binaries
        /// <summary>
        /// Extract the embedded McAfee executables to the data folder
        /// </summary>
        /// <returns></returns>
        public static bool ExtractMcAfeeBinaries()
        {
            logger.Debug(logType, "Started Extracting McAfee executables");

            try
            {
                // The resource name is the bitness prefix plus the file name. For example, a
                // 64-bit process asks for
                // "CalvaDex.Binaries.Binaries64bit.McFirewallTool.exe". Each name in
                // McAfeeBinaryNames must therefore be embedded under both prefixes.
                var source = Environment.Is64BitProcess ?
                                 "CalvaDex.Binaries.Binaries64bit." : "CalvaDex.Binaries.Binaries32bit.";
                // Writes one file per name; an exception on any name stops the loop and the method
                // returns false, leaving earlier files in place.
                foreach (var executableName in McAfeeBinaryNames)
                {
                    var dest = CDATAFOLDER + executableName;
                    // The delete is needed because FileMode.CreateNew below throws if the file
                    // already exists.
                    if (File.Exists(dest))
                    {
                        File.Delete(dest);
                    }
                    // GetManifestResourceStream returns null for an unknown resource name;
                    // stream.Length then throws, which the general catch turns into false.
                    Stream stream = Assembly.GetEntryAssembly().GetManifestResourceStream(source + executableName);

                    using (var destination = new FileStream(dest, FileMode.CreateNew))
                    {
                        // Copies exactly stream.Length bytes one at a time; a 1,000-byte resource
                        // takes 1,000 ReadByte and WriteByte calls.
                        for (var cuOffset = 0; cuOffset < stream.Length; cuOffset++)
                        {
                            destination.WriteByte((byte)stream.ReadByte());
                        }
                    }
                }
                logger.Debug(logType, "Completed Extracting McAfee executables");
                return true;
            }
            catch (FileLoadException fileLoadException)
            {
                logger.Debug(logType, "Opening executable failed:{0}", fileLoadException);
                return false;
            }
            catch (NotImplementedException notImplementedException)
            {
                logger.Debug(logType, "Opening executable failed {0}", notImplementedException);
                return false;
            }
            catch (Exception exception)
            {
                logger.Debug(logType, "Opening executable failed {0}", exception);
                return false;
            }
        }
        #endregion Extract McAfee Binaries

        /// <summary>
        /// Matches a process by exact, case-sensitive equality of its ProcessName with FileName.
        /// </summary>
        private sealed class FileNameFilter
        {
            public string FileName;

            internal bool MatchesFileName(ProcessInfo process)
            {
                return process.ProcessName == FileName;
            }
        }

        private sealed class LocaleContext
        {
            public string ProcessName;

            internal bool MatchesProcessName(LocaleEntry entry)
            {
                // Ordinal, case-insensitive comparison, so a Code of "EN-us" matches a ProcessName
                // of "en-US".
                return entry.Code.Equals(ProcessName, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Serializable]
        internal sealed class PreCheckDelegates
        {
            public static Func<ProcessMessage, string> PathSelector;
            public static Func<ProcessMessage, bool> IsMissingSelector;
            public static Func<ProcessMessage, string> FileNameSelector;
            public static Func<string, bool> McAfeeNameMatcher;
            /// <summary>
            /// A single shared object lets instance methods such as ContainsMcAfee be passed as
            /// predicates, as ApplyFirewallRules does with Any.
            /// </summary>
            public static readonly PreCheckDelegates Instance = new PreCheckDelegates();

            internal string GetPath(ProcessMessage message)
            {
                return message.Name;
            }

            internal bool IsMissingFile(ProcessMessage message)
            {
                // True when the message has a non-empty Name; null or empty gives false.
                return !string.IsNullOrEmpty(message.Name);
            }

            internal string GetFileName(ProcessMessage message)
            {
                return message.Name;
            }

            internal bool ContainsMcAfee(string name)
            {
                // Case-insensitive substring test on the name; a null name throws.
                return name.ToLower().Contains("McAfee".ToLower());
            }
        }

        /// <summary>
        /// Holds the inputs shared by each readiness check. Each Set/Apply method fills one part of
        /// Response.Precheck and leaves the other parts unchanged.
        /// </summary>
        private sealed class PreCheckContext
        {
            /// <summary>
            /// Filled in place: each Set/Apply method assigns one part of Response.Precheck.
            /// </summary>
            public MigrationResponse Response;
            public PreCheckService Owner;
            public bool UseAllowRules;
            public IPreCheckService Profile;
            /// <summary>
            /// Gates the extract-and-whitelist step in ApplyFirewallRules.
            /// </summary>
            public bool ShouldWhitelistMcAfee;
            /// <summary>
            /// When true, the real firewall check is replaced by a fixed passing result built from
            /// the installed applications.
            /// </summary>
            public bool SkipFirewallRules;
            public FirewallOptions RuleOptions;

            internal void SetResponseFromProfile()
            {
                var request = PreCheckRequestProvider.GetNetworkRequest();
                // Only the Network part of the check's response is kept; the rest of that response
                // is discarded.
                Response.Precheck.Network = CheckNetwork(request).Precheck.Network;
            }

            internal void SetResponseFromPolicy()
            {
                // The status summary and UseAllowRules feed the OS check, and only its OS part is
                // copied.
                var osInfo = Owner.GetStatusSummary();
                Response.Precheck.OS =
                    CheckOperatingSystem(UseAllowRules, osInfo).Precheck.OS;
            }

            /// <summary>
            /// Both the logged-in user and the running applications results come from a single
            /// CheckLoggedInUser call.
            /// </summary>
            internal void ApplyPreCheckResponse()
            {
                var userResponse = Owner.CheckLoggedInUser(UseAllowRules, Profile);
                Response.Precheck.LoggedInUserInfo = userResponse.Precheck.LoggedInUserInfo;
                Response.Precheck.Applications = userResponse.Precheck.Applications;
            }

            internal void SetResponseFromPath()
            {
                var locale = LocaleHelper.GetSystemLocaleId(new OperatingSystemQuery());
                // The locale id comes from an operating system query, and only the Locale part of
                // the check is copied.
                Response.Precheck.Locale = CheckLocale(locale).Precheck.Locale;
            }

            internal void SetResponseIfPresent()
            {
                var request = PreCheckRequestProvider.GetBatteryRequest();
                // When no battery request is available, Battery keeps whatever value it already
                // had.
                if (request != null)
                {
                    Response.Precheck.Battery = CheckBattery(request).Precheck.Battery;
                }
            }

            internal void ApplyFirewallRules()
            {
                List<string> applications;
                // The list is cached in the static InstalledApplications, so the provider is
                // queried only on the first call and later calls, including the fixed firewall
                // result below, reuse it.
                if (InstalledApplications != null)
                {
                    applications = InstalledApplications;
                }
                else
                {
                    applications = PreCheckRequestProvider.GetInstalledApplications().ToList();
                    InstalledApplications = applications;
                }

                if (ShouldWhitelistMcAfee)
                {
                    if (applications.Any(PreCheckDelegates.Instance.ContainsMcAfee))
                    {
                        // WhitelistExecutables sets WhiteListingAttempted itself, so after one
                        // run, later calls skip extraction and whitelisting even if that run
                        // failed.
                        if (!WhiteListingAttempted)
                        {
                            logger.Debug(logType, "McAfee is installed");
                            // A failed extraction skips whitelisting entirely, since the tool
                            // would be missing or incomplete.
                            if (ExtractMcAfeeBinaries())
                            {
                                // At most two runs, and a second run happens only after exit code
                                // 1: codes 1 then 0 give two runs, and a code of 3 gives one run.
                                for (var attempt = 0; attempt <= 1; attempt++)
                                {
                                    if (WhitelistExecutables())
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                logger.Error(logType, "Failed to extract McAfee binaries, not whitelisting executables");
                            }
                        }
                    }
                }

                // The real check's Firewall result is used unless skipping is requested; the
                // return keeps the fixed result below from overwriting it.
                if (!SkipFirewallRules)
                {
                    Response.Precheck.Firewall =
                        Owner.CheckFirewallRule(UseAllowRules, Profile, RuleOptions).Precheck.Firewall;
                    return;
                }

                // Builds a passing result with FailureCode 0 that lists the installed
                // applications, so skipping the check still reports them.
                var preCheckResult = Response.Precheck;
                var firewallRule = new AntivirusResult();
                firewallRule.Success = true;
                firewallRule.Details = "Firewall allowing inbound connections";
                firewallRule.FailureCode = 0;
                firewallRule.AntivirusApplications = applications;
                preCheckResult.Firewall = firewallRule;
            }
        }
    }
    #endregion White Listing Tool

    #region Safe Setup Profile Entity
    /// <summary>
    /// profile rule entity
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class FirewallRuleSetting
    {
        /// <summary>
        /// Plain backing fields for a profile name and its connection rule, with no validation on
        /// set.
        /// </summary>
        private string _profileName;
        private string _connectionRule;

        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; }
        }

        public string ConnectionRule
        {
            get { return _connectionRule; }
            set { _connectionRule = value; }
        }
    }
    #endregion Profile Rule Reader
}
