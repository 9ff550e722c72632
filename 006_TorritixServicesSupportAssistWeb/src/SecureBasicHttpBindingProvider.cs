/*
 * Builds the HTTPS form of the basic HTTP binding. Its limits, timeouts and proxy use match the
 * plain provider, but it adds transport security, so endpoints using it need an https address.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    public class SecureBasicHttpBindingProvider : IBindingProvider
    {
        #region IBindingProvider Members

        public Binding GetBinding()
        {
            return new BasicHttpBinding(BasicHttpSecurityMode.Transport)
            {
                MaxBufferPoolSize = 2147483647,
                MaxReceivedMessageSize = 2147483647,
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.MaxValue,
                TransferMode = TransferMode.Buffered,
                UseDefaultWebProxy = true
            };
        }

        public IEndpointBehavior GetBindingEndpointBehavior()
        {
            // No extra endpoint behavior is attached.
            return null;
        }

        #endregion
    }
}
