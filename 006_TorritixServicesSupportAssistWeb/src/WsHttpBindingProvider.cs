/*
 * Supplies a WSHttpBinding with message-level security and no endpoint behavior, as a SOAP
 * alternative to WebHttpBindingProvider.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Provider class for WsHttp Binding
    /// </summary>
    public class WsHttpBindingProvider : IBindingProvider
    {
        #region IBindingProvider members

        /// <summary>
        /// Provides the binding implementation 
        /// </summary>
        /// <returns>Binding instance</returns>
        public Binding GetBinding()
        {
            // The limits match WebHttpBindingProvider: unlimited message sizes, a ten-minute send
            // timeout, no receive timeout, and the default proxy.
            WSHttpBinding wsHttpBinding = new WSHttpBinding()
            {
                MaxBufferPoolSize = Int32.MaxValue,
                MaxReceivedMessageSize = Int32.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.MaxValue,
                UseDefaultWebProxy = true
            };
            // Message mode secures each SOAP message itself rather than the transport.
            wsHttpBinding.Security.Mode = SecurityMode.Message;
            return wsHttpBinding;
        }

        /// <summary>
        /// Provides the endpoint behavior
        /// </summary>
        /// <returns>Implementation of IEndpointBehavior</returns>
        public IEndpointBehavior GetBindingEndpointBehavior()
        {
            // Null tells CreateServiceChannel to skip the binding behavior, so only the factory's
            // custom behaviors are added.
            return null;
        }

        #endregion IBindingProvider members

    }
}
