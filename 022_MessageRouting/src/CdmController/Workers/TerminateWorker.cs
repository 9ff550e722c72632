/*
 * Shuts the application down when a terminate message arrives or migration events ask for it,
 * coordinating the stop with a paired PC. RunCDM hands off to HandleTerminate, which uses
 * MigrationState to decide whether to send a stop packet or a terminate to the paired PC. After
 * sending, it sleeps 25 seconds and cleans up locally only if no event handler has set the shared
 * static success flag by then. The constructor subscribes three handlers, which ack the Terminate
 * request with SequenceNumber, set that flag and close the notifier's client socket.
 * PerformDockingStopForUI does the local teardown and sets a second static flag that stops
 * HandleTerminate from starting the paired sequence again.
 */
namespace CdmController.Workers
{
    using System;
    using CdmMessaging;
    using CdmEvents;
    using System.Linq;
    using CdmMessaging.Terminate.In;
    using CdmMessaging.Terminate.Out;
    using System.IO;
    using App.DataTransfer;
    using CdmController.Utils;
    using MessageRouting;
    using MigrationState = MessageRouting.MigrationState;

    /// <summary>
    /// TerminateWorker
    /// Responsible for terminating the CDM process dueing docking scenario.
    /// </summary>
    public class TerminateWorker : WorkerRunRegistrar
    {
          #region Fields

        private static readonly ILogger Logger = LogManager.Instance.GetLogger(ComponentName.Label);
        private static readonly Type mType = typeof(TerminateWorker);
        /// <summary>
        /// Set when PerformDockingStopForUI begins and never cleared in this class; once true,
        /// HandleTerminate skips every paired branch.
        /// </summary>
        private static bool _mNewPCPreparingToTerminateCDM = false;

        //This flag is used by new pc to let old pc know that terminate has happened
        private static bool _mTerminateSuccessOnNewPC = false;

        #endregion
        #region Ctor

        /// <summary>
        /// Each construction adds another subscription to each event, so with several instances
        /// every handler runs once per instance, each with its own SequenceNumber.
        /// </summary>
        public TerminateWorker()
        {
            ProcessEvents.PcStateChanged += OnDockingStopNewPCImpl;
            ProcessEvents.OldPcCleanupRequested += OnDockingStopOldPCImpl;
            ProcessEvents.TerminateAckRequested += OnDockingTerminateNewPCImpl;
            // The other PC's terminate packets arrive on the control channel that pairing creates.
            Migration.PairingManager.Instance.TransportCreated += Migration.TerminateChannel.RegisterWithControlChannel;
        }
        #endregion
          #region Properties

        /// <summary>
        /// Read through Convert.ToInt64, which turns null into 0 and throws FormatException on
        /// non-numeric text.
        /// </summary>
        public string SequenceNumber { get; set; }

        #endregion Properties

          /// <summary>
          /// Acks without any local teardown; setting the success flag lets a HandleTerminate that
          /// is still sleeping skip its own cleanup.
          /// </summary>
          private void OnDockingTerminateNewPCImpl()
        {
            Logger.Debug(mType, "Sending terminate ack");
            ConnectionStatusNotifier client = ConnectionStatusNotifier.Instance;
            var TerminateAck = new AckResponse { Status = true };
            client.SendAck(TerminateAck, Convert.ToInt64(SequenceNumber), "Terminate", "CDM", ComponentType.Default);
            _mTerminateSuccessOnNewPC = true;
            ConnectionStatusNotifier.Instance.UnsubscribeEvents();
            ConnectionStatusNotifier.Instance.CloseClientSocket();
        }

        /// <summary>
        /// Stops the protocol server and runs the full teardown before the ack is sent, so the ack
        /// only goes out after cleanup.
        /// </summary>
        private void OnDockingStopOldPCImpl()
        {
            Logger.Debug(mType, "Calling cleanup on OLD PC");
            ProtocolServer.Instance.Stop();
            PerformDockingStopForUI();
            ConnectionStatusNotifier client = ConnectionStatusNotifier.Instance;
            var TerminateAck = new AckResponse { Status = true };
            client.SendAck(TerminateAck, Convert.ToInt64(SequenceNumber), "Terminate", "CDM", ComponentType.Default);
            _mTerminateSuccessOnNewPC = true;
            ConnectionStatusNotifier.Instance.UnsubscribeEvents();
            ConnectionStatusNotifier.Instance.CloseClientSocket();
        }

