/*
 * Connects to both the OS recovery and the Instant Restore services through a single duplex
 * InstanceContext that wraps a ServiceOSWcfCallback, so notifications from either service reach
 * the handler given to the constructor. Start builds both proxies against one address, then
 * registers the current process name and the given version with each. Stop unregisters from both
 * and closes the shared context, so it needs a successful Start first. The address comes from the
 * ServiceOSAddress appSetting, or the named-pipe default, and its scheme decides which binding
 * GetBinding builds.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.ServiceOS
{
    class ServiceOSWcfClient
    {
        /// <summary>
        /// Shared duplex context for both proxies; it is assigned only in Start and used by Stop
        /// and the Start failure path.
        /// </summary>
        InstanceContext client = null;
        readonly ServiceOSWcfCallback serviceOSWcfCallback = null;

        public IOSRecoveryWcfService OSRecoverySvc { get; set; }
        public IInstantRestoreWcfService InstantRestoreSvc { get; set; }

        private const string SERVICE_URL = "net.pipe://localhost/Torritix/ServiceOS/";

        // The appSettings key ServiceOSAddress replaces the named-pipe address, e.g. with
        // net.tcp://127.0.0.1:<port>/Torritix/ServiceOS/ where named pipes are not available.
        private static string ServiceUrl => ConfigurationManager.AppSettings["ServiceOSAddress"] ?? SERVICE_URL;

        public ServiceOSWcfClient(ServiceOSWcfCallback.ServiceOSNotifyResultHandler callback)
        {
            this.serviceOSWcfCallback = new ServiceOSWcfCallback();
            this.serviceOSWcfCallback.RegisterCallbackHandler(callback);
        }

        public void Start(string version)
        {
            Process process = Process.GetCurrentProcess();

            try
            {
                Binding binding = GetBinding();

                client = new InstanceContext(this.serviceOSWcfCallback);

                // Each proxy gets its own binding object but shares the one context, so callbacks
                // from either service land in serviceOSWcfCallback.
                this.OSRecoverySvc = new OSRecoveryWcfServiceClient(client, GetBinding(), new EndpointAddress(ServiceUrl));
                this.InstantRestoreSvc = new InstantRestoreWcfServiceClient(client, GetBinding(), new EndpointAddress(ServiceUrl));

                // Registers with OS recovery first, then Instant Restore; if the second call
                // fails, the catch below tears down the connection the first one used.
                RegisterClientToServices(process.ProcessName, version);
            }
            catch(Exception)
            {
                // Aborting rather than closing drops the channels at once, then the original
                // exception is rethrown to the caller.
                client.Abort();
                throw;
            }
        }

        public void Stop()
        {
            // Unregistering must come before Close, because the unregister calls travel over the
            // channels that closing the context shuts down.
            UnregisterClientFromServices();
            client.Close();
        }

        private void RegisterClientToServices(string name, string version)
        {
            this.OSRecoverySvc.RegisterOSRecoveryClient(name, version);
            this.InstantRestoreSvc.RegisterInstantRestoreClient(name, version);
        }

        private void UnregisterClientFromServices()
        {
            this.OSRecoverySvc.UnregisterOSRecoveryClient();
            this.InstantRestoreSvc.UnregisterInstantRestoreClient();
        }

        private Binding GetBinding()
        {
            // Only an address starting with "net.tcp:" gets the TCP binding; any other address,
            // including the net.pipe default, gets a named-pipe binding.
            if (ServiceUrl.StartsWith(Uri.UriSchemeNetTcp + ":"))
                return GetTcpBinding();
            NetNamedPipeBinding binding = new NetNamedPipeBinding();

            binding.TransferMode = TransferMode.Buffered;
            binding.MaxReceivedMessageSize = int.MaxValue;
            // 100 * 65535 gives 6,553,500 for depth, bytes per read and name table size; message
            // and string sizes are capped at int.MaxValue.
            binding.ReaderQuotas.MaxDepth = 100 * 65535;
            binding.ReaderQuotas.MaxBytesPerRead = 100 * 65535;
            binding.ReaderQuotas.MaxNameTableCharCount = 100 * 65535;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            // TimeSpan.MaxValue for the receive, open and send timeouts means calls and idle
            // sessions effectively never time out.
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.OpenTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.MaxValue;

            return binding;
        }

        /// <summary>
        /// The same buffers and (near-)endless timeouts as the named-pipe binding, over TCP without
        /// transport security, with text-encoded messages (Mono cannot read faults in binary ones).
        /// </summary>
        private static CustomBinding GetTcpBinding()
        {
            TextMessageEncodingBindingElement encoding = new TextMessageEncodingBindingElement();
            encoding.ReaderQuotas.MaxDepth = 100 * 65535;
            encoding.ReaderQuotas.MaxBytesPerRead = 100 * 65535;
            encoding.ReaderQuotas.MaxNameTableCharCount = 100 * 65535;
            encoding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            TcpTransportBindingElement transport = new TcpTransportBindingElement();
            transport.TransferMode = TransferMode.Buffered;
            transport.MaxReceivedMessageSize = int.MaxValue;
            // The encoding element is listed before the transport, because a CustomBinding needs
            // its transport element last in the stack.
            CustomBinding binding = new CustomBinding(encoding, transport);
            // Socket timeouts are whole milliseconds in an int: the longest one stands for "never".
            binding.ReceiveTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
            binding.OpenTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
            binding.SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
            return binding;
        }
    }
}
