using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using MimeLio.PreCheck.Out;

namespace Migration
{
    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        public MigrationResponse CheckLoggedInUser(bool isActiveUser, IPreCheckService psUtilities)
        {
            logger.Info(logType, "Precheck : Preparing LoggedInUser info");
            MigrationResponse response = new MigrationResponse();
            response.Data = new MigrationResponseHolder();
            AdminStatus adminStatus = CreateCheckResult(psUtilities);

            string link = AccountPictureHelper.SaveCurrentUserPicture(isActiveUser);

            // A missing profile photo is only logged; it never blocks migration.
            if (string.IsNullOrEmpty(link))
            {
                logger.Info(logType, string.Format("logged in User profile fetched, profile photo not present Failurecode :{0} message:{1}", 2470, SystemCheckMessages.Messages[ErrorCode.ProfilePhotoUnavailable].ToString()));
            }

            response.Data.LoggedInUser = new LoggedInUserInfoEntity
            {
                Message = SystemCheckMessages.Messages[ErrorCode.RunningAsAdmin].ToString(),
                ProfilePhotoLink = link,
                DisplayName = Environment.UserName,
                HomeFolder = AccountPictureHelper.GetUserHomeFolder()
            };

            // Running applications are enumerated only when the process is already elevated.
            // Otherwise Applications is filled with a failing result so callers always find it
            // non-null.
            if (adminStatus.IsRunningAsAdmin)
            {
                response.Data.LoggedInUser.ProceedToMigrate = true;
                response.Data.Applications = CheckRunningApplications(psUtilities);
            }
            else if (adminStatus.IsAdministrator && !adminStatus.IsElevationRestricted)
            {
                response.Data.LoggedInUser.ProceedToMigrate = false;
                response.Data.LoggedInUser.Message = SystemCheckMessages.Messages[ErrorCode.NotRunningAsAdmin].ToString();
                response.Data.LoggedInUser.ErrorCode = 2484;
                response.Data.Applications = new PreCheckResult
                {
                    IsValid = false,
                    Items = Holder011.Tags,
                    ErrorCode = 2484,
                    Message = SystemCheckMessages.Messages[ErrorCode.NotRunningAsAdmin].ToString()
                };
            }
            else
            {
                response.Data.LoggedInUser.ProceedToMigrate = false;
                response.Data.LoggedInUser.Message = SystemCheckMessages.Messages[ErrorCode.AdminAccessRequired].ToString();
                response.Data.LoggedInUser.ErrorCode = 2462;
                response.Data.Applications = new PreCheckResult
                {
                    IsValid = false,
                    Items = Holder011.Tags,
                    ErrorCode = 2462,
                    Message = SystemCheckMessages.Messages[ErrorCode.AdminAccessRequired].ToString()
                };
            }
            logger.Info(logType, "Precheck : LoggedInUser message formed, LoggedInUser Found");
            // Both calls use the success log even when a check failed; the outcome is carried by
            // the status code text.
            StatusReporter.AddSuccessMessageLog(response.Data.LoggedInUser.ProceedToMigrate ? MigrationStatusCodes.CommonMigrationStatus.LoggedInUserFound.ToString() : MigrationStatusCodes.CommonMigrationStatus.LoggedInUserFailed.ToString());
            // Applications.IsValid decides new versus duplicate migration status, so a non-admin
            // result always logs as duplicate.
            StatusReporter.AddSuccessMessageLog(response.Data.Applications.IsValid ? MigrationStatusCodes.CommonMigrationStatus.LoggedInUserAsNewMigration.ToString() : MigrationStatusCodes.CommonMigrationStatus.LoggedInUserAsDuplicateMigration.ToString());
            return response;
        }

        public static MigrationResponse CheckLocale(string locale)
        {
            MigrationResponse response = new MigrationResponse();
            response.Data = new MigrationResponseHolder();

            // Only the first configured locale whose Name matches ignoring case is used; a missing
            // match yields StringHolder.Text.
            var supportedLocales = ListTryCastHelper.TryCast(ConfigurationManager.GetSection("SupportedLocales")).FirstOrDefault(x => string.Equals(x.Name, locale, StringComparison.InvariantCultureIgnoreCase));
            var supportedLocale = supportedLocales == null ? StringHolder.Text : supportedLocales.Name;
            // Validity depends only on whether the resolved name is non-empty, so an empty
            // configured Name also counts as unsupported.
            bool isValid = !string.IsNullOrEmpty(supportedLocale);

            response.Data.Locale = new MessageRecord
            {
                IsValid = isValid,
                Message = isValid ? string.Concat("Locale:", supportedLocale, ",First Phase supports only en-US") : string.Concat(SystemCheckMessages.Messages[ErrorCode.LocaleNotEnUs].ToString(), " Locale Detected: ", locale),
                ErrorCode = isValid ? 0 : 2480
            };

            StatusReporter.AddSuccessMessageLog(response.Data.Locale.IsValid ? MigrationStatusCodes.CommonMigrationStatus.LocaleSupported.ToString() : MigrationStatusCodes.CommonMigrationStatus.LocaleNotSupported.ToString());
            return response;
        }

