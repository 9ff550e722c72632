using System;
using IxviDex.Events;
using System.Collections.Generic;
using CdmMessaging.Network.Out;

namespace MessageRouting
{
    /// <summary>
    /// Process-wide singleton that tells the companion client when the link between source and
    /// target drops or returns, guarding each notice with one semaphore.
    /// </summary>
    public sealed class ConnectionStatusNotifier : MessageSenderBase, IResponseSender
    {
        // Save the client socket in this instance
        private IWebSocketClient _client;

        private readonly ILogger Logger = LogManager.Instance.GetLogger(ComponentName.Label);
        /// <summary>
        /// Set only by a non-forced lost notice; a forced re-established notice is acted on only
        /// while this is false.
        /// </summary>
        private bool _communicationWasBroken;

        /// <summary>
        /// Initial and maximum count of one, so lost and re-established notices run one at a time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _semaphoreSlim =
            new System.Threading.SemaphoreSlim(1, 1);

        private ConnectionStatusNotifier()
        {
            // The peer-link notices follow the control channel that pairing creates (035): it
            // reports the other PC lost and back again, with this machine's network state.
            Migration.PairingManager.Instance.TransportCreated += () =>
            {
                Migration.SecureNetworkTransport.Instance.DeviceConnectionLost += isNewPc => SendNetworkLostMessage(NetworkDBOperations.SelectActiveConnection());
                Migration.SecureNetworkTransport.Instance.DeviceConnectionReEstablished += isNewPc => SendNetworkReEstablishedMessage(NetworkDBOperations.SelectActiveConnection());
            };
        }

        /// <summary>True while a terminate (stop) is being processed: no link notices go out then.</summary>
        private static bool StopSent => MigrationState.Instance.TerminateBeingProcessed;

        /// <summary>The link state of the last re-established notice sent.</summary>
        public NetworkStateEventArgs LastSentStatus { get; private set; }

        private static readonly Type LoggerType = typeof(ConnectionStatusNotifier);

        private static readonly Lazy<ConnectionStatusNotifier> LazyCdmDllCaller =
            new Lazy<ConnectionStatusNotifier>(() => new ConnectionStatusNotifier());

        public static ConnectionStatusNotifier Instance => LazyCdmDllCaller.Value;

        /// <summary>
        /// Saves the client instance. This will be used when sending a message to CET
        /// </summary>
        /// <param name="Client"></param>
        public void SetClientSocket(IWebSocketClient Client)
        {
            _client = Client;
        }

        protected override ISocketOperations GetTransport()
        {
            return _client;
        }

        /// <summary>
        /// Send a general message indicating the current status to CET
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errorInfo"></param>
        /// <param name="context"></param>
        /// <param name="jobinformation"></param>
        public void SendMessage(
            MessageBase message,
            ErrorInfo errorInfo, RoutingContext context = null,
            List<ErrorDetail> jobinformation = null)
        {
            // The jobinformation argument is not passed on; the shared entry list is sent instead.
            SendMessage(message, errorInfo, ComponentType.None, context, EntryListHolder.Entries);
        }

        public void SendMessage(MessageBase message, int pCounter, string pString, bool pchangedReadConfig)
        {
            SendWithHeader(message, pCounter, pString, pchangedReadConfig, ComponentType.None);
        }


        // 025's sends: its messages belong to the "Migration" component. The header's status
        // follows the error info (none: true), as for every other message.
        public void SendMessageToClient(MessageBase message, ErrorInfo errorInfo, RoutingContext context, List<ErrorDetail> details)
        {
            SendMessage(message, errorInfo, ComponentType.Migration, context, details);
        }

        public void SendResponse(MessageBase message, ErrorInfo errorInfo, RoutingContext context, List<ErrorDetail> details)
        {
            SendMessage(message, errorInfo, ComponentType.Migration, context, details);
        }

        public void SendMigrationInfoMessage(MessageBase message, ErrorInfo errorInfo, RoutingContext context, List<ErrorDetail> details)
        {
            SendMessage(message, errorInfo, ComponentType.Migration, context, details);
        }

