/*
 * Connects device pairing, the compatibility migration request on the new PC and the migrator's
 * callbacks to outgoing migration info messages. On pairing, the old PC starts its migration while
 * the new PC clears the shared static counter. RunMigration starts the new-PC migration only while
 * that counter is zero; otherwise it asks the migrator to resend its last message. Each migrator
 * response records success or failure telemetry, increments the counter and is forwarded unless
 * the milestone registry says migration should stop.
 */
using System;
using System.Reflection;
using CalvaDex;
using MimeLio.Compatibility.Out;
using MimeLio.Compatibility.In;
using CdmController;
using MimeLio.MigrationInfo.Out;
using CdmMessaging.Error;
using IxviDex.Messaging;
using MimeLio;
using App.Registries;

namespace CalvaDexController.Workers
{
    public class CompatibilityWorker : WorkerBase
    {
        readonly CompatibilityMigrator _transceiver = CompatibilityMigrator.Instance;
        /// <summary>
        /// Text of the latest request, kept so the response log line can show the request next to
        /// its response; empty until RunMigration runs.
        /// </summary>
        private string _receivedMessage = string.Empty;

        //
        // Constructor - Registers for message transceiver events.
        //
        public CompatibilityWorker()
        {
            // Register for migration lifecycle events
            AppEvents.MigrationLifecycleEvents_DevicePaired += new PcChangedHandler(WhenMigrationLifecycle_Paired_Event);

            // Register for Compatibility message events
            _transceiver.MigrationFailed += new CompatibilityMigrator.MigrationErrorHandler(WhenCompatibilityMigrationInfoOutProceedOnSourceReceivedEvent);
            _transceiver.MigrationResponded += new CompatibilityMigrator.MigrationResponseHandler(WhenCompatibilityMigrationOutMsgReceived);       
        }

        private static readonly ILogger _logController = LogManager.Instance.GetLogger(TextHolder.Text);

        private static readonly System.Type _debugType = MethodBase.GetCurrentMethod().ReflectedType;
        /// <summary>
        /// Shared by every instance. Zero means no compatibility response has been handled since
        /// the last reset, and RunMigration uses this to choose between starting and resending.
        /// </summary>
        private static int _debugCount = 0;

        //
        // Reset debug counters
        //
        public static void ResetCounter()
        {
            _debugCount = 0;
        }

        //
        // Event handler for paired
        //
        void WhenMigrationLifecycle_Paired_Event(bool bNewPC)
        {
            _logController.Info(_debugType, "CompatibilityWorker Start: CalvaDexLifecycleEvents_DevicePaired");
            
            // False means this side is the old PC, so it starts the migration. True clears the
            // counter so the next RunMigration starts fresh instead of resending.
            if (!bNewPC)
            {
                _logController.Info(_debugType, "Starting Compatibility Migration on OldPC");
                _transceiver.StartOldPcMigration();
            }
            else
            {
                _logController.Info(_debugType, "CleaningUp before start");
                ResetCounter(); //Reset counter values used for state management
            }

            _logController.Info(_debugType, "CompatibilityWorker Complete: CalvaDexLifecycleEvents_DevicePaired");
            return;
        }

        public MigrationResponse RunMigration(MigrationMessage message)
        {
            // A null message is logged as TextHolder.Text. The null check itself happens only in
            // the first-run branch below.
            _receivedMessage = message != null ? message.ToString() : TextHolder.Text;
            
            // Example: after one response the counter is 1, so a repeated request resends the
            // previous message instead of starting again. Both branches return null, because the
            // actual response arrives later through the MigrationResponded event.
            if (_debugCount == 0)
            {
                _logController.Info(_debugType, "Starting Compatibility Migration on New PC");
                if (message == null)
                {
                    throw new ArgumentNullException(nameof(message));
                }
                MimeLio.Compatibility.In.Migration migration = CompatibilityMigrationCaster.CastToCompatibilityMigration(message);
                MigrationLogger.UpdateTelemetryData(MigrationCommon.StepStatus.StartMigration.ToString());
                // Start-migration telemetry is already recorded at this point, but the migration
                // is triggered only when autoPerform is true.
                if (migration.autoPerform == true)
                {
                    _transceiver.StartNewPcMigration();
                }
                return null;
            }
            else
            {
                _logController.Info(_debugType, "Resending Compatibility Migration response started");
                _transceiver.ResendLastMigrationInfoMessage();
                return null;
            }
        }

        //
        // preparingOnSource event handler
        //
        void WhenCompatibilityMigrationInfoOutProceedOnSourceReceivedEvent(PreparingOnSource preparingOnSource, CdmMessaging.Error.Details details)
        {
            _logController.Info(_debugType, "Preparing on source received");

            // Null details means no error, so the preparing state is sent and the status is marked
            // as OldPC. Otherwise the error details are sent instead.
            if (details == null)
            {
                ConnectionStatusNotifier.Instance.SendMigrationInfoMessage(preparingOnSource, null, null, MigrationItemHolder.Items);
                MigrationLogger.UpdateMigrationStatus(MigrationCommon.OldPCMigrationStatus.OldPC.ToString());
            }
            else
            {
                ConnectionStatusNotifier.Instance.SendMigrationInfoMessage(details, null, null, MigrationItemHolder.Items);
            }

        }

        //
        // MigrationOut event handler
        //
        void WhenCompatibilityMigrationOutMsgReceived(MigrationResponse migrationOut)
        {           
            _logController.Info(_debugType, "Compatibility request: " + _receivedMessage + " response: " + migrationOut);

            if (!migrationOut.CompatibilityStatus)
            {
                MigrationLogger.UpdateTelemetryData(MigrationCommon.StepStatus.FAILURE.ToString());
            }
            else
            {
                 MigrationLogger.UpdateTelemetryData(MigrationCommon.StepStatus.SUCCESS.ToString());
            }
            //TNC completion reached when MigrationOut WhenCompatibilityOutMsgReceived received
            _logController.Info(_debugType, "Compatibility Migration Completed");

            // Counted after the telemetry is recorded, so later RunMigration calls resend until
            // ResetCounter runs again on pairing.
            _debugCount++; //add a debug couter to track messages flow in old and new PC

            // When a stop or terminate is pending, the response is only logged and not forwarded.
            if (!MilestoneRegistry.IsMigrationToBeStopped())
            {
                ConnectionStatusNotifier.Instance.SendMigrationInfoMessage(migrationOut, null, null, MigrationItemHolder.Items);
                return;
            }
            _logController.Info(_debugType, "Stop or Termnate sent");
        }
    }
}
