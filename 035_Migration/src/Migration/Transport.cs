// Transport abstractions that the discovery, TLS and control-channel pieces use and no file declares.
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>A message arrived on a transport (payload, address of the transport).</summary>
    public delegate void DataHandler(byte[] data, string address);

    /// <summary>Discovery found a device (its address, the open connection, its host name).</summary>
    public delegate void ConnectionHandler(string address, IConnectionSettings connection, string hostname);

    /// <summary>A control-channel packet of a registered module arrived.</summary>
    public delegate void MigrationCallback(PacketBase packet);

    /// <summary>A connected message transport that reads messages in the background.</summary>
    public interface IConnectionSettings : IMessageChannel
    {
        event ClientDisconnectedHandler ClientDisconnected;

        Task StartListenerAsync(CancellationToken cancellationToken, bool raiseDisconnected);
    }

    /// <summary>A plain TCP transport that can be opened to a host or over an accepted client.</summary>
    public interface IRemoteSession : IConnectionSettings
    {
        void Connect(TcpClient tcpClient);

        void Connect(string hostname, int port, string certFile);
    }

    /// <summary>The TLS listener of the control channel.</summary>
    public interface IChannel
    {
        List<string> Names { get; set; }

        event TcpSocketHandler StatusChanged;

        Task SendAsync(int port, string pfxFileLocation, string pfxPassword, CancellationToken cancellationToken, string forIpAddress = "");

        void Flush(CancellationToken cancellationToken);

        void Reset();

        string GetLabel();
    }

    /// <summary>This machine's addresses, host name and make.</summary>
    public interface IRecordSource
    {
        List<string> GetNames();

        string GetLabel();

        void ReadPair(out string manufacturer, out string model);
    }

    /// <summary>
    /// Message framing over a TCP (or TLS) stream: a 4-byte length, one encoding byte, the payload.
    /// </summary>
    public abstract class ITransport : IConnectionSettings, IMessageChannel, IDisposable
    {
        public enum PacketEncoding : byte
        {
            Utf8 = 0,
        }

        protected TcpClient _tcpClient;
        protected Stream _sslStream;
        protected bool _acceptAllRemember;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private Stream listenedStream;
        private Task listenerTask;

        public abstract string Address { get; }

        public abstract string Name { get; }

        public bool AcceptAllOnceEnabled { get; set; }

        private DataHandler statusChanged;
        private readonly Queue<Tuple<byte[], string>> undelivered = new Queue<Tuple<byte[], string>>();

        /// <summary>
        /// A message that arrives while no handler is attached (the owner attaches its handler
        /// after starting the listener, or hands the transport on) is kept for the next handler.
        /// </summary>
        public event DataHandler StatusChanged
        {
            add
            {
                List<Tuple<byte[], string>> pending;
                lock (undelivered)
                {
                    statusChanged += value;
                    pending = new List<Tuple<byte[], string>>(undelivered);
                    undelivered.Clear();
                }

                foreach (var message in pending)
                {
                    value(message.Item1, message.Item2);
                }
            }

            remove
            {
                lock (undelivered)
                {
                    statusChanged -= value;
                }
            }
        }

        private void Deliver(byte[] payload, string address)
        {
            DataHandler handler;
            lock (undelivered)
            {
                handler = statusChanged;
                if (handler == null)
                {
                    undelivered.Enqueue(Tuple.Create(payload, address));
                    return;
                }
            }

            handler(payload, address);
        }

        public event ClientDisconnectedHandler ClientDisconnected;

        public abstract void Connect(string hostname, int port, string certFile);

        public static byte[] BuildPacket(byte[] data, PacketEncoding encoding)
        {
            var packet = new byte[data.Length + 5];
            Buffer.BlockCopy(BitConverter.GetBytes(data.Length), 0, packet, 0, 4);
            packet[4] = (byte)encoding;
            Buffer.BlockCopy(data, 0, packet, 5, data.Length);
            return packet;
        }

        private Stream CurrentStream
        {
            get { return _sslStream ?? _tcpClient.GetStream(); }
        }

        public async Task<bool> SendAsync(byte[] data)
        {
            var packet = BuildPacket(data, PacketEncoding.Utf8);
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var stream = CurrentStream;
                await stream.WriteAsync(packet, 0, packet.Length).ConfigureAwait(false);
                await stream.FlushAsync().ConfigureAwait(false);
                return true;
            }
            finally
            {
                sendLock.Release();
            }
        }

        public Task StartListenerAsync(CancellationToken cancellationToken, bool raiseDisconnected)
        {
            var stream = CurrentStream;
            var address = Address;
            lock (undelivered)
            {
                // One read loop per connection: a second start (the pairing session after discovery) reuses
                // the running loop; two loops would split the frames of one stream between them.
                if (ReferenceEquals(stream, listenedStream))
                {
                    return listenerTask;
                }

                listenedStream = stream;
                return listenerTask = Task.Run(async () =>
                {
                    try
                    {
                        while (!cancellationToken.IsCancellationRequested)
                        {
                            var header = await ReadAsync(stream, 4).ConfigureAwait(false);
                            var length = BitConverter.ToInt32(header, 0);
                            if (length <= 0 || length >= ConfigReader.GetInt("MaximumPacketSizeInBytes"))
                            {
                                break;
                            }

                            var body = await ReadAsync(stream, length + 1).ConfigureAwait(false);
                            var payload = new byte[length];
                            Buffer.BlockCopy(body, 1, payload, 0, length);
                            Deliver(payload, address);
                        }
                    }
                    catch (Exception)
                    {
                        // The connection ended (closed by either side or broken).
                    }

                    lock (undelivered)
                    {
                        if (ReferenceEquals(stream, listenedStream))
                        {
                            listenedStream = null;
                        }
                    }

                    // Only the loop of the current connection reports it lost; a reconnect replaces the stream.
                    if (raiseDisconnected && ReferenceEquals(stream, CurrentStreamOrNull()) && !cancellationToken.IsCancellationRequested)
                    {
                        _acceptAllRemember = false;
                        ClientDisconnected?.Invoke(address);
                    }
                });
            }
        }

        private Stream CurrentStreamOrNull()
        {
            try
            {
                return _tcpClient == null ? null : CurrentStream;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<byte[]> ReadAsync(Stream stream, int length)
        {
            var buffer = new byte[length];
            var total = 0;
            while (total < length)
            {
                var read = await stream.ReadAsync(buffer, total, length - total).ConfigureAwait(false);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }

                total += read;
            }

            return buffer;
        }

        public void Close()
        {
            try
            {
                _sslStream?.Dispose();
                _tcpClient?.Close();
            }
            catch (Exception)
            {
                // Already closed.
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>Plain TCP message transport (discovery's welcome/hello exchange).</summary>
    public sealed class TcpChannel : ITransport, IRemoteSession
    {
        private string remoteAddress = string.Empty;
        private string localAddress = string.Empty;

        public override string Address
        {
            get { return remoteAddress; }
        }

        public override string Name
        {
            get { return localAddress; }
        }

        public void InitializeTransport(TcpClient tcpClient)
        {
            Connect(tcpClient);
        }

        public void Connect(TcpClient tcpClient)
        {
            _tcpClient = tcpClient;
            remoteAddress = tcpClient.Client.RemoteEndPoint.ToString();
            localAddress = tcpClient.Client.LocalEndPoint.ToString();
        }

        public override void Connect(string hostname, int port, string certFile)
        {
            Connect(new TcpClient(hostname, port));
        }
    }

    /// <summary>Creates the message transports by kind ("UDP", "TCP", "TLS").</summary>
    public sealed class UdpTcpTlsChannelFactory : IRouteResolver
    {
        public IMessageChannel ResolveName(string name)
        {
            switch (name)
            {
                case "UDP":
                    return new UdpDataListener();
                case "TCP":
                    return new TcpChannel();
                case "TLS":
                    return new TlsTransport();
                default:
                    throw new ArgumentException("Unknown transport " + name, "name");
            }
        }
    }

    /// <summary>Creates the listeners by kind ("TCP", "TLS").</summary>
    public sealed class TcpTlsTransportFactory : IProviderLocator
    {
        public IRequestSender Locate(string address)
        {
            switch (address)
            {
                case "TCP":
                    return new TcpSocketServer();
                case "TLS":
                    return new TlsSocketServer();
                default:
                    throw new ArgumentException("Unknown listener " + address, "address");
            }
        }
    }

    public static class TaskHelper
    {
        public static void WaitAll(List<Task> tasks, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            try
            {
                Task.WaitAll(tasks.ToArray(), millisecondsTimeout, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Discovery was stopped.
            }
        }
    }

    /// <summary>Random delays for resends and reconnects.</summary>
    public static class RandomSampler
    {
        private static readonly Random Random = new Random();

        public static int NextInt(int minValue, int maxValue)
        {
            lock (Random)
            {
                return Random.Next(minValue, maxValue);
            }
        }

        /// <summary>Pairing back-off in seconds after failed attempts: doubles per attempt up to the maximum.</summary>
        public static long SampleBackoff(int attempt, long maximum)
        {
            return Math.Min(1L << Math.Min(attempt, 30), maximum);
        }

        /// <summary>Back-off in seconds: grows with the attempt count from the base delay, capped at 32 times it.</summary>
        public static long SampleLevel(int attempt, long baseDelay)
        {
            return baseDelay * (1L << Math.Min(attempt, 5));
        }
    }

    /// <summary>Ids of the devices this PC has paired with.</summary>
    public static class PairedDeviceStore
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, DateTime> Devices = new System.Collections.Concurrent.ConcurrentDictionary<string, DateTime>();

        public static void Invoke(string deviceId)
        {
            if (deviceId != null)
            {
                Devices[deviceId] = DateTime.Now;
            }
        }

        public static bool Contains(string deviceId)
        {
            return deviceId != null && Devices.ContainsKey(deviceId);
        }
    }

    /// <summary>Whether the control channel is waiting for the peer to reconnect.</summary>
    internal static class ReconnectHolder
    {
        internal static bool Reconnecting;

        internal static void Invoke(bool reconnecting)
        {
            Reconnecting = reconnecting;
        }
    }

    /// <summary>Whether the control channel has been created in this process.</summary>
    internal static class PortProbe
    {
        internal static bool Created;

        internal static void Invoke(bool created)
        {
            Created = created;
        }
    }

    /// <summary>Never-assigned texts standing for lost literals (network type and speed when unknown).</summary>
    internal static class SessionHolder
    {
        internal static string Current;
    }
}

namespace Migration
{
    using System;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using CdmMessaging;

    /// <summary>Addresses of one IP family of the connected interface.</summary>
    public sealed class IpDetail
    {
        public string Address { get; set; }

        public string SubnetMask { get; set; }

        public int PrefixLength { get; set; }

        public string Gateway { get; set; }
    }

    /// <summary>The connected network interface's IPv4 and IPv6 details.</summary>
    public sealed partial class NetworkRequest
    {
        public IpDetail Ipv4 { get; set; } = new IpDetail();

        public IpDetail Ipv6 { get; set; } = new IpDetail();
    }

    public static class NetworkRequestBuilder
    {
        /// <summary>Reads the first operational non-loopback interface of this machine.</summary>
        public static NetworkRequest Build()
        {
            var request = new NetworkRequest();
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                var properties = adapter.GetIPProperties();
                foreach (var unicast in properties.UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && string.IsNullOrEmpty(request.Ipv4.Address))
                    {
                        request.Ipv4.Address = unicast.Address.ToString();
                        request.Ipv4.SubnetMask = unicast.IPv4Mask?.ToString();
                    }
                    else if (unicast.Address.AddressFamily == AddressFamily.InterNetworkV6 && string.IsNullOrEmpty(request.Ipv6.Address))
                    {
                        request.Ipv6.Address = unicast.Address.ToString();
                        try
                        {
                            request.Ipv6.PrefixLength = unicast.PrefixLength;
                        }
                        catch (NotImplementedException)
                        {
                            // Mono does not give the prefix length.
                        }
                    }
                }

                var gateway = properties.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetworkV6);
                request.Ipv6.Gateway = gateway?.Address.ToString();
                if (!string.IsNullOrEmpty(request.Ipv4.Address))
                {
                    break;
                }
            }

            return request;
        }
    }

    /// <summary>Hands a CDM status message to whoever listens in this process.</summary>
    public static class MessageEvents
    {
        public static event Action<MessageBase> Raised;

        public static void RaiseEvent(this MessageBase message)
        {
            Raised?.Invoke(message);
        }
    }
}