        public void SendResponse(MessageBase message, ErrorInfo errorInfo, ResponseCode code, RoutingContext context, List<ErrorDetail> details)
        {
            SendMessage(message, errorInfo, ComponentType.Migration, context, details);
        }

        public void SendStatusMessage(MessageBase message, ErrorInfo errorInfo, ResponseCode code, RoutingContext context, List<ErrorDetail> details)
        {
            SendMessage(message, errorInfo, ComponentType.Migration, context, details);
        }

        /// <summary>A "Migration" message with its progress (status messages of the migration info and migration workers).</summary>
        public void Send(MessageBase message, ErrorInfo errorInfo, ProgressInfo progress, List<ErrorDetail> details)
        {
            SendMessage(message, errorInfo, ComponentType.Migration, null, details, progress);
        }

        public void SendError(MessageBase message, int code, string description, bool recovery)
        {
            SendWithHeader(message, code, description, recovery, ComponentType.Migration);
        }

        /// <summary>The paired device lost (2506) or back (2507), with the device and network of the link.</summary>
        public void SendDeviceLost(MessageBase message, bool recovery)
        {
            SendWithHeader(message, 2506, "Device connection lost", recovery, ComponentType.Migration);
        }

        public void SendDeviceReconnected(MessageBase message, bool recovery)
        {
            SendWithHeader(message, 2507, "Device connection re-established", recovery, ComponentType.Migration);
        }

        /// <summary>A fresh link status: no drop pending, no last status sent.</summary>
        public void Reset()
        {
            _communicationWasBroken = false;
            LastSentStatus = null;
        }

        /// <summary>Starts the core link's status timer again.</summary>
        public void RestartStatusTimer()
        {
            (_client as CdmClient)?.RestartPingTimer();
        }

        public void CloseClientSocket()
        {
            try
            {
                _client?.Disconnect();
            }
            catch (Exception ex)
            {
                Logger.Error(LoggerType, "Error while closing client socket: ", ex);
            }

        }

        /// <summary>
        /// Subscribe to network and battery events and other relevant events if any
        /// </summary>
        public void SubscribeEvents()
        {
            // Throws if SetClientSocket has not been called yet; the IsSubscribed flag keeps Open
            // from running twice.
            if (!_client.IsNetworkAndBatterSubscribe)
            {
                // Subscribe to network and battery events
                _client.Open();
                _client.IsNetworkAndBatterSubscribe = true;
                Logger.Trace(LoggerType, "Subscribed the network and battery events");
            }
        }

        /// <summary>
        /// Unsubscribe to network and battery events
        /// </summary>
        public void UnsubscribeEvents()
        {
            if (_client.IsNetworkAndBatterSubscribe)
            {
                // Unsubscribe to network and battery events
                _client.Reconnect();
                _client.IsNetworkAndBatterSubscribe = false;
                Logger.Trace(LoggerType, "Unsubscribed the network and battery events");
            }
        }

        public void Stop()
        {
            if (_client.IsNetworkAndBatterSubscribe)
            {
                _client.Close();
            }
        }

