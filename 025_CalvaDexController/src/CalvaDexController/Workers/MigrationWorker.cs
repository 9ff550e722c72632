/*
 * Drives a data migration between two paired PCs for one controller process, reacting both to
 * requests from core (start, stop, estimated time, reports) and to pairing, channel and lifecycle
 * events it subscribes to when constructed. On the new PC, RunStart sizes the transfer, starts
 * settings migration, launches SendStatusMessage on a background task and starts the file
 * transfer; the task then reports progress every five seconds until the migration ends, a stop
 * arrives or the source control channel is lost. RunStop and the stop events set m_blnStopSent,
 * which the polling loops check to exit, and then run Cleanup. State is kept in instance fields
 * shared between request threads, event handlers and the status task, and several steps read
 * per-migration status rows from the migration database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Registries;
using CdmController.Utils;
using CdmMessaging.Error;
using MimeLio.Common;
using MimeLio.Migration.In;
using MimeLio.Migration.Out;
using MimeLio.Network.Out;
using Newtonsoft.Json;
using NewPCMigrationStatus = Migration.MigrationStatusCodes.NewPCMigrationStatus;
using OldPCMigrationStatus = Migration.MigrationStatusCodes.OldPCMigrationStatus;
using CommonMigrationStatus = Migration.MigrationStatusCodes.CommonMigrationStatus;
using StepStatus = Migration.MigrationStatusCodes.StepStatus;

namespace CalvaDexController.Workers
{
    /// <summary>
    /// Implementation of the MigrationWorker class to handle migration specific operations like RunStart, RunStop etc..
    /// This class subscribes to pairing, connection and lifecycle events and processes migration start, stop and report requests
    /// </summary>
    public class MigrationWorker : WorkerBase
    {
        /// <summary>
        /// Name of the firewall rule removed whenever a migration is cleaned up, stopped on the old
        /// PC or finished cleanup there.
        /// </summary>
        private const string FileTransferFirewallRuleName = "Torritix Data Manager File Transfer";

        /// <summary>
        /// Times one migration on the new PC: RunStart restarts it, and RunStop or the graceful end
        /// in SendStatusMessage stops it and logs the elapsed milliseconds.
        /// </summary>
        private readonly Stopwatch m_stopWatch = new Stopwatch();

        /// <summary>
        /// Replaced with a fresh controller in RunStart and on old-PC pairing, because Cleanup
        /// disposes the current one.
        /// </summary>
        ISettingsMigrationController m_objSettingsMigration = new SettingsMigrationController();

        /// <summary>
        /// Set once a stop has been received from core or from the old PC; RunEstimatedTime and
        /// SendStatusMessage poll it from other threads to leave their loops, and pairing or
        /// RunStart clear it.
        /// </summary>
        bool m_blnStopSent;
        /// <summary>
        /// Guards SendCompleteOnTarget so the complete-on-target packet goes out at most once per
        /// run; RunStart clears it.
        /// </summary>
        bool m_blnMigrationEnded;
        /// <summary>
        /// Lets RunReport write the summary report log only on its first successful call per run;
        /// RunStart sets it back to true.
        /// </summary>
        bool m_blnGenerateSummaryReport = true;

        /// <summary>
        /// Cached answer for RunEstimatedTime; it is reused until RunStop clears it.
        /// </summary>
        EstimatedTimeResponse m_estimatedTimeResponse;

        /// <summary>
        /// Status, settings entry and combined progress objects are built once and overwritten on
        /// every SendStatusMessage tick instead of being rebuilt.
        /// </summary>
        private readonly Status m_Status;
        private readonly MigrationFile m_MigratedFile;
        private readonly CdmMessages.ProgressInfo m_SettingsProgress;

        /// <summary>
        /// Last settings progress read by SendStatusMessage, before clamping, so it can exceed 100
        /// when averaged with file progress.
        /// </summary>
        private int m_progressToBeUpdated;
        /// <summary>
        /// Holds the latest IsMigrationEnded result, so true means the migration has ended, not
        /// that it is still running.
        /// </summary>
        private bool m_isInProgress;
        private string m_sequenceNumber;

        // constructor
        public MigrationWorker()
        {
            // The settings list and common file progress must exist before SendStatusMessage
            // writes into them on the status task.
            m_Status = new Status()
            {
                SettingMigrationProgress = new List<MigrationFile>(),
                CommonFileProgress = new CompleteSettingsState() { Progress = new FileProgress() }
            };

            m_MigratedFile = new MigrationFile()
            {
                Progress = new FileProgress()
            };
            m_SettingsProgress = new CdmMessages.ProgressInfo();

            sm_logger.Info(sm_type, "Start Implementation: MigrationWorker");

            // Every handler below is attached to a static event, so this instance starts reacting
            // as soon as it is constructed.
            CdmLifecycleEvents.CdmClosing += new CdmClosingEventHandler(CdmLifecycleEvents_CdmClosing);
            AppEvents.DevicePaired += new PcChangedHandler(CalvaDexLifecycleEvents_DevicePaired);
            AppEvents.DeviceConnectionLost += new ConnectionLostHandler(CalvaDexLifecycleEvents_DeviceConnectionLost);
            FileMigrationControlChannelIntegration.MigrationProgress += new FileMigrationControlChannelIntegration.MigrationProgressHandler(FileMigrationControlChannelIntegration_MigrationStatusCompletedEvent);
            ControlChannelEvents.MigrationCompleted += new ControlChannelEvents.MigrationCompletedHandler(FileMigrationControlChannelIntegration_MigrationCompletedOnSourceEvent);
            ControlChannelEvents.CleanUpCompleted += new ControlChannelEvents.CleanUpCompletedHandler(FileMigrationControlChannelIntegration_CleanUpCompletedOnOldPCEvent);
            ControlChannelEvents.Terminated += new ControlChannelEvents.TerminatedHandler(ControlChannelEvents_MigrationStoppedOnOldPC);
            MigrationService.StatusChanged += new MigrationService.MigrationResource(MigrationService_PrecheckCleanupRequested);
            FileMigration.FileChannelConnectivityLost += new FileMigration.FileChannelConnectionLostEventHandler(ProcessFileTransfer_FileChannelConnectionLostEvent);
            FileMigration.FileConnectivityReestablished += new FileMigration.FileChannelConnectionReestablishedEventHandler(ProcessFileTransfer_FileChannelConnectionReestablisedEvent);
            sm_logger.Info(sm_type, "End Implementation: MigrationWorker");
        }

        private static readonly ILogger sm_logger = LogManager.Instance.GetLogger(string.Empty);
        private static readonly Type sm_type = typeof(MigrationWorker);

        /// <summary>
        /// Delegate that subscribes to the event if new pc is unsigned and cause fatal condition
        /// </summary>
        private void ErrorOccurred()
        {
            sm_logger.Error(sm_type, "Sending error details to core, usage of unsigned executable");
            Details errorDetails = new Details();
            // The failure code and text are passed to the notifier as-is; the three remaining
            // arguments are left null.
            errorDetails.FailureCode = 2962;
            errorDetails.Description = "Attempt to use Unsigned executable";
            ConnectionStatusNotifier.Instance.Send(errorDetails, null, null, null);
        }

        /// <summary>
        /// Handles network connection restored
        /// </summary>
        private void ProcessFileTransfer_FileChannelConnectionReestablisedEvent()
        {
            sm_logger.Info(sm_type, "Start Implementation ProcessFileTransfer_FileChannelConnectionReestablisedEvent");
            sm_logger.Info(sm_type, "FileChannelConnectivity Reestablised. Sending message to CORE");
            // The current network state may be null, or miss either side; each field then falls
            // back to an empty string so the message is always built complete.
            NetworkStateEventArgs networkDetails = NetworkStateProvider.GetCurrentState();
            var networkStatus = new NetworkStateEventArgs()
            {
                Source = new PcInfo(),
                Target = new PcInfo()
            };
            networkStatus.Source.IpAddress = (networkDetails == null || networkDetails.Source == null)
                ? string.Empty : networkDetails.Source.IpAddress;
            networkStatus.Source.PcName = (networkDetails == null || networkDetails.Source == null)
                ? string.Empty : networkDetails.Source.PcName;
            networkStatus.Target.IpAddress = (networkDetails == null || networkDetails.Target == null)
                ? string.Empty : networkDetails.Target.IpAddress;
            networkStatus.Target.PcName = (networkDetails == null || networkDetails.Target == null)
                ? string.Empty : networkDetails.Target.PcName;
            // Same construction as the lost-connection handler below; only this call differs,
            // reporting the link as restored.
            ConnectionStatusNotifier.Instance.SendNetworkReEstablishedMessage(networkStatus, false);
            sm_logger.Info(sm_type, "End Implementation ProcessFileTransfer_FileChannelConnectionReestablisedEvent");
        }

        /// <summary>
        /// Handles loss of file transfer channel connectivity
        /// </summary>
        private void ProcessFileTransfer_FileChannelConnectionLostEvent()
        {
            sm_logger.Info(sm_type, "Start Implementation ProcessFileTransfer_FileChannelConnectionLostEvent");
            sm_logger.Error(sm_type, "FileChannelConnectivity lost. Sending message to CORE");

            // Any missing state or side yields empty IP and PC name strings rather than a null
            // reference.
            NetworkStateEventArgs networkDetails = NetworkStateProvider.GetCurrentState();
            var networkStatus = new NetworkStateEventArgs()
            {
                Source = new PcInfo(),
                Target = new PcInfo()
            };
            networkStatus.Source.IpAddress = (networkDetails == null || networkDetails.Source == null)
                ? string.Empty : networkDetails.Source.IpAddress;
            networkStatus.Source.PcName = (networkDetails == null || networkDetails.Source == null)
                ? string.Empty : networkDetails.Source.PcName;
            networkStatus.Target.IpAddress = (networkDetails == null || networkDetails.Target == null)
                ? string.Empty : networkDetails.Target.IpAddress;
            networkStatus.Target.PcName = (networkDetails == null || networkDetails.Target == null)
                ? string.Empty : networkDetails.Target.PcName;
            ConnectionStatusNotifier.Instance.SendNetworkLostMessage(networkStatus, false);
            sm_logger.Info(sm_type, "End Implementation ProcessFileTransfer_FileChannelConnectionLostEvent");
        }

        /// <summary>
        /// Cleans up resources and removes the file transfer firewall rule before a new migration starts
        /// </summary>
        private void MigrationService_PrecheckCleanupRequested()
        {
            // Stop paths (RunStop and the old-PC stop handler) already run Cleanup, so once a stop
            // was sent this precheck skips repeating it.
            if (!m_blnStopSent)
            {
                sm_logger.Info(sm_type, "Cleanup Started as a part of Precheck");
                DoCleanUpResouces();
                // Clearing the pairing flag also makes the closing handler skip Cleanup for this
                // session.
                ConfigKeys.Instance.IsPaired = false;
                AppEvents.SetMigrationAborted(true);
                sm_logger.Info(sm_type, "CleanUp before start. Removing file transfer firewall rule.");
                ((IFirewallRuleSet)new FirewallRuleSet()).RemoveRule(FileTransferFirewallRuleName);
                sm_logger.Info(sm_type, "Cleanup completed as a part of Precheck");
            }
        }

        /// <summary>
        /// Handles migration being stopped on the old pc - reports the error if migration has not ended
        /// and cleans up resources
        /// </summary>
        private void ControlChannelEvents_MigrationStoppedOnOldPC()
        {
            // The stop error goes to core only when IsMigrationEnded is false, so a finished
            // migration stopped afterwards is not reported as a failure.
            if (!IsMigrationEnded())
            {
                sm_logger.Info(sm_type, "migration has not ended or has not yet started. Sending error details: Migration Stopped on Old PC");
                Details errorDetails = new Details();
                errorDetails.FailureCode = 2206;
                errorDetails.Description = "Migration Stopped on Old PC";
                ConnectionStatusNotifier.Instance.Send(errorDetails, null, null, null);
            }
            FileMigrationManager.CancelFileTransfer();
            sm_logger.Info(sm_type, "Cleaning Up Resources started");
            // Setting the stop flag before cleanup lets the status task and estimated-time wait
            // exit on their next check.
            m_blnStopSent = true;
            NativeMethods.CurrentStatus.Status = true;
            DoCleanUpResouces();
            // Pauses one second after cleanup, then clears pairing, marks the migration aborted
            // and removes the firewall rule.
            Thread.Sleep(1000);
            ConfigKeys.Instance.IsPaired = false;
            AppEvents.SetMigrationAborted(true);
            sm_logger.Info(sm_type, "Migration stopped. Removing file transfer firewall rule.");
            ((IFirewallRuleSet)new FirewallRuleSet()).RemoveRule(FileTransferFirewallRuleName);
        }

        /// <summary>
        /// Handles clean up completion on the old pc - removes the firewall rule and disposes the control channel
        /// </summary>
        private void FileMigrationControlChannelIntegration_CleanUpCompletedOnOldPCEvent(bool isCleanUpCompleted)
        {
            sm_logger.Info(sm_type, " Start Implementation : FileMigrationControlChannelIntegration_CleanUpCompletedOnOldPCEvent");
            // Marks the migration aborted and removes the firewall rule before the control channel
            // is disposed below.
            AppEvents.SetMigrationAborted(true);
            sm_logger.Info(sm_type, "Migration stopped. Removing file transfer firewall rule.");
            ((IFirewallRuleSet)new FirewallRuleSet()).RemoveRule(FileTransferFirewallRuleName);
            sm_logger.Info(sm_type, "oldpc Clean up completed");
            sm_logger.Info(sm_type, "Disposing control channel");
            ConfigKeys.Instance.IsPaired = false;
            // The shared transport instance may be null, in which case nothing is disposed.
            SecureNetworkTransport controlChannel = SecureNetworkTransport.Instance;
            if (controlChannel != null)
            {
                ((IDisposable)controlChannel).Dispose();
            }
            sm_logger.Info(sm_type, "Control Channel dispose completed");
            sm_logger.Info(sm_type, " Start Implementation : FileMigrationControlChannelIntegration_CleanUpCompletedOnOldPCEvent");
        }

        /// <summary>
        /// Sequence number of the current stop request; RunStop parses it as a 64-bit integer for
        /// the acknowledgement, where null gives 0 and a non-numeric value throws.
        /// </summary>
        public string SequenceNumber
        {
            get
            {
                return m_sequenceNumber;
            }
            set
            {
                m_sequenceNumber = value;
            }
        }

        /// <summary>
        /// Handles loss of connection to the paired device
        /// </summary>
        private void CalvaDexLifecycleEvents_DeviceConnectionLost(bool isPairedOnTarget)
        {
            sm_logger.Info(sm_type, "Start Implementation : CalvaDexLifecycleEvents_DeviceConnectionLost");
            sm_logger.Info(sm_type, "End Implementation : CalvaDexLifecycleEvents_DeviceConnectionLost");
        }

        /// <summary>
        /// Cleans up the file channel of this pc and cancels and disposes the settings migration
        /// </summary>
        private void Cleanup()
        {
            sm_logger.Info(sm_type, "Start Implementation: Cleanup");
            try
            {
                // The new PC only tears down its file channel and returns early; the finally block
                // below still runs the settings cancellation and dispose.
                if (ConfigKeys.Instance.IsNewPC)
                {
                    sm_logger.Info(sm_type, "Cleanup New PC FileChannelClient");
                    FileMigrationManager.Instance.TerminateFileChannel();
                    sm_logger.Info(sm_type, "Cleanup New PC FileChannelClient successful");
                    return;
                }
                sm_logger.Info(sm_type, "Cleanup Old PC FileChannelServer");
                // On the old PC the shared transport is reset rather than disposed, and only if an
                // instance exists.
                if (SecureNetworkTransport.Instance != null)
                {
                    SecureNetworkTransport.Instance.Reset();
                }
                sm_logger.Info(sm_type, "Cleanup Old PC FileChannelServer successful");
            }
            finally
            {
                // Settings migration is cancelled only when the database holds a
                // SettingsMigrationStarted row for the current migration id.
                using (var dbContext = new MigrationDbContext())
                {
                    if (dbContext
                        .GetAll(ms => ms.Status == NewPCMigrationStatus.SettingsMigrationStarted.ToString() &&
                                   ms.MigrationId == MigrationData.Current.MigrationId, null, "")
                        .Any())
                    {
                        sm_logger.Info(sm_type, "Calling cancel settings migration");
                        m_objSettingsMigration.CancelSettingsMigration();
                    }
                }
                sm_logger.Info(sm_type, "Disposing settings migration controller");
                // After this dispose the field holds a disposed controller until RunStart or
                // old-PC pairing assigns a new one.
                if (m_objSettingsMigration != null)
                {
                    ((IDisposable)m_objSettingsMigration).Dispose();
                }
                sm_logger.Info(sm_type, "Start Implementation: Cleanup");
            }
        }

        /// <summary>
        /// Event handler for CDM closing event. This event is issued when CDM is closing - ussually on PC Shutdown. We process this event
        /// and do any required clean up
        /// </summary>
        private void CdmLifecycleEvents_CdmClosing()
        {
            sm_logger.Info(sm_type, "Start Implementation: CdmLifecycleEvents_CdmClosing");

            sm_logger.Info(sm_type, "CdmClosing event raised");

            sm_logger.Info(sm_type, "Calling cleanup");

            // Cleanup runs on closing only while paired; after a precheck or stop has cleared the
            // pairing flag it is skipped.
            if (ConfigKeys.Instance.IsPaired)
            {
                Cleanup();
            }
            sm_logger.Info(sm_type, "End Implementation: CdmLifecycleEvents_CdmClosing");
        } // End of event CdmLifecycleEvents_CdmClosing

        /// <summary>
        /// Handler for migration on source completion event - we send CompleteOnSource packet to new pc to indicate that we are 
        /// done on our end from migration perspective
        /// </summary>
        private void FileMigrationControlChannelIntegration_MigrationCompletedOnSourceEvent(bool migrationCompleted, bool isStopSent)
        {
            // A pending reboot is flagged as soon as the source finishes; pairing clears the flag
            // again.
            DataProtectionSetting.PendingReboot.IsRebootPending = true;
            sm_logger.Info(sm_type, "Start Implementation: FileMigrationControlChannelIntegration_MigrationCompletedOnSourceEvent. MigrationCompleted: "
                        + migrationCompleted + " isStop sent " + isStopSent);
            // The transport is reset and the server process stopped before the complete-on-source
            // packet is sent, and the old-PC completion status is logged last.
            SecureNetworkTransport.Instance.Reset();
            ServerProcessIntegration.Stop();

            sm_logger.Info(sm_type, "Sending Complete On Source packet");
            var completeOnSourcePacket = new CompleteOnSource();
            completeOnSourcePacket.MigrationCompleted = migrationCompleted;
            ConnectionStatusNotifier.Instance.Send(completeOnSourcePacket, null, null, null);
            MigrationLogger.LogStatus(OldPCMigrationStatus.OldPCMigrationCompleted.ToString());
            sm_logger.Info(sm_type, "End Implementation: FileMigrationControlChannelIntegration_MigrationCompletedOnSourceEvent");
        }

        /// <summary>
        /// Handler for migration status completed event - the received status and progress are forwarded to core
        /// </summary>
        private void FileMigrationControlChannelIntegration_MigrationStatusCompletedEvent(string status, string progress)
        {
            sm_logger.InfoFormat(sm_type, "Start Implementation: FileMigrationControlChannelIntegration_MigrationStatusCompletedEvent. status: {0}, progress: {1}", status, progress);

            // Both strings are the JSON forms produced by SendStatusMessage on the other side,
            // deserialized back into the status and progress types before being forwarded.
            var statusVal = JsonConvert.DeserializeObject<Status>(status);
            var progressVal = JsonConvert.DeserializeObject<CdmMessages.ProgressInfo>(progress);

            sm_logger.Info(sm_type, "Sending migration status message from CDM to Core");
            ConnectionStatusNotifier.Instance.Send(statusVal, null, progressVal, null);

            sm_logger.Info(sm_type, "End Implementation: FileMigrationControlChannelIntegration_MigrationStatusCompletedEvent");
        }

        /// <summary>
        /// Implementation of CalvaDexLifecycleEvents_DevicePaired. This event is issued when pairing is successful between 2 PCs.
        /// We process this event and start file transfer channel between PCs.
        /// </summary>
        private void CalvaDexLifecycleEvents_DevicePaired(bool isPairedOnTarget)
        {
            sm_logger.Info(sm_type, "Start Implementation: CalvaDexLifecycleEvents_DevicePaired");
            // A new pairing starts a new session, so the stop flag, native stop status and pending
            // reboot flag are all cleared first.
            m_blnStopSent = false;
            NativeMethods.CurrentStatus.Status = false;
            DataProtectionSetting.PendingReboot.IsRebootPending = false;
            // True means this PC is the target (new PC) and sets up the file channel; otherwise
            // this PC is the source and starts settings migration.
            if (isPairedOnTarget)
            {
                sm_logger.Info(sm_type, "New PC: triggering File channel setup");
                FileMigrationManager.Instance.SetUpFileChannel();
            }
            else
            {
                sm_logger.Info(sm_type, "Old PC: Register With ControlChannel for file migration");
                FileMigrationControlChannelIntegration.RegisterControlChannel();

                sm_logger.Info(sm_type, "Calling StartSettingsMigrationOnOldPC");
                // A fresh controller is created because Cleanup disposes the previous one.
                m_objSettingsMigration = new SettingsMigrationController();
                m_objSettingsMigration.StartSettingsMigrationOnOldPC();

                sm_logger.Info(sm_type, "Received SettingsMigrationStartEvent");
                m_objSettingsMigration.SettingsMigrationStartEvent += new SettingsMigrationStartEventHandler(Controller_SettingsMigrationStartEvent);
            }
            sm_logger.Info(sm_type, "End Implementation: CalvaDexLifecycleEvents_DevicePaired");
        }

        /// <summary>
        /// Handler for SettingsMigrationStartEvent event - This event is fired when settings migration
        /// is about to start on the OLD PC.
        /// </summary>
        private void Controller_SettingsMigrationStartEvent()
        {
            sm_logger.Info(sm_type, "Start Implementation: Controller_SettingsMigrationStartEvent");
            sm_logger.Info(sm_type, "Calling everything stop on old PC as migration is about to start");
            EverythingSearchService.Instance.Refresh();
            MigrationLogger.LogStatus(OldPCMigrationStatus.OldPCMigrationStarting.ToString());
            sm_logger.Info(sm_type, "End Implementation: Controller_SettingsMigrationStartEvent");
        } // End of event Controller_SettingsMigrationStartEvent

        /// <summary>
        /// Function to process RunStart request. This function stops the everything utility, calculates the total
        /// transfer size, starts the settings migration and the status reporting for the selected profile
        /// and triggers the file migration on the new pc
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>Status</returns>
        public Status RunStart(MigrationMessage message)
        {
            sm_logger.Info(sm_type, "RunStart - Migration start called.");
            // The stopwatch is started and then restarted a few steps later, so timing counts from
            // the restart.
            m_stopWatch.Start();
            // Per-run flags are reset so complete-on-target, the summary report and the polling
            // loops behave as for a fresh migration.
            m_blnMigrationEnded = false;
            m_blnGenerateSummaryReport = true;
            NativeMethods.IsMigrationFinished = false;
            m_blnStopSent = false;
            NativeMethods.CurrentStatus.Status = false;
            m_stopWatch.Restart();

            MigrationLogger.LogStatus(NewPCMigrationStatus.NewPCMigrationStarting.ToString());
            // A failure refreshing the search service is only logged and does not stop the
            // migration from starting.
            try
            {
                // Stop all subserives
                sm_logger.Info(sm_type, "Stopping Everything Utility on New PC as migration is about to start");
                EverythingSearchService.Instance.Refresh();
                sm_logger.Info(sm_type, "Stopped Everything Utility on New PC as migration has started");
            }
            catch (Exception ex)
            {
                sm_logger.ErrorFormat(sm_type, "Error occured while stopping everything utility. Stacktrace={0}, Message={1}", ex, ex.Message);
            }

            // Setting defaults to true. Example: a fixed drive of 500000 KB, a removable one of
            // 64000 KB and a network drive give 500000 KB when false and 564000 KB when true;
            // network drives are never counted.
            if (!Convert.ToBoolean(Migration.ConfigReader.GetValue(SettingScope.Default, "MigrateRemovableDrives", true)))
            {
                MigrationContext.Instance.TotalTransferSize = (from drive in SessionState.Current.Drives
                                                               where drive.DriveType != PCDriveType.Network &&
                                                               drive.DriveType != PCDriveType.Removable
                                                               select drive.GetDriveSizeKB()).Sum();
            }
            else
            {
                MigrationContext.Instance.TotalTransferSize = (from drive in SessionState.Current.Drives
                                                               where drive.DriveType != PCDriveType.Network
                                                               select drive.GetDriveSizeKB()).Sum();
            }
            sm_logger.Info(sm_type, "Total transfer size = " + MigrationContext.Instance.TotalTransferSize);

            m_objSettingsMigration = new SettingsMigrationController();
            if (message != null)
            {
                Start startRequest = message as Start;

                //Set selected data
                MigrationContext.Instance.SetSelectedDrives(startRequest.DriveMapping.Where(mapping => mapping.Selected).Select(mapping => mapping.OldPCDriveLetter).ToList());

                // Maps each profile id to the names of items selected inside selected categories;
                // an item in an unselected category is dropped even if the item itself is
                // selected. ToDictionary throws on a repeated profile id.
                Dictionary<string, List<string>> profileSettingsMap = startRequest.UserSettings.ToDictionary(
                    x => x.ProfileId,
                    x => x.Settings
                          .Where(category => category.IsSelected == true)
                          .SelectMany(category => category.Items)
                          .Where(item => item.IsSelected == true)
                          .Select(item => item.Name)
                          .ToList());

                string userProfile = "";
                if (profileSettingsMap.Keys.Count > 0)
                {
                    sm_logger.InfoFormat(sm_type, "RunStart - profileSettingsMap count - {0}", profileSettingsMap.Keys.Count);
                    // Only the first profile in the map is migrated and reported on, even when
                    // several are present.
                    userProfile = profileSettingsMap.Keys.ToList()[0];
                    List<string> selectedSettings = profileSettingsMap[userProfile];

                    using (var recordReader = new MigrationRecordReader())
                    {
                        string migrationId = recordReader.GetMigrationId(MigrationData.Current.MigrationId);
                        // The status loop runs on a background task so RunStart can return; an
                        // exception there is reported through the control channel when one exists
                        // instead of being thrown here.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                SendStatusMessage(userProfile, migrationId, selectedSettings);
                            }
                            catch (Exception exception)
                            {
                                SecureNetworkTransport controlChannel = SecureNetworkTransport.Instance;
                                if (controlChannel != null)
                                {
                                    controlChannel.ReportError(exception);
                                }
                            }
                        });
                    }

                    MigrationLogger.LogStep(StepStatus.SettingsMigrationStarted.ToString());
                    MigrationLogger.LogStatus(NewPCMigrationStatus.TriggeringSettingsMigration.ToString());
                    // Settings migration starts after the status task is queued, so the first
                    // ticks may still read early settings progress.
                    m_objSettingsMigration.StartSettingsMigration(selectedSettings);
                }
                else
                {
                    sm_logger.Info(sm_type, "Settings have not been selected, setting the event for Settings migration zipped file tranfer complete");
                    // With no profile selected there is no settings archive to wait for, so the
                    // completion event is signalled at once.
                    FileMigrationManager.Instance.IsSettingsZipTransferCompleted.Set();
                }

                // The selected and unselected folders of the old PC are copied over the drive
                // mapping that the migration-info step stored for this migration.
                List<App.DataTransfer.DriveMapping> mappings;
                using (var history = new App.DataTransfer.MigrationHistoryRepository())
                {
                    // Only selected drive mappings from the stored history are passed to the file
                    // transfer, not the mappings in the request.
                    mappings = history.GetHistoryByContext().Where(mapping => mapping.Selected).ToList();
                }

                //Triggering file migration on new pc
                FileMigrationManager fileMigration = FileMigrationManager.Instance;
                MigrationLogger.LogStep(StepStatus.FileMigrationStarting.ToString());
                // Throws when message is not a Start, because startRequest is then null.
                fileMigration.InitiateFileTransfer(startRequest.CommonFolder.SelectedPath, startRequest.CommonFolder.UnselectedPath, mappings);
                MigrationLogger.LogStep(StepStatus.FileMigrationStarted.ToString());
                sm_logger.Info(sm_type, "RunStart -END");
            }
            // Always returns null; progress and completion reach core through the status task and
            // notifier instead.
            return null;
        } // End of function RunStart 

        /// <summary>
        /// This function is used to get the MigrationInstance details.
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>MigrationMessage</returns>
        public MigrationMessage GetMigrationInstanceResponse(MigrationMessage message)
        {
            return null;
        }

        /// <summary>
        /// Function to Query whether Retry is in progress
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>MigrationMessage</returns>
        public MigrationMessage RunRetry(MigrationMessage message)
        {
            return null;
        } // End of function RunRetry

        /// <summary>
        /// Function to Pause Migration
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>MigrationMessage</returns>
        public MigrationMessage RunPause(MigrationMessage message)
        {
            return null;
        } // End of function RunPause

        /// <summary>
        /// Function to Resume Migration
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>MigrationMessage</returns>
        public MigrationMessage RunResume(MigrationMessage message)
        {
            return null;
        } // End of function RunResume

        /// <summary>
        /// Function to Query estimated time for migration.
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>EstimatedTimeResponse</returns>
        public EstimatedTimeResponse RunEstimatedTime(MigrationMessage message)
        {
            sm_logger.Info(sm_type, "Start Implementation: RunEstimatedTime");
            // No answer is produced once a stop has been received.
            if (m_blnStopSent)
            {
                return null;
            }
            if (m_estimatedTimeResponse != null)
            {
                sm_logger.Info(sm_type, "Returning cached EstimatedTime");
                return m_estimatedTimeResponse;
            }

            MigrationLogger.LogStatus(NewPCMigrationStatus.EstimatedTimeRequested.ToString());
            int retryCounter = 0;

            // Sizing is not ready while the total is -1; this polls every 100 ms and logs on
            // counts 0, 10, 20 and so on, about once a second, until the size appears or a stop
            // arrives.
            while (MigrationProgress.TotalSizeForMigration == -1)
            {
                if (m_blnStopSent)
                {
                    return null;
                }
                if (retryCounter++ % 10 == 0)
                {
                    sm_logger.Info(sm_type, "Waiting for estimated time details to be available");
                }
                Thread.Sleep(100);
            }

            m_estimatedTimeResponse = new EstimatedTimeResponse();
            m_estimatedTimeResponse.TotalSize = MigrationProgress.TotalSizeForMigration;
            MigrationLogger.LogStatus(NewPCMigrationStatus.EstimatedTimeSent.ToString());
            sm_logger.Info(sm_type, "End Implementation: RunEstimatedTime");

            return m_estimatedTimeResponse;
        } // End of function RunEstimatedTime

        /// <summary>
        /// Function to process RunStop request. This function marks the migration as stopped or aborted,
        /// logs the migration time, cleans up the migration resources and always sends an acknowledgement
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>MigrationMessage</returns>
        [TraceMethod]
        public MigrationMessage RunStop(MigrationMessage message)
        {
            // The stop flag is set before anything else so the status task and any estimated-time
            // wait leave their loops.
            m_blnStopSent = true;
            NativeMethods.CurrentStatus.Status = true;
            NativeMethods.IsAbortedComputer = false;

            ErrorDetails notifyCompletedMessage = null;

            try
            {
                sm_logger.Info(sm_type, "Start Implementation: RunStop");
                // The resume event is reset, and the settings-archive event set below so that
                // nothing stays blocked on it during the stop.
                MigrationSignals.ResumeEvent.Reset();
                m_estimatedTimeResponse = null;
                try
                {
                    FileMigrationManager.Instance.IsSettingsZipTransferCompleted.Set();
                    MigrationLogger.LogStatus(CommonMigrationStatus.MigrationStopRequested.ToString());
                    MigrationProgress.EstimatedTimeAvailableEvent.Reset();
                    ServerProcessIntegration.Stop();
                    if (ConfigKeys.Instance.IsNewPC)
                    {
                        // Equivalent to the migration not having ended yet, whether or not it
                        // started; only then is the stop treated as an abort.
                        if (!IsMigrationStarted()
                            || (IsMigrationStarted()
                                    && !IsMigrationEnded()))
                        {
                            if (ConfigKeys.Instance.IsPaired)
                            {
                                sm_logger.Info(sm_type, "Setting status to migration aborted");
                                // When paired the abort is sent to the old PC as a completion with
                                // false, otherwise only the local aborted flag is set.
                                FileMigrationManager.SendMigrationCompleted(false, true);
                                MigrationLogger.LogStatus(CommonMigrationStatus.MigrationAborted.ToString());
                                MigrationLogger.LogStep(StepStatus.MigrationAborted.ToString());
                            }
                            else
                            {
                                sm_logger.Info(sm_type, "Stop sent, not paired");
                                AppEvents.SetMigrationAborted(true);
                            }
                        }
                        sm_logger.Info(sm_type, "Stopping migration timer");
                        // Elapsed time is logged only if a start row exists, so a stop before
                        // RunStart logs no time.
                        if (IsMigrationStarted())
                        {
                            m_stopWatch.Stop();
                            var migrationTimeTakenInMilliSec = m_stopWatch.ElapsedMilliseconds;
                            string driveLetter = MigrationInfoEvents.GetOSDrive();
                            SettingsMigrationController.LogMigrationTimeForNewPc(migrationTimeTakenInMilliSec, driveLetter);
                        }
                        // Also reached when the migration already ended; SendCompleteOnTarget
                        // itself sends nothing if it was sent before or no start row exists.
                        SendCompleteOnTarget();
                    }
                }
                finally
                {
                    sm_logger.Info(sm_type, "CleanUp for filechannel called");
                    // Nested finally blocks make Cleanup and the session reset run even when an
                    // earlier step throws; the exception then still reaches the catch blocks
                    // below.
                    try
                    {
                        Cleanup();
                    }
                    finally
                    {
                        sm_logger.Info(sm_type, "CleanUp for filechannel finished");
                        try
                        {
                            sm_logger.Info(sm_type, "CleanUp for Compatibility started");
                            CompatibilityWorker.ResetCounter();
                            sm_logger.Info(sm_type, "CleanUp for User Profile Object started");
                            UserProfileManager.ReleaseObject();
                            MigrationLogger.LogStatus(CommonMigrationStatus.MigrationStopCompleted.ToString());
                            // Retry count and session state are reset last, so the next pairing
                            // and RunStart begin from a fresh session.
                            SessionState.RetryCount = 0;
                            SessionState.Reset();
                        }
                        finally
                        {
                            sm_logger.Info(sm_type, "End Implementation: RunStop");
                        }
                    }
                }
            }
            catch (CdmException cdmEx)
            {
                // These errors we need to ignore as business logic - in other cases
                // it is best to send cleanup completed status
                sm_logger.Error(sm_type, "CdmException thrown in MigrationStop", cdmEx);
                // These three codes are not reported as errors: a completion with false is sent
                // instead and the acknowledgement carries no error details. Any other code is
                // copied into the error details.
                if (cdmEx.ErrorCode != 2973
                    && cdmEx.ErrorCode != 2974
                    && cdmEx.ErrorCode != 2975)
                {
                    notifyCompletedMessage = new ErrorDetails();
                    notifyCompletedMessage.ErrorNumber = cdmEx.ErrorCode;
                    notifyCompletedMessage.Description = cdmEx.Message;
                    notifyCompletedMessage.Recovery = false;
                }
                else
                {
                    sm_logger.Error(sm_type, "Cdmexception occurred while processing stop, sending completed message", cdmEx);
                    FileMigrationManager.SendMigrationCompleted(false, true);
                }
            }
            catch (Exception ex)
            {
                // On an unexpected exception the control channel is disposed and every nested
                // exception message is joined into the error description.
                SecureNetworkTransport controlChannel = SecureNetworkTransport.Instance;
                if (controlChannel != null)
                {
                    ((IDisposable)controlChannel).Dispose();
                }

                notifyCompletedMessage = new ErrorDetails();
                notifyCompletedMessage.Description = GetAllInnerExceptionDetail(ex);
                notifyCompletedMessage.ErrorNumber = 2468;
                notifyCompletedMessage.Recovery = false;
                sm_logger.Error(sm_type, "Unknown Exception Occured", ex);
            }
            finally
            {
                //Send message to core irrespective of the outcome of MigrationStop
                sm_logger.Info(sm_type, "RunStop Completed, Sending Ack");
                // Runs whatever the outcome, so core always receives a stop acknowledgement,
                // carrying error details only when one of the catches filled them.
                ConnectionStatusNotifier.Instance.SendAck(new StopAck(), notifyCompletedMessage, true,
                    Convert.ToInt64(SequenceNumber, CultureInfo.InvariantCulture), "Migration", "Stop", ComponentType.Migration);
            }
            return null;
        } // End of function RunStop


        /// <summary>
        /// Shared teardown for the precheck and old-PC stop paths: channel cleanup, compatibility
        /// counter reset and profile object release, without the logging and session reset RunStop
        /// does.
        /// </summary>
        private void DoCleanUpResouces()
        {
            sm_logger.Info(sm_type, "Start Implementation: DoCleanUpResouces");
            sm_logger.Info(sm_type, "CleanUp for filechannel called");
            Cleanup();
            sm_logger.Info(sm_type, "CleanUp for filechannel finished");

            sm_logger.Info(sm_type, "CleanUp for Compatibility started");
            CompatibilityWorker.ResetCounter();

            sm_logger.Info(sm_type, "CleanUp for User Profile Object started");
            UserProfileManager.ReleaseObject();
            sm_logger.Info(sm_type, "End Implementation: DoCleanUpResouces");
        }

        /// <summary>
        /// Function to process RunDetailedReport request
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>DetailedReportResponse</returns>
        public DetailedReportResponse RunDetailedReport(MigrationMessage message)
        {
            sm_logger.Info(sm_type, "Start Implementation: RunDetailedReport.");

            // A message of another type makes this null, and the method then returns an empty
            // response while still logging the report as sent.
            DetailedReport newpcDetailReport = message as DetailedReport;
            MigrationLogger.LogStatus(NewPCMigrationStatus.ExitStatusReportRequested.ToString());

            DetailedReportResponse response = new DetailedReportResponse();
            string migrationId = "";
            if (newpcDetailReport != null)
            {
                // An empty id returns the bare response before the sent status is logged.
                if (String.IsNullOrEmpty(newpcDetailReport.MigrationId))
                {
                    sm_logger.Warn(sm_type, "Received empty MigrationID, returning empty response");
                    return response;
                }
                sm_logger.InfoFormat(sm_type, "Detailed report is not null. Deatiled report for: {0}", string.Join(", ", newpcDetailReport.Details));

                //Utilising the Migration Id in the message to fetch the report
                migrationId = newpcDetailReport.MigrationId;

                using (SettingsMigrationController generator = new SettingsMigrationController())
                {
                    IDetailedReportGenerator detailedgenerator = new DetailedReportGenerator();
                    try
                    {
                        response.MigrationId = migrationId;
                        // Assumes the request carries folder tree details; the folder tree is
                        // always built, while accounts and settings are added only when named in
                        // Details.
                        response.ReportFolderTreeDetails = detailedgenerator.ResponseHelper(newpcDetailReport.ReportFolderTreeDetails.RootDirectory, migrationId);

                        //Fetching User Detail Report
                        if (newpcDetailReport.Details.Contains("UserAccounts"))
                        {
                            // Account fields are copied one to one from the collected accounts,
                            // including their selection state.
                            response.UserAccounts = DataCollector.GetUserAccountsCollection().Select(
                                                                                        x => new UserAccountDetails
                                                                                        {
                                                                                            ProfileId   = x.SID,
                                                                                            UserName    = x.Name,
                                                                                            UserHomeLocation = x.ProfilePath,
                                                                                            HasData     = x.HasData,
                                                                                            IsAdmin     = x.IsAdmin,
                                                                                            Selected    = x.IsSelected,
                                                                                        }).ToList();
                        }

                        //Fetching User Application Report
                        if (newpcDetailReport.Details.Contains("UserSettings"))
                        {
                            response.UserSettings = generator.ResponseHelper(migrationId);
                        }
                    }
                    finally
                    {
                        if (detailedgenerator != null)
                        {
                            ((IDisposable)detailedgenerator).Dispose();
                        }
                    }
                }
            }

            MigrationLogger.LogStatus(NewPCMigrationStatus.ExitStatusReportSent.ToString());

            sm_logger.Info(sm_type, "End Implementation: RunDetailedReport.");
            return response;
        } // End of function RunDetailedReport

        /// <summary>
        /// Function to process RunReport request. This will generate
        /// the status report for a migration.
        /// </summary>
        /// <param name="message">MigrationMessage</param>
        /// <returns>ReportResponse</returns>
        public ReportResponse RunReport(MigrationMessage message)
        {
            sm_logger.Info(sm_type, "Start Implementation: RunReport");
            // A null message throws; a message of another type is handled like an empty id below.
            if (message == null)
                throw new ArgumentNullException("message");

            Report reportRequest = message as Report;

            ReportResponse reportResponse = new ReportResponse();
            string migrationId = string.Empty;

            // With no id the response carries only the id of the current migration read from the
            // record reader, with no report contents.
            if (string.IsNullOrEmpty(reportRequest?.MigrationId))
            {
                sm_logger.Warn(sm_type, "Received empty MigrationID, returning empty response");
                using (MigrationRecordReader recordReader = new MigrationRecordReader())
                {
                    migrationId = recordReader.GetMigrationId(MigrationData.Current.MigrationId);
                }
                reportResponse.MigrationId = migrationId;
                return reportResponse;
            }

            MigrationLogger.LogStatus(NewPCMigrationStatus.ErrorReportRequested.ToString());
            //Utilising the Migration Id in the message to fetch the report
            migrationId = reportRequest.MigrationId;

            sm_logger.Info(sm_type, "Waiting for Db updates to complete");
            // Blocks until the file migration signals that its database updates are done, with no
            // timeout, so the report reads final rows.
            bool isDbUpdated = FileMigrationManager.Instance.IsDbUpdateCompleted.WaitOne();
            sm_logger.Info(sm_type, "Db updates completed");

            using (ReportGenerator reportGenerator = new ReportGenerator())
            using (SettingsMigrationController generator = new SettingsMigrationController())
            {
                reportResponse.MigrationId = migrationId;
                reportResponse.CommonFiles = reportGenerator.GetReportContents(migrationId);
                reportResponse.UserSettings = generator.GetReportContents(migrationId);
                reportResponse.ReasonForRebootKey = "Apply Settings";
                reportResponse.ReasonForRebootValue = "System needs to be rebooted to apply settings";
                reportResponse.IsReportRendered = false;
                // The generator returns at least two entries: index 0 is the issue text and index
                // 1 the last update time, an integer string parsed with the invariant culture,
                // with empty meaning 0.
                List<string> reportResponseFromTheGenerator = generator.GetReportResponse(migrationId);
                reportResponse.Issue = string.IsNullOrEmpty(reportResponseFromTheGenerator[0])
                    ? ""
                    : reportResponseFromTheGenerator[0];
                reportResponse.PercentComplete = MigrationDataCollector.GetPercentCompletion();
                reportResponse.LastUpdatedTime = string.IsNullOrEmpty(reportResponseFromTheGenerator[1])
                    ? 0 : Convert.ToInt64(reportResponseFromTheGenerator[1], CultureInfo.InvariantCulture);
                MigrationLogger.LogStatus(NewPCMigrationStatus.ErrorReportSent.ToString());
            }

            // The summary line is written only on the first successful report of a run; later
            // reports for the same run skip it.
            if (m_blnGenerateSummaryReport)
            {
                sm_logger.InfoFormat(sm_type, "Writing summary report response to a separate log file for migrationId={0}", migrationId);
                LogManager.Instance.GetLogger("CdmReport").
                    Info(sm_type, "ServiceTag::" + ClientSettings.Instance.ServiceTag + " # Report::" + JsonConvert.SerializeObject(reportResponse));
                sm_logger.InfoFormat(sm_type, "Wrote summary report response to a separate log file for migrationId={0}", migrationId);
                m_blnGenerateSummaryReport = false;
            }
            sm_logger.Info(sm_type, "End Implementation: RunReport.");
            return reportResponse;

        } // End of function RunReport

        /// <summary>
        /// Sends the status message periodically until the migration ends, stop is sent or the connection is lost.
        /// </summary>
        /// <param name="userProfile">The selected user profile.</param>
        /// <param name="migrationId">The migration id.</param>
        /// <param name="selectedSettings">The selected settings.</param>
        private void SendStatusMessage(string userProfile, string migrationId, List<string> selectedSettings)
        {
            int fileProgress = 0;
            sm_logger.Info(sm_type, "Start Implementation: SendStatusMessage");
            MigrationContext context = MigrationContext.Instance;
            // The migration id is fixed for the loop; the session id is refreshed on every tick
            // below.
            m_Status.MigrationId = migrationId;

            if (!string.IsNullOrEmpty(userProfile))
            {
                m_MigratedFile.ProfileId = userProfile;
            }

            // Each pass sleeps 5000 ms; the loop ends only on a graceful end, a stop, loss of the
            // source control channel, or a stop while the connection is lost.
            while (true)
            {
                m_Status.SessionId = MigrationData.Current.SessionId;
                // While the connection is lost nothing is sent, and the loop keeps waiting for
                // reconnection unless a stop arrives.
                if (!ConfigKeys.Instance.IsConnectionLost)
                {
                    if (!string.IsNullOrEmpty(userProfile))
                    {
                        m_progressToBeUpdated = m_objSettingsMigration.GetSettingsMigrationProgress(selectedSettings);

                        // Settings progress is clamped to 100 for display, but the unclamped value
                        // is kept for the average below.
                        if (m_progressToBeUpdated <= 100)
                        {
                            m_MigratedFile.Progress.CurrValue = m_progressToBeUpdated;
                        }
                        else
                        {
                            sm_logger.Info(sm_type, "The settings progress value is greater than max value");
                            m_MigratedFile.Progress.CurrValue = 100L;
                        }

                        // Adds the settings entry on the first tick for this profile; afterwards
                        // the first entry in the list is updated with the current progress.
                        if (m_Status.SettingMigrationProgress.Count == 0 || !m_Status.SettingMigrationProgress.Exists(x => x.ProfileId == userProfile))
                        {
                            m_Status.SettingMigrationProgress.Add(m_MigratedFile);
                        }
                        else
                        {
                            m_Status.SettingMigrationProgress.FirstOrDefault().Progress = m_MigratedFile.Progress;
                        }
                    }

                    // A transferred size of zero or less is pushed back as exactly 0.
                    if (context.TransferredSize <= 0L)
                    {
                        FileMigration.SetTransferredSize(0L);
                    }

                    m_Status.CommonFileProgress.AverageTransferSpeed = context.GetTransferRate();
                    m_Status.CommonFileProgress.ElapsedTime = context.ElapsedTime;
                    m_Status.CommonFileProgress.CurrentDataTransferredSize = context.TransferredSize;
                    m_Status.CommonFileProgress.RemainingTimeInSeconds = context.RemainingTime;
                    m_Status.CommonFileProgress.FilesProcessed = context.FilesCopied + context.FilesSkipped;
                    m_Status.CommonFileProgress.TotalDataTransferSize = context.TotalTransferSize;
                    m_Status.CommonFileProgress.Progress.CurrValue = MigrationDataCollector.GetPercentCompletion();
                    // File progress is held at 99 until the migration has ended, so core sees 100
                    // only on the graceful-end path.
                    if (m_Status.CommonFileProgress.Progress.CurrValue >= 100L)
                    {
                        m_Status.CommonFileProgress.Progress.CurrValue = 99L;
                    }
                    fileProgress = (int)m_Status.CommonFileProgress.Progress.CurrValue;
                    // Integer average of settings and file progress. Example: settings 60 and
                    // files 99 give (60+99)/2 = 79; settings 130 and files 40 give (130+40)/2 =
                    // 85.
                    m_SettingsProgress.CurrValue = (m_progressToBeUpdated + fileProgress) / 2;
                    m_isInProgress = IsMigrationEnded();

                    // Graceful end: the migration has ended without a stop, so both progress
                    // values are forced to 100, the timer stopped and its time logged.
                    if (m_isInProgress && !m_blnStopSent)
                    {
                        sm_logger.Info(sm_type, String.Format("Migration has ended, stop is not sent. Gracefull completion of migration, Migration Id : {0}", MigrationData.Current.MigrationId));
                        m_Status.CommonFileProgress.Progress.CurrValue = 100L;
                        m_SettingsProgress.CurrValue = 100;
                        sm_logger.Info(sm_type, "Stopping migration timer");
                        m_stopWatch.Stop();
                        ServerProcessIntegration.Stop();
                        var timeTakenInMilliSec = m_stopWatch.ElapsedMilliseconds;
                        var driveLetter = MigrationInfoEvents.GetOSDrive();
                        SettingsMigrationController.LogMigrationTimeForNewPc(timeTakenInMilliSec, driveLetter);

                        // Status and progress are serialized before completion is sent, then
                        // passed to the old PC; it deserializes them in its status handler and
                        // forwards them to core.
                        string statusInString = JsonConvert.SerializeObject(m_Status);
                        string messageData = JsonConvert.SerializeObject(m_SettingsProgress);

                        SendCompleteOnTarget();
                        sm_logger.Info(sm_type, String.Format("Sending SendMigrationStatusMessage to Old PC, Migration Id : {0}", MigrationData.Current.MigrationId));
                        FileMigrationManager.SendMigrationStatus(statusInString, messageData);
                        FileMigrationManager.SendMigrationCompleted(true, true);
                        break;
                    }

                    // Normal tick: the status goes to core unless a stop was sent or the source
                    // control channel is reported lost.
                    if (!m_blnStopSent && MigrationStatusSRCUtility.GetCurrentMigrationStatus() != FileMigrationStatus.SourceControlChannelConnectionLost)
                    {
                        ConnectionStatusNotifier.Instance.Send(m_Status, null, m_SettingsProgress, null);
                    }
                    else
                    {
                        // Otherwise the loop exits, first sending a completion when the migration
                        // also ended.
                        if (!m_isInProgress)
                        {
                            break;
                        }
                        sm_logger.Info(sm_type, "Migration has ended and also stop was sent simultaneously");
                        FileMigrationManager.SendMigrationCompleted(true, true);
                        break;
                    }
                }
                else
                {
                    // Only a stop ends the loop while disconnected; without one the loop sleeps
                    // and checks again.
                    if (m_blnStopSent)
                    {
                        sm_logger.Info(sm_type, "Connection lost, stop sent, stopping Migration status");
                        break;
                    }
                    sm_logger.Warn(sm_type, "Connection Broken, stopping migration status until reconnection");
                }
                Thread.Sleep(5000);
            }
            sm_logger.Info(sm_type, "End Implementation: SendStatusMessage");
        }

        /// <summary>
        /// Sends the complete on target.
        /// </summary>
        private void SendCompleteOnTarget()
        {
            // Requires a start row for the current migration and sends the packet at most once per
            // run, then marks the migration ended and logs the new-PC completion status.
            if (IsMigrationStarted())
            {
                if (!m_blnMigrationEnded)
                {
                    sm_logger.Info(sm_type, String.Format("Sending to New PC Complete on target, Migration Id : {0}", MigrationData.Current.MigrationId));
                    var completeOnTarget = new CompleteOnTarget();
                    completeOnTarget.SessionId = MigrationData.Current.SessionId;

                    ConnectionStatusNotifier.Instance.Send(completeOnTarget, null, m_SettingsProgress, null);
                    m_blnMigrationEnded = true;
                    MigrationLogger.LogStatus(NewPCMigrationStatus.NewPCMigrationCompleted.ToString());
                }
            }
        }

        /// <summary>
        /// Function to check whether Migration as a whole is ended on NewPC
        /// </summary>
        private bool IsMigrationEnded()
        {
            sm_logger.InfoFormat(sm_type, "Start Implementation: IsMigrationEnded. SettingsMigrationEnded : {0} , FileMigrationEnded : {1}", NativeMethods.m_blnFinishFound, MigrationStatusSRCUtility.GetCurrentMigrationStatus());
            sm_logger.Debug(sm_type, "End Implementation: IsMigrationEnded");

            // Needs the settings finish flag. Then a stop-requested file status counts as ended,
            // and otherwise the migration has ended only if the file status is Success; any other
            // status returns false.
            if (NativeMethods.m_blnFinishFound)
            {
                if (MigrationStatusSRCUtility.GetCurrentMigrationStatus() != FileMigrationStatus.MigrationStopRequested)
                    return MigrationStatusSRCUtility.GetCurrentMigrationStatus() == FileMigrationStatus.Success;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Function to check whether Migration as a whole has started on the new pc
        /// </summary>
        private bool IsMigrationStarted()
        {
            sm_logger.Info(sm_type, "Start Implementation: IsMigrationStarted");
            // True when the database holds a NewPCMigrationStarting row for the current migration
            // id; RunStart logs that status at its start.
            using (var dbContext = new MigrationDbContext())
            {
                sm_logger.Info(sm_type, "End Implementation: IsMigrationStarted");
                return dbContext
                    .GetAll(ms => ms.Status == NewPCMigrationStatus.NewPCMigrationStarting.ToString() &&
                               ms.MigrationId == MigrationData.Current.MigrationId, null, "")
                    .Any();
            }
        }

        private bool IsMigrationStartedOnNewPC()
        {
            sm_logger.Info(sm_type, "Start Implementation: IsMigrationStarted");
            using (var dbContext = new MigrationDbContext())
            {
                sm_logger.Info(sm_type, "End Implementation: IsMigrationStarted");
                return dbContext
                    .GetAll(ms => ms.Status == CommonMigrationStatus.MigrationAborted.ToString() &&
                               ms.MigrationId == MigrationData.Current.MigrationId, null, "")
                    .Any();
            }
        }

        private bool IsMigrationStartedOnOldPC()
        {
            sm_logger.Info(sm_type, "Start Implementation: IsMigrationStartedOnOldPC");
            // True when an OldPCMigrationStarting row exists for the current migration id.
            using (var dbContext = new MigrationDbContext())
            {
                sm_logger.Info(sm_type, "End Implementation: IsMigrationStartedOnOldPC");
                return dbContext
                    .GetAll(ms => ms.Status == OldPCMigrationStatus.OldPCMigrationStarting.ToString() &&
                               ms.MigrationId == MigrationData.Current.MigrationId, null, "")
                    .Any();
            }
        }

        /// <summary>
        /// Joins the message of the exception and all nested inner exceptions with semicolons,
        /// outermost first. Example: "A" wrapping "B" wrapping "C" gives "A;B;C". A null argument
        /// throws.
        /// </summary>
        private string GetAllInnerExceptionDetail(Exception e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            if (e.InnerException != null)
            {
                return e.Message + ";" + GetAllInnerExceptionDetail(e.InnerException);
            }
            else
            {
                return e.Message;
            }
        }

        private bool IsMigrationEndedOnOldPC()
        {
            sm_logger.Info(sm_type, "Start Implementation: IsMigrationEndedOnOldPC");
            // True when an OldPCMigrationCompleted row exists for the current migration id; the
            // source-completion handler logs that status.
            using (var dbContext = new MigrationDbContext())
            {
                sm_logger.Info(sm_type, "End Implementation: IsMigrationEndedOnOldPC");
                return dbContext
                    .GetAll(ms => ms.Status == OldPCMigrationStatus.OldPCMigrationCompleted.ToString() &&
                               ms.MigrationId == MigrationData.Current.MigrationId, null, "")
                    .Any();
            }
        }
    } // End of class MigrationWorker
} // End of namespace CalvaDexController.Workers
