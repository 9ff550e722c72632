/*
 * Runs pre-migration checks on a Windows machine and changes firewall policy through netsh.
 * Several methods launch system tools from the system directory, such as netsh.exe and net.exe,
 * through ResolveAlias on an IPreCheckService passed in as caller; a null caller gives empty
 * output and a negative result. IsEligible parses netsh profile text, stores the profiles it read
 * in MigrationSettings.FirewallConnectionDetails, and reports whether any profile blocks all
 * inbound connections. EvaluateChain applies one policy to all profiles, and CanMigrate reapplies
 * per-profile policies supplied by UDFireWallStatus. CreateCheckResult combines group membership,
 * read from net localgroup output, with the process's administrator role, unless the static flag
 * isAdminModeSkipped forces success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Migration
{
    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        //Logger object
        private static readonly ILogger logger = LogManager.Instance.GetLogger(string.Empty);

        /// <summary>
        /// Passed as the source type to every logger call in this class.
        /// </summary>
        private static readonly Type logType = typeof(PreCheckService);

        private readonly List<string> browserProcesses;

        private readonly List<string> blockedProcesses;

        private readonly List<string> settingNames;

        public static event MigrationResource StatusChanged;

        /// <summary>
        /// Static, so it is shared by all instances; when true, CreateCheckResult reports every
        /// admin field as true without using the check results.
        /// </summary>
        private static bool isAdminModeSkipped;

        /// <summary>
        /// Static list shared across instances and filled once by the static constructor; its
        /// entries are file names with extensions, unlike the process names in the instance lists.
        /// </summary>
        private static List<string> McAfeeBinaryNames;
       
        #region constructor  
         /// <summary>
        /// constructor to Initialize all the active tools
        /// For ex: utilities, open processs that would stop the actual utility from killing process 
        /// tool say shuts it down, the apps which leads to options which would allow us to shut down
        /// apps that may be used to - ex: RegEdit,control.exe,Rundll32
        /// </summary>
        public PreCheckService()
        {
            // Process names are given without the .exe extension; firefox and chrome appear both
            // here and in browserProcesses, and each instance gets its own copy of these lists.
            blockedProcesses = new List<string> {
                                                      "iexplore",
                                                       "control",
                                                       "regedit",
                                                       "rundll32",
                                                       "firefox",
                                                       "chrome"
                                                  };

            browserProcesses = new List<string>
                                 {
                                     "firefox",
                                     "chrome"
                                 };

            settingNames = new List<string>
                                {
                                    "SystemSettings"         
                                };
        }

        static PreCheckService()
        {
            McAfeeBinaryNames = new List<string>
            {
                "McFirewallTool.exe",
                "McAfeeCerts.xml"             
            };
       }

        #endregion

        #region OS Information
        /// <summary>
        /// Check OS version and architecture
        /// </summary>
        /// <returns>OsInfo</returns>
        [ExcludeFromCodeCoverage]
        public OsInfo GetStatusSummary()
        {
            var systemInfo = new OsInfo();

            try
            {
                var version = NativeMethods.GetOSVersion();
                var architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

                // Both values must be present; if either is null the method falls through to the
                // Unknown placeholders below instead of returning partial data.
                if (version != null && architecture != null)
                {
                    systemInfo.OSName = version;
                    systemInfo.OSArchitecture = architecture;

                    return systemInfo;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so the Unknown fallback below covers only
                // null values and never failures.
                logger.Error(logType, "System Security Exception, failed to get OS infi", ex);
                throw;
            }

            systemInfo.OSName = "Unknown Operating System";
            systemInfo.OSArchitecture = "Unknown OS Architecture";

            return systemInfo;
        }

        #endregion

        #region Check if Firewall is Blocked

        /// <summary>
        /// Checks to see if firewall inbound connections are blocked
        /// </summary>
        /// <returns>bool</returns>   
        public bool IsEligible(string profileData)
        {
            logger.InfoFormat(logType, "Checking if the block inbound connections is enabled");

            // Three slots, one for each profile name below; firewallCounter indexes the slot that
            // is currently being filled.
            var profileObject = new FirewallRuleSetting[3];
            var profileNames = new string[3] { "Domain", "Private", "Public" };

            var firewallCounter = 0;

            logger.InfoFormat(logType, "Firewall inbound connections blocked");

            // Only CRLF splits lines here, so lines that are separated only by LF stay together
            // and usually match neither token count tested below.
            var firewallData = Regex.Split(profileData, "\r\n");

            for (var i = 0; i < firewallData.Length; ++i)
            {
                var profiles = Regex.Split(firewallData[i], "\\s+");

                // A four-token line whose first token is a profile name opens a slot, e.g.
                // "Domain" gives ProfileName "Domainprofile"; the counter does not advance, so
                // that slot stays current until its Firewall line.
                if (profiles.Length == 4)
                {
                    if (profileNames.Contains(profiles[0]))
                    {
                        profileObject[firewallCounter] = new FirewallRuleSetting { ProfileName = profiles[0] + "profile" };
                    }
                }

                if (profiles.Length == 3)
                {
                    // A three-token line starting with Firewall, in any case, sets the current
                    // slot's rule to its third token, e.g. "Firewall Policy
                    // BlockInbound,AllowOutbound" gives "BlockInbound,AllowOutbound", and then
                    // moves to the next slot; this relies on a profile line having opened that
                    // slot first.
                    if (string.Equals(profiles[0], "Firewall", StringComparison.InvariantCultureIgnoreCase))
                    {
                        profileObject[firewallCounter].ConnectionRule = profiles[2];
                        ++firewallCounter;
                    }
                }
            }

            // Slots for profiles never seen stay null, so the loop below tests each element for
            // null. The profiles read are kept as the state to restore.
            MigrationSettings.FirewallConnectionDetails = profileObject.Where(t => t != null).ToArray();
            foreach (var t in profileObject)
            {
                // Ordinal, case-sensitive substring test; the first profile that matches returns
                // true, and the profiles have already been stored above whichever way the method
                // returns.
                if (t != null && t.ConnectionRule != null && t.ConnectionRule.Contains("BlockInboundAlways"))
                {
                    logger.InfoFormat(logType, "Sending error details for firewall block");
                    return true;
                }
            }

            logger.InfoFormat(logType, "Firewall inbound connections is not blocked");
            return false;
        }

        #endregion

        #region Allow Firewall Inbound Connections

        /// <summary>
        /// Allows Firewall Inbound Connections
        /// </summary>
        /// <returns>bool</returns>
        public bool EvaluateChain(bool isTemporary, IPreCheckService caller)
        {
            const string FirewallExeFile = "netsh.exe";
            // A full path under the system directory is used, e.g. C:\Windows\system32\netsh.exe,
            // rather than a bare tool name.
            var firewallPath = Environment.SystemDirectory +
                                   "\\" +  FirewallExeFile;

            logger.InfoFormat(logType, "Disabling block on Firewall inbound connections");

            try
            {
                if (isTemporary)
                {
                    // Runs netsh with the policy blockinbound,allowoutbound on all profiles; with
                    // a null caller nothing runs, and the empty result leads to false.
                    var result = caller != null ? caller.ResolveAlias(firewallPath, " advfirewall set allprofiles firewallpolicy blockinbound,allowoutbound") : string.Empty;
                    // Success is judged only by the output containing "Ok", case-sensitive; any
                    // other output, including the empty string ResolveAlias returns after an
                    // error, gives false.
                    if (!String.IsNullOrEmpty(result) && result.Contains("Ok"))
                    {
                        logger.InfoFormat(logType, "Disabled block on Firewall inbound connections successfully");
                        return true;
                    }
                }
                else
                {
                    // When isTemporary is false, no command runs and the result is false.
                    return false;
                }
            }
            catch (SecurityException ex)
            {
                // Only SecurityException is caught here; other exceptions from the caller
                // propagate.
                logger.Error(logType, "Error occured disabling firewall", ex);
            }

            return false;
        }

        #endregion

        #region Perform Script Execution
        /// <summary>
        /// Performs script execution
        /// </summary>
        /// <param name="shellFileName">Shell file name</param>
        /// <param name="arguments">Arguments</param>
        /// <returns>output</returns>
         [ExcludeFromCodeCoverage]
        public string ResolveAlias(string shellFileName, string arguments)
        {
            StreamWriter shellObj = null;
            StreamReader shellStreamReader = null;
            StreamReader shellErrorStreamReader = null;
            try
            {
                // ExecutionProcess runs the tool in the current working directory and hands back
                // its input writer and its output and error readers through out parameters.
                Task<int> processResult = ExecutionProcess(shellFileName, arguments, Directory.GetCurrentDirectory(), out shellObj, out shellStreamReader, out shellErrorStreamReader);
                // ReadToEnd blocks until the process closes its standard output, so the caller
                // receives all of the output as one string.
                return shellStreamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed, so callers get an empty string and
                // cannot tell a failure apart from empty output.
                logger.Error(logType, "Exception occured:" + ex);
            }
            finally
            {
                // Each stream is closed only if it is non-null, which covers a failure before
                // ExecutionProcess set it.
                if (shellStreamReader != null)
                {
                    shellStreamReader.Close();
                }

                if (shellObj != null)
                {
                    shellObj.Close();
                }

                if (shellErrorStreamReader != null)
                {
                    shellErrorStreamReader.Close();
                }
            }

            return string.Empty;
            
        }
        #endregion

        #region Check if User is Administrator
        /// <summary>
        /// Method to check if user is admin
        /// </summary>
        /// <returns>userIsAdmin</returns>
        [ExcludeFromCodeCoverage]
        public bool IsReady()
        {
            logger.InfoFormat(logType, "Checking user is running application in admin mode");
            // Tests the current process token; under UAC an unelevated administrator does not
            // carry the Administrators role, so this is false until the process runs elevated.
            return new WindowsPrincipal(
                WindowsIdentity.GetCurrent())
                .IsInRole(WindowsBuiltInRole.Administrator);
        }

        #endregion

        #region Reset Firewall State
        /// <summary>
        /// Resets the Firewall Inbound Settings to original State
        /// </summary>
        /// <returns>boolean</returns>
        public bool CanMigrate(IPreCheckService caller)
        {
            logger.InfoFormat(logType, "Start Implementation: ResetFirewallStatus");

            // GetDefaultStat supplies the profile and rule pairs to restore; a null list skips the
            // loop, and the method still returns true.
            var fireWallObject = UDFireWallStatus.GetDefaultStat();

            if (fireWallObject != null)
            {
                foreach (var u in fireWallObject)
                {
                    try
                    {
                        const string FirewallExeFile = "netsh.exe";
                        var firewallPath = Environment.SystemDirectory +
                                               "\\" + FirewallExeFile;

                        // Both values must pass IsSafeCommandValue because they are concatenated
                        // into the netsh arguments; an entry that fails the test, or a null
                        // caller, is skipped without an error.
                        if (caller != null && IsSafeCommandValue(u.ProfileName) && IsSafeCommandValue(u.ConnectionRule))
                        {
                            // Example: profile Domainprofile with rule BlockInbound,AllowOutbound
                            // gives " advfirewall set Domainprofile firewallpolicy
                            // BlockInbound,AllowOutbound"; the output is not checked, so a command
                            // netsh rejects still counts as success.
                            var result = caller.ResolveAlias(firewallPath, " advfirewall set " + u.ProfileName + " firewallpolicy " + u.ConnectionRule);
                        }

                        // Logged for every entry, including entries that were skipped above.
                        logger.InfoFormat(logType, "Running command to set firewall rules to original state: netsh advfirewall set " + u.ProfileName + " firewallpolicy " + u.ConnectionRule + "");
                    }
                    catch (SecurityException ex)
                    {
                        logger.Error(logType, "Failed to add firewallpolicy", ex);
                        // A SecurityException stops the loop, leaving later profiles unchanged,
                        // and reports false.
                        return false;
                    }
                }
            }

            logger.InfoFormat(logType, "End Implementation: ResetFirewallStatus");
            return true;
        }
        #endregion

        #region Check If User In Admin Group
        /// <summary>
        /// Check whether the user is in Administrator's group or not
        /// </summary>
        /// <param name="userName">username</param>
        /// <returns>bool</returns>
        public bool HasPendingMigration(string userName)
        {
            logger.InfoFormat(logType, "Checking if user is present in administrators group");

            var validUser = false;

            try
            {
                var environmentUser = AccountPictureHelper.GetCurrentUserName();

                if (!String.IsNullOrEmpty(environmentUser))
                {
                    if (environmentUser.Contains("\\"))
                    {
                        var indexOfInStringUser = environmentUser.IndexOf("\\", StringComparison.InvariantCulture);
                        environmentUser = environmentUser.Substring(indexOfInStringUser + 1);
                    }
                }

                if (!String.IsNullOrEmpty(userName))
                {
                    // userName holds the text to search, such as the net localgroup output from
                    // CreateCheckResult; the test is an ordinal, case-sensitive substring match
                    // for the bare user name, and empty input leaves the result false.
                    validUser = userName.Contains(environmentUser);
                }
            }
            catch (SecurityException ex)
            {
                logger.ErrorFormat(logType, "Error fetching environment path to cmd {0}", ex);
            }

            logger.InfoFormat(logType, "User is in admin's group:" + validUser);

            return validUser;
        }
        #endregion

        #region Perform PreCheck script
        /// <summary>
        /// Performs Admin check
        /// </summary>
        /// <param name="caller">Service used to run the command</param>
        /// <returns>AdminStatus</returns>
        public AdminStatus CreateCheckResult(IPreCheckService caller)
        {
            const string CmdFile = "net.exe";
            var cmdPath = Environment.SystemDirectory + "\\" + CmdFile;

            // Runs net localgroup administrators and passes its whole output on; the command runs
            // even when isAdminModeSkipped is set, and with a null caller the output is empty, so
            // IsUserAdmin and IsAdmin end up false.
            var argument = caller != null ? caller.ResolveAlias(cmdPath, " localgroup administrators ") : string.Empty;

            var preCheckRelatedInfo = new AdminStatus();

            try
            {
                if (!isAdminModeSkipped)
                {
                    preCheckRelatedInfo.IsUserAdmin = HasPendingMigration(argument);
                    preCheckRelatedInfo.RunInAdmin = IsReady();
                    // Admin only when the user appears in the group output and the process also
                    // holds the Administrators role.
                    preCheckRelatedInfo.IsAdmin = preCheckRelatedInfo.IsUserAdmin && preCheckRelatedInfo.RunInAdmin;
                }
                else
                {
                    // With the skip flag set, every field is forced to true whatever the command
                    // output was.
                    preCheckRelatedInfo.IsUserAdmin = true;
                    preCheckRelatedInfo.RunInAdmin = true;
                    preCheckRelatedInfo.IsAdmin = true;
                }
            }
            catch (SecurityException ex)
            {
                // After a SecurityException the partly filled status is returned; fields not yet
                // set keep their default values.
                logger.Error(logType, "System security exception", ex);
            }

            logger.InfoFormat(logType, "Precheck : Admin check, User is Admin & running in admin mode:" + preCheckRelatedInfo.IsAdmin);
            
            return preCheckRelatedInfo;
        }

        #endregion

        /// <summary>
        /// Accepts only non-empty strings of ASCII letters, digits and commas, e.g.
        /// "BlockInbound,AllowOutbound" passes but any value with a space, quote or ampersand
        /// fails, so each value stays a single netsh argument token.
        /// </summary>
        private static bool IsSafeCommandValue(string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, "^[A-Za-z0-9,]+$");
        }
    }
}
