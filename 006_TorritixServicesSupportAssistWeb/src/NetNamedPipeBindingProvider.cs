/*
 * Builds a new WCF named-pipe binding for same-machine calls. It turns pipe security off and uses
 * buffered transfer, message and buffer limits of Int32.MaxValue, a 27-minute send timeout and no
 * receive time limit.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    public class NetNamedPipeBindingProvider : IBindingProvider
    {
        #region IBindingProvider Members

        public Binding GetBinding()
        {
            // The reader quotas are also raised to Int32.MaxValue, so large or deeply nested XML
            // payloads are not rejected by the default reader limits.
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                MaxBufferPoolSize = 2147483647,
                MaxReceivedMessageSize = 2147483647,
                SendTimeout = TimeSpan.FromMinutes(27),
                ReceiveTimeout = TimeSpan.MaxValue,
                TransferMode = TransferMode.Buffered,
                ReaderQuotas =
                {
                    MaxStringContentLength = Int32.MaxValue,
                    MaxDepth = Int32.MaxValue,
                    MaxArrayLength = Int32.MaxValue,
                    MaxBytesPerRead = Int32.MaxValue,
                    MaxNameTableCharCount = Int32.MaxValue
                }
            };
        }

        public IEndpointBehavior GetBindingEndpointBehavior()
        {
            return null;
        }

        #endregion
    }
}
