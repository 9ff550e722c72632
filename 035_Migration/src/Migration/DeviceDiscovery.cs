/*
 * Finds peer devices on the local network through a hello/welcome handshake, in one of two roles.
 * In the responder role it listens for UDP hellos and also sweeps local subnets, connecting to
 * each address over TCP, sending INIT and reading a length-prefixed hello back. A hello from an
 * address the filter does not skip is answered with a welcome over TCP, and then DeviceDiscovered
 * is raised. In the initiator role it broadcasts UDP hellos and accepts TCP connections, answers
 * INIT with a hello, and raises DeviceDiscovered once a valid welcome arrives on that connection.
 * A semaphore-guarded knownHosts list stops duplicate hellos from one IP being handled twice at
 * once, and pendingTransports holds accepted connections until a welcome, a disconnect, a bad
 * packet or a timeout. The Start methods create these collections, so one of them must run before
 * any callback fires.
 */
namespace Migration
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The collections are created per role: knownHosts only by StartDiscoveryResponder, and
    /// pendingTransports only by StartDiscoveryInitiator. Callbacks belonging to the other role
    /// would find them null.
    /// </summary>
    public sealed class DeviceDiscovery : DiscoveryBase, IDisposable
    {
        /// <summary>
        /// A predicate on a bare IP address. When it returns true, the address is skipped: no
        /// welcome is sent, no probe is made and no pending connection is tracked.
        /// </summary>
        private HostnameFilter hostnameFilter;
        /// <summary>
        /// IPs whose hello is being handled right now. An entry is added on the first hello and
        /// removed once the welcome has been sent, has failed or was filtered out, so a later hello
        /// from that IP is processed again.
        /// </summary>
        private List<string> knownHosts;
        /// <summary>
        /// Milliseconds passed to Thread.Sleep between broadcast rounds.
        /// </summary>
        private int broadcastInterval;
        /// <summary>
        /// Holds the port returned when the TCP listener is started.
        /// </summary>
        private int tcpListenerPort;
        /// <summary>
        /// The initiator's token, handed to listeners on accepted connections. It stays default
        /// (never cancelled) until StartDiscoveryInitiator stores it.
        /// </summary>
        private CancellationToken cancellationToken;
        /// <summary>
        /// Starts from the DiscoveryPort setting and is overwritten by both Start methods. Only the
        /// UDP listener setup reads it; welcomes and probes read the DiscoveryPort setting
        /// directly.
        /// </summary>
        private int discoveryPort = ConfigReader.GetInt("DiscoveryPort");
        /// <summary>
        /// Used as a mutex around knownHosts, because several thread-pool tasks reach the list at
        /// once. SemaphoreSlim is not reentrant, so every path releases it before calling further
        /// code that may take it again.
        /// </summary>
        private readonly SemaphoreSlim knownHostsLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Accepted TCP connections keyed by client IP with the port stripped, so there is at most
        /// one per IP.
        /// </summary>
        private ConcurrentDictionary<string, IConnectionSettings> pendingTransports;
        private List<IListeningTransport> udpTransports;
        /// <summary>
        /// Cancelling this source stops the current sweep loop without touching the caller's token;
        /// see RestartDiscoveryAsync.
        /// </summary>
        private CancellationTokenSource discoveryTokenSource;
        /// <summary>
        /// The caller's token, kept so that a restart links the new sweep to the same outer
        /// cancellation.
        /// </summary>
        private CancellationToken externalToken;
        /// <summary>
        /// The linked token read by DiscoverServersAsync; it trips when either the internal source
        /// or the caller's token is cancelled.
        /// </summary>
        private CancellationToken discoveryToken;
        /// <summary>
        /// Used as Enumerable.Range(MinHostOctet, MaxHostOctet), meaning start 1 and count 254,
        /// which yields the host octets 1 to 254.
        /// </summary>
        private const int MinHostOctet = 1;
        private const int MaxHostOctet = 254;
        /// <summary>
        /// Sent by the probe and compared exactly (ordinal, untrimmed) by the initiator.
        /// </summary>
        private const string InitCommand = "INIT";
        private bool disposed;

        public DeviceDiscovery()
        {
        }

        /// <summary>
        /// Arguments are the bare IP, the connection to that peer and the "H" properties string
        /// from the hello or welcome. It is always raised from a thread-pool task.
        /// </summary>
        public event ConnectionHandler DeviceDiscovered;

        /// <summary>
        /// These properties are static, so setting one replaces the factory for every instance.
        /// </summary>
        protected static IRouteResolver TransportFactory
        {
            get
            {
                return transportFactory;
            }
            set
            {
                transportFactory = value;
            }
        }

        protected static IRecordSource SystemInformationHelper
        {
            get
            {
                return systemInformationHelper;
            }
            set
            {
                systemInformationHelper = value;
            }
        }

        protected static IProviderLocator NetworkListenerFactory
        {
            get
            {
                return networkListenerFactory;
            }
            set
            {
                networkListenerFactory = value;
            }
        }

        /// <summary>
        /// Responder role: listens for UDP hellos on every interface, and additionally probes local
        /// subnets over TCP unless the setting DisableManualDiscovery is true. An already cancelled token leaves
        /// only the fields set.
        /// </summary>
        public void StartDiscoveryResponder(int port, HostnameFilter hostnameFilter, CancellationToken cancellationToken)
        {
            // Sets the port for the UDP listeners only; see the discoveryPort field.
            discoveryPort = port;
            // Recreated on each start, which clears any entries left from an earlier run.
            this.knownHosts = new List<string>();
            this.hostnameFilter = hostnameFilter;
            Logger.InfoFormat(logSourceType, "StartDiscoveryResponder - IsCancellationRequested = {0}", cancellationToken.IsCancellationRequested);
            if (!cancellationToken.IsCancellationRequested)
            {
                Logger.Info(logSourceType, "StartDiscoveryResponder - adding UDP listeners to all available interfaces");
                // Passing true starts the listeners and routes their data to
                // TransportDataReceived; the initiator passes false and only uses its UDP
                // transports to send.
                AddUdpListenersToAllAvailableInterfaces(true, cancellationToken);
                if (!ConfigReader.GetBool("DisableManualDiscovery"))
                {
                    // Starts the sweep on a background task and returns at once.
                    DiscoverCdmTcpServers(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Initiator role: opens UDP and TCP listeners, then broadcasts hellos on a background task
        /// when the setting EnableUdpBroadcast is true. The caller's token is stored for the TCP client
        /// listeners started later.
        /// </summary>
        public void StartDiscoveryInitiator(int port, int broadcastInterval, HostnameFilter hostnameFilter, CancellationToken cancellationToken)
        {
            discoveryPort = port;
            this.broadcastInterval = broadcastInterval;
            this.hostnameFilter = hostnameFilter;
            // Both collections are created before any listener starts, so the first connection
            // callback finds them ready.
            pendingTransports = new ConcurrentDictionary<string, IConnectionSettings>();
            udpTransports = new List<IListeningTransport>();
            Logger.Debug(logSourceType, "StartDiscoveryInitiator - Cancellation requested: " + cancellationToken.IsCancellationRequested);
            if (!cancellationToken.IsCancellationRequested)
            {
                // Stored only when not yet cancelled; TcpNetworkListenerClientConnected passes it
                // to each accepted connection.
                this.cancellationToken = cancellationToken;
                Logger.Info(logSourceType, "StartDiscoveryInitiator - START: AddTcpAndUdpListenersToAllAvailableInterfaces");
                AddTcpAndUdpListenersToAllAvailableInterfaces(cancellationToken);
                Logger.Info(logSourceType, "StartDiscoveryInitiator - END: AddTcpAndUdpListenersToAllAvailableInterfaces");
                if (ConfigReader.GetBool("EnableUdpBroadcast"))
                {
                    // Runs on the thread pool because SendBroadcastMessages blocks in a sleep loop
                    // until cancellation. The task is not awaited, so its exceptions go
                    // unobserved.
                    Task.Run(() =>
                    {
                        Logger.Info(logSourceType, "StartDiscoveryInitiator - START: SendBroadcastMessages");
                        SendBroadcastMessages(cancellationToken);
                        Logger.Info(logSourceType, "StartDiscoveryInitiator - END: SendBroadcastMessages");
                    });
                }
            }
        }

        private void TransportDataReceived(byte[] data, string address)
        {
            var clientIp = address.Split(new[] { ':' })[0];
            // The check and the add share one critical section, so when two hellos from the same
            // IP race, only one passes.
            knownHostsLock.Wait();

            if (!knownHosts.Contains(clientIp))
            {
                knownHosts.Add(clientIp);

                // Released before HandleHelloData, because RespondToHello may take the same
                // non-reentrant semaphore on this thread.
                knownHostsLock.Release();

                var packet = Encoding.UTF8.GetString(data);
                HandleHelloData(clientIp, packet);

                return;
            }

            // A duplicate is dropped until the first hello's handling removes the entry.
            knownHostsLock.Release();
            Logger.InfoFormat(logSourceType, "Transport_DataReceived - ip address {0} is known", clientIp);
        }

        /// <summary>
        /// TCP probe counterpart of TransportDataReceived with the same dedup. ipAddress is already
        /// bare, and the probe's TcpClient is passed along so that the welcome reuses that
        /// connection.
        /// </summary>
        private void TcpTransportDataReceived(string ipAddress, string response, TcpClient tcpClient = null)
        {
            knownHostsLock.Wait();

            if (!knownHosts.Contains(ipAddress))
            {
                knownHosts.Add(ipAddress);

                knownHostsLock.Release();

                HandleHelloData(ipAddress, response, tcpClient);

                return;
            }

            knownHostsLock.Release();
            Logger.InfoFormat(logSourceType, "TcpTransportDataReceived - ip address {0} is known", ipAddress);
        }

        /// <summary>
        /// A null result from DeconstructHelloPacket means the packet was malformed; it is logged
        /// and dropped.
        /// </summary>
        private void HandleHelloData(string ipAddress, string packet, TcpClient tcpClient = null)
        {
            Logger.InfoFormat(logSourceType, "Transport_DataReceived - deconstructing hello packet: {0}", packet);

            var splitPacket = DeconstructHelloPacket(packet);

            if (splitPacket != null)
            {
                Logger.Info(logSourceType, "Transport_DataReceived - processing hello packet");
                ProcessHelloPacket(splitPacket, ipAddress, tcpClient);

                return;
            }

            Logger.Warn(logSourceType, "Transport_DataReceived - invalid hello packet received");
        }

        /// <summary>
        /// Returns null only for MalformedPacketException; any other exception from ParseHello
        /// reaches the caller.
        /// </summary>
        private static Dictionary<string, string> DeconstructHelloPacket(string packet)
        {
            try
            {
                Logger.Info(logSourceType, "DeconstructHelloPacket - START: DeconstructHelloPacket");
                var splitPacket = PacketCodec.ParseHello(packet);
                Logger.Info(logSourceType, "DeconstructHelloPacket - END: DeconstructHelloPacket");
                return splitPacket;
            }
            catch (IxviDex.Exceptions.MalformedPacketException e)
            {
                Logger.ErrorFormat(logSourceType, "DeconstructHelloPacket - Malformed packet exception caught - {0}", e);
            }

            return null;
        }

        /// <summary>
        /// Accepts the packet only when "version" and "command" are present, the version parses to
        /// exactly ProtocolVersion, the command is exactly "HELLO" (case-sensitive) and "H" is
        /// present. For example, version "2" against a ProtocolVersion of 3 falls through to the
        /// single error log.
        /// </summary>
        private void ProcessHelloPacket(Dictionary<string, string> packet, string ipAddress, TcpClient tcpClient = null)
        {
            if (packet.TryGetValue("version", out var version))
            {
                if (packet.TryGetValue("command", out var command))
                {
                    if (int.TryParse(version, out var versionValue) && versionValue == ProtocolVersion)
                    {
                        if (string.Equals(command, "HELLO"))
                        {
                            if (packet.TryGetValue("H", out var properties))
                            {
                                RespondToHello(ipAddress, properties, tcpClient);
                                return;
                            }
                        }
                    }
                }
            }

            Logger.Error(logSourceType, "ProcessHelloPacket - invalid packet received");
        }

        /// <summary>
        /// If the filter does not skip the address, the welcome is sent on a background task and
        /// the knownHosts entry is cleared after success or failure. If the filter skips it, the
        /// entry is cleared at once, so the filter is checked again on the next hello.
        /// </summary>
        private void RespondToHello(string ipAddress, string properties, TcpClient tcpClient = null)
        {
            if (!hostnameFilter(ipAddress))
            {
                Logger.InfoFormat(logSourceType, "ProcessHelloPacket - ip address is not known");
                // Not awaited, so the receive handler returns without waiting for the TCP connect
                // and send.
                Task.Run(async () =>
                {
                    try
                    {
                        Logger.Info(logSourceType, "ProcessHelloPacket - START: Send welcome packet");
                        // The welcome is sent to the port from the setting DiscoveryPort, not to the port
                        // the hello came from; with a TcpClient from the probe that connection is
                        // reused instead.
                        await SendWelcomePacket(ipAddress, ConfigReader.GetInt("DiscoveryPort"), properties, tcpClient).ConfigureAwait(false);
                        Logger.Info(logSourceType, "ProcessHelloPacket - END: Send welcome packet");
                    }
                    catch (Exception e)
                    {
                        Logger.ErrorFormat(logSourceType, "ProcessHelloPacket - Unable to send welcome - {0}", e);
                        Logger.InfoFormat(logSourceType, "ProcessHelloPacket - Removing host {0} from known list", ipAddress);
                        // The entry is removed only on failure, so the peer's next hello triggers
                        // a retry; on success SendWelcomePacket removes it.
                        knownHostsLock.Wait();
                        knownHosts.Remove(ipAddress);
                        knownHostsLock.Release();
                    }
                });
                return;
            }

            Logger.InfoFormat(logSourceType, "ProcessHelloPacket - ip address is known");
            knownHostsLock.Wait();

            knownHosts.Remove(ipAddress);

            knownHostsLock.Release();
        }

        /// <summary>
        /// Builds the welcome, connects or reuses the probe's client, and sends. DeviceDiscovered
        /// is then raised on a separate task, and the knownHosts entry is cleared only after the
        /// handlers return.
        /// </summary>
        private async Task SendWelcomePacket(string hostname, int port, string properties, TcpClient tcpClient = null)
        {
            Logger.Info(logSourceType, "SendWelcomePacket - Construct welcome packet");
            var welcomePacket = PacketCodec.ConstructWelcome(ProtocolVersion);
            var transport = CreateTcpTransport(hostname, port, tcpClient);
            await SendMessageToTransport(transport, welcomePacket);

            // Not awaited, so SendWelcomePacket completes as soon as the welcome is sent, before
            // any handler runs.
            Task.Run(() =>
            {
                Logger.Info(logSourceType, "SendWelcomePacket - START: raise event for device discovered");
                // The IP comes from the transport's own Address with the port removed, not from
                // the hostname argument.
                DeviceDiscovered?.Invoke(transport.Address.Split(new[] { ':' })[0], transport, properties);
                Logger.Info(logSourceType, "SendWelcomePacket - END: raise event for device discovered");

                knownHostsLock.Wait();
                // Removed after the event, so hellos from this IP that arrive while handlers run
                // are treated as duplicates.
                knownHosts.Remove(hostname);
                knownHostsLock.Release();
            });
        }

        private static async Task SendMessageToTransport(IRemoteSession transport, string message)
        {
            Logger.InfoFormat(logSourceType, "SendMessageToTransport - SendDataAsync: {0}", message);
            await transport.SendAsync(Encoding.UTF8.GetBytes(message)).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves a "TCP" channel and casts it to IRemoteSession; the cast throws
        /// InvalidCastException if the factory returns another type. A supplied TcpClient takes
        /// precedence over hostname and port.
        /// </summary>
        private static IRemoteSession CreateTcpTransport(string hostname, int port, TcpClient tcpClient = null)
        {
            Logger.InfoFormat(logSourceType, "Creating TCP Transport for hostname: {0}, port: {1}", hostname, port);

            var tcpTransport = (IRemoteSession)TransportFactory.ResolveName("TCP");

            if (tcpClient != null)
            {
                tcpTransport.Connect(tcpClient);
            }
            else
            {
                tcpTransport.Connect(hostname, port, null);
            }

            return tcpTransport;
        }

        /// <summary>
        /// Initiator-side accept handler. A skipped IP is only logged. A new IP is recorded as
        /// pending, gets a welcome timeout, starts listening and is subscribed to data and
        /// disconnect. A second connection from an IP already pending is ignored.
        /// </summary>
        private void TcpNetworkListenerClientConnected(IConnectionSettings transport)
        {
            Logger.InfoFormat(logSourceType, "TcpNetworkListener_ClientConnected - Client {0} connected", transport.Address);
            var clientIp = transport.Address.Split(new[] { ':' })[0];
            if (!hostnameFilter(clientIp))
            {
                if (!pendingTransports.ContainsKey(clientIp))
                {
                    pendingTransports.TryAdd(clientIp, transport);

                    // After WelcomeTimeoutInMilliseconds, a connection still pending is disposed.
                    // A successful welcome removes the entry first, so the lookup then fails and
                    // nothing is disposed. The entry itself is not removed here.
                    Task.Delay(ConfigReader.GetInt("WelcomeTimeoutInMilliseconds")).ContinueWith(task =>
                    {
                        if (pendingTransports.TryGetValue(clientIp, out var pendingTransport))
                        {
                            Logger.InfoFormat(logSourceType, "TcpNetworkListener_ClientConnected - Welcome not received even after {0} milliseconds. Disconnecting.", ConfigReader.GetInt("WelcomeTimeoutInMilliseconds"));
                            pendingTransport.Dispose();
                        }
                    });

                    Logger.Info(logSourceType, "TcpNetworkListener_ClientConnected - START: StartListening");
                    // Uses the initiator's stored token; the returned task is not awaited.
                    transport.StartListenerAsync(cancellationToken, true);
                    Logger.Info(logSourceType, "TcpNetworkListener_ClientConnected - END: StartListening");

                    transport.StatusChanged += TcpSocketDataReceived;

                    transport.ClientDisconnected += TcpSocketClientDisconnected;
                    return;
                }

                Logger.InfoFormat(logSourceType, "TcpNetworkListener_ClientConnected - Client {0} is being processed", clientIp);
                return;
            }

            Logger.InfoFormat(logSourceType, "TcpNetworkListener_ClientConnected - Client {0} is known", clientIp);
        }

        /// <summary>
        /// Removes the pending entry by bare IP and disposes it. Nothing is done when the IP was
        /// not pending, for example after a welcome already completed.
        /// </summary>
        private void TcpSocketClientDisconnected(string address)
        {
            IConnectionSettings value;
            pendingTransports.TryRemove(address.Split(new[] { ':' })[0], out value);
            if (value != null)
            {
                Logger.InfoFormat(logSourceType, "TcpSocket_ClientDisconnected - Transport Removed: {0}", value);
                value.Dispose();
            }
        }

        /// <summary>
        /// Data from a pending connection. The exact text "INIT" is answered with a hello; any
        /// other text is parsed as a welcome.
        /// </summary>
        private void TcpSocketDataReceived(byte[] data, string address)
        {
            Logger.Info(logSourceType, "TcpSocket_DataReceived - received data from " + address);
            var clientIp = address.Split(new[] { ':' })[0];
            Logger.Info(logSourceType, "TcpSocket_DataReceived - START: Convert packet from byte to string");
            string convertedStringValue = Encoding.UTF8.GetString(data);

            Logger.DebugFormat(logSourceType, "TcpSocket_DataReceived - Got data {0}", convertedStringValue);
            Logger.Info(logSourceType, "TcpSocket_DataReceived - END: Convert packet from byte to string");

            if (string.Equals(convertedStringValue, InitCommand))
            {
                var helloPacket = PacketCodec.ConstructHello(ProtocolVersion);

                Logger.DebugFormat(logSourceType, "TcpSocket_DataReceived - hello packet to be sent = {0}", helloPacket);

                // The hello is sent only while the connection is still pending; otherwise INIT is
                // ignored.
                if (pendingTransports.TryGetValue(clientIp, out var value))
                {
                    // Not awaited, so a send failure goes unobserved.
                    var task = SendHelloForInit(helloPacket, value);
                }
            }
            else
            {
                var packetDeconstructed = DeconstructWelcomePacket(convertedStringValue, clientIp);
                if (packetDeconstructed != null)
                {
                    ProcessWelcomePacket(clientIp, packetDeconstructed);
                }
            }
        }

        /// <summary>
        /// Casts the pending connection to ITransport to send. The connection stays open, because
        /// the welcome is expected on it.
        /// </summary>
        private static async Task SendHelloForInit(string helloPacket, IConnectionSettings transport)
        {
            Logger.InfoFormat(logSourceType, "Sending hello packet = {0} for INIT request", helloPacket);
            var value = (ITransport)transport;

            await value.SendAsync(Encoding.UTF8.GetBytes(helloPacket)).ConfigureAwait(false);

            Logger.InfoFormat(logSourceType, "Dropping connection for = {0}", value);
        }

        /// <summary>
        /// On any parse failure it disposes the pending connection, removes it from
        /// pendingTransports and returns null, so the caller does nothing further.
        /// </summary>
        private Dictionary<string, string> DeconstructWelcomePacket(string packet, string ipAddress)
        {
            try
            {
                Logger.InfoFormat(logSourceType, "DeconstructWelcomePacket - Deconstructing welcome packet: {0}, ip: {1}", packet, ipAddress);

                var splitPacket = PacketCodec.ParseWelcome(packet);

                return splitPacket;
            }
            catch (IxviDex.Exceptions.MalformedPacketException e)
            {
                Logger.Error(logSourceType, "DeconstructWelcomePacket - caught malformed packet exception", e);

                pendingTransports[ipAddress].Dispose();
                pendingTransports.TryRemove(ipAddress, out var value);
                if (value != null)
                {
                    value.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Error(logSourceType, "DeconstructWelcomePacket - caught exception", e);
                pendingTransports[ipAddress].Dispose();
                pendingTransports.TryRemove(ipAddress, out var value);
                if (value != null)
                {
                    value.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// A welcome is accepted only when the IP is pending, the version equals ProtocolVersion,
        /// the command is exactly "WELCOME" and "H" is present. On success the connection is handed
        /// to DeviceDiscovered. This class's handlers are then detached and the entry removed, so
        /// neither the timeout nor a later disconnect disposes a connection that subscribers now
        /// hold.
        /// </summary>
        private void ProcessWelcomePacket(string ipAddress, Dictionary<string, string> packet)
        {
            if (pendingTransports.ContainsKey(ipAddress))
            {
                if (int.TryParse(packet["version"], out var versionValue) && versionValue == ProtocolVersion)
                {
                    if (string.Equals(packet["command"], "WELCOME"))
                    {
                        if (packet.TryGetValue("H", out var properties))
                        {
                            Logger.InfoFormat(logSourceType, "ProcessWelcomePacket - version {0}, command {1}", packet["version"], packet["command"]);
                            Logger.InfoFormat(logSourceType, "ProcessWelcomePacket - hostname is not known.  Adding to connected devices");
                            Task.Run(() =>
                            {
                                Logger.Info(logSourceType, "ProcessWelcomePacket - START: Raising DeviceDiscovered");
                                DeviceDiscovered?.Invoke(ipAddress, pendingTransports[ipAddress], properties);
                                pendingTransports[ipAddress].StatusChanged -= TcpSocketDataReceived;
                                pendingTransports[ipAddress].ClientDisconnected -= TcpSocketClientDisconnected;
                                pendingTransports.TryRemove(ipAddress, out var removed);
                                Logger.Info(logSourceType, "ProcessWelcomePacket - END: Raising DeviceDiscovered");
                            });
                            return;
                        }
                    }
                }

                // A welcome that fails validation closes the connection and removes it from
                // pending.
                pendingTransports[ipAddress].Dispose();
                if (pendingTransports.TryRemove(ipAddress, out var value) && value != null)
                {
                    value.Dispose();
                }

                Logger.Error(logSourceType, "ProcessWelcomePacket - Invalid packet received");
                return;
            }

            // For an IP that is not pending, nothing is found to remove; only the error is logged.
            pendingTransports.TryRemove(ipAddress, out var val);
            if (val != null)
            {
                val.Dispose();
            }

            Logger.ErrorFormat(logSourceType, "ProcessWelcomePacket - ipaddress is not known");
        }

        /// <summary>
        /// Each round sends a freshly built hello on every UDP transport and then sleeps.
        /// Cancellation is checked only at the top of a round, so stopping can lag by up to
        /// broadcastInterval. The sends are not awaited.
        /// </summary>
        private void SendBroadcastMessages(CancellationToken cancellationToken)
        {
            Logger.InfoFormat(logSourceType, "SendBroadcastMessages - Cancellation requested = {0}", cancellationToken.IsCancellationRequested);
            while (!cancellationToken.IsCancellationRequested)
            {
                foreach (IListeningTransport elem in udpTransports)
                {
                    Logger.Debug(logSourceType, "SendBroadcastMessages - START: ConstructHelloPacket");
                    var helloPacket = PacketCodec.ConstructHello(ProtocolVersion);
                    Logger.DebugFormat(logSourceType, "SendBroadcastMessages - hello packet = {0}", helloPacket);
                    Logger.Debug(logSourceType, "SendBroadcastMessages - END: ConstructHelloPacket");

                    Logger.Debug(logSourceType, "SendBroadcastMessages - START: SendDataAsync");
                    var sendResult = elem.SendAsync(Encoding.UTF8.GetBytes(helloPacket));
                    Logger.Debug(logSourceType, "SendBroadcastMessages - END: SendDataAsync");
                }

                Logger.DebugFormat(logSourceType, "SendBroadcastMessages - START: Sleep for {0}", broadcastInterval);
                Thread.Sleep(broadcastInterval);
                Logger.DebugFormat(logSourceType, "SendBroadcastMessages - END: Sleep for {0}", broadcastInterval);
            }
        }

        /// <summary>
        /// UDP listeners are created first, without starting them, and are used only for
        /// broadcasting. The TCP listener that receives peers' connections follows.
        /// </summary>
        private void AddTcpAndUdpListenersToAllAvailableInterfaces(CancellationToken cancellationToken)
        {
            Logger.Info(logSourceType, "AddTcpAndUdpListenersToAllAvailableInterfaces - adding udp listeners");
            AddUdpListenersToAllAvailableInterfaces(false, cancellationToken);

            Logger.Info(logSourceType, "AddTcpAndUdpListenersToAllAvailableInterfaces - adding tcp listeners");
            AddTcpListenersToAllAvailableInterfaces(cancellationToken);
        }

        private void AddUdpListenersToAllAvailableInterfaces(bool startListening, CancellationToken cancellationToken)
        {
            Logger.Info(logSourceType, "AddUdpListenersToAllAvailableInterfaces - adding udp listeners");
            if (!cancellationToken.IsCancellationRequested)
            {
                // Replaces udpTransports with the list returned for every interface; the list
                // created in StartDiscoveryInitiator is discarded.
                udpTransports = DiscoveryListeners.AddTcpAndUdpListenersToAllAvailableInterfaces(SystemInformationHelper, TransportFactory, ListenerAddress, discoveryPort, cancellationToken);
            }
            else
            {
                Logger.Info(logSourceType, "AddUdpListenersToAllAvailableInterfaces - Cancellation requested. Stopping processing");
                return;
            }
            if (startListening)
            {

                if (!cancellationToken.IsCancellationRequested)
                {
                    Logger.Info(logSourceType, "AddUdpListenersToAllAvailableInterfaces - starting listeners");

                    udpTransports.ForEach(transport =>
                    {
                        // The listen task is not awaited; the data handler is attached right after
                        // the listener starts.
                        var listenTask = transport.StartListenerAsync(cancellationToken);

                        transport.StatusChanged += TransportDataReceived;
                    });
                }
            }
        }

        /// <summary>
        /// Locates a TCP listener and subscribes TcpNetworkListenerClientConnected before starting
        /// it, so the earliest connections are already routed.
        /// </summary>
        private void AddTcpListenersToAllAvailableInterfaces(CancellationToken cancellationToken)
        {
            Logger.Info(logSourceType, "AddTcpListenersToAllAvailableInterfaces - START: processing ");

            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info(logSourceType, "AddTcpListenersToAllAvailableInterfaces - Cancellation requested. Stop processing");
                    return;
                }
                IRequestSender tcpListenerCurrentState = NetworkListenerFactory.Locate("TCP");
                tcpListenerCurrentState.StatusChanged += TcpNetworkListenerClientConnected;

                Logger.Info(logSourceType, "AddTcpListenersToAllAvailableInterfaces - START: StartTcpListenerOnRandomPort");
                tcpListenerPort = DiscoveryListeners.StartListenerOnDiscoveryPort(string.Empty, tcpListenerCurrentState, cancellationToken);
                Logger.Info(logSourceType, "AddTcpListenersToAllAvailableInterfaces - END: StartTcpListenerOnRandomPort");
            }
            catch (IxviDex.Exceptions.InvalidLocalEndPointException e)
            {
                Logger.Error(logSourceType, "AddTcpListenersToAllAvailableInterfaces - Can not bind to local endpoint", e);
                // The original exception is logged and a new one is thrown without it as the inner
                // exception, so the caller sees only the type.
                throw new IxviDex.Exceptions.InvalidLocalEndPointException();
            }
        }

        /// <summary>
        /// Each call creates a new internal source and overwrites discoveryTokenSource and
        /// discoveryToken. The sweep stops when either that source or the caller's token is
        /// cancelled.
        /// </summary>
        public void DiscoverCdmTcpServers(CancellationToken cancellationToken)
        {
            Logger.Info(logSourceType, "DiscoverCdmTcpServers - START");
            externalToken = cancellationToken;
            // The loop runs on a background task on discoveryToken; both sources are disposed
            // once it has finished.
            var internalTokenSource = discoveryTokenSource = new CancellationTokenSource();
            var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(discoveryTokenSource.Token, cancellationToken);
            {
                discoveryToken = combinedCts.Token;
                // Task.Run unwraps the async delegate, so the continuation disposes both sources
                // only after DiscoverServersAsync has finished, whether it returned or threw.
                var discoveryTask = Task.Run(() => DiscoverServersAsync()).ContinueWith(task =>
                {
                    combinedCts.Dispose();
                    internalTokenSource.Dispose();
                });
            }
        }

        /// <summary>
        /// Cancels the running sweep, waits delay milliseconds (4000 by default) for it to end, and
        /// then starts a new one linked to the stored caller token. Throws
        /// InvalidOperationException if the sweep was never started.
        /// </summary>
        private async Task RestartDiscoveryAsync(int delay = 4000)
        {
            if (discoveryTokenSource == null)
            {
                Logger.Error(logSourceType, "Cannot restart as DiscoverCdmTcpServers is not started yet.");
                throw new InvalidOperationException("Cannot restart as DiscoverCdmTcpServers is not started yet.");
            }

            discoveryTokenSource.Cancel();

            await Task.Delay(delay);

            DiscoverCdmTcpServers(externalToken);
        }

        /// <summary>
        /// In each round it starts probes for every active local endpoint, waits up to
        /// DiscoverySweepTimeoutInMilliseconds for them, then blocks for
        /// DiscoverySweepIntervalInMilliseconds. That delay does not watch the token, so a
        /// cancellation is noticed only after it ends.
        /// </summary>
        private async Task DiscoverServersAsync()
        {
            while (!discoveryToken.IsCancellationRequested)
            {
                var ipsPinged = new List<Task>();

                foreach (var adapterIpString in DiscoveryListeners.ActiveLocalEndpoints)
                {
                    Logger.Info(logSourceType, "DiscoverCdmTcpServers - processing " + adapterIpString);
                    try
                    {
                        if (discoveryToken.IsCancellationRequested)
                        {
                            Logger.Info(logSourceType, "DiscoverCdmTcpServers - Stopping manual IP discovery as cancellation requested.");
                            // Leaves only the endpoint loop; the check below then ends the outer
                            // loop.
                            break;
                        }

                        RunPingSweep(discoveryToken, adapterIpString, ipsPinged);
                    }
                    catch (IxviDex.Exceptions.InvalidLocalEndPointException e)
                    {
                        Logger.Warn(logSourceType, "DiscoverCdmTcpServers - Can not bind to local endpoint", e);
                    }
                }

                if (discoveryToken.IsCancellationRequested)
                {
                    Logger.Info(logSourceType, "DiscoverCdmTcpServers - Stopping manual IP discovery as cancellation requested.");
                    break;
                }

                // Neither DiscoverAndUpdateAsync nor ManualDiscoveryAsync awaits anything, so each
                // probe runs to completion inside its Task.Run task, and this wait covers the
                // probes themselves.
                TaskHelper.WaitAll(ipsPinged, ConfigReader.GetInt("DiscoverySweepTimeoutInMilliseconds"), discoveryToken);
                Task.Delay(ConfigReader.GetInt("DiscoverySweepIntervalInMilliseconds")).Wait();
            }
        }

        public void RunPingSweep(CancellationToken cancellationToken, string adapterIp, List<Task> tasks)
        {
            Logger.InfoFormat(logSourceType, "Running ping sweep for base IP: {0}", adapterIp);
            // LastIndexOf returns -1 when there is no dot, and Substring(0, 0) then gives an empty
            // base, so the targets become "1" to "254".
            var baseIp = adapterIp.Substring(0, adapterIp.LastIndexOf(".") + 1);
            // The setting DiscoverySweepAddresses keeps the sweep on the listed addresses (this
            // machine's in runs and tests); without it the sweep covers x.x.x.1-254.
            var sweepAddresses = ConfigReader.GetList("DiscoverySweepAddresses");
            var targets = sweepAddresses.Count > 0 ? sweepAddresses : Enumerable.Range(MinHostOctet, MaxHostOctet).Select(i => baseIp + i).ToList();
            foreach (var ipAddress in targets)
            {

                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info(logSourceType, "DiscoverCdmTcpServers - Stopping manual IP discovery as cancellation requested.");
                    return;
                }

                // This machine's own address is skipped only for the generated range; addresses
                // from the setting are all probed.
                if (sweepAddresses.Count == 0 && string.Equals(ipAddress, adapterIp))
                {
                    Logger.DebugFormat(logSourceType, "DiscoverCdmTcpServers - Skipping own IP: {0}", ipAddress);
                }
                else
                {
                    tasks.Add(Task.Run(() =>
                    {
                        var discoveryTask = DiscoverAndUpdateAsync(cancellationToken, ipAddress);
                    }));
                }
            }
        }

        /// <summary>
        /// Checks the token once before the probe; the probe is not cancelled once it has started.
        /// </summary>
        private async Task DiscoverAndUpdateAsync(CancellationToken cancellationToken, string ipAddress)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                Logger.Info(logSourceType, "DiscoverAndUpdateAsync - Stopping manual IP discovery as cancellation requested.");
                return;
            }

            ManualDiscoveryAsync(ipAddress, ConfigReader.GetInt("DiscoveryPort"));
        }

        /// <summary>
        /// Skips filtered IPs, connects within DiscoveryConnectTimeoutInMilliseconds and sends INIT
        /// framed by BuildPacket. It then reads a 4-byte length (BitConverter, machine byte order),
        /// which must be above 0 and below MaximumPacketSizeInBytes, and then a one-byte prefix
        /// plus the payload. Only prefixes 0 and 2 are decoded as UTF-8.
        /// </summary>
        public async void ManualDiscoveryAsync(string ipAddress, int port)
        {
            if (hostnameFilter(ipAddress))
            {
                Logger.InfoFormat(logSourceType, "Skipping ping attempt to IP:Port - <{0}:{1}>", ipAddress, port);
                return;
            }

            string response = null;

            var tcpClient = new TcpClient();
            NetworkStream netStream = null;
            try
            {
                // Wait returns false on timeout without stopping the connect. A refused connection
                // makes Wait throw AggregateException, which the general catch below handles.
                if (tcpClient.ConnectAsync(ipAddress, port).Wait(ConfigReader.GetInt("DiscoveryConnectTimeoutInMilliseconds")))
                {
                    netStream = tcpClient.GetStream();
                    var packet = ITransport.BuildPacket(Encoding.UTF8.GetBytes(InitCommand), ITransport.PacketEncoding.Utf8);
                    Logger.InfoFormat(logSourceType, "Manual discovery - Starting to write INIT to : {0}", ipAddress);
                    netStream.Write(packet, 0, packet.Length);
                    netStream.Flush();
                    Logger.InfoFormat(logSourceType, "Manual discovery - Write INIT complete : {0}", ipAddress);

                    // ReadFully returns a 4-byte buffer even if the stream ends early; a peer that
                    // closes at once yields zeros, so the length reads 0 and the reply is
                    // rejected.
                    var messageLength = BitConverter.ToInt32(ReadFully(netStream, 4), 0);

                    if (messageLength <= 0)
                    {
                        Logger.Error(logSourceType, "Manual discovery - length is less than or equal to 0. Dropping connection");
                    }
                    else if (messageLength >= ConfigReader.GetInt("MaximumPacketSizeInBytes"))
                    {

                        Logger.Error(logSourceType, "Manual discovery - packet too large. Dropping connection");
                    }
                    else
                    {
                        // Adds one byte for the prefix: a length of 10 reads 11 bytes, where byte
                        // 0 is the prefix and bytes 1 to 10 are the payload.
                        messageLength += 1;
                        var readFully = ReadFully(netStream, messageLength);

                        var utf8EncodingRemovePreamble = new byte[readFully.Length - 1];

                        Logger.Debug(logSourceType, "Manual discovery - packet read. Extracting payload");
                        Buffer.BlockCopy(readFully, 1, utf8EncodingRemovePreamble, 0, readFully.Length - 1);

                        if (readFully[0] == 0 || readFully[0] == 2)
                        {
                            response = Encoding.UTF8.GetString(utf8EncodingRemovePreamble);
                            Logger.InfoFormat(logSourceType, "Manual discovery - Successfully received response: {0}, for IP: {1}", response, ipAddress);
                        }
                        else
                        {
                            Logger.WarnFormat(logSourceType, "Manual discovery - Invalid packet received for IP: {0}", ipAddress);
                        }
                    }
                }
                else
                {
                    Logger.DebugFormat(logSourceType, "Manual discovery - failed for: {0}", ipAddress);
                }
            }
            catch (System.IO.IOException e)
            {
                Logger.Warn(logSourceType, "Manual discovery - caught IOException. Dropping connection", e);
            }
            catch (ObjectDisposedException e)
            {
                Logger.Info(logSourceType, "Manual discovery - caught ObjectDisposedException. Dropping connection", e);
            }
            catch (Exception e)
            {
                Logger.ErrorFormat(logSourceType, "Manual discovery - Error reading data", e.Message);
            }
            finally
            {
                // With a response, the TcpClient is passed on for reuse by the welcome and is not
                // closed here. Without one, the stream and client are closed, and a failure while
                // closing is only logged.
                if (response != null)
                {
                    Logger.InfoFormat(logSourceType, "Manual discovery - Processing value of response: {0}, for IP: {1}", response, ipAddress);
                    TcpTransportDataReceived(ipAddress, response, tcpClient);
                    Logger.InfoFormat(logSourceType, "Manual discovery - Processed value of response: {0}, for IP: {1}", response, ipAddress);
                }
                else
                {
                    try
                    {
                        try
                        {
                            if (netStream != null)
                            {
                                netStream.Close();
                                netStream.Dispose();
                            }
                        }
                        finally
                        {
                            // In its own finally, so the client is closed even if closing the
                            // stream throws.
                            tcpClient.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Info(logSourceType, "Manual discovery - Excpetion while closing tcpClient/netstream: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Loops until length bytes are read or Read returns 0. The buffer always has the requested
        /// length, so a short read leaves trailing zero bytes that the caller cannot tell from
        /// data.
        /// </summary>
        private byte[] ReadFully(NetworkStream stream, int length)
        {
            var readFully = new byte[length];

            Logger.DebugFormat(logSourceType, "Manual discovery - payload size = {0}", length);

            var totalBytesRead = 0;
            while (totalBytesRead < length)
            {
                var bytesCurrentlyRead = stream.Read(readFully, totalBytesRead, length - totalBytesRead);
                if (bytesCurrentlyRead <= 0)
                {
                    // there's no point looping if we're not going to get data.
                    break;
                }

                totalBytesRead += bytesCurrentlyRead;

                Logger.DebugFormat(logSourceType, "ListenForData - read = {0}, totalBytesRead = {1}", bytesCurrentlyRead, totalBytesRead);
            }

            return readFully;
        }

        /// <summary>
        /// Runs once, guarded by disposed. With disposing true only the semaphore is disposed;
        /// listeners, pending connections and token sources are not touched here.
        /// </summary>
        protected void ReleaseResources(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    knownHostsLock.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Default factories held in static fields and shared by all instances; the protected
        /// static properties above replace them.
        /// </summary>
        private static IRouteResolver transportFactory = new UdpTcpTlsChannelFactory();
        private static IRecordSource systemInformationHelper = new DeviceInfoProvider();
        private static IProviderLocator networkListenerFactory = new TcpTlsTransportFactory();
        /// <summary>
        /// Read once at type initialisation. Hellos and welcomes must carry exactly this version,
        /// or they are rejected.
        /// </summary>
        private static readonly int ProtocolVersion = ConfigReader.GetInt("ProtocolVersion");
        /// <summary>
        /// Address given to the UDP listener setup, read from the DiscoveryBroadcastAddress
        /// application setting.
        /// </summary>
        private static readonly string ListenerAddress = ConfigReader.GetValue(SettingScope.Application, "DiscoveryBroadcastAddress", true);
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(null);
        private static readonly Type logSourceType = typeof(DeviceDiscovery);
    }
}
