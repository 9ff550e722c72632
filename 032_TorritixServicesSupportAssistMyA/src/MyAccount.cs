/*
 * Manages a MyAccount sign-in session: it obtains access and refresh tokens from a session hash or
 * a one-time code, checks and renews the access token, fetches the user's claims, and builds the
 * login and logout URLs. Tokens live in the _accessToken and _refreshToken fields. The public
 * entry points overwrite these fields from their arguments before the private *Impl methods read
 * them to build Authorization headers of the form "type:token". Most calls are HttpWebRequest
 * requests whose JSON replies DataContractJsonSerializer reads into RenewResponse or
 * ClaimsResponse; the refresh-token renewal goes through a WCF web channel instead. Every outgoing
 * call first passes SecurityHelper.ValidateDomain, and every HttpWebRequest sets a certificate
 * validation callback.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;


namespace Torritix.Services.SupportAssist.MyAccount
{
    public class MyAccount : IMyAccount
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MyAccount), "");

        private const string RefresTokenType = "refresh_token";

        private const string AccessTokenType = "access_token";

        /// <summary>
        /// The refresh token sent by the renew calls. GetTokens, GetTokensByOtp and
        /// RenewRefreshToken set it, IsRefreshTokenValid and GetAccessToken overwrite it with the
        /// caller's stored value, and Logout empties it.
        /// </summary>
        private string _refreshToken;

        /// <summary>
        /// The last access token that was accepted or obtained; GetAccessToken returns it and
        /// GetUserDetailsImpl sends it with the claims request.
        /// </summary>
        private string _accessToken;

        /// <summary>
        /// The error code from a failed access-token renewal; it is written only in the failure
        /// branch of ValidateRefreshToken and is copied out by GetAccessToken.
        /// </summary>
        private string _errorCode;

        /// <summary>
        /// Base address for the renew, validate and claims calls; GetTokens and the one-time-code
        /// token request use MyAccountSettings.Url instead.
        /// </summary>
        private string _url;

        /// <summary>
        /// Supplies the service tag appended to the GET renew URL; IsRefreshTokenValid and
        /// GetAccessToken replace it with the caller's value.
        /// </summary>
        private DeviceDetails _deviceDetails;

        /// <summary>
        /// Web channel used only by RenewRefreshTokenImpl.
        /// </summary>
        private readonly IWebServiceChannel<IWebMyAccount> _service;

        [Dependency]
        public IMyAccountSettings MyAccountSettings { get; set; }

        [Dependency]
        public ILanguageProvider LanguageProvider { get; set; }

        [Dependency]
        public IDeviceDetailsProvider DeviceDetails { get; set; }


        public MyAccount(IBindingProvider provider, IWebServiceChannelFactory webServiceChannelFactory, string url)
        {
            // Starts with empty tokens and an empty DeviceDetails so the fields are not null
            // before a caller supplies values; the channel is built once for url and reused for
            // every refresh-token renewal.
            _url = url;
            _refreshToken = string.Empty;
            _accessToken = string.Empty;
            _deviceDetails = new DeviceDetails();
            _service = webServiceChannelFactory.CreateServiceChannel<IWebMyAccount>(provider, url);
        }

        /// <summary>
        /// Exchanges a session hash for both tokens, stores them in the fields and returns them; a
        /// reply with IsSuccess false yields a MyAccountToken with no tokens set.
        /// </summary>
        public MyAccountToken GetTokens(string sessionHash, bool isOldMyAccount)
        {
            RenewResponse result = GetTokensImpl(sessionHash, isOldMyAccount);
            if (result.IsSuccess)
            {
                SetRefreshToken(result.RefreshToken);
                SetAccessToken(result.AccessToken);
                return new MyAccountToken
                {
                    RefereshToken = result.RefreshToken,
                    AccessToken = result.AccessToken
                };
            }
            return new MyAccountToken();
        }

        public bool IsRefreshTokenValid(string refreshToken, string accessToken, DateTime modifiedTime,DeviceDetails deviceDetails, bool isFromOtp)
        {
            // The refresh token and device details are stored first because ValidateRefreshToken
            // and the renew requests read them from the fields, not from parameters.
            _deviceDetails = deviceDetails;
            _refreshToken = refreshToken;
            return ValidateRefreshToken(accessToken, modifiedTime, isFromOtp);
        }
                
        /// <summary>
        /// Trades the current _refreshToken for a new pair through the web channel. On success both
        /// fields and the returned token carry the new values, with both timestamps set to the
        /// local current time; otherwise the result is null.
        /// </summary>
        public MyAccountToken RenewRefreshToken(DeviceDetails deviceDetails)
        {
            MyAccountToken myAccountToken = null;
            RenewResponse response = RenewRefreshTokenImpl(deviceDetails);
            if (response.IsSuccess)
            {
                SetRefreshToken(response.RefreshToken);
                SetAccessToken(response.AccessToken);

                myAccountToken = new MyAccountToken
                {
                    RefereshToken = response.RefreshToken,
                    AccessToken = response.AccessToken,
                    ModifiedTime = DateTime.Now,
                    RefreshTokenModifiedTime = DateTime.Now
                };
            }
            return myAccountToken;
        }

        /// <summary>
        /// Runs the same check as IsRefreshTokenValid but returns the usable access token, either
        /// the one passed in or a renewed one, or an empty string when neither works; errorCode is
        /// copied from _errorCode after the check.
        /// </summary>
        public string GetAccessToken(string refreshToken, string accessToken,DateTime modifiedTime,DeviceDetails deviceDetails, bool isFromOtp,out string errorCode)
        {
            _refreshToken = refreshToken;
            _deviceDetails = deviceDetails;
            var result = ValidateAccessToken(accessToken, modifiedTime, isFromOtp) ? _accessToken : string.Empty;
            errorCode = _errorCode;
            return result;
        }

        /// <summary>
        /// Sets the access token that the claims request will send, then maps the claims into a
        /// CustomerContact. A reply with IsSuccess false maps to null, and both a null contact and
        /// a missing id are only logged.
        /// </summary>
        public CustomerContact GetUserDetails(string accessToken)
        {
            _accessToken = accessToken;
            var claimsResponse = GetUserDetailsImpl();
            var customerContact = MyAccountUtility.GetMyAccountDetails(claimsResponse);
            if (String.IsNullOrWhiteSpace(customerContact?.Id))
            {
                Logger.Info("CustomerContact received from MyAccount with Null/Empty ProfileId");
            }
            return customerContact;
        }

        /// <summary>
        /// Builds the browser login URL from settings, the OS culture and the device service tag.
        /// Commercial installs use the /in/{ConnectionId} path; others use the login path with
        /// connectionid as a query value. For en-US the query carries c=US&amp;l=en.
        /// </summary>
        public string Url
        {
            get
            {
                var isCommercialMarket = ApplicationConfiguration.AppSettings.IsCommercial;
                var languageDetails = GetOSLanguage();
                var deviceDetails = DeviceDetails.GetDeviceDetails();
                if (!isCommercialMarket)
                    return $"{MyAccountSettings.Server}/identity/global/login?connectionid={MyAccountSettings.ConnectionId}&RedirectURL={MyAccountSettings.ResponseUrl}&c={languageDetails.Culture}&l={languageDetails.Language}&InstanceID={deviceDetails.ServiceTag}";
                return $"{MyAccountSettings.Server}/identity/global/in/{MyAccountSettings.ConnectionId}?redirecturl={MyAccountSettings.ResponseUrl}&c={languageDetails.Culture}&l={languageDetails.Language}&InstanceID={deviceDetails.ServiceTag}";
            }
        }

        /// <summary>
        /// Logout URL for the same connection, with no query parameters.
        /// </summary>
        public string OutUrl => $"{MyAccountSettings.Server}/identity/global/out/{MyAccountSettings.ConnectionId}";

        /// <summary>
        /// Clears only the tokens held in this instance; no server call is made and the result is
        /// always true.
        /// </summary>
        public bool Logout()
        {
            _accessToken = string.Empty;
            _refreshToken = string.Empty;
            return true;
        }

        public void SetRefreshToken(string value)
        {
            _refreshToken = value;
        }

        public void SetAccessToken(string value)
        {
            _accessToken = value;
        }
        
        /// <summary>
        /// Access-token validation is the same check as refresh-token validation: both need a
        /// stored refresh token and renew the access token when it fails.
        /// </summary>
        private bool ValidateAccessToken(string accessToken, DateTime modifiedTime, bool isFromOtp)
        {
            return ValidateRefreshToken(accessToken, modifiedTime, isFromOtp);
        }

        /// <summary>
        /// A non-empty token modified within the last 900 seconds is trusted without a call; an
        /// older one is checked by the server. Example: a token modified 10 minutes ago gives 600
        /// s, so the result is true locally; one modified 20 minutes ago gives 1200 s, so
        /// ValidateImpl decides, and it must report both IsSuccess and TokenIsValid.
        /// </summary>
        private bool IsAccessTokenValid(string accessToken, DateTime modifiedTime)
        {
            if (!string.IsNullOrEmpty(accessToken))
            {
                if ((DateTime.Now - modifiedTime).TotalSeconds > 900)
                {
                    var tokenResponse = ValidateImpl(accessToken);
                    return tokenResponse.IsSuccess && tokenResponse.TokenIsValid;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without a stored refresh token nothing is checked and the result is false. Otherwise a
        /// still-valid access token is adopted as is. If it is not valid, a new one is requested,
        /// by the one-time-code renew when isFromOtp is set or by the GET renew otherwise, and the
        /// result is that request's IsSuccess.
        /// </summary>
        private bool ValidateRefreshToken(string accessToken, DateTime modifiedTime, bool isFromOtp)
        {
            if (!string.IsNullOrEmpty(_refreshToken))
            {
                if (IsAccessTokenValid(accessToken, modifiedTime))
                {
                    _accessToken = accessToken;
                    return true;
                }
                var response = isFromOtp ? GetAccessTokenByOtpImpl() : GetAccessTokenImpl();
                if (response.IsSuccess)
                {
                    _accessToken = response.AccessToken;
                }
                else
                {
                    Logger.Error("Unable to obtain access token using the existing refresh token");
                    // Kept so GetAccessToken can pass the server's error code back to its caller.
                    _errorCode = response.ErrorCode;
                }
                return response.IsSuccess;
            }
            return false;
        }

        /// <summary>
        /// Posts the URL-encoded session hash and a secret as a form body to
        /// {MyAccountSettings.Url}/GetTokens. It returns null when the domain check fails and
        /// catches nothing, so network and HTTP errors reach GetTokens.
        /// </summary>
        private RenewResponse GetTokensImpl(string sessionHash, bool isOldMyAccount)
        {
            if (!SecurityHelper.ValidateDomain(MyAccountSettings.Url))
            {
                Logger.Error("Invalid Domain");
                return null;
            }

            // Commercial installs and old accounts use Secret; consumer installs with the new
            // account use NewSecret.
            var secret = ApplicationConfiguration.AppSettings.IsCommercial || isOldMyAccount ? MyAccountSettings.Secret : MyAccountSettings.NewSecret;

            var request = (HttpWebRequest)WebRequest.Create(MyAccountSettings.Url + "/GetTokens");

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = ApplicationConstant.UserAgentValue;

            // The server certificate is judged by CertificateUtility against the fixed domain
            // suffix passed here; every HttpWebRequest in this class sets the same callback.
            request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");

            using (Stream stream = request.GetRequestStream())
            {
                string encodedHash = WebUtility.UrlEncode(sessionHash);
                string data = $"SessionHash={encodedHash}&Secret={secret}";

                byte[] array = Encoding.ASCII.GetBytes(data);

                stream.Write(array, 0, array.Length);

                stream.Close();

                using (WebResponse resp = request.GetResponse())
                {
                    var serializer = new DataContractJsonSerializer(typeof(RenewResponse));
                    return serializer.ReadObject(resp.GetResponseStream()) as RenewResponse;
                }
            }
        }

        /// <summary>
        /// Calls the channel's RenewRefreshToken with the device service tag, sending the refresh
        /// token as an Authorization header. The using block disposes the OperationContextScope
        /// right after the call. If the channel is not an IContextChannel, SetHeaderContents
        /// returns null, using accepts that, and the call goes out without the header. The method
        /// returns null when the domain check fails.
        /// </summary>
        private RenewResponse RenewRefreshTokenImpl(DeviceDetails deviceDetails)
        {
            if (!SecurityHelper.ValidateDomain(_url))
            {
                Logger.Error("Invalid Domain");
                return null;
            }
            return _service.Invoke(service =>
            {
                Logger.Info("Requesting for new refresh token in exchange of the old refresh token");
                using (SetHeaderContents(service, RefresTokenType, _refreshToken))
                {
                    return service.RenewRefreshToken(deviceDetails.ServiceTag);
                }
            });

        }

        /// <summary>
        /// Renews the access token by a GET to {_url}/Renew/{service tag}, with the refresh token
        /// in the Authorization header. A failed domain check or any exception, including the
        /// WebException raised for an HTTP error status, gives a RenewResponse with IsSuccess
        /// false.
        /// </summary>
        private RenewResponse GetAccessTokenImpl()
        {
            try
            {
                Logger.Info("Requesting for Access token");
                if (!SecurityHelper.ValidateDomain(_url))
                {
                    Logger.Error("Invalid Domain");
                    return new RenewResponse { IsSuccess = false };
                }
                var request = (HttpWebRequest)WebRequest.Create(_url + "/Renew/" + _deviceDetails.ServiceTag);

                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = ApplicationConstant.UserAgentValue;
                request.Headers.Add(HttpRequestHeader.Authorization, $"{RefresTokenType}:{_refreshToken}");

                request.ServerCertificateValidationCallback +=
                    (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");

                using (WebResponse response = request.GetResponse())
                {
                    var serializer = new DataContractJsonSerializer(typeof(RenewResponse));
                    return serializer.ReadObject(response.GetResponseStream()) as RenewResponse;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception in GetAccessTokenImp: ", exception);
                return new RenewResponse { IsSuccess = false };
            }
        }

        /// <summary>
        /// Requests the user's claims with the current access token, putting the OS language and
        /// culture in the query. It returns null on a failed domain check and after any exception;
        /// for a WebException that carries a response, the server's body is logged first.
        /// </summary>
        private ClaimsResponse GetUserDetailsImpl()
        {
            if (!SecurityHelper.ValidateDomain(_url))
            {
                Logger.Error("Invalid Domain");
                return null;
            }

            try
            {
                var languageDetails = GetOSLanguage();
                Logger.Info("Requesting for User Claims for the MyAccount credentials");

                var request = (HttpWebRequest)WebRequest.Create(_url
                    + "/GetUserClaims/US?"
                    + $"c={languageDetails.Culture}&l={languageDetails.Language}&region={string.Empty}");
                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = ApplicationConstant.UserAgentValue;

                request.Headers.Add(HttpRequestHeader.Authorization, $"{AccessTokenType}:{_accessToken}");

                request.ServerCertificateValidationCallback +=
                    (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");

                using (WebResponse response = request.GetResponse())
                {
                    var serializer = new DataContractJsonSerializer(typeof(ClaimsResponse));
                    return serializer.ReadObject(response.GetResponseStream()) as ClaimsResponse;
                }
            }
            catch (WebException webException)
            {
                Stream responeseStream = webException.Response?.GetResponseStream();
                if (responeseStream != null)
                {
                    var responseBody = new StreamReader(responeseStream).ReadToEnd();
                    Logger.Error("Error in GetUserClaims call: "
                                 + (responseBody ?? "Unable to read server response"));
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception in GetUserDetailsImpl", exception);
            }
            return null;
        }

        /// <summary>
        /// Splits the current culture name at '-' into Language and Culture, with en and US as
        /// defaults; an empty name, as for the invariant culture, is treated as en-US. Example:
        /// "fr-CA" gives fr and CA. A name without a hyphen, such as "fr", sets Language to fr; the
        /// second index then throws, and the catch returns fr with the default US.
        /// </summary>
        private LanguageDetails GetOSLanguage()
        {
            LanguageDetails languageDetails = new LanguageDetails()
            {
                Language = "en",
                Culture = "US"
            };
            try
            {
                string OSLangName = !String.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? CultureInfo.CurrentCulture.Name : "en-US";
                if (!String.IsNullOrEmpty(OSLangName))
                {
                    languageDetails.Language = OSLangName.Split('-')[0].ToString();
                    languageDetails.Culture = OSLangName.Split('-')[1].ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Info("An error occured while reading OS language : " + ex.Message);
                return languageDetails;
            }
            return languageDetails;
        }

        /// <summary>
        /// Asks the server whether the given access token is still valid with a GET to
        /// {_url}/Validate/. It returns null on a failed domain check, and exceptions other than
        /// WebException are not caught here.
        /// </summary>
        private ClaimsResponse ValidateImpl(string accessToken)
        {
            Logger.Info("Validating the MyAccount access token");
            if (!SecurityHelper.ValidateDomain(_url))
            {
                Logger.Error("Invalid Domain");
                return null;
            }
            var request = (HttpWebRequest)WebRequest.Create(_url + "/Validate/");
            request.Method = "GET";
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = ApplicationConstant.UserAgentValue;
            request.Headers.Add(HttpRequestHeader.Authorization, $"{AccessTokenType}:{accessToken}");

            request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
                    CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");

            try
            {
                using (WebResponse resp = request.GetResponse())
                {
                    var serializer = new DataContractJsonSerializer(typeof(ClaimsResponse));
                    return (serializer.ReadObject(resp.GetResponseStream()) as ClaimsResponse);
                }
            }
            catch (WebException webException)
            {
                // A refused token (error status) or a failed call counts as invalid, so the caller
                // renews it with the refresh token.
                Logger.Error("Exception in ValidateImpl: ", webException);
                return new ClaimsResponse { IsSuccess = false };
            }
        }

        /// <summary>
        /// The scope is returned open so the header stays on the channel context for the
        /// following call in this Invoke; the caller disposes it after that call.
        /// </summary>
        private OperationContextScope SetHeaderContents(IWebMyAccount webMyAccount, string tokenType, string token)
        {
            var contextChannel = webMyAccount as IContextChannel;
            if (contextChannel != null)
            {
                OperationContextScope ocs = new OperationContextScope(contextChannel);
                if (WebOperationContext.Current != null)
                {
                    WebOperationContext.Current.OutgoingRequest.Headers.Add(HttpRequestHeader.Authorization, $"{tokenType}:{token}");
                    WebOperationContext.Current.OutgoingRequest.UserAgent = ApplicationConstant.UserAgentValue;
                }
                return ocs;
            }
            return null;
        }

        /// <summary>
        /// One-time-code counterpart of GetTokens: on success it stores and returns both tokens,
        /// and it returns an empty MyAccountToken when the request failed or came back null.
        /// </summary>
        public MyAccountToken GetTokensByOtp(string otp,string serviceTag)
        {
            var response = GetTokensByOtpImpl(otp, serviceTag);
            if (response != null && response.IsSuccess)
            {
                SetRefreshToken(response.RefreshToken);
                SetAccessToken(response.AccessToken);
                return new MyAccountToken
                {
                    RefereshToken = response.RefreshToken,
                    AccessToken = response.AccessToken
                };
            }
            return new MyAccountToken();
        }

        /// <summary>
        /// Posts the one-time code, connection id, IoT secret, service tag and a Login scope as a
        /// form body to {MyAccountSettings.Url}/Tokens. Any exception is logged at Info level and
        /// gives null.
        /// </summary>
        private RenewResponse GetTokensByOtpImpl(string otp,string serviceTag)
        {
            if (!SecurityHelper.ValidateDomain(MyAccountSettings.Url))
            {
                Logger.Error("Invalid Domain");
                return null;
            }
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(MyAccountSettings.Url + "/Tokens");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = ApplicationConstant.UserAgentValue;


                request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");

                using (Stream stream = request.GetRequestStream())
                {
                    string data = $"OtpToken={otp}&ConnectionId={MyAccountSettings.ConnectionId}&Secret={MyAccountSettings.IotSecret}&InstanceId={serviceTag}&Scope=Login";

                    byte[] array = Encoding.ASCII.GetBytes(data);

                    stream.Write(array, 0, array.Length);

                    stream.Close();

                    using (WebResponse resp = request.GetResponse())
                    {
                        var serializer = new DataContractJsonSerializer(typeof(RenewResponse));
                        return serializer.ReadObject(resp.GetResponseStream()) as RenewResponse;
                    }
                }
            }
            catch (Exception expection)
            {
                Logger.Info("An error occured while getting the tokens using otp : "+expection.Message);
            }
            return null;
        }

        /// <summary>
        /// Renews the access token for one-time-code sessions with a POST to {_url}/Renew, sending
        /// the refresh token header and the IoT secret in the body, and logs the reply's
        /// Description. A failed domain check gives null, while any exception gives a RenewResponse
        /// with IsSuccess false.
        /// </summary>
        private RenewResponse GetAccessTokenByOtpImpl()
        {
            Logger.Info("Requesting for Access token");
            try
            {
                if (!SecurityHelper.ValidateDomain(_url))
                {
                    Logger.Error("Invalid Domain");
                    return null;
                }
                var request = (HttpWebRequest)WebRequest.Create(_url + "/Renew");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = ApplicationConstant.UserAgentValue;
                request.Headers.Add(HttpRequestHeader.Authorization, $"{RefresTokenType}:{_refreshToken}");

                request.ServerCertificateValidationCallback +=
                    (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");

                using (Stream stream = request.GetRequestStream())
                {
                    string data = $"Secret={MyAccountSettings.IotSecret}";

                    byte[] array = Encoding.ASCII.GetBytes(data);

                    stream.Write(array, 0, array.Length);
                    stream.Close();

                    using (WebResponse response = request.GetResponse())
                    {
                        var serializer = new DataContractJsonSerializer(typeof(RenewResponse));
                        var result = serializer.ReadObject(response.GetResponseStream()) as RenewResponse;

                        if (result != null)
                        {
                            Logger.Info("Renew Access Token Response Description : " + result.Description);
                        }

                        return result;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception in GetAccessTokenByOtpImpl: ", exception);
                return new RenewResponse { IsSuccess = false };
            }
        }
    }
}
