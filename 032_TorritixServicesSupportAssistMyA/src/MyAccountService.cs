/*
 * Creates a MyAccount user account through a SOAP service channel. CreateMyAccount converts the
 * contact with ToAccountDetails, sends it with an apikey header and turns the outcome into a
 * ServiceResponse. SetHeaderContents attaches the header through an OperationContextScope that it
 * opens and stores in a thread-static field, and CreateMyAccount disposes that scope in a finally
 * block once the call returns or throws. Known fault details map to specific MyAccountCreateErrors
 * values; everything else maps to the default error.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.MyAccount.MyAccountServiceProxy;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using System;
using Torritix.Services.SupportAssist.SecurityUtility;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.MyAccount
{
    public class MyAccountService : IMyAccountService
    {
        private readonly IWebServiceChannel<AccountService_SOAP11HTTPS_client_Interface> _service;
        private readonly string _url;

        /// <summary>
        /// Thread-static so that the scope opened on one thread is disposed by the same thread's
        /// finally block and concurrent calls do not share it. It stays null when no API key is
        /// configured or the channel is not an IContextChannel.
        /// </summary>
        [ThreadStatic]
        private static OperationContextScope _headerScope;

        [Dependency]
        public IETorritixApiKeyProvider ETorritixApiKeyProvider { get; set; }

        public MyAccountService(IBindingProvider bindingProvider,
            IWebServiceChannelFactory webServiceChannelFactory, string url)
        {
            _url = url;
            _service = webServiceChannelFactory.CreateServiceChannel<AccountService_SOAP11HTTPS_client_Interface>(bindingProvider, url);
        }

        /// <summary>
        /// Returns IsSuccess true with the new account ID as a string on success. A failed domain
        /// check and unexpected exceptions give the default error; SOAP faults are classified by
        /// the text of their detail element.
        /// </summary>
        public ServiceResponse CreateMyAccount(CustomerContact customerContact)
        {
            var serviceResponse = new ServiceResponse();
            if (!SecurityHelper.ValidateDomain(_url))
            {
                serviceResponse.IsSuccess = false;
                serviceResponse.ErrorMessage = MyAccountCreateErrors.DefaultError;
                return serviceResponse;
            }
            try
            {
                CreateAccountResponse result = _service.Invoke(service =>
                {
                    SetHeaderContents(service);
                    try
                    {
                        return service.CreateAccount(new CreateAccountRequest(customerContact.ToAccountDetails()));
                    }
                    finally
                    {
                        if (_headerScope != null)
                        {
                            _headerScope.Dispose();
                            _headerScope = null;
                        }
                    }
                });
                serviceResponse.IsSuccess = true;
                serviceResponse.Id = Convert.ToString(result.CreateAccountResult.ID);
                return serviceResponse;
            }
            catch (FaultException faultException)
            {
                serviceResponse.IsSuccess = false;
                MessageFault faultMessage = faultException.CreateMessageFault();
                // A fault without a detail leaves ErrorMessage unset, with IsSuccess false.
                if (faultMessage.HasDetail)
                {
                    System.Xml.XmlElement element = faultMessage.GetDetail<System.Xml.XmlElement>();
                    if (element.InnerText.Contains("Torritix.Security.Exceptions.AliasExistsException"))
                    {
                        serviceResponse.ErrorMessage = MyAccountCreateErrors.AliasExistsError;
                    }
                    else if (element.InnerText.Contains("Torritix.Security.Exceptions.PasswordPolicyViolationException"))
                    {
                        serviceResponse.ErrorMessage = MyAccountCreateErrors.PasswordPolicyViolation;
                    }
                    else
                    {
                        serviceResponse.ErrorMessage = MyAccountCreateErrors.DefaultError;
                    }
                }
                return serviceResponse;
            }
            catch (Exception)
            {
                serviceResponse.IsSuccess = false;
                serviceResponse.ErrorMessage = MyAccountCreateErrors.DefaultError;
                return serviceResponse;
            }
        }

        private void SetHeaderContents(AccountService_SOAP11HTTPS_client_Interface webMyAccount)
        {
            string apikey = ETorritixApiKeyProvider.GetMyAccocuntETorritixApiKey();

            if (!string.IsNullOrEmpty(apikey))
            {
                var contextChannel = webMyAccount as IContextChannel;
                if (contextChannel != null)
                {
                    OperationContextScope ocs = new OperationContextScope(contextChannel);
                    _headerScope = ocs;
                    if (WebOperationContext.Current != null)
                    {
                        // The header is added as a single "apikey:value" string, which the header
                        // collection parses into a name and a value.
                        WebOperationContext.Current.OutgoingRequest.Headers.Add($"apikey:{apikey}");
                        WebOperationContext.Current.OutgoingRequest.UserAgent = ApplicationConstant.UserAgentValue;
                    }
                }
            }
        }
    }
}
