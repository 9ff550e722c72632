/*
 * Sends a device heartbeat as a JSON POST over HttpWebRequest and turns the server's JSON reply
 * into an HBResponseDetails. HeartBeatService gets its base URL and a channel for IWebHeartBeat
 * through its constructor. Its settings and key providers arrive by Unity property injection and
 * must be set before SendHeartBeat runs. SendHeartBeat checks the URL's domain and the request,
 * builds the body with HeartBeatConversion, adds key headers, posts, and reads the reply through
 * the HeartBeatResponse data contract.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider.TorritixDataVault;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
namespace Torritix.Services.SupportAssist.HeartBeatService
{
    public class HeartBeatService : IHeartBeatService
    {
        /// <summary>
        /// Shared by all instances; every log line from SendHeartBeat goes through it.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HeartBeatService), "");
        private string _url;
        /// <summary>
        /// Created once per instance from the same URL that SendHeartBeat posts to.
        /// </summary>
        private readonly IWebServiceChannel<IWebHeartBeat> _service;

        /// <summary>
        /// Unity fills these properties after construction, so an instance made without the
        /// container has them null; SendHeartBeat reads AppSettings, KeyProvider and one of the two
        /// API key providers.
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }

        [Dependency]
        public IETorritixApiKeyProvider ETorritixApiKeyProvider { get; set; }

        [Dependency]
        public IPhoneHomeServerKeyProvider PhoneHomeServerKeyProvider { get; set; }

        [Dependency]
        public IDDVSettings DDVSettings { get; set; }

        [Dependency]
        public IFileUpoloadKeyProvider KeyProvider { get; set; }

        [Dependency]
        public IDDVSummaryInfo DdvSummaryInfo { get; set; }

        public HeartBeatService(IBindingProvider provider, IWebServiceChannelFactory webServiceChannelFactory, string url)
        {
            _url = url;
            // The factory builds a channel typed to the IWebHeartBeat contract for the given
            // binding and URL.
            _service = webServiceChannelFactory.CreateServiceChannel<IWebHeartBeat>(provider, url);
        }

        /// <summary>
        /// Returns null when the domain check fails, when the request or its DeviceDetails is null,
        /// or when an exception is thrown before a reply is read. Status is set to true only for
        /// reply code 10.
        /// </summary>
        public HBResponseDetails SendHeartBeat(HBRequestDetails hbRequestDetails, DCSA_Summary_Log ddvSummaryInfo)
        {
            HBResponseDetails hbResponseDetails = null;
            try
            {
                Logger.Info("Inside SendHeartBeat");

                if (!SecurityHelper.ValidateDomain(_url))
                {
                    Logger.Error("Invalid Domain");
                    return hbResponseDetails;
                }

                if (hbRequestDetails == null || hbRequestDetails.DeviceDetails == null)
                {
                    Logger.Info("HB RequestDetails are null, not sending HeartBeat request");
                    return hbResponseDetails;
                }

                string token = KeyProvider.GetHBGeneratedKey();
                string hbJson = JsonConvert.SerializeObject(HeartBeatConversion.CreateJsonHeartBeat(hbRequestDetails, ddvSummaryInfo));
                Logger.Info(string.Format("Inside SendHeartBeat - Message is {0}", hbJson));
                // IsPromanage picks which provider supplies the apikey header; the Token header
                // always comes from KeyProvider.
                string apiKey = (AppSettings.IsPromanage) ? PhoneHomeServerKeyProvider.GetProManageHBServicesEApiKey() : ETorritixApiKeyProvider.GetHeartBeatETorritixApiKey();
                Logger.Info("Inside SendHeartBeat - Creating Web Request");
                // The install ID is appended to _url with no separator, so _url must end with a
                // slash: a base ending in "/devices/" and InstallID "X1" gives
                // ".../devices/X1/info".
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(_url + hbRequestDetails.DeviceDetails.InstallID + "/info");
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Headers.Add("apikey", apiKey);
                string strToken = "Token";
                httpWebRequest.Headers.Add(strToken, token);
                httpWebRequest.UserAgent = ApplicationConstant.UserAgentValue;

                //Adding the Event that gets invoked for remote certificate validations
                httpWebRequest.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".vendor.example");

                using (var stream = httpWebRequest.GetRequestStream())
                {
                    // ASCII encoding turns any non-ASCII character in the JSON into '?'.
                    byte[] arr = Encoding.ASCII.GetBytes(hbJson);
                    stream.Write(arr, 0, arr.Length);
                    stream.Close();

                    using (var response = httpWebRequest.GetResponse())
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(HeartBeatResponse));
                        // The "as" cast yields null if the result is not a HeartBeatResponse, and
                        // reading Payload then throws into the catch block, which returns the
                        // freshly created, unfilled response object.
                        HeartBeatResponse heartBeatResponse = ser.ReadObject(response.GetResponseStream()) as HeartBeatResponse;

                        hbResponseDetails = new HBResponseDetails();
                        CheckSumHBResponse checkSumResponse = heartBeatResponse.Payload;

                        // For any other code the method falls through and returns the object
                        // without setting Status or CallWarranty.
                        if (heartBeatResponse.Code == 10)
                        {
                            hbResponseDetails.Status = true;
                            DateTime entitlementLastUpdatedDate = DateTime.MinValue;
                            DateTime date;
                            var format = "yyyy-MM-dd";
                            // Only an exact "yyyy-MM-dd" value counts; an empty or mismatched
                            // value leaves the date at DateTime.MinValue.
                            if (!string.IsNullOrEmpty(heartBeatResponse.EntitlementLastUpdatedDate))
                            {
                                if (DateTime.TryParseExact(heartBeatResponse.EntitlementLastUpdatedDate, format, null, System.Globalization.DateTimeStyles.None, out date))
                                {
                                    entitlementLastUpdatedDate = Convert.ToDateTime(heartBeatResponse.EntitlementLastUpdatedDate);
                                }
                                else
                                {
                                    Logger.Error("Entitlement LastUpdated Date from Heart Beat is not a valid date");
                                }
                            }

                            DateTime LastQueried = Convert.ToDateTime(hbRequestDetails.LastQueriedEntitlementDate);
                            // A server date one day later than the last queried date sets
                            // CallWarranty; MinValue is never later than any date, so a missing or
                            // bad server date never sets it.
                            if (entitlementLastUpdatedDate > LastQueried)
                            {
                                hbResponseDetails.CallWarranty = true;
                            }

                            hbResponseDetails.checksumHBResponse = checkSumResponse;
                            Logger.Info(string.Format("Heart Beat was sent successfully with code:{0}", heartBeatResponse.Code));
                            return hbResponseDetails;
                        }
                    }
                }

                Logger.Info("Exiting SendHeartBeat");
                return hbResponseDetails;
            }
            catch (Exception ex)
            {
                // Returns whatever had been assigned when the exception occurred: null before the
                // reply was read, otherwise the partly filled object.
                Logger.Error(String.Format("Error while sending HeartBeat : {0}", ex));
                return hbResponseDetails;
            }
        }
    }

    /// <summary>
    /// Read by DataContractJsonSerializer, so the JSON keys must match these property names
    /// exactly.
    /// </summary>
    [DataContract]
    public class HeartBeatResponse
    {
        [DataMember]
        public int Code { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string EntitlementLastUpdatedDate { get; set; }

        [DataMember]
        public CheckSumHBResponse Payload { get; set; }
    }

    /// <summary>
    /// Contract for the WCF channel the constructor creates: a JSON POST to "/uploadfile" returning
    /// a HeartBeatResponse.
    /// </summary>
    [ServiceContract]
    public interface IWebHeartBeat
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "/uploadfile", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        HeartBeatResponse SendHeartBeat();

    }
}