        public PreCheckResult CheckRunningApplications(IPreCheckService psUtilities)
        {
            logger.Info(logType, "Precheck : Preparing Applications info");
            List<ProcessMessage> runningApplications = new List<ProcessMessage>();
            IProcessWatcher processWatcher = new ProcessManager();
            try
            {
                const string netstatRun = "netstat.exe";
                var procFileName = string.Concat(Environment.SystemDirectory, "\\", netstatRun);
                // The netstat output (all connections, numeric, with owning process ids) is passed
                // to QueryRecords to find running applications.
                string output = psUtilities == null ? StringHolder.Text : psUtilities.ResolveAlias(procFileName, " -a -n -o");
                AdminStatus adminStatus = CreateCheckResult(psUtilities);

                // psUtilities is dereferenced here even though the netstat call above tolerates
                // null, so a null psUtilities throws here. That exception is not a Win32Exception
                // and is not caught.
                foreach (var appName in psUtilities.QueryRecords(Environment.ProcessorCount, false, output, adminStatus, processWatcher))
                {
                    // Comparisons ignore case, so "Chrome" and "chrome" both map to the friendly
                    // name. SystemSettings keeps its script name as shown.
                    if (string.Equals(appName.Script, "iexplore", StringComparison.InvariantCultureIgnoreCase))
                    {
                        runningApplications.Add(new ProcessMessage
                        {
                            ApplicationName = "Internet Explorer",
                            HostName = appName.HostName,
                            IsWarning = false
                        });
                    }
                    else if (string.Equals(appName.Script, "chrome", StringComparison.InvariantCultureIgnoreCase))
                    {
                        runningApplications.Add(new ProcessMessage
                        {
                            ApplicationName = "Google Chrome",
                            HostName = appName.HostName,
                            IsWarning = false
                        });
                    }
                    else if (string.Equals(appName.Script, "firefox", StringComparison.InvariantCultureIgnoreCase))
                    {
                        runningApplications.Add(new ProcessMessage
                        {
                            ApplicationName = "Mozilla Firefox",
                            HostName = appName.HostName,
                            IsWarning = false
                        });
                    }
                    else if (string.Equals(appName.Script, "SystemSettings", StringComparison.InvariantCultureIgnoreCase))
                    {
                        runningApplications.Add(new ProcessMessage
                        {
                            ApplicationName = appName.Script,
                            HostName = appName.HostName,
                            IsWarning = false
                        });
                    }
                    else
                    {
                        // Without a description, the name falls back to NormalizePath of the
                        // record; otherwise the description itself goes through SafeGetFullPath.
                        string dscName = string.IsNullOrWhiteSpace(appName.ProcessDescription) ? NormalizePath(appName) : SafeGetFullPath(appName.ProcessDescription);
                        runningApplications.Add(new ProcessMessage
                        {
                            ApplicationName = dscName,
                            HostName = appName.HostName,
                            IsWarning = false
                        });
                    }
                    // Re-sorting inside the loop rebuilds the list on every record; the final
                    // order is by ApplicationName, so moving the sort after the loop keeps the
                    // same result.
                    runningApplications = runningApplications.OrderBy(c => c.ApplicationName).ToList();
                }
            }
            catch (Win32Exception ex)
            {
                // A Win32Exception while querying processes does not fail the check. It adds a
                // single warning entry, which the final test ignores.
                logger.Error(logType, "Cannot get running applications", ex);
                runningApplications.Add(new ProcessMessage
                {
                    WarningMessage = "RunningApplicationWarningText",
                    IsWarning = true,
                });
            }
            logger.Info(logType, "Precheck : Application message formed");
            // Any entry with IsWarning false is a real running application and fails the check. If
            // only the Win32Exception placeholder is present, the check passes with an empty Items
            // list.
            if (runningApplications.Any(x => x.IsWarning == false))
            {
                return new PreCheckResult
                {
                    IsValid = false,
                    ErrorCode = 2481,
                    Message = SystemCheckMessages.Messages[ErrorCode.AppsRequiringClose].ToString(),
                    Items = runningApplications.Select(x => x.HostName).Distinct().ToList()
                };
            }
            return new PreCheckResult
            {
                IsValid = true,
                Items = new List<string>(),
                ErrorCode = 0
            };
        }
    }
}
