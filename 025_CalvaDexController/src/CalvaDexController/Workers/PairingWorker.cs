/*
 * Runs device pairing for a migration session and reports its progress to the client. RunInit
 * stops any earlier discovery and transport, creates a new discovery service, subscribes to
 * PairingManager and NetworkMonitor events, and then resumes, requests or starts pairing depending
 * on the Init flags. After that the worker is event driven: each PairingManager, transport or
 * timeout callback becomes a message sent through ConnectionStatusNotifier. The _isDeregistered
 * flag gates INIT, and every terminal path detaches the handlers and sets the flag back. sessionId
 * is overwritten by each incoming message and stamped on outgoing ones.
 */
using App.Registries;
using CdmController;
using CdmController.Utils;
using CdmMessaging.Error;
using CalvaDex;
using CalvaDex.Messaging.Network;
using CalvaDex.Pairing.Messaging;
using MimeLio.Network.Out;
using MimeLio.Pairing.In;
using MimeLio.Pairing.Out;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CalvaDexController.Workers
{
    /// <summary>
    /// Keeps per-session pairing state between the Run* entry points and the asynchronous event
    /// handlers they subscribe, so one instance has to live for the whole pairing exchange.
    /// </summary>
    public class PairingWorker : WorkerBase
    {
        /// <summary>
        /// Set only on successful pairing in PairingManager_PairingFinished; its CodeValidated
        /// event produces the final success confirmation, and Timeout_CodeValidated disposes it.
        /// </summary>
        private PairingTimeout timeout = null;
        /// <summary>
        /// Device count from the last successful PairingFinished; Timeout_CodeValidated reports it
        /// plus one as NumberOfAttempts.
        /// </summary>
        private int deviceCount = 0;
        /// <summary>
        /// Cleared by each INIT and set after the first network-change failure is sent, so a burst
        /// of change events reports only once per session.
        /// </summary>
        private bool networkChangeReported = false;
        /// <summary>
        /// Binary semaphore (1,1) that serialises NetworkManager_NetworkChangeOccurred, so
        /// concurrent change events cannot both pass the networkChangeReported check.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _disconnectionSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Starts true, meaning no pairing handlers are attached. RunInit proceeds only while it is
        /// true and sets it false before subscribing. Cleanup, migration stop, discovery failure,
        /// network change and successful pairing each detach and set it back, so handlers are never
        /// attached twice.
        /// </summary>
        private bool _isDeregistered = true;
        /// <summary>
        /// Code received with the last PairingFinished callback; it is zero-padded and echoed back
        /// as PairedCode in the success confirmation.
        /// </summary>
        private String otcFromOldMachine = "";
        /// <summary>
        /// Session of the most recent incoming message. It is copied onto outgoing client messages,
        /// except HandleFailedPairing's error, which sets none.
        /// </summary>
        private string sessionId = string.Empty;

        /// <summary>
        /// Subscribes to app-wide lifecycle events for the life of the object; these two
        /// subscriptions are never removed in this class.
        /// </summary>
        public PairingWorker()
        {
            AppEvents.MigrationStopped += this.CalvaDexLifecycleEvents_MigrationStopped;
            ControlChannelEvents.CleanupRequested += this.Pairing_Cleanup;
        }

        private static readonly ILogger log = LogManager.Instance.GetLogger(TextHolder.Text);

        /// <summary>
        /// Stops discovery and detaches pairing handlers on a control-channel cleanup request.
        /// Nothing happens when no discovery service exists, and handlers are detached only if they
        /// are still attached.
        /// </summary>
        private void Pairing_Cleanup()
        {
            log.Info(typeof(PairingWorker), "Start Implementation: PairingWorker Cleanup - Deregistering callbacks and events");
            if (NetworkManager.Instance.Discovery != null)
            {
                NetworkManager.Instance.Discovery.Stop();
                if (!this._isDeregistered)
                {
                    NetworkMonitor.NetworkChangeOccurred -= this.NetworkManager_NetworkChangeOccurred;
                    PairingManager.Instance.VerificationCodeGenerated -= this.PairingManager_VerificationCodeGenerated;
                    PairingManager.Instance.PairingFinished -= this.PairingManager_PairingFinished;
                    PairingManager.Instance.VerificationCodeRequested -= this.PairingManager_VerificationCodeRequested;
                    PairingManager.Instance.NoDeviceFound -= this.CreateComponentList;
                    PairingManager.Instance.TransportCreated -= this.PairingManager_TransportCreated;
                    this._isDeregistered = true;
                }
            }
            log.Info(typeof(PairingWorker), "End Implementation: Pairing Worker Cleanup");
        }

        /// <summary>
        /// Same teardown as Pairing_Cleanup, plus disposal of the current secure transport. The
        /// stopped flag is not consulted.
        /// </summary>
        private void CalvaDexLifecycleEvents_MigrationStopped(bool stopped)
        {
            log.Info(typeof(PairingWorker), "Start Implementation: CalvaDexLifecycleEvents_MigrationStopped");
            if (NetworkManager.Instance.Discovery != null)
            {
                NetworkManager.Instance.Discovery.Stop();

                SecureNetworkTransport transport = SecureNetworkTransport.Instance;
                if (transport != null)
                {
                    transport.Dispose();
                }

                if (!this._isDeregistered)
                {
                    NetworkMonitor.NetworkChangeOccurred -= this.NetworkManager_NetworkChangeOccurred;
                    PairingManager.Instance.VerificationCodeGenerated -= this.PairingManager_VerificationCodeGenerated;
                    PairingManager.Instance.PairingFinished -= this.PairingManager_PairingFinished;
                    PairingManager.Instance.VerificationCodeRequested -= this.PairingManager_VerificationCodeRequested;
                    PairingManager.Instance.NoDeviceFound -= this.CreateComponentList;
                    PairingManager.Instance.TransportCreated -= this.PairingManager_TransportCreated;
                    this._isDeregistered = true;
                }
            }
            log.Info(typeof(PairingWorker), "End Implementation: CalvaDexLifecycleEvents_MigrationStopped");
        }

        /// <summary>
        /// Handles an INIT request. Ignored with a log line while handlers from an earlier INIT are
        /// still attached; also does nothing for a null message. The message must be a MimeLio
        /// Init, because it is cast without a check.
        /// </summary>
        public Confirmation RunInit(MigrationMessage message)
        {
            if (!this._isDeregistered)
            {
                log.Info(typeof(PairingWorker), "Not processing INIT as events were not deregistered yet.");
            }
            else
            {
                if (message != null)
                {

                    sessionId = message.SessionId;

                    // Flag is cleared before subscribing, so a second INIT arriving during setup
                    // is rejected rather than double-registering.
                    this._isDeregistered = false;
                    // Sleep prevention runs in the background and any failure is only logged;
                    // pairing continues regardless.
                    Task.Run(() =>
                    {
                        try
                        {
                            log.Info(typeof(PairingWorker), "Calling prevent sleep");
                            IxviDex.Utility.PreventSleep();
                        }
                        catch (Exception ex)
                        {
                            log.Error(typeof(PairingWorker), "Prevent Sleep", ex);
                        }
                    });
                    // Tears down discovery and transport left from an earlier attempt before the
                    // new discovery service replaces them.
                    if (NetworkManager.Instance.Discovery != null)
                    {
                        NetworkManager.Instance.Discovery.Stop();
                    }

                    SecureNetworkTransport transport = SecureNetworkTransport.Instance;
                    if (transport != null)
                    {
                        transport.Dispose();
                    }

                    // Re-arms the one-shot network-change report for this new session.
                    this.networkChangeReported = false;

                    MimeLio.Pairing.In.Init initMessage = (MimeLio.Pairing.In.Init)message;

                    // Setup event registrations
                    NetworkManager.Instance.Discovery = DiscoveryService.Create();
                    // Handlers are attached before pairing is started, so events raised as soon as
                    // Start, Cancel or ResumePairWithDevice runs are not missed.
                    PairingManager.Instance.VerificationCodeGenerated += this.PairingManager_VerificationCodeGenerated;
                    PairingManager.Instance.PairingFinished += this.PairingManager_PairingFinished;
                    PairingManager.Instance.VerificationCodeRequested += this.PairingManager_VerificationCodeRequested;
                    PairingManager.Instance.NoDeviceFound += this.CreateComponentList;
                    PairingManager.Instance.TransportCreated += this.PairingManager_TransportCreated;

                    NetworkMonitor.NetworkChangeOccurred += this.NetworkManager_NetworkChangeOccurred;

                    try
                    {
                        MigrationLogger.LogStep(MigrationCommon.StepStatus.PairingInProgress.ToString());
                        MigrationLogger.LogStatus(MigrationCommon.CommonMigrationStatus.PairingStarted.ToString());
                        // IsReconnect is nullable; null counts as false. A reconnect resumes with
                        // the discovered device UID instead of the discovery token.
                        if (initMessage.IsReconnect != null && (bool)initMessage.IsReconnect)
                        {
                            PairingManager.Instance.ResumePairWithDevice(NetworkManager.Instance.Discovery.DeviceUid);
                        }
                        else if (initMessage.NewPC == true)
                        {
                            // The core names the new PC (Init.NewPC): it asks for the code, as the
                            // initiator (035 starts it under IJobRunner's name Cancel).
                            PairingManager.Instance.Cancel(NetworkManager.Instance.Discovery.Token);
                        }
                        else
                        {
                            // The old PC shows the code, as the responder.
                            PairingManager.Instance.Start(NetworkManager.Instance.Discovery.Token);
                        }
                    }
                    catch (IxviDex.Exceptions.DiscoveryStartFailedException discoveryStartException)
                    {
                        // Event De-registration
                        NetworkMonitor.NetworkChangeOccurred -= this.NetworkManager_NetworkChangeOccurred;
                        // Undoes every subscription made above and restores the flag, so the
                        // client can retry INIT after the discovery start failure.
                        PairingManager.Instance.VerificationCodeGenerated -= this.PairingManager_VerificationCodeGenerated;
                        PairingManager.Instance.PairingFinished -= this.PairingManager_PairingFinished;
                        PairingManager.Instance.VerificationCodeRequested -= this.PairingManager_VerificationCodeRequested;
                        PairingManager.Instance.NoDeviceFound -= this.CreateComponentList;
                        PairingManager.Instance.TransportCreated -= this.PairingManager_TransportCreated;
                        this._isDeregistered = true;

                        // Maps the inner cause to a client error: no listenable interface gives
                        // 2466, a port already in use gives 2467, and anything else gives the
                        // generic 2468 with the message.
                        if (discoveryStartException.InnerException is NoListenableInterfaceException)
                        {
                            throw new CdmException(2466, false);
                        }

                        if (discoveryStartException.InnerException is PortInUseException)
                        {
                            throw new CdmException(2467, false);
                        }

                        throw new CdmException(2468, discoveryStartException.Message, discoveryStartException, false);
                    }
                }
            }
            // Results go to the client through ConnectionStatusNotifier events, never through this return
            // value. That is why every path returns null.
            return null;
        }

        /// <summary>
        /// Runs when PairingManager creates a transport; hooks connection-lost and reconnected
        /// notifications on the singleton, which must already be set when this event fires.
        /// </summary>
        private void PairingManager_TransportCreated()
        {
            SecureNetworkTransport.Instance.DeviceConnectionLost += this.OnDeviceConnectionLost;
            SecureNetworkTransport.Instance.DeviceConnectionReEstablished += this.SecureNetworkTransport_DeviceConnectionReEstablished;
        }

        /// <summary>
        /// Turns the first network change during pairing into a failure for the client. It does
        /// nothing once already reported or after handlers were detached by another path.
        /// </summary>
        private void NetworkManager_NetworkChangeOccurred(object sender, EventArgs eventArgs)
        {
            log.Info(typeof(PairingWorker), "Network change occurred");
            _disconnectionSemaphore.Wait();
            if (!this.networkChangeReported)
            {
                if (!this._isDeregistered)
                {
                    log.Info(typeof(PairingWorker), "Network message not sent and events have not been deregistered");
                    // Detaching its own handler here stops further change events from reaching
                    // this method for this session.
                    NetworkManager.Instance.Discovery.Stop();
                    // Stop listening for networking changes
                    NetworkMonitor.NetworkChangeOccurred -= this.NetworkManager_NetworkChangeOccurred;
                    // Event De-registration
                    PairingManager.Instance.VerificationCodeGenerated -= this.PairingManager_VerificationCodeGenerated;
                    PairingManager.Instance.PairingFinished -= this.PairingManager_PairingFinished;
                    PairingManager.Instance.VerificationCodeRequested -= this.PairingManager_VerificationCodeRequested;
                    PairingManager.Instance.NoDeviceFound -= this.CreateComponentList;
                    PairingManager.Instance.TransportCreated -= this.PairingManager_TransportCreated;

                    // Blocks this event thread for 10 seconds while holding the semaphore, so
                    // other change events queue behind it until the report is sent.
                    Task.Delay(10000).Wait();

                    Confirmation message = new Confirmation();
                    message.PairingStatus = false;
                    // Failure code 2497 tells the client to restart pairing; the flags below make
                    // this the only report until the next INIT.
                    message.FailureCode = 2497;
                    message.Details = "Network changed. Please restart pairing.";
                    message.SessionId = sessionId;
                    ConnectionStatusNotifier.Instance.SendMessageToClient(message, null, null, MigrationItemHolder.Items);

                    this._isDeregistered = true;
                    this.networkChangeReported = true;
                }
            }
            _disconnectionSemaphore.Release();
        }

        /// <summary>
        /// NoDeviceFound handler. It sends a failure confirmation (code 2500) carrying the
        /// components to migrate.
        /// </summary>
        private void CreateComponentList()
        {
            List<string> componentList = new List<string>();
            // Reuses the session's cached component list when present; otherwise it loads all
            // components and caches them, so later calls return the same list.
            if (UCBSessionContainer.ComponentsToMigrate != null)
            {
                componentList = UCBSessionContainer.ComponentsToMigrate;
            }
            else
            {
                // No migration component has been found
                // Get the list of all the migration components and send them in the payload
                componentList = ComponentManager.GetComponentList().ToList();
                UCBSessionContainer.ComponentsToMigrate = componentList;
            }

            // Send cancel to client
            Confirmation responseMessage = new Confirmation();
            responseMessage.PairingStatus = false;
            responseMessage.ComponentList = componentList;
            responseMessage.FailureCode = 2500;
            responseMessage.Details = "No device found. Pairing cancelled";
            responseMessage.SessionId = sessionId;

            ConnectionStatusNotifier.Instance.SendMessageToClient(responseMessage, null, null, MigrationItemHolder.Items);
        }

        /// <summary>
        /// Old-PC side: formats the generated code to at least six digits and sends it for display.
        /// For example, 4217 is sent as "004217". A send failure is logged and reported as a
        /// pairing failure.
        /// </summary>
        private void PairingManager_VerificationCodeGenerated(uint verificationCode)
        {
            string code = verificationCode.ToString();

            code = PadVerificationCode(code);

            VerificationCodeDisplay responseMessage = new VerificationCodeDisplay();
            responseMessage.SessionId = this.sessionId;
            try
            {
                responseMessage.VerificationCode = code;
                ConnectionStatusNotifier.Instance.SendMessageToClient(responseMessage, null, null, MigrationItemHolder.Items);
                MigrationLogger.LogStatus(MigrationCommon.OldPCMigrationStatus.CodeDisplayed.ToString());
            }
            catch (Exception ex)
            {
                MigrationLogger.LogStatus(MigrationCommon.OldPCMigrationStatus.CodeDisplayFailed.ToString());
                HandleFailedPairing(ex);
            }
        }

        /// <summary>
        /// Final pairing result from PairingManager. A non-null transport means success; null means
        /// failure. The code from the old machine is stored in both cases.
        /// </summary>
        private void PairingManager_PairingFinished(IPeerConnection transport, int deviceCount, long timeoutDuration, DeviceKind role, bool allDevicesLost, string otcFromOldMachine)
        {
            this.otcFromOldMachine = otcFromOldMachine;
            Confirmation message = new Confirmation();
            message.SessionId = this.sessionId;
            if (transport != null)
            {
                // The field is set from the parameter of the same name, which shadows it inside
                // this method.
                this.deviceCount = deviceCount;
                NetworkMonitor.NetworkChangeOccurred -= this.NetworkManager_NetworkChangeOccurred;
                PairingManager.Instance.VerificationCodeGenerated -= this.PairingManager_VerificationCodeGenerated;
                PairingManager.Instance.PairingFinished -= this.PairingManager_PairingFinished;
                PairingManager.Instance.VerificationCodeRequested -= this.PairingManager_VerificationCodeRequested;
                PairingManager.Instance.NoDeviceFound -= this.CreateComponentList;
                PairingManager.Instance.TransportCreated -= this.PairingManager_TransportCreated;
                // Pairing handlers are detached on success, while the transport and timeout
                // handlers subscribed below take over for the rest of the session.
                this._isDeregistered = true;

                // The peer connection is cast to SecureNetworkTransport and installed as the
                // process-wide transport; a different implementation would throw
                // InvalidCastException here.
                SecureNetworkTransport.Instance = (SecureNetworkTransport)transport;
                SecureNetworkTransport.Instance.ErrorOccurred += this.Transport_ErrorOccurred;
                // No success message is sent yet; the confirmation built above is dropped, and
                // success is reported from Timeout_CodeValidated once the timeout reports a
                // validated code.
                timeout = new NewPcPairingTimeout();
                timeout.CodeValidated += this.Timeout_CodeValidated;
                timeout.Start(role);

                // Which firewall rule is removed depends on ConfigKeys.IsInstalled; either way the
                // method returns without messaging the client.
                if (ConfigKeys.Instance.IsInstalled)
                {
                    log.Info(typeof(PairingWorker), "Pairing complete on New PC. Removing Torritix Data Manager firewall rule.");
                    ((IFirewallRuleSet)new FirewallRuleSet()).RemoveRule("Torritix Data Manager");
                    return;
                }
                log.Info(typeof(PairingWorker), "Pairing complete on New PC. Removing Torritix Data Manager Discovery firewall rule.");
                ((IFirewallRuleSet)new FirewallRuleSet()).RemoveRule("Torritix Data Manager Discovery");
                return;
            }

            // Failure path: the client gets the attempt count and a retry delay taken from the
            // callback arguments.
            message.PairingStatus = false;
            message.NumberOfAttempts = deviceCount;
            message.RetryDelayInSeconds = timeoutDuration;
            // All devices lost is reported with code 2502 only if no device has started pairing
            // again in the meantime; otherwise only a warning is logged. The failed status is
            // logged in both cases.
            if (allDevicesLost)
            {
                message.FailureCode = 2502;
                message.Details = "All devices lost.";
                log.Info(typeof(PairingWorker), "Cancelling pairing as all devices lost");
                MigrationLogger.LogStatus(MigrationCommon.CommonMigrationStatus.PairingFailed.ToString());
                if (!PairingManager.Instance.AnyDevicePairingStarted())
                {
                    ConnectionStatusNotifier.Instance.SendMessageToClient(message, null, null, MigrationItemHolder.Items);
                    return;
                }
                log.Warn(typeof(PairingWorker), "Not sending all devices lost message, as some device started pairing again.");
                return;
            }

            // Ordinary failure: sent with no failure code set, and the status is logged after
            // sending.
            ConnectionStatusNotifier.Instance.SendMessageToClient(message, null, null, MigrationItemHolder.Items);
            MigrationLogger.LogStatus(MigrationCommon.CommonMigrationStatus.PairingFailed.ToString());
        }

        /// <summary>
        /// Tells the client the peer is reachable again. Device and network details fall back to
        /// TextHolder.Text when the provider returns nothing or lacks a part, and the shared
        /// connection-lost flag is cleared.
        /// </summary>
        private void SecureNetworkTransport_DeviceConnectionReEstablished(bool isReconnected)
        {
            log.Info(typeof(PairingWorker), "Start Implementation: SecureNetworkTransport_DeviceConnectionReEstablished");

            DetailResponse details = NetworkDetailProvider.CreateDetailResponse();
            DeviceConnectionMessage connectionMessage = new DeviceConnectionMessage();
            connectionMessage.Device = new DeviceConnectionDetails();
            connectionMessage.Network = new NetworkConnectionDetails();

            connectionMessage.Device.DeviceIdentifier = (details == null || details.Device == null) ? TextHolder.Text : details.Device.DeviceIdentifier;
            connectionMessage.Device.DeviceType = (details == null || details.Device == null) ? TextHolder.Text : details.Device.DeviceType;
            connectionMessage.Network.Address = (details == null || details.Network == null) ? TextHolder.Text : details.Network.Address;
            connectionMessage.Network.ConnectionType = (details == null || details.Network == null) ? TextHolder.Text : details.Network.ConnectionType;

            MigrationState.Instance.IsConnectionLost = false;
            ConnectionStatusNotifier.Instance.SendDeviceReconnected(connectionMessage, false);
            log.Info(typeof(PairingWorker), "End Implementation: SecureNetworkTransport_DeviceConnectionReEstablished");
        }

        /// <summary>
        /// Mirror of the reconnect handler. It records isLost in MigrationState, notifies the
        /// client, and raises the app-wide connection-lost event with the same value.
        /// </summary>
        private void OnDeviceConnectionLost(bool isLost)
        {
            log.Info(typeof(PairingWorker), "Start Implementation: SecureNetworkTransport_DeviceConnectionLost");

            DetailResponse details = NetworkDetailProvider.CreateDetailResponse();
            DeviceConnectionMessage connectionMessage = new DeviceConnectionMessage();
            connectionMessage.Device = new DeviceConnectionDetails();
            connectionMessage.Network = new NetworkConnectionDetails();

            connectionMessage.Device.DeviceIdentifier = (details == null || details.Device == null) ? TextHolder.Text : details.Device.DeviceIdentifier;
            connectionMessage.Device.DeviceType = (details == null || details.Device == null) ? TextHolder.Text : details.Device.DeviceType;
            connectionMessage.Network.Address = (details == null || details.Network == null) ? TextHolder.Text : details.Network.Address;
            connectionMessage.Network.ConnectionType = (details == null || details.Network == null) ? TextHolder.Text : details.Network.ConnectionType;

            MigrationState.Instance.IsConnectionLost = isLost;
            ConnectionStatusNotifier.Instance.SendDeviceLost(connectionMessage, false);
            AppEvents.RaiseDeviceConnectionLost(isLost);
            log.Info(typeof(PairingWorker), "End Implementation: SecureNetworkTransport_DeviceConnectionLost");
        }

        /// <summary>
        /// Forwards transport errors to the client unchanged, as id, debug text and fatality; no
        /// session id is attached.
        /// </summary>
        private void Transport_ErrorOccurred(int errorId, string debugInfo, bool isFatal)
        {
            Details errorMessage = new Details();
            errorMessage.IsFatal = isFatal;
            errorMessage.FailureCode = errorId;
            errorMessage.Description = debugInfo;
            ConnectionStatusNotifier.Instance.SendMessageToClient(errorMessage, null, null, MigrationItemHolder.Items);
        }

        /// <summary>
        /// Sends the success confirmation once the new-PC timeout reports the code as validated.
        /// NumberOfAttempts counts this attempt: after 2 earlier devices it reports 3. The retry
        /// delay is zero.
        /// </summary>
        private void Timeout_CodeValidated(string vendor, string deviceName, string sid, DeviceKind role)
        {
            Confirmation message = new Confirmation();
            message.SessionId = this.sessionId;
            try
            {
                message.PairingStatus = true;
                message.Vendor = vendor;
                message.Sid = sid;
                message.NumberOfAttempts = deviceCount + 1;
                message.RetryDelayInSeconds = 0L;
                bool isReconnect = false;
                log.Info(typeof(PairingWorker), "Setting isReconnect" + isReconnect.ToString());
                // Clears the session's reconnect marker and restarts the duration timers before
                // the client learns pairing completed.
                UCBSessionContainer.IsReconnect = false;
                TimeoutDurationManager.RestartTimers();
                message.PairedCode = PadVerificationCode(otcFromOldMachine);
                ConnectionStatusNotifier.Instance.SendMessageToClient(message, null, null, MigrationItemHolder.Items);
                MigrationLogger.LogStep(MigrationCommon.StepStatus.PairingComplete.ToString());
                MigrationLogger.LogStatus(MigrationCommon.CommonMigrationStatus.PairingCompleted.ToString());
                // The completion event carries true only when this device's role is IMPORT.
                AppEvents.RaisePairingCompleted(role == DeviceKind.IMPORT);

                // Reads the field once into a local so the null check and Dispose act on the same
                // object.
                PairingTimeout pairingTimeout = timeout;
                if (pairingTimeout != null)
                {
                    pairingTimeout.Dispose();
                }

                // The paired SID is stored only after all earlier steps succeed; an exception
                // before this leaves the old value and reports failure instead.
                ConfigKeys.Instance.PairedSid = sid;
            }
            catch (Exception exception)
            {
                HandleFailedPairing(exception);
            }
        }

        /// <summary>
        /// New-PC side: asks the client for a six-digit code. The regex it sends matches every
        /// non-digit character. A send failure is logged and reported as a pairing failure.
        /// </summary>
        private void PairingManager_VerificationCodeRequested()
        {
            VerificationCodeRequest request = new VerificationCodeRequest();
            request.SessionId = this.sessionId;
            try
            {
                request.VerificationCodeLength = 6;
                request.ValidationRegEx = "/[^0-9]/g";
                ConnectionStatusNotifier.Instance.SendMessageToClient(request, null, null, MigrationItemHolder.Items);
                MigrationLogger.LogStatus(MigrationCommon.NewPCMigrationStatus.CodeRequested.ToString());
            }
            catch (Exception ex)
            {
                MigrationLogger.LogStatus(MigrationCommon.NewPCMigrationStatus.CodeRequestFailed.ToString());
                HandleFailedPairing(ex);
            }
        }

        /// <summary>
        /// Submits the code the user typed. A non-numeric code makes int.Parse throw
        /// FormatException, which is not caught here; a padded code such as "004217" parses to
        /// 4217.
        /// </summary>
        public Confirmation RunVerificationCodeResponse(MigrationMessage message)
        {
            if (message != null)
            {

                sessionId = message.SessionId;

                MimeLio.Pairing.In.VerificationCodeResponse messagePayload = (MimeLio.Pairing.In.VerificationCodeResponse)message;

                try
                {
                    MigrationLogger.LogStatus(MigrationCommon.NewPCMigrationStatus.CodeSubmitted.ToString());
                    // The parsed value is cast to uint and passed to SetPriority, so the leading
                    // zeros added for display have no effect on the value.
                    PairingManager.Instance.SetPriority((uint)int.Parse(messagePayload.VerificationCode, CultureInfo.InvariantCulture));
                }
                catch (InvalidOperationException invalidOpEx)
                {
                    // Known PairingManager refusals are identified by exact message text: blocked
                    // entry maps to 2471, a repeated entry maps to 2472, and any other message
                    // maps to the generic 2468.
                    if (string.Equals(invalidOpEx.Message, "Pairing code entry is blocked"))
                    {
                        throw new CdmException(2471, false);
                    }

                    if (string.Equals(invalidOpEx.Message, "Pairing code already entered"))
                    {
                        throw new CdmException(2472, false);
                    }

                    throw new CdmException(2468, invalidOpEx.Message, invalidOpEx, false);
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts a null message, using TextHolder.Text as the session id, then stops the pairing
        /// manager and logs the request.
        /// </summary>
        public Confirmation RunRegenerateVerificationCode(MigrationMessage message)
        {
            sessionId = message == null ? TextHolder.Text : message.SessionId;

            PairingManager.Instance.Stop();
            MigrationLogger.LogStatus(MigrationCommon.OldPCMigrationStatus.RegenerateCodeRequested.ToString());
            return null;
        }

        /// <summary>
        /// Shared failure path for the send handlers: a generic 2468 error with the exception
        /// message and a logged pairing failure. The confirmation carries no session id.
        /// </summary>
        private static void HandleFailedPairing(Exception ex)
        {
            ConnectionStatusNotifier sender = ConnectionStatusNotifier.Instance;
            Confirmation responseMessage = new Confirmation();
            responseMessage.PairingStatus = false;
            sender.SendError(responseMessage, 2468, ex.Message, false);
            MigrationLogger.LogStatus(MigrationCommon.CommonMigrationStatus.PairingFailed.ToString());
        }

        /// <summary>
        /// Left-pads a code with zeros to six characters. Codes of six or more characters are
        /// returned unchanged; a null code throws on the Length check.
        /// </summary>
        private static string PadVerificationCode(string code)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (code.Length < 6)
            {
                for (int i = 0; i < 6 - code.Length; i++)
                    stringBuilder.Append("0");
            }
            code = stringBuilder.ToString() + code;
            return code;
        }
    }
}
