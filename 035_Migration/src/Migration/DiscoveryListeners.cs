using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxviDex.Exceptions;
using CalvaDex.Packets;
namespace Migration
{
    internal static class DiscoveryListeners
    {
        private static readonly Logger2 Log = LogManager.LogManager.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = Holder0522.Invoke(TypeHandleProvider1.GetTypeHandle());
        private static readonly List<string> activeLocalEndpoints = WorkerPool.Invoke();
        public static List<string> ActiveLocalEndpoints
        {
            get
            {
                return activeLocalEndpoints;
            }
        }
        /// <summary>
        /// Loops until a listen call returns without PortInUseException or the token is cancelled.
        /// The port is read once before the loop and never changed, so a busy port is retried as
        /// the same number, with no delay between attempts.
        /// </summary>
        public static int StartListenerOnDiscoveryPort(string address, IRequestSender transport, CancellationToken token)
        {
            bool listening;
            int port;
            listening = false;
            port = SingletonHolder70.Invoke();
            // If the token is already cancelled on entry, no listen is attempted and the unused
            // port is still returned.
            while (!listening && !(token.IsCancellationRequested))
            {
                try
                {
                    Log.Debug(logSourceType, (object)LogMessageFormatter.Invoke("StartListenerOnDiscoveryPort - Attempting to listen on <#", (object)(port), "#>"));
                    Log.Debug(logSourceType, (object)"StartListenerOnDiscoveryPort - START: StartListening");
                    // The returned task is not awaited; only exceptions thrown synchronously by
                    // SendAsync are caught here, so a later failure of the task does not reset
                    // listening.
                    Task listenTask = transport.SendAsync(port, token, address);
                    Log.Debug(logSourceType, (object)"StartListenerOnDiscoveryPort - END: StartListening");
                    listening = true;
                }
                catch (PortInUseException ex)
                {
                    Log.Error(logSourceType, (object)"StartListenerOnDiscoveryPort - Port is in use", (Exception)(ex));
                }
            }
            return port;
        }
        /// <summary>
        /// Opens one transport per local endpoint and returns those that initialized. Endpoints
        /// rejected with InvalidLocalEndPointException are logged and skipped; any other exception
        /// propagates and abandons the remaining endpoints.
        /// </summary>
        public static List<ITransport2> AddTcpAndUdpListenersToAllAvailableInterfaces(IRecordSource systemInformationHelper, IRouteResolver resolver, string nodeName, int port, CancellationToken token)
        {
            List<string> localEndpoints;
            List<ITransport2> transports;
            Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - START: GetAllIPAddresses");
            localEndpoints = systemInformationHelper.GetNames();
            Log.Info(logSourceType, (object)Holder12.Invoke("AddTcpAndUdpListenersToAllAvailableInterfaces - Got local endpoints ", InstanceHolder382.Invoke(", ", localEndpoints)));
            Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - END: GetAllIPAddresses");
            transports = UplinkMonitor.Invoke();
            foreach (string endpoint in localEndpoints)
            {
                // Cancellation is checked only between endpoints, so an endpoint already being
                // initialized finishes first.
                if (token.IsCancellationRequested)
                {
                    Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - Cancellation requested. Processing stopped");
                    break;
                }
                Log.Debug(logSourceType, (object)Holder12.Invoke("AddTcpAndUdpListenersToAllAvailableInterfaces - START: processing ", endpoint));
                try
                {
                    ITransport2 transport;
                    transport = CastHelperTwelve.Cast(resolver.ResolveName("UDP"));
                    Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - START: InitializeTransport");
                    transport.InitializeTransport(nodeName, port, endpoint, token);
                    // The endpoint is recorded only after InitializeTransport succeeds, so
                    // rejected endpoints never reach the recorded list.
                    SharedHolder53.Call(InstanceHolder093.Invoke(), endpoint);
                    Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - END: InitializeTransport");
                    ClockSync2.Call(transports, transport);
                }
                catch (InvalidLocalEndPointException)
                {
                    Log.Info(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - Invalid local endpoint");
                }
            }
            // An empty result is an error only when not cancelled; a cancelled run returns the
            // empty or partial list instead of throwing.
            if (InstanceHolder110.Call(transports) <= 0)
            {
                if (!token.IsCancellationRequested)
                {
                    Log.Error(logSourceType, (object)"AddUdpListenersToAllAvailableInterfaces - throwing no listenable interface exception");
                    throw InstanceHolder083.Invoke();
                }
            }
            return transports;
        }
        /// <summary>
        /// Nothing here is awaited, so this completes synchronously. Unlike the listener above it
        /// takes no cancellation check in the loop, so a port that stays in use retries forever.
        /// </summary>
        public static async Task<int> BindListenerAsync(string address, string interfaceName, IChannel transport, CancellationToken token)
        {
            bool bound = false;
            int port = SingletonHolder70.Invoke();
            while (!bound)
            {
                try
                {
                    Log.DebugFormat(logSourceType, " - attempting to bind to {0}", (object)(port));
                    // ConfigureAwait without await has no effect; only synchronous
                    // PortInUseException reaches the catch.
                    transport.SendAsync(port, address, interfaceName, token, "").ConfigureAwait(false);
                    Log.InfoFormat(logSourceType, " - bind to {0} success", (object)(port));
                    bound = true;
                }
                catch (PortInUseException ex)
                {
                    Log.Error(logSourceType, (object)" - caught PortInUseException", (Exception)(ex));
                }
            }
            return port;
        }
    }
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class SystemInformationFetcher
    {
        /// <summary>
        /// Throws on a null helper. The label and the two values read in one call are copied into a
        /// new packet in that order.
        /// </summary>
        public static FetchSystemInfo.SystemInformationPacket FetchSystemInformation(IRecordSource systemInformationHelper)
        {
            string label;
            string first;
            string second;
            if (systemInformationHelper == null) throw ArgumentErrors.Invoke("systemInformationHelper");
            label = systemInformationHelper.GetLabel();
            systemInformationHelper.ReadPair(out first, out second);
            FetchSystemInfo.SystemInformationPacket packet = InstanceHolder037.Invoke();
            Holder0292.Call(packet, label);
            ProtectedInstanceHolder92.Call(packet, first);
            PacketValueSetter.Call(packet, second);
            return packet;
        }
    }
}