        /// <summary>
        /// With noAck true this does nothing; with false it tears down and then acks like the other
        /// two handlers.
        /// </summary>
        private void OnDockingStopNewPCImpl(bool noAck)
        {
            if (noAck == false)
            {
                Logger.Debug(mType, "Calling cleanup on NEW PC");
                PerformDockingStopForUI();
                ConnectionStatusNotifier client = ConnectionStatusNotifier.Instance;
                var TerminateAck = new AckResponse { Status = true };
                client.SendAck(TerminateAck, Convert.ToInt64(SequenceNumber), "Terminate", "CDM", ComponentType.Default);
                _mTerminateSuccessOnNewPC = true;
                ConnectionStatusNotifier.Instance.UnsubscribeEvents();
                ConnectionStatusNotifier.Instance.CloseClientSocket();
            }
        }

        #region Methods

        /// <summary>
        /// The message content is not read; any ack goes out from the event handlers, not from this
        /// return value.
        /// </summary>
        [Notifiable]
        public MessageBase RunCDM(MessageBase message)
        {
            HandleTerminate();
            return null;
        }

        /// <summary>
        /// Handles termination related complete logic
        /// </summary>
        public static void HandleTerminate()
        {
            //send terminate only once
            if (!_mNewPCPreparingToTerminateCDM)
            {
                // When there is no trusted connection, control falls through to the final check.
                if (MigrationState.Instance.IsConnectedToTrustedPC)
                {
                    // IsJustTrusted selects the new-PC path.
                    if (MigrationState.Instance.IsJustTrusted)
                    {
                        Logger.Debug(mType,"Terminated on New PC,sending packet to old PC");

                        //1. Handle Termination on New PC:
                        ProtocolClient.SendStopPacket(false, false);

                        //Give time for the Remote machine to respond back.
                        //We shouldnot Stay here for ever,give timeout
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(25000));

                        // The 25-second sleep always runs in full, even if the ack arrives sooner.
                        // If the flag is still false afterwards, IsJustTrusted is cleared before
                        // teardown, so SetFeatureVersionVerifyResult inside the teardown receives
                        // false.
                        if (_mTerminateSuccessOnNewPC == false)
                        {
                            MigrationState.Instance.IsJustTrusted = false;
                            PerformDockingStopForUI();
                        }
                        return;
                    }
                    else
                    {
                        // False means no stop was acknowledged from the new PC, so this side asks
                        // the other PC to terminate and waits as above.
                        if (!MigrationState.GotStopNewPCAck)
                        {
                            //2.1 Received Terminate on oldpc,awaiting stop.send terminate via undocked flag.
                            Logger.Debug(mType, "received terminate on oldpc. Stop was not sent on newpc. terminating directly on old PC");
                            ProtocolClient.SendTerminateOnOldPc();

                            //Give time for the Remote machine to respond back.
                            //We shouldnot Stay here for ever,give timeout
                            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(25000));

                            if (_mTerminateSuccessOnNewPC == false)
                            {
                                MigrationState.Instance.IsJustTrusted = false;
                                PerformDockingStopForUI();
                            }
                            return;
                        }
                        else
                        {
                            //2.2 Received Terminate from oldpc and stop was already sent on new pc
                            MigrationState.Instance.IsJustTrusted = false;
                            // The stop was already acknowledged, so there is no wait and teardown
                            // runs at once.
                            PerformDockingStopForUI();
                            return;
                        }
                    }
                }
            }

