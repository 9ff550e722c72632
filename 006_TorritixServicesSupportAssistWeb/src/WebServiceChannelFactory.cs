using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

using Logger = Torritix.Services.SupportAssist.Logger;
using SecurityUtility = Torritix.Services.SupportAssist.SecurityUtility;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Class used to create a channel factory to invoke the web service methods
    /// </summary>
    public class WebServiceChannelFactory : IWebServiceChannelFactory
    {
        #region Private data members

        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(WebServiceChannelFactory), String.Empty);

        private readonly IEndpointBehavior[] _customEndpointBehaviors;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of web service channel factory
        /// </summary>
        /// <param name="customEndpointBehaviors">array of custom behaviors</param>
        public WebServiceChannelFactory(IEndpointBehavior[] customEndpointBehaviors)
        {
            if (customEndpointBehaviors == null)
                throw new ArgumentNullException("customEndpointBehaviors");

            _customEndpointBehaviors = customEndpointBehaviors;
        }

        #endregion

        #region IWebServiceChannelFactory Members

        /// <summary>
        /// Creates an instance of web service channel by using the binding provider and endpoint url
        /// </summary>
        /// <typeparam name="T">Service contract</typeparam>
        /// <param name="bindingProvider">Instance of binding provider</param>
        /// <param name="url">EndPoint URL</param>
        /// <returns>Instance of WebServiceChannel</returns>
        public IWebServiceChannel<T> CreateServiceChannel<T>(IBindingProvider bindingProvider, string url)
        {
            if (bindingProvider == null)
                throw new ArgumentException("Binding Provider is not specified");
            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("Endpoint Url is not specified");
            try
            {
                // The contract type must carry ServiceContractAttribute directly; an inherited one
                // is not searched.
                if (typeof(T).GetCustomAttributes(typeof(ServiceContractAttribute), false).OfType<ServiceContractAttribute>().FirstOrDefault() == null)
                    throw new ArgumentException("Unable to retrieve Service Contract Attribute");
                var channelFactory = new ChannelFactory<T>(bindingProvider.GetBinding(), new EndpointAddress(url));
                //Add valid binding endpoint behavior if the provider returns valid instance
                var endpointBehavior = bindingProvider.GetBindingEndpointBehavior();
                // A provider may return null to add no binding behavior, as WsHttpBindingProvider
                // does.
                if (endpointBehavior != null)
                {
                    channelFactory.Endpoint.Behaviors.Add(endpointBehavior);
                }
                // Custom behaviors are added after the binding behavior, so their client hooks run
                // in that order.
                foreach (var endPointBehavior in _customEndpointBehaviors)
                {
                    channelFactory.Endpoint.Behaviors.Add(endPointBehavior);
                }
                // Raises the object graph limit on every operation so large replies are not cut
                // off at the serializer default.
                foreach (OperationDescription op in channelFactory.Endpoint.Contract.Operations)
                {
                    DataContractSerializerOperationBehavior dataContractBehavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                    if (dataContractBehavior != null)
                    {
                        dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                    }
                }

                // Server certificates are checked by the custom validator, not the default chain
                // check.
                try
                {
                    channelFactory.Credentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication
                    {
                        CertificateValidationMode = X509CertificateValidationMode.Custom,
                        CustomCertificateValidator = new SecurityUtility.CertificateUtility.CustomX509CertificateValidator()
                    };
                }
                catch (NotImplementedException)
                {
                    // Mono's WCF has no SSL authentication hook; its HTTP channel checks server
                    // certificates through ServicePointManager, so the same rule goes there.
                    if (System.Net.ServicePointManager.ServerCertificateValidationCallback == null)
                        System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => SecurityUtility.CertificateUtility.ValidateCertificate(certificate, errors, ".torritix.com");
                }

                return new WebServiceChannel<T>(channelFactory);
            }
            catch (UriFormatException ex)
            {
                Logger.Error("Unable to create Channel factory as the endpoint url is not as expected format", ex);
                throw;
            }
        }

        #endregion

    }
}
