/*
 * Runs a two-machine compatibility check between an old PC and a new PC over a peer connection,
 * exposed as a lazily created singleton. The new PC (StartNewPcMigration, reached through
 * IConnectionEvents.Disconnect) registers HandleIncomingPacket and hands a GetUserProfile packet
 * to the connection; the old PC (StartOldPcMigration, reached through Connect) answers with its
 * user profiles, locale and Chrome/Firefox flags. The new PC compares locale and logged-in user
 * name with its own, raises MigrationResponded and returns a CompatibilityResponse, which the old
 * PC raises as MigrationFailed after putting its own host name and model into it. The isNewPc flag
 * set by the Start methods picks the branch for every packet. Helpers write the shared error code
 * and message fields, and later result objects copy them, so the order of calls decides which
 * failure a result reports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using CdmMessaging.Error;
using App.Markers;
using CalvaDex.Packets.Compatibility;
using Microsoft.Win32;

namespace Migration
{
    /// <summary>
    /// Represents the Helper class for Compatibility Check Migration
    /// </summary>
    public sealed class CompatibilityMigrator : IConnectionEvents
    {
        /// <summary>
        /// The Instance Value Factory
        /// </summary>
        private static readonly Lazy<CompatibilityMigrator> instanceFactory = new Lazy<CompatibilityMigrator>(() => new CompatibilityMigrator());

        /// <summary>
        /// Gets the singleton instance of the <see cref="CompatibilityMigrator" /> class.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static CompatibilityMigrator Instance
        {
            get
            {
                // Lazy<T> built with only a factory uses its thread-safe default mode, so
                // concurrent first reads still create exactly one instance and every caller shares
                // its fields and cached profiles.
                return instanceFactory.Value;
            }
        }

        /// <summary>
        /// The source user language
        /// </summary>
        private static string sourceUserLanguage = "";

        /// <summary>
        /// The target user language
        /// </summary>
        private static string targetUserLanguage = "";

        /// <summary>
        /// Occurs when [compatibility response data].
        /// </summary>
        public event MigrationResponseHandler MigrationResponded;

        /// <summary>
        /// Occurs when [error encounter].
        /// </summary>
        public event MigrationErrorHandler MigrationFailed;

        /// <summary>
        /// The _tracer
        /// </summary>
        private static readonly ILogger tracer = LogManager.Instance.GetLogger(StringHolder.Text);

        /// <summary>
        /// The type
        /// </summary>
        private static readonly Type logSourceType = typeof(CompatibilityMigrator);

        /// <summary>
        /// Indicates whether this instance runs on the new PC
        /// </summary>
        private bool isNewPc;

        /// <summary>The last compatibility response, sent again on a repeated request (025).</summary>
        private MimeLio.Compatibility.Out.MigrationResponse lastResponse;

        /// <summary>
        /// Gets the error message
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Defines the locale error details
        /// </summary>
        private string localeErrorDetails;

        /// <summary>
        /// The error code
        /// </summary>
        private int errorCode;

        /// <summary>
        /// The locale error code
        /// </summary>
        private int localeErrorCode;

        /// <summary>
        /// The user accounts list field
        /// </summary>
        private List<UserProfile> userProfiles;

        /// <summary>
        /// Prevents a default instance of the <see cref="CompatibilityMigrator" /> class from being created.
        /// </summary>
        private CompatibilityMigrator()
        {
        }

        /// <summary>
        /// Handles the migration response.
        /// </summary>
        /// <param name="migrationResponse">The migration response</param>
        public delegate void MigrationResponseHandler(MimeLio.Compatibility.Out.MigrationResponse migrationResponse);

        /// <summary>
        /// Handles the preparation data and error details received from the new PC.
        /// </summary>
        /// <param name="preparingOnSource">The preparing on source data</param>
        /// <param name="error">The error details</param>
        public delegate void MigrationErrorHandler(MimeLio.MigrationInfo.Out.PreparingOnSource preparingOnSource, Details error);

        /// <summary>
        /// Starts the compatibility migration on the new PC
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Done by design")]
        public void StartNewPcMigration()
        {
            // Set before the callback is registered because HandleIncomingPacket branches on this
            // flag, and GetAccountPicture passes it on to AccountPictureHelper.
            isNewPc = true;
            IPeerConnection connection = RoutePolicy.GetConnection();
            // Registers HandleIncomingPacket as the "Compatibility" callback on the current
            // connection and keeps what RequestValue returns; without a connection no callback is
            // registered and StringHolder.Text is stored instead.
            targetUserLanguage = connection == null ? StringHolder.Text : connection.RequestValue("Compatibility", new MigrationCallback(HandleIncomingPacket));
            SendMigrationRequest();
        }

        /// <summary>
        /// Sends the compatibility request to the old PC
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Not required")]
        public void SendMigrationRequest()
        {
            // Can be called on its own as well as from StartNewPcMigration, which is why the flag
            // is set again below.
            tracer.Info(logSourceType, "Start Compatibility Migration on NewPC");
            isNewPc = true;

            //Set the status as Compatibility Pending in NewPC
            StatusReporter.UpdateStatus(MigrationStatusCodes.NewPCMigrationStatus.CompatibilityPending.ToString());

            tracer.Info(logSourceType, "Sending message to OldPC ");
            // With no connection the null-conditional skips the call silently, so the status stays
            // at CompatibilityPending and no packet is handed on.
            RoutePolicy.GetConnection()?.ShutDown(new GetUserProfile(), false);
        }

        /// <summary>Raises the last compatibility response again (025: a repeated request).</summary>
        public void ResendLastMigrationInfoMessage()
        {
            // Does nothing until a UserProfilePacket has been handled, because lastResponse is
            // only assigned in that branch; afterwards it raises the same response object again.
            if (lastResponse != null)
            {
                MigrationResponded?.Invoke(lastResponse);
            }
        }

        /// <summary>
        /// Starts the compatibility migration on the old PC
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Done by design")]
        public void StartOldPcMigration()
        {
            isNewPc = false;
            IPeerConnection connection = RoutePolicy.GetConnection();
            sourceUserLanguage = connection == null ? StringHolder.Text : connection.RequestValue("Compatibility", new MigrationCallback(HandleIncomingPacket));
            tracer.Info(logSourceType, "Start Compatibility Migration on OldPC");
        }

        /// <summary>
        /// Handles a packet received from the other PC
        /// </summary>
        /// <param name="packet">The packet</param>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Not required")]
        public void HandleIncomingPacket(PacketBase packet)
        {
            // The same callback serves both machines: the new PC accepts only "UserProfilePacket",
            // the old PC only "GetUserProfile" and "CompatibilityResponse". Commands are compared
            // with ==, so they must match exactly, including case.
            if (isNewPc)
            {
                string command = packet.Command;
                if (command == "UserProfilePacket")
                {
                    tracer.Info(logSourceType, "Received User Details from OldPC");
                    // The command string decides the cast, so a packet whose Command is
                    // "UserProfilePacket" is expected to be a UserProfilePacket instance.
                    UserProfilePacket userProfilePacket = (UserProfilePacket)packet;
                    // Locale is checked before profiles, and each check posts its own status
                    // update, so the status moves through the language step, then the profile
                    // step, then the overall result below.
                    LocaleCompatibilityResult localeResult = CheckLocaleCompatibility(userProfilePacket.UserLocale);
                    ProfileCompatibilityResult profileResult = CheckProfileCompatibility(userProfilePacket.UserProfileDetails);
                    // Browser flags from the old PC are stored in MigrationSettings and are not
                    // part of the response.
                    MigrationSettings.IsChromeInstalledOldPC = userProfilePacket.IsChromeInstalled;
                    MigrationSettings.IsFireFoxInstalledOldPC = userProfilePacket.IsFireFoxInstalled;
                    MimeLio.Compatibility.Out.MigrationResponse migrationResponse = new MimeLio.Compatibility.Out.MigrationResponse();
                    // The overall CompatibilityStatus comes from the locale result alone; the
                    // profile result travels in the response but does not decide whether
                    // PreparingOnSource is sent or an error is returned.
                    migrationResponse.CompatibilityStatus = localeResult.LocaleCompatibilityStatus;
                    migrationResponse.ProfileCompatibility = profileResult;
                    migrationResponse.LocaleCompatibility = localeResult;
                    MimeLio.Compatibility.Out.MigrationResponse compatibilityResponseEvent = migrationResponse;
                    tracer.Info(logSourceType, "Sending Compatibility Migration Response");
                    // Stored before the event is raised so ResendLastMigrationInfoMessage can
                    // replay this exact object, including any changes event handlers make to it.
                    lastResponse = compatibilityResponseEvent;
                    MigrationResponded?.Invoke(compatibilityResponseEvent);
                    // The status recorded here comes from the response's CompatibilityStatus value, which
                    // is read after the event handlers have run.
                    StatusReporter.UpdateStatus(compatibilityResponseEvent.CompatibilityStatus ? MigrationStatusCodes.NewPCMigrationStatus.CompatibilityChecked.ToString() : MigrationStatusCodes.NewPCMigrationStatus.CheckingCompatibilityFailed.ToString());

                    // Both branches send PreparingState; they differ only in whether ErrorDetails
                    // is null or carries the locale failure.
                    if (compatibilityResponseEvent.CompatibilityStatus)
                    {
                        tracer.Info(logSourceType, "Sending PreparingOnSource to OldPC");

                        IPeerConnection connection = RoutePolicy.GetConnection();
                        // A missing connection ends the handling quietly, after the event and
                        // status update have already happened.
                        if (connection == null)
                        {
                            return;
                        }

                        connection.ShutDown(new CompatibilityResponse
                        {
                            PreparingOnSource = MigrationStateHolder.PreparingState,
                            ErrorDetails = null
                        }, false);
                    }

                    else
                    {
                        tracer.Info(logSourceType, "Sending Compatibility Migration ERROR Response");
                        // Error details are built only from the locale result, matching the rule
                        // that the locale decides overall compatibility.
                        Details details = new Details
                        {
                            FailureCode = localeResult.FailureCode,
                        };
                        details.Description = localeResult.Details;
                        Details errorDetails = details;

                        IPeerConnection connection = RoutePolicy.GetConnection();
                        if (connection == null)
                        {
                            return;
                        }

                        connection.ShutDown(new CompatibilityResponse
                        {
                            PreparingOnSource = MigrationStateHolder.PreparingState,
                            ErrorDetails = errorDetails
                        }, false);
                    }
                }
                else
                {
                    // An unexpected command is only logged; the stored code and message are read
                    // by the next CheckProfileCompatibility, which copies them into its result.
                    tracer.Warn(logSourceType, "Failed to retrive packet");
                    errorCode = 2490;
                    errorMessage = LocaleErrorMessages.Messages[LocaleErrorCode.Unavailable].Message;
                }
            }
            else
            {
                string command = packet.Command;
                if (command == "GetUserProfile")
                {
                    tracer.Info(logSourceType, "Fetching Old user Profile Details");
                    // On the old PC the cached profile list, with account pictures and folder
                    // paths, is read here and also stored in MigrationSettings.
                    List<UserProfile> userAccounts = GetUserProfiles();
                    MigrationSettings.OldPCUserAccounts = userAccounts;
                    tracer.InfoFormat(logSourceType, "OLD PC user Profile Details fetched:{0}", userAccounts.Count);
                    // Any locale failure here only sets the locale error fields on this machine;
                    // the packet carries just the returned string.
                    string userLocale = GetSystemLocale();
                    bool hasChrome = false, hasFirefox = false;

                    // The flags are initialised above only because out arguments must be
                    // definitely assigned; CheckBrowsersInstalled overwrites both.
                    CheckBrowsersInstalled(out hasChrome, out hasFirefox);
                    IPeerConnection connection = RoutePolicy.GetConnection();
                    if (connection == null)
                    {
                        return;
                    }

                    UserProfilePacket userProfilePacket = new UserProfilePacket();
                    userProfilePacket.UserProfileDetails = userAccounts;
                    userProfilePacket.IsChromeInstalled = hasChrome;
                    userProfilePacket.IsFireFoxInstalled = hasFirefox;
                    userProfilePacket.UserLocale = userLocale;

                    connection.ShutDown(userProfilePacket, false);
                }
                else if (command == "CompatibilityResponse")
                {
                    // compatibilityResponse below is the same object as response, so assigning its
                    // PreparingOnSource replaces the value received from the new PC.
                    CompatibilityResponse response = (CompatibilityResponse)packet;
                    IRecordSource deviceInfo = new DeviceInfoProvider();
                    // Only the model from ReadPair is used; the host name comes from GetLabel.
                    deviceInfo.ReadPair(out string manufacturer, out string model);
                    CompatibilityResponse compatibilityResponse = response;
                    // The host name and model of this machine are filled in locally rather than
                    // taken from the packet.
                    MimeLio.MigrationInfo.Out.PreparingOnSource preparingOnSource = new MimeLio.MigrationInfo.Out.PreparingOnSource();
                    preparingOnSource.HostnameOfOldPC = deviceInfo.GetLabel();
                    preparingOnSource.ModelOfOldPC = model;
                    compatibilityResponse.PreparingOnSource = preparingOnSource;

                    // Raised whether or not ErrorDetails is null, so handlers must check the
                    // details to tell success from failure; the PreparingOnSource passed is the
                    // one built just above.
                    MigrationFailed?.Invoke(response.PreparingOnSource, response.ErrorDetails);
                }
                else
                {
                    // Same handling as an unknown command on the new PC: log and store the code
                    // and message for a later result.
                    tracer.Warn(logSourceType, "Failed to retrive packet");
                    errorCode = 2490;
                    errorMessage = LocaleErrorMessages.Messages[LocaleErrorCode.Unavailable].Message;
                }
            }
        }

        /// <summary>
        /// Checks whether Chrome and Firefox are installed
        /// </summary>
        /// <param name="hasChrome">Whether Chrome is installed</param>
        /// <param name="hasFirefox">Whether Firefox is installed</param>
        [ExcludeFromCodeCoverage]
        public void CheckBrowsersInstalled(out bool hasChrome, out bool hasFirefox)
        {
            tracer.Info(logSourceType, "Checking if browsers are installed started");
            // Both outputs start false, so a browser counts as installed only when its executable
            // name is found.
            hasChrome = false;

            hasFirefox = false;

            // The 32-bit view under Wow6432Node is tried first, and the native App Paths key is
            // used only when that key cannot be opened.
            RegistryKey appPathsKeyStore = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\App Paths");
            appPathsKeyStore = appPathsKeyStore ?? Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths");
            // The per-user App Paths key is optional; when it is missing the user list stays empty
            // and only the machine-wide key counts.
            RegistryKey appPathsKeyUser = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths");

            List<string> appPathListUser = new List<string>();
            if (appPathsKeyUser != null)
            {
                appPathListUser = appPathsKeyUser.GetSubKeyNames().ToList();
            }

            // Matching uses List.Contains on subkey names, which is ordinal and case-sensitive, so
            // a key named "Chrome.exe" would not set the flag.
            List<string> appPathList = appPathsKeyStore.GetSubKeyNames().ToList();
            if (appPathList.Contains("chrome.exe") || appPathListUser.Contains("chrome.exe"))
            {
                hasChrome = true;
            }

            if (appPathList.Contains("firefox.exe") || appPathListUser.Contains("firefox.exe"))
            {
                hasFirefox = true;
            }

            tracer.Info(logSourceType, "Checking if browsers are installed completed");
        }

        /// <summary>
        /// Checks whether the old PC profiles are compatible with the profiles of this PC
        /// </summary>
        /// <param name="sourceProfiles">The profiles of the old PC</param>
        /// <returns>The <see cref="ProfileCompatibilityResult"/></returns>
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Not switched on")]
        public ProfileCompatibilityResult CheckProfileCompatibility(List<UserProfile> sourceProfiles)
        {
            tracer.Info(logSourceType, "Started Profile Compatibility Check");

            tracer.Debug(logSourceType, "Fetching New PC User account information");
            // Reads this machine's profiles through the cache, so a second check reuses the first
            // list and its pictures and folder paths.
            List<UserProfile> targetProfiles = GetUserProfiles();

            tracer.InfoFormat(logSourceType, "Fetching New PC User account information completed:{0}", targetProfiles.Count);

            tracer.Debug(logSourceType, "Fetching all user names from new pc account information");
            List<string> profileNames = targetProfiles.Select(profile => profile.UserName).ToList();
            tracer.InfoFormat(logSourceType, "Profiles Fetched:{0}", profileNames.Count);
            tracer.Debug(logSourceType, "Fetching NewPC Current User Name and Old PC Current User Name from result set");
            string oldPcUserName = "";
            string newPcUserName = "";
            bool namesFetched = true;
            try
            {
                // Only the first profile flagged LoggedinUser is used on each side; when none is
                // flagged StringHolder.Text stands in for the name.
                string oldPcCurrentUser = sourceProfiles?.Where(profile => profile.LoggedinUser).Select(profile => profile.UserName).FirstOrDefault();
                // Normalize converts to Unicode form C and throws ArgumentException for invalid
                // sequences, which the catch below turns into namesFetched = false.
                oldPcUserName = oldPcCurrentUser == null ? StringHolder.Text : oldPcCurrentUser.Normalize();
                string newPcCurrentUser = targetProfiles?.Where(profile => profile.LoggedinUser).Select(profile => profile.UserName).FirstOrDefault();
                newPcUserName = newPcCurrentUser == null ? StringHolder.Text : newPcCurrentUser.Normalize();
            }
            catch (ArgumentException exception)
            {
                tracer.Error(logSourceType, "Failed to fetch UserName", exception);
                namesFetched = false;
            }

            tracer.Info(logSourceType, "Fetching NewPC Current User Name and Old PC Current User Name from result set completed");

            // Both lists are saved to MigrationSettings on every check, replacing any earlier
            // values.
            MigrationSettings.OldPCUserAccounts = sourceProfiles;
            MigrationSettings.NewPCUserAccounts = targetProfiles;

            tracer.Debug(logSourceType, "Checking if the accounts are compatible started");
            // Short-circuits: when names could not be read, CheckProfileStatus is not called and
            // its error fields are not touched.
            bool isCompatible = namesFetched && CheckProfileStatus(oldPcUserName, newPcUserName);
            tracer.InfoFormat(logSourceType, "Checking if the accounts are compatible completed:ProfileCompatibilityStatus:{0}", isCompatible);

            ProfileCompatibilityResult result = new ProfileCompatibilityResult();
            result.ProfileCompatibilityStatus = isCompatible;
            // errorCode and errorMessage are instance fields that nothing in this class resets, so
            // the result reports the last value written, which may come from GetUserProfiles, an
            // unknown packet or an earlier run, even when the status is true.
            result.FailureCode = errorCode;
            result.Details = errorMessage;

            // Each profile is copied into a UserAccount for the response; folder locations are not
            // copied, only identity, picture and home location.
            result.OldPCUserAccounts = sourceProfiles.Select(profile => new UserAccount
            {
                ProfileId = profile.Id,
                DisplayName = profile.DisplayName,
                UserName = profile.UserName,
                LoggedInUser = profile.LoggedinUser,
                UserHomeLocation = profile.UserHomeLocation,
                AccountPicture = profile.AccountPicture
            }).ToList();
            result.NewPCUserAccounts = targetProfiles.Select(profile => new UserAccount
            {
                ProfileId = profile.Id,
                DisplayName = profile.DisplayName,
                UserName = profile.UserName,
                LoggedInUser = profile.LoggedinUser,
                UserHomeLocation = profile.UserHomeLocation,
                AccountPicture = profile.AccountPicture
            }).ToList();

            // Posted after the locale status from CheckLocaleCompatibility, because
            // HandleIncomingPacket runs the locale check first.
            StatusReporter.UpdateStatus(result.ProfileCompatibilityStatus ? MigrationStatusCodes.NewPCMigrationStatus.ProfilesChecked.ToString() : MigrationStatusCodes.NewPCMigrationStatus.CheckingProfilesFailed.ToString());

            tracer.Info(logSourceType, "Profile Compatibility Check completed");
            return result;
        }

        /// <summary>
        /// Checks whether the old PC locale matches the locale of this PC
        /// </summary>
        /// <param name="sourceLocale">The locale of the old PC</param>
        /// <returns>The <see cref="LocaleCompatibilityResult"/></returns>
        public LocaleCompatibilityResult CheckLocaleCompatibility(string sourceLocale)
        {
            tracer.Info(logSourceType, "Started Locale Compatibility Check");
            tracer.Debug(logSourceType, "Fetching System Locales");
            // On this machine a read failure sets localeErrorCode and localeErrorDetails, which
            // are copied into the result below together with any mismatch error.
            string targetLocale = GetSystemLocale();
            tracer.Info(logSourceType, "Checking Locale Compatibility");
            bool isCompatible = AreLocalesEqual(sourceLocale, targetLocale);
            tracer.InfoFormat(logSourceType, "Locale Compatibility:{0}", isCompatible);
            LocaleCompatibilityResult result = new LocaleCompatibilityResult();
            result.LocaleCompatibilityStatus = isCompatible;
            // Like the profile error fields, these are never cleared, so a matching result can
            // still carry a code from an earlier failure.
            result.FailureCode = localeErrorCode;
            result.Details = localeErrorDetails;
            result.NewPCLocale = targetLocale;
            result.OldPCLocale = sourceLocale;
            StatusReporter.UpdateStatus(result.LocaleCompatibilityStatus ? MigrationStatusCodes.NewPCMigrationStatus.LanguageChecked.ToString() : MigrationStatusCodes.NewPCMigrationStatus.CheckingLanguageFailed.ToString());
            tracer.Info(logSourceType, "Locale Compatibility Check completed");
            return result;
        }

        /// <summary>
        /// Checks whether the logged-in users of both PCs match
        /// </summary>
        /// <param name="sourceUserName">The logged-in user name of the old PC</param>
        /// <param name="targetUserName">The logged-in user name of the new PC</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        public bool CheckProfileStatus(string sourceUserName, string targetUserName)
        {
            tracer.Info(logSourceType, "Started Profile Compatibility STATUS Check");
            bool isCompatible = false;
            try
            {
                // Similarity is computed before the exact-name test, so if it throws one of the
                // caught exceptions even identical names are reported as incompatible.
                double similarity = StringSimilarity.ComputeSimilarity(sourceUserName, targetUserName);
                similarity *= 100.0d;
                // Names equal ignoring case under the invariant culture pass at once, for example
                // "Anna" and "ANNA".
                if (string.Equals(sourceUserName, targetUserName, StringComparison.InvariantCultureIgnoreCase))
                {
                    isCompatible = true;
                    tracer.Info(logSourceType, "User profile with same name logged-in");
                }
                else if (similarity >= 80.0d)
                {
                    isCompatible = true;
                    tracer.Info(logSourceType, "User profile with similar name logged-in");
                }
                else
                {
                    isCompatible = false;
                    // The failure code and message go into the shared fields, which
                    // CheckProfileCompatibility reads right after this call returns.
                    errorCode = 2493;
                    errorMessage = LocaleErrorMessages.Messages[LocaleErrorCode.Unknown].Message;
                    tracer.Info(logSourceType, "Logged In User Profiles dont match");
                }
            }
            catch (ArgumentNullException exception)
            {
                isCompatible = false;
                tracer.Error(logSourceType, "Similar accounts could not be fetched", exception);
                errorCode = 2489;
                errorMessage = LocaleErrorMessages.Messages[LocaleErrorCode.Throttled].Message;
            }
            catch (InvalidOperationException exception)
            {
                isCompatible = false;
                tracer.Error(logSourceType, "Failed to get the account with max similarity", exception);
                errorCode = 2489;
                errorMessage = LocaleErrorMessages.Messages[LocaleErrorCode.Throttled].Message;
            }

            tracer.Info(logSourceType, "Profile Compatibility STATUS Check completed");
            return isCompatible;
        }

        /// <summary>
        /// Gets the system locale of this PC
        /// </summary>
        /// <returns>A <see cref="string"/> value.</returns>
        public string GetSystemLocale()
        {
            string userLocale = "";
            try
            {
                // Returns an empty string whenever the lookup throws one of the exceptions caught
                // below, after recording the same locale error code for all of them.
                userLocale = LocaleHelper.GetSystemLocaleId(new OperatingSystemQuery());
            }
            catch (ManagementException exception)
            {
                tracer.Error(logSourceType, "Cannot fetch current locale from Win32_OperatingSystem info:{0}", exception.Message);
                localeErrorCode = 2485;
                localeErrorDetails = LocaleErrorMessages.Messages[LocaleErrorCode.Timeout].Message;
            }
            catch (ArgumentOutOfRangeException exception)
            {
                tracer.Error(logSourceType, "Invalid locale id:{0}", exception.Message);
                localeErrorCode = 2485;
                localeErrorDetails = LocaleErrorMessages.Messages[LocaleErrorCode.Timeout].Message;
            }
            catch (CultureNotFoundException exception)
            {
                tracer.Error(logSourceType, "Cannot find locale for locale id fetched:{0}", exception.Message);
                localeErrorCode = 2485;
                localeErrorDetails = LocaleErrorMessages.Messages[LocaleErrorCode.Timeout].Message;
            }
            catch (ArgumentException exception)
            {
                tracer.Error(logSourceType, "Failed to parse the locale id:{0}", exception.Message);
                localeErrorCode = 2485;
                localeErrorDetails = LocaleErrorMessages.Messages[LocaleErrorCode.Timeout].Message;
            }

            return userLocale;
        }

        /// <summary>
        /// Compares the locales of both PCs
        /// </summary>
        /// <param name="sourceLocale">The locale of the old PC</param>
        /// <param name="targetLocale">The locale of the new PC</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        public bool AreLocalesEqual(string sourceLocale, string targetLocale)
        {
            // Comparison is culture-invariant but case-sensitive, so "en-US" and "en-us" do not
            // match and the locale check fails.
            if (string.Equals(sourceLocale, targetLocale, StringComparison.InvariantCulture))
            {
                return true;
            }

            // Sets the mismatch error, which replaces any read error stored by GetSystemLocale for
            // this check.
            localeErrorDetails = LocaleErrorMessages.Messages[LocaleErrorCode.Unauthorized].Message;
            localeErrorCode = 2486;
            tracer.Warn(logSourceType, "Locales Dont match");
            return false;
        }

        /// <summary>
        /// Gets the user profiles of this PC
        /// </summary>
        /// <returns>The List of Profiles</returns>
        public List<UserProfile> GetUserProfiles()
        {
            // The list is built once per instance and returned unchanged afterwards, including any
            // pictures, folder paths and extra accounts added on the first call.
            if (userProfiles == null)
            {
                userProfiles = new List<UserProfile>();
                List<UserProfile> profiles = UserProfileReader.GetUserProfiles();
                // A missing current user name only records an error; building the list continues.
                if (string.IsNullOrEmpty(AccountPictureHelper.GetCurrentUserName()))
                {
                    errorCode = 2487;
                    errorMessage = LocaleErrorMessages.Messages[LocaleErrorCode.NotFound].Message;
                }

                List<string> users = new List<string>();
                foreach (UserProfile profile in profiles)
                {
                    string userName = profile.UserName;
                    string profilePath = profile.UserHomeLocation;
                    // Each profile object from UserProfileReader is changed in place: its picture
                    // is set and its name recorded for the duplicate test below.
                    string accountPicture = GetAccountPicture(userName, profilePath);
                    profile.AccountPicture = accountPicture;
                    users.Add(userName);
                    // Only the logged-in profile gets folder locations; other profiles keep
                    // whatever the reader gave them.
                    if (profile.LoggedinUser)
                    {
                        GetPrioritizedFolderPaths(profilePath, out string desktopPath, out string documentsPath, out string musicPath, out string picturesPath, out string videosPath, out string downloadsPath);
                        profile.DesktopLocation = desktopPath;
                        profile.DocumentsLocation = documentsPath;
                        profile.DownloadsLocation = downloadsPath;
                        profile.MusicLocation = musicPath;
                        profile.PicturesLocation = picturesPath;
                        profile.VideosLocation = videosPath;
                    }

                    userProfiles.Add(profile);
                }

                tracer.Info(logSourceType, "Getting User Accounts Completed");

                try
                {
                    tracer.Info(logSourceType, "Getting User Accounts which are created and has no local path started");

                    // GetLocalAccounts is called once for the null test and again for the loop, so
                    // the loop walks a fresh result.
                    if (UserAccountQuery.GetLocalAccounts() != null)
                    {
                        foreach (ManagementObject userObject in UserAccountQuery.GetLocalAccounts())
                        {
                            // Accounts whose Name already matches a profile user name
                            // (case-sensitive List.Contains) are skipped, so only accounts without
                            // a profile are added.
                            if (!users.Contains(userObject["Name"].ToString()))
                            {
                                // FullName is preferred as the display name, falling back to Name
                                // when it is empty.
                                string name = string.IsNullOrEmpty(userObject["FullName"].ToString()) ? userObject["Name"].ToString() : userObject["FullName"].ToString();

                                userProfiles.Add(new UserProfile()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    UserName = userObject["Name"].ToString(),
                                    LoggedinUser = false,
                                    DisplayName = name,
                                    UserHomeLocation = "",
                                    AccountPicture = "",
                                });
                                tracer.Info(logSourceType, "Added user to list");
                            }
                        }
                    }

                    tracer.Info(logSourceType, "Getting User Accounts which are created and has no local path completed");
                }
                catch (Exception exception)
                {
                    // Any failure here records the shared error, but accounts added before the
                    // exception stay in the list, and that list is cached as is.
                    tracer.Error(logSourceType, "Failed to get the profiles :{0}", exception);
                    errorCode = 2489;
                    errorMessage = LocaleErrorMessages.Messages[LocaleErrorCode.Throttled].Message;
                }
            }

            return userProfiles;
        }

        /// <summary>
        /// Gets the paths of the prioritized folders
        /// </summary>
        /// <param name="profilePath">The profile path</param>
        /// <param name="desktopPath">The desktop path</param>
        /// <param name="documentsPath">The documents path</param>
        /// <param name="musicPath">The music path</param>
        /// <param name="picturesPath">The pictures path</param>
        /// <param name="videosPath">The videos path</param>
        /// <param name="downloadsPath">The downloads path</param>
        public static void GetPrioritizedFolderPaths(string profilePath, out string desktopPath, out string documentsPath, out string musicPath, out string picturesPath, out string videosPath, out string downloadsPath)
        {
            tracer.Info(logSourceType, "Fetching prioritized folder path started");
            // These five paths come from Environment.GetFolderPath for the user running the
            // process, not from profilePath; only Downloads can fall back to profilePath.
            desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            musicPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            picturesPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            videosPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            // SHGetKnownFolderPath returns an HRESULT where 0 means success; any other value uses
            // profilePath plus "Downloads", for example "C:\Users\ana" gives
            // "C:\Users\ana\Downloads".
            if (SHGetKnownFolderPath(new Guid("374DE290-123F-4565-9164-39C4925E467B"), 0, IntPtr.Zero, out downloadsPath) != 0)
            {
                downloadsPath = Path.Combine(profilePath, "Downloads");
            }

            tracer.Info(logSourceType, "Fetching prioritized folder path completed");
        }

        /// <summary>
        /// Gets the account picture of a user
        /// </summary>
        /// <param name="userName">The user name</param>
        /// <param name="profilePath">The profile path</param>
        /// <returns>The user picture.</returns>
        private string GetAccountPicture(string userName, string profilePath)
        {
            // StringHolder.Text is returned unchanged when the profile has no AccountPictures
            // folder.
            string userPictureBytes = StringHolder.Text;
            // The folder is tested by plain concatenation, so profilePath is expected without a
            // trailing backslash.
            if (Directory.Exists(profilePath + "\\AppData\\Roaming\\Microsoft\\Windows\\AccountPictures"))
            {
                tracer.Debug(logSourceType, "Fetching Account picture started");
                // isNewPc is passed so the helper knows which side of the migration is running; it
                // reflects the last Start method called.
                userPictureBytes = AccountPictureHelper.SaveProfilePictureFromFile(userName, profilePath, isNewPc);
                tracer.Debug(logSourceType, "Fetching Account picture completed");
            }

            return userPictureBytes;
        }

        /// <summary>
        /// Gets the path of a known folder
        /// </summary>
        /// <param name="folderId">The known folder id</param>
        /// <param name="flags">The flags</param>
        /// <param name="token">The access token</param>
        /// <param name="path">The folder path</param>
        /// <returns>The <see cref="int"/></returns>
        [DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid folderId, uint flags, IntPtr token, out string path);

        /// <summary>
        /// This event starts the new-PC role: callback registration followed by the GetUserProfile
        /// request.
        /// </summary>
        void IConnectionEvents.Disconnect()
        {
            StartNewPcMigration();
        }

        /// <summary>
        /// This event starts the old-PC role, which only registers the callback and waits for the
        /// request.
        /// </summary>
        void IConnectionEvents.Connect()
        {
            StartOldPcMigration();
        }

        /// <summary>
        /// Reports the browser flags of this machine through the same registry check used for the
        /// old-PC packet.
        /// </summary>
        void IConnectionEvents.GetStatus(out bool hasChrome, out bool hasFirefox)
        {
            CheckBrowsersInstalled(out hasChrome, out hasFirefox);
        }

        void IConnectionEvents.Send(PacketBase packet)
        {
            // Packets delivered here take the same path as those delivered through the registered
            // callback.
            HandleIncomingPacket(packet);
        }
    }
}
