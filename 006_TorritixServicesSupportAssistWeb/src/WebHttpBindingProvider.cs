/*
 * Supplies a REST-style WCF binding over HTTPS together with WebHttpBehavior, which
 * WebServiceChannelFactory uses to build channels to web endpoints.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    using ApplicationSettings;

    /// <summary>
    /// Provider class for Web Http Binding
    /// </summary>
    public class WebHttpBindingProvider : IBindingProvider
    {
        #region IBindingProvider members

        /// <summary>
        /// Provides the binding implementation 
        /// </summary>
        /// <returns>Binding instance</returns>
        public Binding GetBinding()
        {
            // Transport mode requires an https endpoint address. Message size limits are lifted to
            // Int32.MaxValue, sends time out after ten minutes, receives never time out, and the
            // system default proxy is used.
            WebHttpBinding webHttpBinding = new WebHttpBinding(WebHttpSecurityMode.Transport)
            {
                MaxBufferPoolSize = Int32.MaxValue,
                MaxReceivedMessageSize = Int32.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.MaxValue,
                TransferMode = TransferMode.Buffered,
                UseDefaultWebProxy = true,
            };
            return webHttpBinding;
        }

        /// <summary>
        /// Provides the endpoint behavior
        /// </summary>
        /// <returns>Implementation of IEndpointBehavior</returns>
        public IEndpointBehavior GetBindingEndpointBehavior()
        {
            // WebHttpBehavior maps contract operations onto plain HTTP requests, which a
            // WebHttpBinding endpoint needs in order to make calls.
            return new WebHttpBehavior();
        }

        #endregion IBindingProvider members

    }
}
