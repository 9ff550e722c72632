/*
 * Runs the pre-check stage of a migration and answers close-application and firewall requests,
 * using the shared ConfigKeys singleton to know whether this is the new PC. RunMigration prepares
 * the search utility on the new PC, resets the connection status, runs all pre-checks through a
 * MigrationService and then clears the setup and in-progress flags. CdmException failures go to
 * the client as failure details through ConnectionStatusNotifier; other exceptions are logged and
 * rethrown. RunCloseApplications reports the applications left running, and on error sends a
 * recoverable failure through the same notifier.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using CdmMessaging.Error;
using MimeLio.PreCheck.Out;
using App.Registries;

namespace CalvaDexController.Workers
{
    public class PreCheckWorker : WorkerBase
    {
        /// <summary>
        /// Used as the only entry of the application list when closing applications fails, so the
        /// failed response still carries a non-empty list.
        /// </summary>
        private const string Idle = "Idle";

        private static readonly ILogger _logger = LogManager.Instance.GetLogger(TextHolder.Text);
        private static readonly Type _type = typeof(PreCheckWorker);

        /// <summary>
        /// Running CalvaDex pre-check steps
        /// </summary>
        /// <param name="message">Message contains the Init request</param>
        /// <returns>MigrationResponse</returns>
        public MigrationResponse RunMigration(MigrationMessage message)
        {
            IMigrationService obj = null;

            // Only on the new PC is the search utility's settings file reset and its shell started
            // before the pre-checks; a failed reset is logged as a warning and does not stop the
            // run.
            if (ConfigKeys.Instance.IsNewPC)
            {
                EverythingSearchService handler = EverythingSearchService.Instance;
                _logger.Debug(_type, "Trying to update the Everything.ini file for non ntfs/refs volumes on New PC");
                try
                {
                    handler.Reset();
                }
                catch(Exception ex)
                {
                    _logger.Warn(_type, "Updation of Initialization file failed  on New PC due to exception={0}", ex);
                }
                _logger.Debug(_type, "Starting Everything utility on New PC");
                Process EverythingProcess = handler.OpenShell();
            }

            obj = new MigrationService();
            try
            {
                // Start with a fresh status
                ConnectionStatusNotifier.Instance.Reset();

                MigrationLogger.StepCompleted(MigrationCommon.StepStatus.InitMigration.ToString());

                MigrationResponse response = obj.RunAllPreChecks(ConfigKeys.Instance.IsNewPC);

                // These flags are cleared only when the pre-checks return without throwing; on
                // both exception paths they keep their earlier values.
                Settings.IsFreshInstallFlow = false;
                ConfigKeys.Instance.SetUpinProgress = false;
                ConfigKeys.Instance.IsMigrationInProgress = false;

                MigrationLogger.StepCompleted(MigrationCommon.StepStatus.InitSuccess.ToString());

                return response;
            }
            catch (CdmException ex)
            {
                // The message and error code go to the client as failure details, and the method
                // returns the response held in EpisodeRegistry instead of throwing.
                _logger.Error(_type, "Caught CdmException: " + ex.ErrorCode + "; message: " + ex.Message);

                Details details = new Details();
                details.Description = ex.Message;
                details.FailureCode = ex.ErrorCode;

                ConnectionStatusNotifier.Instance.SendResponse(details, null, null, MigrationItemHolder.Items);

                return EpisodeRegistry.PreCheckResponse;
            }
            catch (Exception ex)
            {
                // Other exceptions mark the init step as failed in the migration log and are
                // rethrown to the caller.
                _logger.Error(_type, "Caught exception - {0}", ex);

                MigrationLogger.StepCompleted(MigrationCommon.StepStatus.InitFailure.ToString());

                throw;
            }
        }

        /// <summary>
        /// Runs the single pre-check for the current PC role and pushes its result to the client
        /// through the notifier instead of returning it.
        /// </summary>
        public static void SendPreCheckResponse()
        {
            IApplicationCloser obj = null;
            obj = new MigrationService();
            MigrationResponse response = obj.RunPreCheck(ConfigKeys.Instance.IsNewPC);

            ConnectionStatusNotifier.Instance.SendResponse(response, null, null, MigrationItemHolder.Items);
        }

        /// <summary>
        /// Success is false only when ValidateMigration, given an application closer and a firewall
        /// rule set, returns false; that case is logged as a firewall error.
        /// </summary>
        public FirewallApplicationsResponse RunFirewallApplications(MigrationMessage message)
        {
            FirewallApplicationsResponse response = new FirewallApplicationsResponse();
            IMigrationService migrationService = new MigrationService();
            IApplicationCloser closer = new MigrationService();
            IFirewallRuleSet ruleSet = new FirewallRuleSet();
            bool res = migrationService.ValidateMigration(ConfigKeys.Instance.IsNewPC, closer, ruleSet);
            response.Success = true;
            if (!res)
            {
                response.Success = false;
                _logger.Error(_type, "Error occured while disabling firewall inbound connections");
                return response;
            }

            return response;
        }

        #region CloseApplications
        /// <summary>
        /// Success is true only when no application is left running; for example, two remaining
        /// applications give Success false with both names listed.
        /// </summary>
        public CloseApplicationsResponse RunCloseApplications(MigrationMessage message)
        {
            _logger.Debug(_type,"RunCloseApplications started");

            if (null == message)
            {
                throw new ArgumentNullException("message");
            }

            CloseApplicationsResponse response = new CloseApplicationsResponse();

            List<string> applicationsNotClosed = new List<string>();

            IApplicationCloser preCheckService = new MigrationService();

            try
            {
                // The same MigrationService instance is both the receiver and the closer argument,
                // alongside a process watcher.
                IProcessWatcher serviceobj = new Migration.ProcessManager();

                applicationsNotClosed = preCheckService.GetPreCheckMessages(serviceobj, preCheckService, true);

                response.Applications = applicationsNotClosed;

                //If this cmd through exception, no applications closed, else
                //it should return some apps identified, applicationsNotClosed
                response.Success = (applicationsNotClosed.Count == 0);
                _logger.Debug(_type, "Sending CloseApplicationsResponse");
                MigrationLogger.LogStatus(MigrationCommon.CommonMigrationStatus.StopServices.ToString());

                return response;
            }
            catch (Exception ex)
            {
                // The response built here is reset to the single Idle entry and sent with error
                // 2508 marked recoverable, but the method returns the response held in
                // ResponseHolder.
                _logger.Debug(_type, "Exception occured while closing applications: " + ex);
                response.Applications = new List<string>();
                response.Applications.Add(Idle);
                response.Success = false;
                ((IResponseSender)ConnectionStatusNotifier.Instance).SendResponse(response, new ErrorDetails {
                    Description = "Could not close the applications, try again after restart",
                    ErrorNumber = 2508,
                    Recovery = true }, ResponseCode.Fail, null, MigrationItemHolder.Items);

                return ResponseHolder.Response;
            }
        }
        #endregion
    }
}
