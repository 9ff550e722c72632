/*
 * Builds and sends authenticated file uploads to two kinds of endpoint through one shared upload
 * path in FileUploadBase. Each class keeps the URL or URLs it was constructed with. Its UploadFile
 * packs the caller's arguments into a FileUploadRequestParams and hands it to UploadFileWithInfo.
 * That base method calls back into the class's GetGeneratedKey when no access token was given, and
 * into its GetRequest to add endpoint-specific headers on top of the common ones. AzureFileUpload
 * identifies the device by service tag and marks the token with a prefix, while FileUpload sends
 * service tag, serial number and file type headers and picks the token header name by upload kind.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using System;
using System.IO;
using System.Net;

namespace Torritix.Services.SupportAssist.FileUpload
{
    /// <summary>
    /// Upload client whose key does not depend on the click-stream flag and whose token goes in one
    /// header with a prefix, rather than under a header name that changes.
    /// </summary>
    public class AzureFileUpload : FileUploadBase, IAzureFileUpload, IBaseFileUpload
    {       
        #region Dependency Injection

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AzureFileUpload));

        /// <summary>
        /// Target for every upload from this instance, click-feed ones included, since this class
        /// has no separate click-stream URL.
        /// </summary>
        private readonly string _azureFileUploadUrl;

        public AzureFileUpload(string url)
        {
            _azureFileUploadUrl = url;
        }

        #endregion Resolving Dependency

        #region FileUploadBase Abstract Methods Implementaion

        /// <summary>
        /// Returns the same per-environment key whatever isClickFeedUpload is, because
        /// GetGeneratedKeyForAzure takes no flag.
        /// </summary>
        public override string GetGeneratedKey(bool isClickFeedUpload)
        {
            return KeyProvider.GetGeneratedKeyForAzure();
        }

        public override HttpWebRequest GetRequest(FileUploadRequestParams reqParams)
        {
            // The shared headers already include UploadType, so UploadFileWithInfo must assign
            // UploadType before it calls this method.
            HttpWebRequest request = GetRequestWithCommonHeaders(reqParams);

            // fusEOM changes
            request.Headers.Add("DeviceID", reqParams.DeviceDetails.ServiceTag);
            // The service tag fills DeviceID, paired with a fixed DeviceIDType value naming that
            // identifier.
            request.Headers.Add("DeviceIDType", "Servicetag");

            // During API and IDM based upload, the prefix will change
            var authTokenPrefix = reqParams.IsAnonymousUpload ? "API-" : "IDM-";
            // IsAnonymousUpload is set by UploadFileWithInfo only when it substituted a generated
            // key, so a generated key is sent as API- plus the key and a caller's token as IDM-
            // plus the token, both under AuthToken.
            request.Headers.Add("AuthToken", authTokenPrefix + reqParams.AccessToken);
            return request;
        }

        #endregion FileUploadBase Abstract Methods Implementaion

        #region AzureFileUpload-Spefiic Methods

        /// <summary>
        /// File Upload Azure REST service
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="customerContact"></param>
        /// <param name="isPeriodic"></param>
        /// <param name="batchId"></param>
        /// <param name="accessToken"></param>
        /// <param name="deviceDetails"></param>
        /// <returns></returns>
        public FusDetails UploadFile(string fileName, CustomerContact customerContact, bool isPeriodic, string batchId, string accessToken, DeviceDetails deviceDetails, bool isClickFeedUpload = false, string regId = "")
        {
            Logger.Info("Initiated file upload to Azure server.");
            // Starts empty so that a failure logged below still returns a non-null FusDetails with
            // no FusId.
            FusDetails fusDetails = new FusDetails();
            try
            {

                FileUploadRequestParams fileUploadParams = new FileUploadRequestParams
                {
                    Url = _azureFileUploadUrl,
                    Filename = fileName,
                    AccessToken = accessToken,
                    CustomerContact = customerContact,
                    DeviceDetails = deviceDetails,
                    RegId = regId,
                    IsPeriodic = isPeriodic,
                    IsClickFeedUpload = isClickFeedUpload
                };

                // Domain check, key fallback, sending and response parsing all happen in the base,
                // which catches its own exceptions and returns an empty FusDetails on failure.
                fusDetails = UploadFileWithInfo(fileUploadParams);
            }
            catch (Exception ex)
            {
                Logger.Error("Unknown exception occurred during File Upload to Azure server", ex);
            }

            return fusDetails;
        }

        #endregion AzureFileUpload-Spefiic Methods
    }

    /// <summary>
    /// Upload client with two targets, chosen on each call by the click-feed flag.
    /// </summary>
    public class FileUpload : FileUploadBase, IFileUpload, IBaseFileUpload
    {
        #region Dependency Injection

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(FileUpload));

        /// <summary>
        /// Used for normal uploads; _clickStreamUrl below is used for click-feed uploads, and
        /// UploadFile picks between them per call.
        /// </summary>
        private readonly string _endpointUrl;
        private readonly string _clickStreamUrl;

        public FileUpload(string url, string clickFeedUrl)
        {
            _endpointUrl = url;
            _clickStreamUrl = clickFeedUrl;
        }

        #endregion Resolving Dependency

        #region FileUploadBase Abstract Methods Implementaion

        public override string GetGeneratedKey(bool isClickFeedUpload)
        {
            // Passes the click-feed flag through, so click-stream uploads get a key drawn at
            // random from that environment's click-stream set and other uploads get the
            // environment's single key.
            return KeyProvider.GetGeneratedKey(isClickFeedUpload);
        }

        public override HttpWebRequest GetRequest(FileUploadRequestParams reqParams)
        {
            HttpWebRequest request = GetRequestWithCommonHeaders(reqParams);
            request.Headers.Add("ServiceTag", reqParams.DeviceDetails.ServiceTag);

            // For these two platform names the service tag is sent a second time as the serial
            // number; every other platform sends DeviceDetails.SerialNumber.
            if (reqParams.DeviceDetails.Platform == "Torritix Inc."
                || reqParams.DeviceDetails.Platform == "Alienware")
            {
                request.Headers.Add("SerialNumber", reqParams.DeviceDetails.ServiceTag);
            }
            else
            {
                request.Headers.Add("SerialNumber", reqParams.DeviceDetails.SerialNumber);
            }

            // The header name rather than its value marks the token kind: a generated key goes
            // under Token and a caller's token under UserToken.
            string tokenType = reqParams.IsAnonymousUpload ? "Token" : "UserToken";
            request.Headers.Add(tokenType, reqParams.AccessToken);

            // Example: report.zip gives extension .zip and a FileType of zip; a name with no
            // extension leaves FileType empty, and the header is still sent.
            string extenstion = Path.GetExtension(reqParams.Filename);
            string fileType = string.Empty;
            if (!string.IsNullOrEmpty(extenstion))
                fileType = extenstion.Replace(".", "");

            request.Headers.Add("FileType", fileType);
            return request;
        }

        #endregion FileUploadBase Abstract Methods Implementaion

        #region FileUpload- Spefiic Methods

        /// <summary>
        /// File Upload REST service
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="customerContact"></param>
        /// <param name="isPeriodic"></param>
        /// <param name="batchId"></param>
        /// <param name="accessToken"></param>
        /// <param name="deviceDetails"></param>
        /// <returns></returns>
        public FusDetails UploadFile(string fileName, CustomerContact customerContact, bool isPeriodic, string batchId, string accessToken, DeviceDetails deviceDetails, bool isClickFeedUpload = false, string regId = "")
        {
            FusDetails fusDetails = new FusDetails();
            try
            {
                // Example: isClickFeedUpload true posts to the click-stream URL and logs
                // Click-Stream; false posts to the endpoint URL and logs FUSLite.
                string uploadUri = isClickFeedUpload ? _clickStreamUrl : _endpointUrl;
                string uploadType = isClickFeedUpload ? "Click-Stream" : "FUSLite";

                Logger.Info("Initiated file upload to " + uploadType + " server");

                FileUploadRequestParams fileUploadParams = new FileUploadRequestParams
                {
                    Url = uploadUri,
                    Filename = fileName,
                    AccessToken = accessToken,
                    CustomerContact = customerContact,
                    DeviceDetails = deviceDetails,
                    RegId = regId,
                    IsPeriodic = isPeriodic,
                    IsClickFeedUpload = isClickFeedUpload,
                };

                // A failed upload comes back from the base as an empty FusDetails rather than as
                // an exception, so callers see an empty FusId.
                fusDetails = UploadFileWithInfo(fileUploadParams);
            }
            catch (Exception ex)
            {
                Logger.Error("Unknown exception occurred during File Upload to FUSLite server", ex);
            }

            return fusDetails;
        }

        #endregion FileUpload- Spefiic Methods
    }
}
