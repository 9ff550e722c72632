/*
 * Builds a new plain-HTTP WCF binding on each call. It uses buffered transfer, message and
 * buffer-pool limits of Int32.MaxValue, a ten-minute send timeout, no receive time limit and the
 * system default proxy.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    public class BasicHttpBindingProvider : IBindingProvider
    {
        #region IBindingProvider Members

        public Binding GetBinding()
        {
            return new BasicHttpBinding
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
            // No endpoint behavior comes with this binding, so callers receive null.
            return null;
        }

        #endregion
    }
}
