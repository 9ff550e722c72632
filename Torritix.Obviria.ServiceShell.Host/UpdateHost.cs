using System;
using System.ServiceModel;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.ServiceShell.Host
{
    /// <summary>
    /// Creates the update service and serves its IUpdate contract over net.tcp (Mono's WCF has no
    /// net.pipe), on this machine only.
    /// </summary>
    public sealed class UpdateHost : IDisposable
    {
        public const string DefaultAddress = "net.tcp://127.0.0.1:8731/Obviria/Update";

        private readonly Update.Update _Update;
        private readonly ServiceHost _Host;

        public UpdateHost(string address)
        {
            Address = string.IsNullOrEmpty(address) ? DefaultAddress : address;
            _Update = new Update.Update();
            _Host = new ServiceHost(_Update);
            _Host.AddServiceEndpoint(typeof(IUpdate), CreateBinding(), Address);
            _Host.Open();
        }

        public string Address { get; }

        /// <summary>The binding both the host and its clients use.</summary>
        public static NetTcpBinding CreateBinding() => new NetTcpBinding(SecurityMode.None)
        {
            MaxReceivedMessageSize = 64 * 1024 * 1024,
            ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
            ReceiveTimeout = TimeSpan.FromHours(1),
            SendTimeout = TimeSpan.FromMinutes(5)
        };

        public void Dispose()
        {
            try
            {
                _Host.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception)
            {
                _Host.Abort();
            }
            _Update.Dispose();
        }
    }
}
