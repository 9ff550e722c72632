/*
 * Runs the operating system and firewall prechecks for a migration and resets migration state
 * afterwards. RunPreCheck builds a response holding only the OS result. When that check fails, it
 * calls RepairMigrationResponse to give every other precheck section a fresh default object.
 * CheckFirewallRule queries the firewall through netsh, resolved via the profile, and reports the
 * result together with a list of local IP addresses. That list is cached in the static
 * NetworkExceptionErrorManager.InboundBlockIPs. ResetMigrationId uses IsMigrationStarted to decide
 * whether to clear the current migration id, then resets the scan and connection state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MimeLio.PreCheck.Out;
using App.DataTransfer;
using App.Markers;


namespace Migration
{
    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        /// <summary>
        /// resets the messages of the response and marks its settings checks as passed
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        private MigrationResponse RepairMigrationResponse(MigrationResponse response)
        {
            // Each section is replaced by a new default object, discarding earlier content; only
            // Firewall is explicitly given Success = true.
            response.Precheck.Battery = new CheckResultBase();
            response.Precheck.Network = new ConnectivityResult { Lan = new LanguageSetting(), Wifi = new WifiStatus() };
            response.Precheck.LoggedInUserInfo = new LoggedInUser();
            response.Precheck.Applications = new ApplicationListResult();
            response.Precheck.Locale = new CheckResultBase();
            response.Precheck.Firewall = new AntivirusResult { Success = true };
            return response;
        }

        /// <summary>
        /// performs the operating system precheck
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public MigrationResponse RunPreCheck(bool isStateCheck)
        {
            MigrationResponse response = new MigrationResponse { Precheck = new SystemInfo() };
            OsInfo osInfo = GetStatusSummary();
            // Only the OS section is taken from CheckOperatingSystem; the rest of that call's
            // response is dropped.
            response.Precheck.OS = CheckOperatingSystem(isStateCheck, osInfo).Precheck.OS;
            // Overall precheck success follows the OS result alone.
            response.PreCheckSuccess = response.Precheck.OS.Success;
            if (!response.Precheck.OS.Success)
            {
                // After an OS failure, every other section holds a new default object rather than
                // null.
                response = RepairMigrationResponse(response);
            }
            return response;
        }

        /// <summary>
        /// Checks for firewall rules and applies based on configuration
        /// </summary>
        /// <param name="isStateCheck"></param>
        /// <param name="profile"></param>
        /// <param name="ruleOptions"></param>
        /// <returns></returns>
        public MigrationResponse CheckFirewallRule(bool isStateCheck, IPreCheckService profile, FirewallOptions ruleOptions)
        {
            logger.Info(logType, "adding firewall rule, AddFirewallAutomatically disabled");
            string exeName = "netsh.exe";
            string exePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), exeName);

            // Without a profile, the StringHolder.Text value is checked instead of the netsh
            // command.
            string checkFirewallArguments = (profile != null) ? profile.ResolveAlias(exePath, " advfirewall show allprofiles") : StringHolder.Text;

            bool status = IsEligible(checkFirewallArguments);

            if (!status)
            {
                // ValidateMigration is called only when the check reports no block.
                bool isRuleAdded = ValidateMigration(isStateCheck, profile, ruleOptions);
            }

            List<string> errorFirewallIps;

            // Local addresses are computed on the first call and stored in the static
            // InboundBlockIPs, so later calls reuse that list.
            if (NetworkExceptionErrorManager.InboundBlockIPs != null)
            {
                errorFirewallIps = NetworkExceptionErrorManager.InboundBlockIPs;
            }
            else
            {
                errorFirewallIps = NetworkHelper.GetLocalIpAddresses().ToList();
                NetworkExceptionErrorManager.InboundBlockIPs = errorFirewallIps;
            }

            MigrationResponse response = new MigrationResponse { Precheck = new SystemInfo() };

            AntivirusResult firewallMachineResponse = new AntivirusResult();
            firewallMachineResponse.Details = status ? SystemCheckMessages.Messages[ErrorCode.FirewallInboundBlocked].Message : "Firewall allowing inbound connections";
            firewallMachineResponse.Success = !status;
            // For example, status true gives Success false and FailureCode 2498, while status
            // false gives Success true and FailureCode 0.
            firewallMachineResponse.FailureCode = status ? 2498 : 0;
            // The IP list is reported through the AntivirusApplications field.
            firewallMachineResponse.AntivirusApplications = errorFirewallIps;

            response.Precheck.Firewall = firewallMachineResponse;

            logger.Info(logType, string.Format("Firewall message formed, firewall check success{0}", response.Precheck.Firewall.Success));
            return response;
        }

        /// <summary>
        /// method to reset the migration id after a migration
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static void ResetMigrationId(bool isMigrationSuccess)
        {
            // The id is cleared and the last result reported only when either query returns true;
            // the scan flag and connection state below are reset in every case.
            if (IsMigrationStarted() || HasMigrationStatusAudit())
            {
                logger.Info(logType, "Regenerating Migration ID");
                MigrationInfo.Current.MigrationId = 0L;
                StatusReporter.LastMigrationResultInfo(isMigrationSuccess);
            }

            ScanState.IsNetworkScanActive = false;
            ConnectionMonitor.State = ConnectionState.Connecting;
        }

        /// <summary>
        /// checks for migration started
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static bool IsMigrationStarted()
        {
            logger.Info(logType, "Start Implementation: IsMigrationStarted");
            // The query's result is computed before leaving the using block, so it is evaluated
            // before statusQuery is disposed.
            using (var statusQuery = new MigrationStatusQuery())
            {
                logger.Info(logType, "End Implementation: IsMigrationStarted");
                // True if any status record has status None or carries the current migration id.
                return statusQuery.GetAll(ms => ms.Status == MigrationStatusCodes.CommonMigrationStatus.None.ToString() || ms.MigrationId == MigrationInfo.Current.MigrationId, null, "").Any();
            }
        }
    }
}