            // Reached when teardown has already started or there is no trusted connection. Cleanup
            // runs only when unpaired, so a repeated terminate while still connected does nothing.
            if (!MigrationState.Instance.IsConnectedToTrustedPC)
            {
                Logger.Debug(mType, "Terminate called, is not paired or is in reconnecting phase. Calling cleanup");

                PerformDockingStopForUI();
            }
        }

        /// <summary>
        /// Terminates CDM process silently(without UI refresh or UI close).
        /// </summary>
        private static void PerformDockingStopForUI()
        {
            // The busy status brackets the whole teardown; the reset below the catch always runs
            // because every exception is caught.
            MigrationState.Instance.SetCDMBusyStatus(true);

            try
            {
                // Set first so that a HandleTerminate call made while teardown is in progress no
                // longer enters a paired branch.
                _mNewPCPreparingToTerminateCDM = true;

                SDPS.SDPSCommands.CancelSendFeatureRequest(false);
                HostEventHub.RaiseStopped();
                ProtocolClient.CloseConnections(ProtocolClient.Instance.Connections);

                //close any existing db connections.
                CdmDataProvider.Close();
                TransferWorker.CleanUp();

                RemoveFirewallRules();

                OperationsHelper.SetFeatureVersionVerifyResult(MigrationState.Instance.IsJustTrusted);
                KillEverythingProcess();

                CleanUp.ProcessCleanup(new TransferCleanupStep(), new LoginCleanupStep(), new ReportCleanupStep(), new MonitorCleanupStep());
                ConfigHelper.ResetAll();

                // On success, completion is raised only when unpaired; the catch raises it in
                // every case, so a failed teardown still reports completion.
                if (!MigrationState.Instance.IsConnectedToTrustedPC)
                {
                    ProcessEvents.RaiseCleanupCompleted();
                }
            }
            catch (System.Exception e)
            {
                Logger.Debug(mType, "Exception occured while termination stacktrace : " + e.ToString());
                ProcessEvents.RaiseCleanupCompleted();
            }

            MigrationState.Instance.SetCDMBusyStatus(false); //Outside try block
        }

        public static void RemoveFirewallRules()
        {
            Logger.Debug(mType, "Cdm Exiting. Removing all firewall rules.");
            IFirewallRules activeActionManager = new Migration.FirewallManager();
            activeActionManager.RemoveRule("Torritix Data Manager");
            activeActionManager.RemoveRule("Torritix Data Manager Discovery");
            activeActionManager.RemoveRule("Torritix Data Manager File Transfer");
        }

        /// <summary>
        /// Kills every running process with each of two names and waits up to 3000 ms for each to
        /// exit; a timeout only logs a warning.
        /// </summary>
        private static void KillEverythingProcess()
        {
            Logger.Debug(mType, "Killing everything process during clean up");
            // Any exception ends both loops after logging, so processes not yet reached keep
            // running.
            try
            {
                var localEverythingProcessList = System.Diagnostics.Process.GetProcessesByName("TorritixSearchService"); //Everything.exe 
                for (int i = 0; i < localEverythingProcessList.Length; i++)
                {
                    Logger.Debug(mType, "Found everything during clean up, killing everything.exe");
                    localEverythingProcessList[i].Kill();
                    if (!localEverythingProcessList[i].WaitForExit(3000))
                    {
                        Logger.Warning(mType, "Everything utility has not exited, unable to kill it");
                    }
                }

                localEverythingProcessList = System.Diagnostics.Process.GetProcessesByName("TorritixSearchUtil"); //ES.exe
                for (int i = 0; i < localEverythingProcessList.Length; i++)
                {
                    Logger.Debug(mType, "Found ES during clean up, killing ES.exe");
                    localEverythingProcessList[i].Kill();
                    if (!localEverythingProcessList[i].WaitForExit(3000))
                    {
                        Logger.Warning(mType, "ES utility has not exited, unable to kill it");
                    }
                }
            }
            catch (System.NotSupportedException e)
            {
                Logger.Warning(mType, "Everything or ES utility has not exited, unable to kill it. Exception={0}", e);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Logger.Error(mType, "Everything or ES utility has not exited, unable to kill it. Exception={0}", e);
            }
            catch (System.InvalidOperationException e)
            {
                Logger.Warning(mType, "Everything or ES utility has not exited, unable to kill it. Exception={0}", e);
            }
            catch (System.Exception e)
            {
                Logger.Warning(mType, "Everything or ES utility has not exited, unable to kill it. Exception={0}", e);
            }

            Logger.Debug(mType, "End Implementation EverythingProcessCleanUp()");
        }
        #endregion Methods
    }
}