        public void SendNetworkLostMessage(NetworkStateEventArgs networkState, bool force = false)
        {
            Logger.Trace(LoggerType, "Start Implementation: SendNetworkLostMessage");
            // Release is in a finally block, so an exception between Wait and Release does not
            // leave the semaphore held.
            _semaphoreSlim.Wait();
            try
            {
            Logger.Trace(LoggerType, string.Format("isWindowsEvent: {0}", force));
            // A forced call leaves the broken flag alone, so a later forced re-established notice
            // still gets through.
            if (!force)
            {
                Logger.Trace(LoggerType, "Setting flag CommunicationBroken = true");
                _communicationWasBroken = true;
            }
            // The message is built from the state the caller observed, or from the current
            // provider state when none is given.
            var lastCommunication = networkState ?? NetworkStateProvider.GetCurrentState();
            var messageToCdm = CreateMessage(lastCommunication);
      
                Logger.Trace(LoggerType, "Connection Lost, is Stop sent: " + StopSent);

            // When DontSendFurtherMsg is set or a stop was already sent, no message goes out, but
            // the flags below are still updated.
            if (!MigrationState.Instance.DontSendFurtherMsg)
            {
                if (!StopSent)
                {
                    // Matching source and target names against the last sent status (ignoring
                    // case) means this machine's view is unchanged, so the drop is reported as the
                    // other PC's. Two null names also count as a match.
                    if (string.Equals(lastCommunication?.Source?.PcName, LastSentStatus?.Source?.PcName, StringComparison.InvariantCultureIgnoreCase)
                        && string.Equals(lastCommunication?.Target?.PcName, LastSentStatus?.Target?.PcName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Trace(LoggerType, "Other PC Disconnected, connection broke. code:2506");
                        messageToCdm.FailureCode = (2506);
                        messageToCdm.NetworkStatus = false;
                        messageToCdm.Details = "Network on other pc disconnected";
                        Instance.SendMessage(messageToCdm, null, ComponentType.Network, null, EntryListHolder.Entries);
                    }
                    else
                    {
                        Logger.Trace(LoggerType, "Sending network lost message code:2505");
                        messageToCdm.FailureCode = (2505);
                        messageToCdm.NetworkStatus = false;
                        messageToCdm.Details = "Network on this PC disconnected";
                        Instance.SendMessage(messageToCdm, null, ComponentType.Network, null, EntryListHolder.Entries);
                    }
                }
            }

            // Runs on every call, whether or not a message was sent, marking the connection as
            // stopped.
            MigrationState.Instance.PortPoolingIsActive = false;
            MigrationState.Instance.ConnectStopSent = true;
            }
            finally
            {
                var temp = _semaphoreSlim.Release();
            }
            Logger.Trace(LoggerType, "End Implementation: SendNetworkLostMessage");
        }


        public void SendNetworkReEstablishedMessage(NetworkStateEventArgs networkState, bool force = false)
        {
            Logger.Trace(LoggerType, "Start Implementation: SendNetworkReEstablishedMessage");
            _semaphoreSlim.Wait();
            try
            {
            Logger.Trace(LoggerType, string.Format("CommunicationBroken: {0} , isWindowsEvent: {1}", _communicationWasBroken, force));
            // Reads as: always when not forced; when forced, only if no non-forced drop is still
            // pending. A forced call after a non-forced drop does nothing but release the
            // semaphore.
            if (!_communicationWasBroken && force || (!force))
            {
                Status messageToCdm = CreateMessage(networkState);
                Logger.Trace(LoggerType, "Connection Re-Established, is Stop sent: " + StopSent);
                // Uses its own DontSendReEstablishedMsg switch, separate from the lost notice's
                // DontSendFurtherMsg.
                if (!MigrationState.Instance.DontSendReEstablishedMsg)
                {
                    if (!StopSent)
                    {
                        Logger.Trace(LoggerType, "Sending network Re-Established message code:2507");
                        messageToCdm.FailureCode = (2507);
                        messageToCdm.NetworkStatus = true;
                        messageToCdm.Details = "Source and target Reconnected";
                        Instance.SendMessage(messageToCdm, null, ComponentType.Network, null, EntryListHolder.Entries);
                        LastSentStatus = networkState;
                    }
                }
                // These state resets and clearing the broken flag happen even when the message
                // itself is suppressed.
                MigrationState.Instance.PortPoolingIsActive = true;
                MigrationState.Instance.ConnectStopSent = false;
                Logger.Trace(LoggerType, "Resetting counter value for Re-established message sent");

                _communicationWasBroken = false;
            }

            }
            finally
            {
                var temp = _semaphoreSlim.Release();
            }
            Logger.Trace(LoggerType, "End Implementation: SendNetworkReEstablishedMessage");
        }

        #region Notify

        private Status CreateMessage(NetworkStateEventArgs networkState)
        {
            Status _CdmMessage = new Status();

            // 017's Network.Out.Status carries the network names of this PC (it has no source and
            // target PC fields); a null argument leaves them unset.
            _CdmMessage.Lan = new LanInfo { LanName = networkState?.NetworkName };
            _CdmMessage.Wifi = new WifiInfo { WifiName = networkState?.WifiName };
            return _CdmMessage;
        }

        #endregion
    }
}
