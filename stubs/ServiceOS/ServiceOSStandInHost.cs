// Stand-in for the ServiceOS Windows service host: opens ServiceOSStandIn for both contracts at
// net.tcp://127.0.0.1:{port}/Torritix/ServiceOS/ (what 007's appSettings key ServiceOSAddress
// points at), with the same binding settings 007's client uses over TCP.
using System;
using System.ServiceModel;
using Torritix.ServiceOS;

namespace Stubs.ServiceOS
{
    public sealed class ServiceOSStandInHost : IDisposable
    {
        private readonly ServiceHost _host;

        public ServiceOSStandInHost(int port, string hostVersion = "5.2.0.0")
        {
            Address = $"net.tcp://127.0.0.1:{port}/Torritix/ServiceOS/";
            Service = new ServiceOSStandIn(hostVersion);
            _host = new ServiceHost(Service);
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
            _host.AddServiceEndpoint(typeof(IInstantRestoreWcfService), binding, Address);
            _host.AddServiceEndpoint(typeof(IOSRecoveryWcfService), binding, Address);
            _host.Open();
        }

        public string Address { get; }
        public ServiceOSStandIn Service { get; }

        public void Dispose()
        {
            try { _host.Close(); } catch (Exception) { _host.Abort(); }
        }
    }
}
