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
        private static readonly ILogger Log = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(DiscoveryListeners);
        private static readonly List<string> activeLocalEndpoints = new List<string>();
        public static List<string> ActiveLocalEndpoints
        {
            get
            {
                return activeLocalEndpoints;
            }
        }
        /// <summary>
        /// Loops until a listen call returns without PortInUseException or the token is cancelled.
        /// After each PortInUseException it waits the retry delay (or until cancelled) before the
        /// same port is tried again.
        /// </summary>
        public static int StartListenerOnDiscoveryPort(string address, IRequestSender transport, CancellationToken token)
        {
            bool listening;
            int port;
            listening = false;
            port = ConfigReader.GetInt("DiscoveryPort");
            // If the token is already cancelled on entry, no listen is attempted and the unused
            // port is still returned.
            while (!listening && !(token.IsCancellationRequested))
            {
                try
                {
                    Log.Debug(logSourceType, (object)string.Concat("StartListenerOnDiscoveryPort - Attempting to listen on <#", (object)(port), "#>"));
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
                    token.WaitHandle.WaitOne(ConfigReader.GetInt("RetryDelayBaseInSeconds") * 1000);
                }
            }
            return port;
        }
        /// <summary>
        /// Opens one transport per local endpoint and returns those that initialized. Endpoints
        /// rejected with InvalidLocalEndPointException are logged and skipped; any other exception
        /// propagates and abandons the remaining endpoints.
        /// </summary>
        public static List<IListeningTransport> AddTcpAndUdpListenersToAllAvailableInterfaces(IRecordSource systemInformationHelper, IRouteResolver resolver, string nodeName, int port, CancellationToken token)
        {
            List<string> localEndpoints;
            List<IListeningTransport> transports;
            Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - START: GetAllIPAddresses");
            localEndpoints = systemInformationHelper.GetNames();
            Log.Info(logSourceType, (object)string.Concat("AddTcpAndUdpListenersToAllAvailableInterfaces - Got local endpoints ", string.Join(", ", localEndpoints)));
            Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - END: GetAllIPAddresses");
            transports = new List<IListeningTransport>();
            foreach (string endpoint in localEndpoints)
            {
                // Cancellation is checked only between endpoints, so an endpoint already being
                // initialized finishes first.
                if (token.IsCancellationRequested)
                {
                    Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - Cancellation requested. Processing stopped");
                    break;
                }
                Log.Debug(logSourceType, (object)string.Concat("AddTcpAndUdpListenersToAllAvailableInterfaces - START: processing ", endpoint));
                try
                {
                    IListeningTransport transport;
                    transport = (IListeningTransport)resolver.ResolveName("UDP");
                    Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - START: InitializeTransport");
                    transport.Connect(nodeName, port, endpoint, token);
                    // The endpoint is recorded only after InitializeTransport succeeds, so
                    // rejected endpoints never reach the recorded list.
                    lock (ActiveLocalEndpoints)
                    {
                        // The list lives as long as the process: a restarted discovery must not
                        // sweep the same network once more per start.
                        if (!ActiveLocalEndpoints.Contains(endpoint))
                            ActiveLocalEndpoints.Add(endpoint);
                    }
                    Log.Debug(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - END: InitializeTransport");
                    transports.Add(transport);
                }
                catch (InvalidLocalEndPointException)
                {
                    Log.Info(logSourceType, (object)"AddTcpAndUdpListenersToAllAvailableInterfaces - Invalid local endpoint");
                }
            }
            // An empty result is an error only when not cancelled; a cancelled run returns the
            // empty or partial list instead of throwing.
            if (transports.Count <= 0)
            {
                if (!token.IsCancellationRequested)
                {
                    Log.Error(logSourceType, (object)"AddUdpListenersToAllAvailableInterfaces - throwing no listenable interface exception");
                    throw new NoListenableInterfaceException();
                }
            }
            return transports;
        }
        /// <summary>
        /// Nothing here is awaited, so this completes synchronously. Like the listener above it
        /// checks cancellation in the loop and waits the retry delay after each PortInUseException.
        /// </summary>
        public static async Task<int> BindListenerAsync(string address, string interfaceName, IChannel transport, CancellationToken token)
        {
            bool bound = false;
            int port = ConfigReader.GetInt("ControlChannelPort");
            while (!bound && !(token.IsCancellationRequested))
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
                    token.WaitHandle.WaitOne(ConfigReader.GetInt("RetryDelayBaseInSeconds") * 1000);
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
        public static CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket FetchSystemInformation(IRecordSource systemInformationHelper)
        {
            string label;
            string first;
            string second;
            if (systemInformationHelper == null) throw new ArgumentNullException("systemInformationHelper");
            label = systemInformationHelper.GetLabel();
            systemInformationHelper.ReadPair(out first, out second);
            CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket packet = new CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket();
            packet.Hostname = label;
            packet.Manufacturer = first;
            packet.Model = second;
            return packet;
        }
    }
}
