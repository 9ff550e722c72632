/*
 * Holds the upload path shared by the derived upload clients. UploadFileWithInfo checks the target
 * domain, reads the file into memory, falls back to a generated key when no token is given, and
 * sets UploadType. It then calls the derived GetRequest, which calls GetRequestWithCommonHeaders
 * before adding its own headers. The bytes are posted, a JSON FileUploadResponse is read on
 * success, and a FusDetails is returned even when the upload fails. The properties marked with
 * Dependency are filled by Unity when the object is resolved, and the derived GetGeneratedKey
 * overrides read KeyProvider.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization.Json;

namespace Torritix.Services.SupportAssist.FileUpload
{
    public abstract class FileUploadBase
    {
        #region Dependency Injection

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(FileUploadBase));

        /// <summary>
        /// Set by the Unity container on resolve rather than by the derived constructors, so an
        /// instance created with new leaves these properties null.
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }

        [Dependency]
        public IFileUpoloadKeyProvider KeyProvider { get; set; }

        [Dependency]
        public IMyAccount MyAccount { get; set; }

        #endregion Dependency Injection

        #region Abstract Methods

        /// <summary>
        /// Used to get the secret key (Access Card)
        /// </summary>
        /// <param name="isClickFeedUpload"></param>
        /// <returns></returns>
        public abstract string GetGeneratedKey(bool isClickFeedUpload); // To get keys for ClickStream

        /// <summary>
        /// Used to generate necessary headers and params for each upload type (FUSLite and Azure)
        /// </summary>
        /// <param name="ReqParams"></param>
        /// <returns></returns>
        public abstract HttpWebRequest GetRequest(FileUploadRequestParams ReqParams);

        #endregion Abstract Methods

        /// <summary>
        /// Used to generate necessary headers and params common to FUS Lite and Azure
        /// </summary>
        /// <param name="reqParams"></param>
        /// <returns></returns>
        protected HttpWebRequest GetRequestWithCommonHeaders(FileUploadRequestParams reqParams)
        {
            // Only the bare file name, without its directory, goes into the Filename header;
            // UploadFileWithInfo reads the file from the full path.
            var fileName = Path.GetFileName(reqParams.Filename);

            var request = (HttpWebRequest)WebRequest.Create(reqParams.Url);

            request.Method = "POST";
            // Timeout is in milliseconds, so 600000 allows ten minutes for the request.
            request.Timeout = 600000;

            // A null contact, or one with an empty CompanyName, falls back to
            // DeviceDetails.Company; ContactName stays empty only when the contact is null, and a
            // contact with FirstName A and LastName null gives "A ".
            var customerContact = reqParams.CustomerContact;
            // For azure and FUSLite. Client will send the Company Name and Actual Customer Name(Contact Name instead of User Name)
            string customerCompanyName = (customerContact != null && !string.IsNullOrEmpty(customerContact.CompanyName)) ?
                customerContact.CompanyName : reqParams.DeviceDetails.Company;
            string customerContactName = string.Empty;

            if (customerContact != null)
            {
                customerContactName = customerContact.FirstName + " " + customerContact.LastName;
            }

            if (customerContact != null)
                customerContactName = customerContact.FirstName + " " + customerContact.LastName;

            request.Headers.Add("Filename", fileName); //Added filename as part of header , not body
            // UploadType is read here, so UploadFileWithInfo assigns it just before calling
            // GetRequest.
            request.Headers.Add("UploadType", reqParams.UploadType);
            request.Headers.Add("ClientVersion", reqParams.DeviceDetails.Version);

            // CustomerEmail is left out when there is no contact, while CompanyName and
            // ContactName are always sent, possibly empty.
            if (customerContact != null)
                request.Headers.Add("CustomerEmail", customerContact.Email);

            request.Headers.Add("CompanyName", customerCompanyName);
            request.Headers.Add("ContactName", customerContactName);

            // Reads the static ApplicationConfiguration rather than the injected AppSettings
            // property. In this mode clientRegId is always added, even when empty, and the serial
            // number goes into AssetTag. In the other mode clientRegId is added only when
            // non-empty, and SubClientType is COMMERCIAL or CONSUMER depending on the commercial
            // flag.
            if (ApplicationConfiguration.AppSettings.IsPromanage)
            {
                request.Headers.Add("MfgId", reqParams.DeviceDetails.ManufacturerCode);
                request.Headers.Add("AssetTag", reqParams.DeviceDetails.SerialNumber);
                request.Headers.Add("clientRegId", reqParams.RegId);
                request.Headers.Add("ClientType", ClientType.ProManage.ToString());
            }
            else
            {
                request.Headers.Add("ClientType", ClientType.ConsumerSvcSetup.ToString());
                request.Headers.Add("SubClientType", ApplicationConfiguration.AppSettings.IsCommercial ? EProjectType.COMMERCIAL.ToString().ToUpper() : EProjectType.CONSUMER.ToString().ToUpper());
                if (!string.IsNullOrEmpty(reqParams.RegId))
                {
                    request.Headers.Add("clientRegId", reqParams.RegId);
                }
            }

            request.UserAgent = UtilityFiles.ApplicationConstant.UserAgentValue;
            return request;
        }

        /// <summary>
        /// Perform File Upload
        /// </summary>
        /// <param name="uploadInfo"></param>
        /// <returns></returns>
        protected FusDetails UploadFileWithInfo(FileUploadRequestParams uploadInfo)
        {
            // Returned unchanged on every early exit or exception, so callers receive an empty
            // FusDetails rather than null.
            var fusDetails = new FusDetails();

            try
            {
                // Checked before the file is read or a key is drawn; a rejected URL returns at
                // once and nothing is sent.
                if (!SecurityHelper.ValidateDomain(uploadInfo.Url))
                {
                    Logger.Error("Invalid Domain for file upload.");
                    return fusDetails;
                }

                // The whole file is held in memory and written to the request stream in a single
                // call below.
                byte[] bytes = FileUtility.GetByteStream(uploadInfo.Filename);

                // An empty token switches to anonymous upload, and the flag must be set before
                // GetRequest because both derived GetRequest methods read it to choose the token
                // header name or prefix.
                if (string.IsNullOrEmpty(uploadInfo.AccessToken))
                {
                    Logger.Info("Access token is Null or empty, so doing annonymous upload using Key");
                    uploadInfo.AccessToken = GetGeneratedKey(uploadInfo.IsClickFeedUpload);

                    uploadInfo.IsAnonymousUpload = true;
                }

                /* FUS should check from request of incoming, if its onDemand then UploadType= SAA/OnDemand
                 *  then it should route to SAA backend , else do routing to SAA analytics.*/

                // Common Click Stream Report changes

                if (uploadInfo.IsClickFeedUpload)
                {
                    // Example: a click-feed upload that is not periodic gets SAAnalytics/OnDemand,
                    // and a normal periodic upload gets SAA/Periodic; the EFileType lookup at the
                    // end searches this string.
                    uploadInfo.UploadType = uploadInfo.IsPeriodic ? "SAAnalytics/Periodic" : "SAAnalytics/OnDemand";
                }
                else
                {
                    uploadInfo.UploadType = uploadInfo.IsPeriodic ? "SAA/Periodic" : "SAA/OnDemand";
                }

                // Dispatches to the derived class, which starts from the common headers built from
                // the values just set.
                HttpWebRequest request = GetRequest(uploadInfo);

                // client methods for custom validation                   
                request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".supportvendor.example");

                // The certificate callback is attached before the stream is opened, because
                // opening it starts the connection, and the body must be fully written and closed
                // before GetResponse is called.
                var requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                // Error statuses normally surface from GetResponse as a WebException that the
                // catch below handles, so the else branch only logs other non-success statuses
                // that arrive as a response.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response != null)
                    {
                        // 200, 201 and 202 count as success, and only then is the body read as a
                        // JSON FileUploadResponse.
                        if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted || response.StatusCode == HttpStatusCode.Created)
                        {
                            var serialize= new DataContractJsonSerializer(typeof(FileUploadResponse));
                            var stream = response.GetResponseStream();
                            if (stream != null)
                            {
                                    
                                var fileUploadResponse = serialize.ReadObject(stream) as FileUploadResponse;

                                if (fileUploadResponse != null)
                                {
                                    string msg = string.Format("File Upload Response Code:{0} with following message: {1} and File Token: {2}", fileUploadResponse.Code, fileUploadResponse.Message, fileUploadResponse.Id);
                                    Logger.Info(msg);

                                    int codeValue;
                                    // A missing or non-numeric Code parses to 0. Only code 10
                                    // keeps the file token: Code 10 with FileToken abc gives FusId
                                    // abc, while any other code gives an empty FusId, and the
                                    // status code and message are still copied.
                                    int.TryParse( fileUploadResponse.Code, out codeValue);
                                    //FUSLite response changes
                                    fusDetails.FusId = codeValue == 10 ? Convert.ToString(fileUploadResponse.Id) : string.Empty;

                                    // We will hold the response and that will be send for reports and in UI
                                    fusDetails.ResponseStatusCode = fileUploadResponse.Code;
                                    fusDetails.ResponseMessage = fileUploadResponse.Message;

                                    Logger.Info(string.Format("File Upload Response code: {0} and File Token: {1}", codeValue, fusDetails.FusId));
                                }
                            }
                        }
                        else
                        {                            
                            Logger.Error(string.Format("Server error (HTTP {0}: {1}).", response.StatusCode, response.StatusDescription));
                        }
                    }
                }

                // Get the full name of EFileType from uploadtype query paramter to find whether normal FUS or Click Stream FUS.
                var uploadFileType =
                Enum.GetValues(typeof(EFileType))
               .Cast<EFileType>()
               .SingleOrDefault(fileType => uploadInfo.UploadType.Contains(fileType.ToString()));
                // Picks the single EFileType whose name appears in UploadType. If none matches,
                // the result is the enum's default. If more than one matches, SingleOrDefault
                // throws, the catch logs it, and FileType stays unset. This runs whether or not
                // the server accepted the upload.
                fusDetails.FileType = uploadFileType;
            }
            catch (Exception ex)
            {
                // Any failure after the domain check, such as an unreadable file or a
                // WebException, ends here, and the method returns with whatever fields were
                // already filled.
                Logger.Error("Exception occurred while uploading files " + ex.Message);
            }
            return fusDetails;
        }
    }
}
