/*
 * Runs three migration pre-checks: the logged-in user, the locale, and the running applications.
 * Each one fills a result with a Success flag, a numeric FailureCode and a message from
 * SystemCheckMessages. CheckLoggedInUser gets the admin state from CreateCheckResult. It calls
 * CheckRunningApplications only when IsAdmin is set; otherwise it writes a failed application
 * result itself. CheckLocale is static and reads only the SupportedLocales configuration section.
 * CheckLoggedInUser and CheckLocale both finish by logging a found/supported or failed status code
 * through StatusReporter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using MimeLio.PreCheck.Out;
using App.Markers;

namespace Migration
{
    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        /// <summary>
        /// Builds the LoggedInUser part of the response and, through the admin branch, the
        /// Applications part too. This means callers always get both Precheck.LoggedInUserInfo and
        /// Precheck.Applications filled in.
        /// </summary>
        public MigrationResponse CheckLoggedInUser(bool isActiveUser, IPreCheckService psUtilities)
        {
            logger.Info(logType, "Precheck : Preparing LoggedInUser info");
            MigrationResponse response = new MigrationResponse();
            response.Precheck = new SystemInfo();
            // The three admin flags read here pick one of the branches below.
            AdminStatus adminStatus = CreateCheckResult(psUtilities);

            // An empty or null picture link is only logged; the link is still stored as
            // AccountPicture and the check goes on.
            string link = AccountPictureHelper.SaveCurrentUserPicture(isActiveUser);

            if (string.IsNullOrEmpty(link))
            {
                logger.Info(logType, string.Format("logged in User profile fetched, profile photo not present Failurecode :{0} message:{1}", 2470, SystemCheckMessages.Messages[ErrorCode.ProfilePhotoUnavailable].ToString()));
            }

            // Details starts as the running-as-admin message, and each non-admin branch below
            // overwrites it.
            response.Precheck.LoggedInUserInfo = new LoggedInUser
            {
                Details = SystemCheckMessages.Messages[ErrorCode.RunningAsAdmin].ToString(),
                AccountPicture = link,
                ProfileName = Environment.UserName,
                UserHomeLocation = AccountPictureHelper.GetUserHomeFolder()
            };

            // Only this branch scans running applications; the other two report an empty
            // ApplicationsList with Success false.
            if (adminStatus.IsAdmin)
            {
                response.Precheck.LoggedInUserInfo.Admin = true;
                response.Precheck.Applications = CheckRunningApplications(psUtilities);
            }
            else if (adminStatus.IsUserAdmin && !adminStatus.RunInAdmin)
            {
                // The user has admin rights but the process was not started elevated, so the
                // failure is 2484 rather than 2462.
                response.Precheck.LoggedInUserInfo.Admin = false;
                response.Precheck.LoggedInUserInfo.Details = SystemCheckMessages.Messages[ErrorCode.NotRunningAsAdmin].ToString();
                response.Precheck.LoggedInUserInfo.FailureCode = 2484;
                response.Precheck.Applications = new ApplicationListResult
                {
                    Success = false,
                    ApplicationsList = new List<string>(),
                    FailureCode = 2484,
                    Details = SystemCheckMessages.Messages[ErrorCode.NotRunningAsAdmin].ToString()
                };
            }
            else
            {
                // Catch-all for every other flag combination, for example IsAdmin false with
                // IsUserAdmin and RunInAdmin both true, which also ends up as 2462.
                response.Precheck.LoggedInUserInfo.Admin = false;
                response.Precheck.LoggedInUserInfo.Details = SystemCheckMessages.Messages[ErrorCode.AdminAccessRequired].ToString();
                response.Precheck.LoggedInUserInfo.FailureCode = 2462;
                response.Precheck.Applications = new ApplicationListResult
                {
                    Success = false,
                    ApplicationsList = new List<string>(),
                    FailureCode = 2462,
                    Details = SystemCheckMessages.Messages[ErrorCode.AdminAccessRequired].ToString()
                };
            }
            logger.Info(logType, "Precheck : LoggedInUser message formed, LoggedInUser Found");
            // Admin alone decides between the found and failed log codes, whichever message
            // Details holds.
            StatusReporter.AddSuccessMessageLog(response.Precheck.LoggedInUserInfo.Admin ? MigrationStatusCodes.CommonMigrationStatus.LoggedInUserFound.ToString() : MigrationStatusCodes.CommonMigrationStatus.LoggedInUserFailed.ToString());
            // Applications.Success decides new versus duplicate migration status, so a non-admin
            // result always logs as duplicate.
            StatusReporter.AddSuccessMessageLog(response.Precheck.Applications.Success ? MigrationStatusCodes.CommonMigrationStatus.LoggedInUserAsNewMigration.ToString() : MigrationStatusCodes.CommonMigrationStatus.LoggedInUserAsDuplicateMigration.ToString());
            return response;
        }

        /// <summary>
        /// Checks the caller's locale against the configured list; it uses no instance state.
        /// </summary>
        public static MigrationResponse CheckLocale(string locale)
        {
            MigrationResponse response = new MigrationResponse();
            response.Precheck = new SystemInfo();

            // Only the first configured locale whose Code matches ignoring case is used; a missing
            // match yields StringHolder.Text.
            var supportedLocales = (ConfigurationManager.GetSection("SupportedLocales") as List<LocaleEntry> ?? new List<LocaleEntry>()).FirstOrDefault(x => string.Equals(x.Code, locale, StringComparison.InvariantCultureIgnoreCase));
            var supportedLocale = supportedLocales == null ? StringHolder.Text : supportedLocales.Code;
            // The locale is valid only when a configured entry matched and its Code is non-empty.
            bool isValid = !string.IsNullOrEmpty(supportedLocale);

            // On success the configured Code's casing is reported, not the caller's: a locale of
            // "EN-us" matching a configured "en-US" gives Details "Locale:en-US,First Phase
            // supports only en-US" and FailureCode 0. On failure the caller's string is appended
            // and FailureCode is 2480.
            response.Precheck.Locale = new CheckResultBase
            {
                Success = isValid,
                Details = isValid ? string.Concat("Locale:", supportedLocale, ",First Phase supports only en-US") : string.Concat(SystemCheckMessages.Messages[ErrorCode.LocaleNotEnUs].ToString(), " Locale Detected: ", locale),
                FailureCode = isValid ? 0 : 2480
            };

            StatusReporter.AddSuccessMessageLog(response.Precheck.Locale.Success ? MigrationStatusCodes.CommonMigrationStatus.LocaleSupported.ToString() : MigrationStatusCodes.CommonMigrationStatus.LocaleNotSupported.ToString());
            return response;
        }

        /// <summary>
        /// Collects the processes that QueryRecords returns for MagicStrings.CDMPort, turns each
        /// into a ProcessMessage with a display name, and fails with 2481 when any of them are
        /// left.
        /// </summary>
        public ApplicationListResult CheckRunningApplications(IPreCheckService psUtilities)
        {
            logger.Info(logType, "Precheck : Preparing Applications info");
            List<ProcessMessage> runningApplications = new List<ProcessMessage>();
            IProcessWatcher processWatcher = new ProcessManager();
            try
            {
                // The netstat path is built from the system directory and passed with " -a -n -o"
                // to psUtilities.ResolveAlias; the text it returns is handed to QueryRecords.
                const string netstatRun = "netstat.exe";
                var procFileName = string.Concat(Environment.SystemDirectory, "\\", netstatRun);
                string output = psUtilities == null ? StringHolder.Text : psUtilities.ResolveAlias(procFileName, " -a -n -o");
                // The admin status is fetched again here rather than taken from the caller, so
                // this method gives the same result when called on its own.
                AdminStatus adminStatus = CreateCheckResult(psUtilities);

                // Without psUtilities, as for the netstat call above, no running application is
                // found.
                foreach (var appName in psUtilities?.QueryRecords(MagicStrings.CDMPort, false, output, adminStatus, processWatcher) ?? new List<ProcessInfo>())
                {
                    // Three browser process names are matched ignoring case and given fixed
                    // display names; SystemSettings keeps its own process name.
                    if (string.Equals(appName.ProcessName, "iexplore", StringComparison.InvariantCultureIgnoreCase))
                    {
                        runningApplications.Add(new ProcessMessage
                        {
                            Name = "Internet Explorer",
                            MessageId = appName.ProcessName,
                            Status = false
                        });
                    }
                    else if (string.Equals(appName.ProcessName, "chrome", StringComparison.InvariantCultureIgnoreCase))
                    {
                        runningApplications.Add(new ProcessMessage
                        {
                            Name = "Google Chrome",
                            MessageId = appName.ProcessName,
                            Status = false
                        });
                    }
                    else if (string.Equals(appName.ProcessName, "firefox", StringComparison.InvariantCultureIgnoreCase))
                    {
                        runningApplications.Add(new ProcessMessage
                        {
                            Name = "Mozilla Firefox",
                            MessageId = appName.ProcessName,
                            Status = false
                        });
                    }
                    else if (string.Equals(appName.ProcessName, "SystemSettings", StringComparison.InvariantCultureIgnoreCase))
                    {
                        runningApplications.Add(new ProcessMessage
                        {
                            Name = appName.ProcessName,
                            MessageId = appName.ProcessName,
                            Status = false
                        });
                    }
                    else
                    {
                        // For any other process, the file description is used when it has text;
                        // otherwise the name comes from NormalizePath on the process record.
                        string dscName = string.IsNullOrWhiteSpace(appName.ProcessFileDescription) ? NormalizePath(appName) : SafeGetFullPath(appName.ProcessFileDescription);
                        runningApplications.Add(new ProcessMessage
                        {
                            Name = dscName,
                            MessageId = appName.ProcessName,
                            Status = false
                        });
                    }
                    // Re-sorting inside the loop rebuilds the list on every record; the final
                    // order is by application name, so moving the sort after the loop keeps the
                    // same result.
                    runningApplications = runningApplications.OrderBy(c => c.Name).ToList();
                }
            }
            catch (Win32Exception ex)
            {
                // A Win32Exception keeps whatever entries were added before it and adds a warning
                // entry with Status true and no Name.
                logger.Error(logType, "Cannot get running applications", ex);
                runningApplications.Add(new ProcessMessage
                {
                    MessageId = "RunningApplicationWarningText",
                    Status = true,
                });
            }
            logger.Info(logType, "Precheck : Application message formed");
            // Only Status false entries cause a failure. If the warning entry is the only one, the
            // result is a success with an empty list.
            if (runningApplications.Any(x => x.Status == false))
            {
                // Names fall back to MessageId and are de-duplicated. Two processes named "chrome"
                // and "CHROME" both become "Google Chrome" and appear once, and the warning entry,
                // if present, appears as "RunningApplicationWarningText".
                return new ApplicationListResult
                {
                    Success = false,
                    FailureCode = 2481,
                    Details = SystemCheckMessages.Messages[ErrorCode.AppsRequiringClose].ToString(),
                    ApplicationsList = runningApplications.Select(x => x.Name ?? x.MessageId).Distinct().ToList()
                };
            }
            return new ApplicationListResult
            {
                Success = true,
                ApplicationsList = new List<string>(),
                FailureCode = 0
            };
        }
    }
}
