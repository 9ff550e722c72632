/*
 * Carries JSON packets both ways between the two machines of a migration, with acks, resends,
 * duplicate filtering and reconnection. StartSession subscribes the data and disconnect handlers,
 * registers the "Error" callback and starts ResendPacketsAsync. ShutDown keeps each outgoing
 * packet in m_PacketsAlreadySent under its idempotency token until the data handler sees its ack,
 * and the resend loop resends what is left every five seconds. Incoming packets are acked via
 * SendData, filtered by token and passed to the callbacks RequestValue registered for their
 * module. After a drop, the side without a channel reconnects itself and the other waits for a new
 * connection; both send methods block on m_ReconnectedEvent meanwhile.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalvaDex.Packets.Error;
using CalvaDex.Packets.Transport;
using Newtonsoft.Json;

namespace Migration
{
    /// <summary>
    ///     Handles the control channel (i.e. the following connection is used):
    ///     1) [Old CDM] Old CDM <=> New CDM [New CDM] OR
    ///     2) [New CDM] New CDM <=> Old CDM [Old CDM]
    /// </summary>
    public sealed class SecureNetworkTransport : IPeerConnection, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Host part of the session address, everything before the first ':'. It is set in
        /// StartSession and is not updated when the listener hands over a new connection.
        /// </summary>
        private string m_AddressOfOtherPC;

        /// <summary>
        /// Hostname as passed to StartSession.
        /// </summary>
        private string m_HostnameOfOtherPC;

        /// <summary>
        /// Connection kind as passed to StartSession.
        /// </summary>
        private AddressKind m_ConnectionMethod;

        /// <summary>
        /// Session that all sends and incoming data go through. On the listening side
        /// SecureNetworkListener_ClientConnected replaces it with each new connection; on the other
        /// side the same object is reconnected through EnsureConnected.
        /// </summary>
        private IPeerSession m_SecureNetworkTransport;

        /// <summary>
        /// Listener channel from StartSession. It is null on the side that reconnects its own
        /// session, and that null also sets m_ResumeOnDisconnect and m_IsNewCDM to true.
        /// </summary>
        private IChannel m_Channel;

        /// <summary>
        /// True when StartSession got no channel; it picks the reconnect loop over close-and-wait
        /// in the disconnect handler.
        /// </summary>
        private bool m_ResumeOnDisconnect;

        /// <summary>
        /// Set when a drop is seen and cleared just before m_ReconnectedEvent is set; while it is
        /// true, ShutDown and SendData block on that event before sending.
        /// </summary>
        private bool m_AreWeWaitingForReconnect;

        /// <summary>
        /// Failed reconnect attempts since the last success, passed to RandomSampler.SampleLevel to
        /// size the next wait; reset to 0 once a reconnect works.
        /// </summary>
        private int m_ConnectCounter;

        /// <summary>
        /// Cancelled only by DisposeResources. It ends ResendPacketsAsync and the SendData retry
        /// loop and is passed to every StartListenerAsync call.
        /// </summary>
        private readonly CancellationTokenSource m_CancellationTokenSource;

        /// <summary>
        ///     Dictionary containing the callbacks to be invoked for a message based on the module.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<CallbackRegistration>> m_PacketCallbacks;

        /// <summary>
        /// Milliseconds ResendPacketsAsync waits between rounds.
        /// </summary>
        private const int CDM_RETRY_DELAY = 5000;

        /// <summary>
        /// Limit on unacked packets for sends made with queuePacket true; at this count such a
        /// packet is neither stored nor sent, and ShutDown waits and checks again.
        /// </summary>
        private const int MaxQueuedPackets = 100;

        private readonly int CDMRetryAttempts;

        /// <summary>
        /// True on the side without a channel. It is passed to the lost, re-established and error
        /// events, picks the audit label, and when false makes ReportError also send the error to
        /// the peer.
        /// </summary>
        private bool m_IsNewCDM;

        /// <summary>
        /// True between raising DeviceConnectionLost and the next successful reconnect. It is read
        /// and set under m_ConnectionStateLock, so the lost event fires once per outage and
        /// re-established fires only after it.
        /// </summary>
        private bool m_ConnectionLost;

        /// <summary>
        /// Value of RetryDelayBaseInSeconds, the second argument to RandomSampler.SampleLevel when
        /// the reconnect wait is sized.
        /// </summary>
        private readonly long m_CdmRetryDelay;

        private int m_ReconnectionIntervalInMS;

        /// <summary>
        /// Replaced on every Reset; its token is handed to m_Channel.Flush.
        /// </summary>
        private CancellationTokenSource m_ResetCancellationTokenSource;

        /// <summary>
        /// Read from configuration, 20 when missing or not a number; the resend loop logs its
        /// failure count against it.
        /// </summary>
        private readonly int MaxFailuresAllowed;

        /// <summary>
        /// Set by DisposeResources. ShutDown, the reconnect loop and OnConnectionNotResumed check
        /// it to stop their work.
        /// </summary>
        private bool m_Disposed;

        #endregion Private fields

        #region Network / secure communication

        /// <summary>
        ///     Semaphore used to lock sending any messages.
        /// </summary>
        private readonly SemaphoreSlim m_SendMessageLock = new SemaphoreSlim(1, 1);

        /// <summary>
        ///     Semaphore used to control receiving messages from the other PC.
        /// </summary>
        private readonly SemaphoreSlim m_RecvMessageLock = new SemaphoreSlim(1, 1);

        /// <summary>
        ///     Manual reset event that will be signalled when the connection to the other PC has been re-established.
        /// </summary>
        private readonly ManualResetEvent m_ReconnectedEvent = new ManualResetEvent(false);

        /// <summary>
        ///     List of packets already sent.
        /// </summary>
        private readonly ConcurrentDictionary<string, PacketBase> m_PacketsAlreadySent = new ConcurrentDictionary<string, PacketBase>();

        /// <summary>
        ///     List of packets already received. This list is used to ensure that duplicate
        ///     messages are not being received.
        /// </summary>
        private readonly ConcurrentDictionary<string, PacketBase> m_PacketsAlreadyReceived = new ConcurrentDictionary<string, PacketBase>();

        /// <summary>
        ///     Manual reset event that is signalled while the other PC is connected.
        /// </summary>
        private readonly ManualResetEvent m_ConnectedEvent = new ManualResetEvent(false);

        /// <summary>
        ///     Semaphore used to guard the connection lost state.
        /// </summary>
        private readonly SemaphoreSlim m_ConnectionStateLock = new SemaphoreSlim(1, 1);

        /// <summary>
        ///     Semaphore used to lock resetting the channel.
        /// </summary>
        private readonly SemaphoreSlim m_ResetLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only used to list names in log lines.
        /// </summary>
        private IRecordSource m_DeviceInfo = new DeviceInfoProvider();

        #endregion Network / secure communication

        private static readonly Type logSourceType = typeof(SecureNetworkTransport);

        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger((string)null);

        /// <summary>
        /// Separate logger to which AuditLog writes each packet sent, acked or handled, with a side
        /// label.
        /// </summary>
        private static readonly ILogger AuditTrace = LogManager.Instance.GetLogger("CdmAuditThisPC");

        #region Constructor / Initialization

        /// <summary>The one control channel of this process (set when pairing completes).</summary>
        public static SecureNetworkTransport Instance { get; set; }

        /// <summary>
        ///     Constructor
        /// </summary>
        public SecureNetworkTransport()
        {
            // Network details are published through a Status event before any channel state is
            // created. When the factory returns null, the event carries SessionHolder.Current as
            // details and false as network status.
            MimeLio.Network.Out.DetailResponse networkDetails = DetailResponseFactory.CreateDetailResponse();

            TraceLog.Info(logSourceType, "Saving network Details to context");
            var eventObject = new CdmMessaging.Network.Out.Status();
            eventObject.Details = networkDetails == null ? SessionHolder.Current : networkDetails.Details;
            eventObject.NetworkStatus = networkDetails != null && networkDetails.NetworkStatus;
            eventObject.RaiseEvent();
            PortProbe.Invoke(true);

            m_PacketCallbacks = new ConcurrentDictionary<string, List<CallbackRegistration>>();
            m_CancellationTokenSource = new CancellationTokenSource();
            m_AreWeWaitingForReconnect = false;

            // int.TryParse leaves the out value at 0 on failure, so the defaults 10 and 20 are
            // assigned explicitly when a setting is missing or not an integer.
            if (!int.TryParse(ConfigReader.GetConfigurationValue(SettingScope.Application, "MaximumNumberOfRetryAttempts", true), out CDMRetryAttempts))
                CDMRetryAttempts = 10;
            if (!int.TryParse(ConfigReader.GetConfigurationValue(SettingScope.Application, "MaxNumberOfFailuesForRetry", true), out MaxFailuresAllowed))
                MaxFailuresAllowed = 20;

            m_CdmRetryDelay = ConfigReader.GetInt("RetryDelayBaseInSeconds");
        }

        /// <summary>
        ///     Address of the other PC
        /// </summary>
        public string AddressOfOtherPc
        {
            get { return m_AddressOfOtherPC; }
            private set { m_AddressOfOtherPC = value; }
        }

        /// <summary>
        ///     Hostname of the other PC
        /// </summary>
        public string HostnameOfOtherPc
        {
            get { return m_HostnameOfOtherPC; }
            private set { m_HostnameOfOtherPC = value; }
        }

        /// <summary>
        ///     Type of connection between this device and the other
        /// </summary>
        public AddressKind ConnectionMethod
        {
            get { return m_ConnectionMethod; }
            private set { m_ConnectionMethod = value; }
        }

        /// <summary>
        ///     Handler that is called when the device on the other end of the channel
        ///     could not be reconnected.
        /// </summary>
        public event SessionChangedHandler DeviceConnectionLost;

        /// <summary>
        ///     Handler that is called when the device on the other end of the channel
        ///     has got reconnected and is ready for migration.
        /// </summary>
        public event NewPcHandler DeviceConnectionReEstablished;

        /// <summary>
        ///     Handler that is called when an error has to be reported.
        /// </summary>
        public event ErrorCallback ErrorOccurred;

        /// <summary>
        ///     Deregister callback method that is registered.
        /// </summary>
        /// <param name="registrationId"></param>
        public void SendCommand(string registrationId)
        {
            // Scans each module's list for the registration id, removes at most one entry and then
            // stops. A miss is only logged as an error; nothing is thrown.
            TraceLog.InfoFormat(logSourceType, "DeregisterCallback - deregistering callback with id '{0}'", registrationId);

            var found = false;

            foreach (var key in m_PacketCallbacks.Keys)
            {
                // FirstOrDefault yields the default entry when no id matches. An entry whose
                // Callback is null counts as a miss, and the scan goes on to the next module.
                var currentRegisteredCallback = m_PacketCallbacks[key].FirstOrDefault(cb => cb.RegistrationId == registrationId);

                if (currentRegisteredCallback.Callback == null) continue;

                m_PacketCallbacks[key].Remove(currentRegisteredCallback);
                found = true;
                TraceLog.Info(logSourceType, "DeregisterCallback - removed callback");
                break;
            }

            if (!found)
            {
                TraceLog.Error(logSourceType, "DeregisterCallback - could not find callback.");
            }
        }

        /// <summary>
        ///     Method to initialize this class.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="secureNetworkTransport"></param>
        /// <param name="hostname"></param>
        /// <param name="connectionMethod"></param>
        public void StartSession(IChannel channel, IPeerSession secureNetworkTransport, string hostname, AddressKind connectionMethod)
        {
            // ConnectionMethod and the hostname are stored before the null check, so they keep the
            // new values even when the call throws.
            ConnectionMethod = connectionMethod;
            HostnameOfOtherPc = hostname;
            m_ReconnectionIntervalInMS = GetReconnectionInterval();
            if (secureNetworkTransport == null)
            {
                throw new ArgumentNullException("secureNetworkTransport");
            }
            m_SecureNetworkTransport = secureNetworkTransport;
            // Example: "peer:5000" gives "peer".
            AddressOfOtherPc = m_SecureNetworkTransport.Address.Split(new char[] { ':' })[0];

            ((IConnectionSettings)m_SecureNetworkTransport).StartListenerAsync(m_CancellationTokenSource.Token, true);
            // The session's StatusChanged event delivers received bytes with the sender address;
            // the data handler parses them as JSON packets.
            m_SecureNetworkTransport.StatusChanged += SecureNetworkTransport_DataReceived;

            m_Channel = channel;

            // Only the side without a listener channel (the TLS client) tries to reconnect after a
            // drop; the listening side closes the session and waits for the client to come back.
            m_ResumeOnDisconnect = channel == null;

            // m_IsNewCDM is true exactly when m_ResumeOnDisconnect is.
            m_IsNewCDM = channel == null;

            if (channel != null)
            {
                // Each new incoming connection on the listener goes to
                // SecureNetworkListener_ClientConnected, which swaps it in as the session.
                channel.StatusChanged += SecureNetworkListener_ClientConnected;
            }

            // Error packets from the peer reach OnErrorPacketReceived through the normal callback
            // path, so they are acked and filtered for duplicates like any other packet.
            var errorCallbackRegistrationId = RequestValue("Error", OnErrorPacketReceived);

            // A drop of the session runs SecureNetworkTransport_ClientDisconnectedAsync.
            m_SecureNetworkTransport.ClientDisconnected += SecureNetworkTransport_ClientDisconnectedAsync;

            TraceLog.Info(logSourceType, "Initialize - Starting resend packet");
            // The resend loop runs on the thread pool until DisposeResources cancels
            // m_CancellationTokenSource.
            var resendPacket = Task.Run(() => ResendPacketsAsync());

            TraceLog.InfoFormat(logSourceType, "Initialize - Initial set of IP addresses - {0} ", string.Join(" , ", m_DeviceInfo.GetNames()));
        }

        /// <summary>
        ///     Raises the error details received from the other PC.
        /// </summary>
        /// <param name="packet"></param>
        private void OnErrorPacketReceived(PacketBase packet)
        {
            // Only ErrorDetails commands are handled. The data handler built the packet as
            // CalvaDex.Packets.Error.ErrorDetails, so the 'as' cast matches.
            if (packet.Command == "ErrorDetails")
            {
                var errorDetails = packet as ErrorDetails;
                // The event runs on the thread pool so handlers do not hold up the receive path;
                // false is passed as the third argument on either side.
                var _ = Task.Run(() => ErrorOccurred?.Invoke(errorDetails.ErrorCode, errorDetails.Message, false));
            }
        }

        /// <summary>
        ///     Raised when the device on the other PC connects again.
        /// </summary>
        /// <param name="connection"></param>
        private void SecureNetworkListener_ClientConnected(IConnectionSettings connection)
        {
            // Runs on the listening side when the peer connects again. The steps end with
            // m_ReconnectedEvent.Set, so blocked senders resume only after the new session is
            // stored, listening and subscribed, and after m_AreWeWaitingForReconnect is false.
            m_ConnectedEvent.Set();

            m_ConnectionStateLock.Wait();

            // Re-established is raised only if a lost event was raised for this outage.
            if (m_ConnectionLost)
            {
                DeviceConnectionReEstablished?.Invoke(m_IsNewCDM);
            }
            m_ConnectionStateLock.Release();

            m_ConnectionLost = false;

            // The new connection becomes the session used by all later sends and receives.
            m_SecureNetworkTransport = (IPeerSession)connection;
            ((IConnectionSettings)m_SecureNetworkTransport).StartListenerAsync(m_CancellationTokenSource.Token, true);

            m_SecureNetworkTransport.StatusChanged += SecureNetworkTransport_DataReceived;
            m_SecureNetworkTransport.ClientDisconnected += SecureNetworkTransport_ClientDisconnectedAsync;

            TraceLog.InfoFormat(logSourceType, "SecureNetworkListener_ClientConnected - IP addresses - {0} ", string.Join(" , ", m_DeviceInfo.GetNames()));

            m_AreWeWaitingForReconnect = false;

            // Senders waiting in ShutDown or SendData wake here; each waiter resets the event
            // after waking.
            m_ReconnectedEvent.Set();
        }

        /// <summary>
        ///     Raised when the device on the other PC has disconnected.
        /// </summary>
        /// <param name="address"></param>
        private async void SecureNetworkTransport_ClientDisconnectedAsync(string address)
        {
            // Being async void, callers cannot await it; the retry loop below keeps running in the
            // background until it reconnects or the object is disposed.
            TraceLog.Info(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - remote host disconnected");
            TraceLog.InfoFormat(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - IP addresses - {0} ", string.Join(" , ", m_DeviceInfo.GetNames()));

            // Side without a channel: keep trying to reconnect the same session object.
            if (m_ResumeOnDisconnect)
            {
                TraceLog.Info(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - attepting to reconnect");
                // Blocks further sends until the reconnect sets m_ReconnectedEvent.
                m_AreWeWaitingForReconnect = true;
                ReconnectHolder.Invoke(true);

                var reconnected = false;
                while (!reconnected && !m_Disposed)
                {
                    try
                    {
                        // Runs before every attempt, the first included, so even when the first
                        // EnsureConnected works, DeviceConnectionLost and then
                        // DeviceConnectionReEstablished are both raised. After dispose or once the
                        // migration is recorded as completed, no lost event is raised, but
                        // attempts still go on.
                        if (!m_Disposed && !IsMigrationCompleted())
                        {
                            TraceLog.Warn(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - Client was not able to reconnect");
                            m_ConnectionStateLock.Wait();

                            // Once m_ConnectionLost is true, later failed rounds of the same
                            // outage raise nothing more.
                            if (!m_ConnectionLost)
                            {
                                TraceLog.Warn(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - Client was not able to reconnect - raising peer device lost");
                                DeviceConnectionLost?.Invoke(m_IsNewCDM);
                                m_ConnectionLost = true;
                            }
                            m_ConnectionStateLock.Release();
                        }
                        else
                        {
                            TraceLog.Info(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - not starting resume flow as dispose has been called");
                        }

                        TraceLog.Info(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - attempting to reconnect");
                        // A throw from either call lands in the catch below, which waits and
                        // loops.
                        m_SecureNetworkTransport.EnsureConnected();
                        ((IConnectionSettings)m_SecureNetworkTransport).StartListenerAsync(m_CancellationTokenSource.Token, true);
                        reconnected = true;
                        // Clearing the counter makes the next outage start its waits from the
                        // first level again.
                        m_ConnectCounter = 0;
                        TraceLog.Info(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - reconnect success");
                        // Cleared before m_ReconnectedEvent.Set, so a woken sender sees false and
                        // does not wait again.
                        m_AreWeWaitingForReconnect = false;

                        m_ConnectionStateLock.Wait();
                        if (m_ConnectionLost)
                        {
                            TraceLog.Info(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - rasising connect restablished");
                            DeviceConnectionReEstablished?.Invoke(m_IsNewCDM);
                        }
                        m_ConnectionStateLock.Release();

                        m_ConnectionLost = false;
                        ReconnectHolder.Invoke(false);
                        // Wakes a sender blocked in ShutDown or SendData.
                        m_ReconnectedEvent.Set();
                    }
                    catch (Exception ex)
                    {
                        TraceLog.InfoFormat(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - reconnect failed - {0}", ex);

                        // The counter is read before it is incremented, so the first failure
                        // passes 0. A fractional result is truncated before scaling: 2.7 gives
                        // 2000 ms, and 0.4 gives 0, which the check below turns into 2000 ms.
                        var sleepTime = (int)RandomSampler.SampleLevel(m_ConnectCounter++, m_CdmRetryDelay) * 1000;
                        if (sleepTime <= 0)
                        {
                            sleepTime = 2000;
                        }

                        TraceLog.InfoFormat(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - sleeping for {0} milliseconds", sleepTime);
                        await Task.Delay(sleepTime).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                // Side with a channel: drop the old session and wait for the listener to bring a
                // new connection. The handlers are removed before Dispose so the old session no
                // longer reaches this object.
                TraceLog.Info(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - deregistering callbacks");
                m_SecureNetworkTransport.StatusChanged -= SecureNetworkTransport_DataReceived;
                m_SecureNetworkTransport.ClientDisconnected -= SecureNetworkTransport_ClientDisconnectedAsync;
                m_SecureNetworkTransport?.Dispose();

                // Senders now block until SecureNetworkListener_ClientConnected sets
                // m_ReconnectedEvent.
                m_AreWeWaitingForReconnect = true;
                ReconnectHolder.Invoke(true);
                OnConnectionNotResumed();
            }
        }

        /// <summary>
        ///     Checks whether the current migration has already been completed.
        /// </summary>
        /// <returns></returns>
        private bool IsMigrationCompleted()
        {
            // True when a migration record for the current migration id has the Completed state,
            // compared by the enum's name string.
            using (var migrationStatusQuery = new App.DataTransfer.MigrationDataAccess())
            {
                return migrationStatusQuery.GetAll(
                    ms => ms.MigrationState == MigrationStatusCodes.NewPCMigrationStatus.Completed.ToString()
                          && ms.Id == App.DataTransfer.MigrationInfo.Current.MigrationId,
                    null,
                    "").Any();
            }
        }

        /// <summary>
        ///     Notifies that the other PC has been lost when the connection is not resumed.
        /// </summary>
        private void OnConnectionNotResumed()
        {
            TraceLog.Info(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync");

            // Does nothing after dispose or when the migration is completed, so no lost event is
            // raised for a drop that follows completion.
            if (!m_Disposed)
            {
                if (!IsMigrationCompleted())
                {
                    TraceLog.Warn(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - Client did not reconnect");
                    m_ConnectionStateLock.Wait();

                    if (!m_ConnectionLost)
                    {
                        TraceLog.Warn(logSourceType, "SecureNetworkTransport_ClientDisconnectedAsync - Client did not reconnect - Raising peer device lost");
                        DeviceConnectionLost?.Invoke(m_IsNewCDM);
                        m_ConnectionLost = true;
                    }
                    m_ConnectionStateLock.Release();
                    // Reset only when the lost path ran; SecureNetworkListener_ClientConnected
                    // sets it again.
                    m_ConnectedEvent.Reset();
                }
            }
        }

        /// <summary>
        ///     Gets the reconnection interval.
        /// </summary>
        /// <returns></returns>
        private int GetReconnectionInterval()
        {
            // Always 1.
            return 1;
        }

        #endregion Constructor / Initialization

        #region Event handlers

        /// <summary>
        ///     Handler method that is invoked when data is received from the channel
        /// </summary>
        /// <param name="data"></param>
        /// <param name="address"></param>
        private void SecureNetworkTransport_DataReceived(byte[] data, string address)
        {
            // The payload is UTF-8 JSON parsed without a fixed type; Module, Command and
            // IdempotencyToken are read from same-named properties.
            dynamic message = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data));

            string module = message.Module;
            string command = message.Command;
            string idempotencyToken = message.IdempotencyToken;

            // An ack only removes its token from m_PacketsAlreadySent, which stops
            // ResendPacketsAsync from resending that packet. When the token is no longer pending,
            // acknowledgedPacket is null and AuditLog skips it.
            if (message.IsAck != null)
            {
                TraceLog.Debug(logSourceType, "SecureNetworkTransport_DataReceived - received ack");
                PacketBase acknowledgedPacket;
                m_PacketsAlreadySent.TryRemove(idempotencyToken, out acknowledgedPacket);
                AuditLog(acknowledgedPacket);
                return;
            }

            // Packets for a module with no registered callback are only logged and are not acked.
            if (m_PacketCallbacks.ContainsKey(module))
            {
                var listOfCallbacks = m_PacketCallbacks[module];
                // The packet type is found by name as CalvaDex.Packets.<Module>.<Command>. For
                // example, module "Error" with command "ErrorDetails" resolves to
                // CalvaDex.Packets.Error.ErrorDetails, which OnErrorPacketReceived then casts
                // to.
                var packetType = Type.GetType(string.Concat("CalvaDex.Packets.", module, ".", command));
                dynamic obj = message.ToObject(packetType);

                TraceLog.Debug(logSourceType, "SecureNetworkTransport_DataReceived - sending ack");
                // The ack goes out before the duplicate check, so a repeated packet is acked again
                // and the sender can drop it even if the first ack was lost.
                var ackTask = Task.Run(() => ConstructAndSendAckPacket(idempotencyToken));

                // LogMessage packets skip the duplicate filter and are not stored, so each copy
                // that arrives runs the callbacks.
                if (command.Trim() != "LogMessage")
                {
                    // The lock makes the lookup and the add one step, so two copies arriving at
                    // once cannot both pass.
                    m_RecvMessageLock.Wait();

                    PacketBase existingPacket;
                    if (!m_PacketsAlreadyReceived.TryGetValue(idempotencyToken, out existingPacket))
                    {
                        TraceLog.Debug(logSourceType, "SecureNetworkTransport_DataReceived - received new packet");
                        // Nothing in this class removes entries, so a token is handled at most
                        // once for the object's lifetime.
                        m_PacketsAlreadyReceived.TryAdd(idempotencyToken, obj);

                        // Released before the callbacks run so slow callbacks do not block other
                        // incoming packets.
                        m_RecvMessageLock.Release();

                        TraceLog.Debug(logSourceType, "SecureNetworkTransport_DataReceived - executing callbacks");
                        ExecuteCallbacksForModule(module, listOfCallbacks, obj);
                        return;
                    }

                    TraceLog.Info(logSourceType, "SecureNetworkTransport_DataReceived - received duplicate packet");
                    m_RecvMessageLock.Release();
                    return;
                }

                TraceLog.Debug(logSourceType, "SecureNetworkTransport_DataReceived - received log message");
                ExecuteCallbacksForModule(module, listOfCallbacks, obj);
                return;
            }

            TraceLog.WarnFormat(logSourceType, "SecureNetworkTransport_DataReceived - callback for {0} has not yet been registered", module);
        }

        /// <summary>
        ///     Invokes the callbacks registered for a module
        /// </summary>
        /// <param name="module"></param>
        /// <param name="listOfCallbacks"></param>
        /// <param name="result"></param>
        private void ExecuteCallbacksForModule(string module, List<CallbackRegistration> listOfCallbacks, dynamic result)
        {
            // Module presence is checked again; the list iterated is the one the caller read.
            if (m_PacketCallbacks.ContainsKey(module))
            {
                // Each callback runs in its own try, so one throwing callback does not stop the
                // rest. The packet is audited after each callback that returns, so a module with
                // three callbacks logs it three times.
                for (var x = 0; x < listOfCallbacks.Count; x++)
                {
                    try
                    {
                        var callback = listOfCallbacks[x];
                        callback.Callback(result);

                        // audit
                        AuditLog(result);
                    }
                    catch (Exception ex)
                    {
                        TraceLog.ErrorFormat(logSourceType, "ExecuteCallbacksForModule - callback for {0} threw an exception {1}", module, ex);
                        // A throwing callback is reported like any other error, which on the side
                        // with a channel also sends an error packet to the peer.
                        ReportError(ex);
                    }
                }
            }
            else
            {
                TraceLog.InfoFormat(logSourceType, "ExecuteCallbacksForModule - callback for {0} module not found", module);
            }
        }

        //helper method to handle exceptions
        public void ReportError(Exception e)
        {
            // The local error event gets the CdmException's code when it is non-zero and 2468
            // otherwise. Its message joins e.Message, ':' and the whole inner chain from
            // GetExceptionMessage: outer "A" with inner "B" gives "A:A;B".
            TraceLog.Error(logSourceType, "Caught unhandled exception", e);

            var cdmException = e as CdmException;

            if (cdmException != null && cdmException.ErrorCode != 0)
            {
                var _ = Task.Run(() => ErrorOccurred?.Invoke(cdmException.ErrorCode, e?.Message + ":" + GetExceptionMessage(e), m_IsNewCDM));
            }
            else
            {
                var _ = Task.Run(() => ErrorOccurred?.Invoke(2468, e?.Message + ":" + GetExceptionMessage(e), m_IsNewCDM));
            }

            // Only the side with a channel (m_IsNewCDM false) forwards the error. The packet's
            // message holds just the first inner message: "A" with inner "B" gives "A:B", and with
            // no inner exception it is "A:".
            if (!m_IsNewCDM)
            {
                if (cdmException != null && cdmException.ErrorCode != 0)
                {
                    var errorDetails = new ErrorDetails();
                    errorDetails.ErrorCode = cdmException.ErrorCode;
                    errorDetails.Message = e?.Message + ":" + e.InnerException?.Message;
                    // Sent through ShutDown, so it is stored and resent until the peer acks it.
                    ShutDown(errorDetails, false);
                    return;
                }

                var errorDetails2Client = new ErrorDetails();
                errorDetails2Client.ErrorCode = 2468;
                errorDetails2Client.Message = e?.Message + ":" + e.InnerException?.Message;
                ShutDown(errorDetails2Client, false);
            }
        }

        ///<summary>
        /// Method to fetch exception message from stack
        ///</summary>
        ///<param name="e">The received exception.</param>
        ///<returns>string</returns>
        private string GetExceptionMessage(Exception e)
        {
            // Joins the messages of the exception and all its inner exceptions with ';', outermost
            // first, by recursing on InnerException.
            if (e == null) throw new ArgumentNullException("e");

            if (e.InnerException != null)
            {
                return e.Message + ";" + GetExceptionMessage(e.InnerException);
            }
            return e.Message;
        }
        #endregion Event handlers

        #region Register callback methods

        /// <summary>
        ///     Method to send an acknowledgement packet to the other PC in response to a packet
        /// </summary>
        /// <param name="idempotencyToken"></param>
        private void ConstructAndSendAckPacket(string idempotencyToken)
        {
            // The ack repeats the received token so the sender can remove that packet from its
            // pending map. It goes through SendData, which does not store it, so acks are never
            // resent; a receiving SecureNetworkTransport returns at its IsAck check, so acks are
            // not acked.
            var ackPacket = new AckPacket();
            ackPacket.IdempotencyToken = idempotencyToken;
            ackPacket.IsAck = true;
            TraceLog.DebugFormat(logSourceType, "ConstructAndSendAckPacket - sending ack for {0}", idempotencyToken);
            SendData(ackPacket);
        }

        /// <summary>
        ///     Method to register a callback
        /// </summary>
        /// <param name="module"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public string RequestValue(string module, MigrationCallback callback)
        {
            // Callbacks are kept per module in registration order; the returned GUID string is the
            // handle SendCommand needs to remove this one.
            TraceLog.InfoFormat(logSourceType, "RegisterCallback - registering callback for {0}", module);

            var trackingId = Guid.NewGuid().ToString();

            // An existing module gets the new entry appended; otherwise a new list is created
            // holding it.
            if (m_PacketCallbacks.ContainsKey(module))
            {
                TraceLog.Info(logSourceType, "RegisterCallback - previous callback registered");
                var callbackInformation = m_PacketCallbacks[module];
                var callbackEntry = new CallbackRegistration();
                callbackEntry.RegistrationId = trackingId;
                callbackEntry.Callback = callback;
                callbackInformation.Add(callbackEntry);
            }
            else
            {
                TraceLog.Info(logSourceType, "RegisterCallback - previous callback not registered");
                var callbackInformation = new List<CallbackRegistration>();
                var callbackEntry = new CallbackRegistration();
                callbackEntry.RegistrationId = trackingId;
                callbackEntry.Callback = callback;
                callbackInformation.Add(callbackEntry);
                m_PacketCallbacks.TryAdd(module, callbackInformation);
            }

            TraceLog.InfoFormat(logSourceType, "RegisterCallback - registered callback for {0} with id {1}", module, trackingId);
            return trackingId;
        }
        #endregion

        #region Send data methods

        /// <summary>
        ///     Method to send data. The packet is retried until it has been sent.
        /// </summary>
        /// <param name="packet"> </param>
        /// <param name="queuePacket"></param>
        public async void ShutDown(PacketBase packet, bool queuePacket = false)
        {
            // Being async void, callers cannot await it or see failures: every exception, a null
            // packet from ValidatePacket included, ends as a warning in the catch. The loop runs
            // until the packet is sent or the object is disposed.
            try
            {
                if (m_Disposed)
                {
                    TraceLog.Info(logSourceType, "SendData - attempting to send data after dispose");
                    return;
                }

                ValidatePacket(packet);

                do
                {
                    // Checked under m_SendMessageLock, so during an outage one sender blocks its
                    // thread in WaitOne while holding the lock and the others queue behind it. The
                    // waiter resets the event after waking so the next outage blocks again; the
                    // queued senders then find m_AreWeWaitingForReconnect false and go on.
                    m_SendMessageLock.Wait();
                    if (m_AreWeWaitingForReconnect)
                    {
                        TraceLog.Info(logSourceType, "SendData - waiting for reconnect");
                        m_ReconnectedEvent.WaitOne();
                        m_ReconnectedEvent.Reset();
                        TraceLog.Info(logSourceType, "SendData - reconnected");
                        m_SendMessageLock.Release();
                    }
                    else
                    {
                        m_SendMessageLock.Release();
                    }
                    TraceLog.DebugFormat(logSourceType, "SendData - sending data packet: {0}", packet);

                    // With queuePacket false the packet is always sent. With queuePacket true and
                    // 100 or more packets unacked, it is neither stored nor sent, and the loop
                    // only waits and checks again.
                    if (!queuePacket || m_PacketsAlreadySent.Count < MaxQueuedPackets)
                    {
                        // The packet is stored before it is sent, keyed by its idempotency token:
                        // the peer's ack can arrive before SendAsync returns. The resend loop
                        // keeps sending it until the matching ack removes it.
                        m_PacketsAlreadySent.TryAdd(packet.IdempotencyToken, packet);
                        // A send that returns true ends the call, and the packet stays stored
                        // until its ack arrives. A false result leaves it stored too, so the
                        // resend loop may also pick it up.
                        if (await SendPacketUsingSecureTransport(packet).ConfigureAwait(false))
                        {
                            TraceLog.Debug(logSourceType, "SendData - packet sent and kept in the idempotency map until acked");
                            AuditLog(packet);
                            return;
                        }
                    }

                    // Wait before the next try, in milliseconds as returned by
                    // RandomSampler.NextInt(1000, 2000).
                    var connectRetryDelay = RandomSampler.NextInt(1000, 2000);
                    TraceLog.DebugFormat(logSourceType, "SendData - packet not sent. Waiting for a random delay {0}", connectRetryDelay);
                    await Task.Delay(connectRetryDelay).ConfigureAwait(false);
                }
                while (!m_Disposed);
            }
            catch (Exception ex)
            {
                TraceLog.WarnFormat(logSourceType, "SendData - sending data failed due to - {0}", ex);
            }
        }

        private static void ValidatePacket(PacketBase packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
        }

        /// <summary>
        ///     Method to send an acknowledgement packet. The packet is retried until it has been sent.
        /// </summary>
        /// <param name="packet"></param>
        public async void SendData(PacketBase packet)
        {
            // Used for acks: it has the same reconnect gate and retry loop as ShutDown, but the
            // packet is not stored and has no queue limit. The loop ends when
            // m_CancellationTokenSource is cancelled rather than on m_Disposed.
            try
            {
                if (m_Disposed)
                {
                    return;
                }

                do
                {
                    // A loop still running after DisposeResources gets ObjectDisposedException
                    // from Wait here, which the catch below logs.
                    m_SendMessageLock.Wait();
                    if (m_AreWeWaitingForReconnect)
                    {
                        TraceLog.Debug(logSourceType, "SendAck - waiting for reconnect");
                        m_ReconnectedEvent.WaitOne();
                        m_ReconnectedEvent.Reset();
                        TraceLog.Debug(logSourceType, "SendAck - reconnected");
                        m_SendMessageLock.Release();
                    }
                    else
                    {
                        m_SendMessageLock.Release();
                    }
                    TraceLog.Debug(logSourceType, "SendAck - sending ack packet.");

                    if (await SendPacketUsingSecureTransport(packet).ConfigureAwait(false))
                    {
                        TraceLog.Debug(logSourceType, "SendAck - packet sent.");
                        AuditLog(packet);
                        return;
                    }

                    var connectRetryDelay = RandomSampler.NextInt(1000, 2000);
                    TraceLog.DebugFormat(logSourceType, "SendAck - packet not sent. Waiting for a random delay {0}", connectRetryDelay);
                    await Task.Delay(connectRetryDelay).ConfigureAwait(false);
                }
                while (!m_CancellationTokenSource.IsCancellationRequested);
            }
            catch (Exception ex)
            {
                TraceLog.DebugFormat(logSourceType, "SendAck - sending ack failed - {0}", ex);
            }
        }

        /// <summary>
        ///     Method to send a packet using the secure transport
        /// </summary>
        /// <param name="packet"></param>
        private async Task<bool> SendPacketUsingSecureTransport(PacketBase packet)
        {
            bool sent;
            try
            {
                // Packets go out as JSON from JsonHelper.Stringify encoded in UTF-8, the form the
                // data handler parses.
                var packetJson = JsonHelper.Stringify(packet);
                TraceLog.Debug(logSourceType, "SendPacketUsingSecureTransport - sending data using secure transport");
                // The session's own true or false is passed on; only an exception turns into false
                // here.
                sent = await m_SecureNetworkTransport.SendAsync(Encoding.UTF8.GetBytes(packetJson)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                try
                {
                    // Any send exception disposes the current session before false is returned; an
                    // exception from that Dispose is logged and ignored.
                    m_SecureNetworkTransport.Dispose();
                }
                catch (Exception ex2)
                {
                    TraceLog.InfoFormat(logSourceType, "SendPacketUsingSecureTransport - could not sending data. semaphore already disposed: {0}", ex2.Message);
                }
                // Messages mentioning "semaphore" are logged at info level, all others at error
                // level.
                if (ex.Message != null && ex.Message.Contains("semaphore"))
                {
                    TraceLog.InfoFormat(logSourceType, "SendPacketUsingSecureTransport - sending data using secure transport failed: {0}", ex.Message);
                }
                else
                {
                    TraceLog.ErrorFormat(logSourceType, "SendPacketUsingSecureTransport - sending data using secure transport failed: {0}", ex.Message);
                }
                sent = false;
            }
            return sent;
        }

        ///<summary>
        /// Method to resend packets that have been sent but whose ack has not been received.
        ///</summary>
        private async void ResendPacketsAsync()
        {
            // resentPackets is the count from the last round that resent anything;
            // numberOfConsecutiveFailures counts rounds that resent at least as many as that.
            var resentPackets = 0;
            var numberOfConsecutiveFailures = 0;
            var errorSent = false;

            while (!m_CancellationTokenSource.IsCancellationRequested)
            {
                // Keys are copied to a list so acks removing entries during the round do not
                // disturb the loop; TryGetValue skips tokens acked since the copy.
                var tokens = m_PacketsAlreadySent.Keys.ToList();
                var totalBeforeSending = tokens.Count;
                var numberOfResentPackets = 0;

                foreach (var token in tokens)
                {
                    PacketBase packet;
                    if (!m_PacketsAlreadySent.TryGetValue(token, out packet))
                    {
                        continue;
                    }

                    TraceLog.DebugFormat(logSourceType, "ResendPacketsAsync - resending packet with token {0}", token);
                    // ShutDown returns at its first await, so each resend goes on by itself while
                    // this loop moves on after the delay. The token is already stored, so
                    // ShutDown's TryAdd leaves the existing entry.
                    ShutDown(packet, false);

                    // Introducing a delay to prevent server failover issues
                    var connectRetryDelay = RandomSampler.NextInt(1000, 2000);
                    TraceLog.DebugFormat(logSourceType, "ResendPacketsAsync - Waiting for a random delay {0}", connectRetryDelay);
                    await Task.Delay(connectRetryDelay).ConfigureAwait(false);
                    // Increment number of packets sent.
                    numberOfResentPackets++;
                }

                // Example: rounds resending 3, 3, 2 packets give failure counts 1, 2, 2, since 3 ≥
                // 0 and 3 ≥ 3 count and 2 < 3 does not. A round that resends nothing resets the
                // count and leaves resentPackets as it was: 3, 0, 2 gives 1, 0, 0.
                if (numberOfResentPackets > 0)
                {
                    TraceLog.InfoFormat(logSourceType, "ResendPacketsAsync - Resent {0} packet(s)", numberOfResentPackets);

                    if (numberOfResentPackets >= resentPackets)
                    {
                        numberOfConsecutiveFailures++;
                        TraceLog.WarnFormat(logSourceType, "ResendPacketsAsync - Failure {0}/{1} for resend", numberOfConsecutiveFailures, MaxFailuresAllowed);
                    }

                    resentPackets = numberOfResentPackets;
                }
                else if (numberOfConsecutiveFailures != 0 | errorSent)
                {
                    TraceLog.InfoFormat(logSourceType, "ResendPacketsAsync - Resetting the number of numberOfConsecutiveFailures, errorSent");
                    numberOfConsecutiveFailures = 0;
                    errorSent = false;
                }

                TraceLog.DebugFormat(logSourceType, "ResendPacketsAsync - resent {0} packets, total before sending: {1}, idemRcvSize: {2}", numberOfResentPackets,
                    totalBeforeSending, m_PacketsAlreadyReceived.Count);

                // Wait for a while before sending again...
                await Task.Delay(CDM_RETRY_DELAY).ConfigureAwait(false);
            }
        }

        #endregion Send data methods

        private void AuditLog(PacketBase packet)
        {
            // Null packets, such as an ack whose token was no longer pending, and LogMessage
            // packets are not audited.
            if (packet == null || packet.Command == "LogMessage")
            {
                return;
            }

            // The label is chosen by m_IsNewCDM alone and is the same for sent and received
            // packets.
            if (m_IsNewCDM)
            {
                AuditTrace.InfoFormat(logSourceType, "NEW_CDM -> OLD_CDM: {0}", packet);
                return;
            }

            AuditTrace.InfoFormat(logSourceType, "OLD_CDM -> NEW_CDM: {0}", packet);
        }

        /// <summary>
        ///     Resets the connection to the other PC.
        /// </summary>
        public void Reset()
        {
            // Under m_ResetLock the current session is disposed and m_Channel is flushed with a
            // token from a fresh source.
            m_ResetLock.Wait();
            m_SecureNetworkTransport.Dispose();
            m_ResetCancellationTokenSource = new CancellationTokenSource();
            m_Channel.Flush(m_ResetCancellationTokenSource.Token);
            m_ResetLock.Release();
        }

        /// <summary>
        ///     Releases the resources of the control channel.
        /// </summary>
        /// <param name="disposing"></param>
        protected void DisposeResources(bool disposing)
        {
            TraceLog.Info(logSourceType, "Disposing control channel");
            // The work runs only once; later calls only log. Cancellation is requested first, then
            // the session, the send and receive locks and the reconnect event are disposed and the
            // channel is reset.
            if (!m_Disposed)
            {
                if (disposing)
                {
                    m_CancellationTokenSource.Cancel();
                    m_SecureNetworkTransport.Dispose();
                    m_SendMessageLock.Dispose();
                    m_RecvMessageLock.Dispose();
                    m_ReconnectedEvent.Dispose();
                    m_Channel?.Reset();
                }

                // Set even when disposing is false, in which case nothing is released.
                m_Disposed = true;
            }
        }

        /// <summary>
        /// Releases everything through DisposeResources(true) and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            DisposeResources(true);
            GC.SuppressFinalize(this);
        }
    }
}
