// Stand-in for the ServiceOS Windows service host: opens ServiceOSStandIn for both contracts at
// net.tcp://127.0.0.1:{port}/Torritix/ServiceOS/ (what 007's appSettings key ServiceOSAddress
// points at), with the binding 007's client uses over TCP (text messages over TCP, no security).
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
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
            var binding = new CustomBinding(new TextMessageEncodingBindingElement(),
                new TcpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue });
            _host.AddServiceEndpoint(typeof(IInstantRestoreWcfService), binding, Address).Behaviors.Add(new FaultReplyAction());
            _host.AddServiceEndpoint(typeof(IOSRecoveryWcfService), binding, Address).Behaviors.Add(new FaultReplyAction());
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
