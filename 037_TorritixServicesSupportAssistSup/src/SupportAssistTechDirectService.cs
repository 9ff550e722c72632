/*
 * Fetches remote commands for a service tag from a web service and reports their run status back
 * over the injected REST client, accepting a reply only if its checksum matches. Both public calls
 * follow the same path: check the base URL's domain, build the command URL, put both API key
 * headers on the shared RestClient, send the request, deserialize the JSON reply, then cut the
 * "command" part out of the raw text and hash it against the reply's Checksum. The Unity-injected
 * RestClient and ETorritixApiKeyProvider must be set before either call.
 */
namespace Torritix.Services.SupportAssist.SupportAssistTechDirectService
{
    using System;
    using System.Text.RegularExpressions;
    using System.Net;

    using Torritix.Services.SupportAssist.CommonUtilities;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SecurityUtility;
    using Torritix.Services.SupportAssist.SupportAssistTechDirectService.Interfaces;
    using IRestClient = Torritix.Services.SupportAssist.SupportAssistTechDirectService.Interfaces.IRestClient;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WebServiceInfrastructure;

    using Unity;

    /// <summary>
    /// The SupportAssistTechDirectService Class.
    /// </summary>
    public class SupportAssistTechDirectService : ISupportAssistTechDirectService
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistTechDirectService), "");

        /// <summary>
        /// The Base Uri for the Web Service.
        /// </summary>
        private readonly string _supportAssistTechDirectServiceBaseUrl;

        /// <summary>
        /// The Key required for calling Api's from SATD.
        /// </summary>
        private const string SupportAssistInTdApiKey = "SupportAssistinTD-API-Key";

        /// <summary>
        /// The header name for the API key.
        /// </summary>
        private const string Apikey = "Apikey";

        /// <summary>
        /// Gets or sets the RestClient.
        /// </summary>
        [Dependency]
        public IRestClient RestClient { get; set; }

        /// <summary>
        /// Gets or sets the ETorritixApiKeyProvider.
        /// </summary>
        [Dependency]
        public IETorritixApiKeyProvider ETorritixApiKeyProvider { get; set; }

        /// <summary>
        /// The Constructor.
        /// </summary>
        /// <param name="url">The TechDirectServiceUrl.</param>
        public SupportAssistTechDirectService(string url)
        {
            // The URL is stored unchanged, and GetUrl appends "/command/" to it, so a base ending
            // in a slash yields a double slash in every request.
            this._supportAssistTechDirectServiceBaseUrl = url;
        }

        /// <summary>
        /// Method to GetRemoteCommandToExecute.
        /// </summary>
        /// <param name="requestCriteria">Response Criteria</param>
        /// <returns>Remote Command</returns>
        public RemoteCommandResponse GetRemoteCommandToExecute(RemoteCommandRequestCriteria requestCriteria)
        {
            try
            {
                Logger.Info(">> GetRemoteCommandToExecute");
                // A null criteria object is treated as "nothing to run" and yields null rather
                // than an exception.
                if (requestCriteria == null)
                {
                    Logger.Debug("RequestCriteria is default/null.");
                    return null;
                }

                // The domain check runs before any header is added or request sent, so a rejected
                // base URL produces no network traffic.
                if (!SecurityHelper.ValidateDomain(this._supportAssistTechDirectServiceBaseUrl))
                {
                    Logger.Error("Invalid Domain");
                    return null;
                }

                var getUrl = this.GetUrl(requestCriteria.ServiceTag, requestCriteria.AccessToken, requestCriteria.Mode);

                // Both headers are set on every call, but each helper only adds its key when it is
                // absent, so whatever values went in first stay on the shared client.
                this.AddSupportAssistInTdApiKeyToRequestHeader();
                this.AddSupportAssistInTechDirectETorritixApiKeyToRequestHeader();

                var response = this.RestClient.GetResponseStream(getUrl);

                // GetResponseStream returns null when the request fails, so this single check
                // covers both transport errors and an empty body.
                if (string.IsNullOrEmpty(response))
                {
                    Logger.Info("SATD Remote Command Query API Response is null");
                    return null;
                }

                var remoteCommand = ObjectSerializeDeserializeUtility.ReadToObject<RemoteCommandResponse>(response);

                if (remoteCommand == null)
                {
                    Logger.Info("Deserialized Remote Command is null");
                    return null;
                }

                // The checksum is computed over the raw command text as the server sent it, not
                // over a re-serialized object, so any formatting difference would change the hash.
                var commandJson = GetCommandJson(response);
                if (!IsProcureChecksumAndValidateSuccess(remoteCommand, commandJson))
                {
                    Logger.Error("CheckSum Validation Failed");
                    return null;
                }

                Logger.Debug("End - GetRemoteCommandToExecute");
                return remoteCommand;
            }
            catch (Exception ex)
            {
                // Every failure here, including a reply without a ",\"command\":" marker that
                // makes GetCommandJson index past the split result, ends as a null return.
                Logger.Error("Error in GetRemoteCommandToExecute", ex);
                return null;
            }
        }

        /// <summary>
        /// Method to SendCommandRunStatus
        /// </summary>
        /// <param name="remoteCommandStatus">Remote Command Status</param>
        /// <returns>The Remote Command.</returns>
        public RemoteCommandResponse SendCommandRunStatus(RemoteCommandStatus remoteCommandStatus)
        {
            try
            {
                Logger.Info(">> SendCommandRunStatus");
                if (remoteCommandStatus == null)
                {
                    Logger.Error("Argument is null: remoteCommandStatus");
                    // This throw is caught by the method's own catch block, logged a second time
                    // there and rethrown to the caller.
                    throw new ArgumentNullException("remoteCommandStatus");
                }

                if (!SecurityHelper.ValidateDomain(this._supportAssistTechDirectServiceBaseUrl))
                {
                    Logger.Error("Invalid Domain");
                    return null;
                }

                var putUrl = this.GetUrl(remoteCommandStatus.ServiceTag, remoteCommandStatus.AccessToken, remoteCommandStatus.Mode);

                this.AddSupportAssistInTdApiKeyToRequestHeader();
                this.AddSupportAssistInTechDirectETorritixApiKeyToRequestHeader();
                // Unlike the GET path, the reply is passed on without an empty check; a null or
                // empty string reaches ReadToObject directly.
                var response = this.RestClient.PutWithResponseStream<RemoteCommandStatus, RemoteCommandResponse>(putUrl, remoteCommandStatus);

                var remoteCommand = ObjectSerializeDeserializeUtility.ReadToObject<RemoteCommandResponse>(response);

                if (remoteCommand == null)
                {
                    Logger.Info("Remote Command is null");
                    return null;
                }

                var commandJson = GetCommandJson(response);
                if (!IsProcureChecksumAndValidateSuccess(remoteCommand, commandJson))
                {
                    Logger.Error("CheckSum Validation Failed");
                    return null;
                }

                Logger.Debug("End - SendCommandRunStatus Method");
                return remoteCommand;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in SendCommandRunStatus", ex);
                // Unlike GetRemoteCommandToExecute, failures propagate, so callers must handle
                // exceptions from this method.
                throw;
            }
        }

        /// <summary>
        /// Method to Get Service Tag List from Services
        /// </summary>
        /// <returns>ServiceTagCollection</returns>
        public ServiceTagCollection GetServiceTagList()
        {
            // No request is made; a newly constructed collection is returned on every call.
            return new ServiceTagCollection();
        }

        /// <summary>
        /// The Method to GetSupportAssistInTdAccessCardKey.
        /// </summary>
        /// <returns>SAInTD API Key.</returns>
        private string GetSupportAssistInTdAccessCardKey()
        {
            return this.ETorritixApiKeyProvider.GetSupportAssistInTdAccessCardKey();
        }

        /// <summary>
        /// The Method to GetSupportAssistInTechDirectETorritixApiKey.
        /// </summary>
        /// <returns>The API Key.</returns>
        private string GetSupportAssistInTechDirectETorritixApiKey()
        {
            return this.ETorritixApiKeyProvider.GetSupportAssistInTechDirectETorritixApiKey();
        }

        /// <summary>
        /// The method GetUrl
        /// </summary>
        /// <param name="serviceTag">Service Tag</param>
        /// <param name="accessToken">The AccessCard Token</param>
        /// <param name="mode">Mode - Interactive or schedule</param>
        /// <returns>The complete Url.</returns>
        private string GetUrl(string serviceTag, string accessToken, string mode)
        {
            return $"{this._supportAssistTechDirectServiceBaseUrl}/command/{serviceTag}?accessToken={WebUtility.UrlEncode(accessToken)}&mode={mode}";           
        }

        /// <summary>
        /// The method to Add SupportAssistInTdApiKey to Header.
        /// </summary>
        private void AddSupportAssistInTdApiKeyToRequestHeader()
        {
            var supportAssistInTdAccessCardKey = GetSupportAssistInTdAccessCardKey();

            // The key is fetched from the provider before the presence check, so the provider is
            // called even when the header already exists.
            if (!this.RestClient.Headers.ContainsKey(SupportAssistInTdApiKey))
            {
                this.RestClient.Headers.Add(SupportAssistInTdApiKey, supportAssistInTdAccessCardKey);
            }
        }

        /// <summary>
        /// The method to Add the API key to Header.
        /// </summary>
        private void AddSupportAssistInTechDirectETorritixApiKeyToRequestHeader()
        {
            var apiKey = GetSupportAssistInTechDirectETorritixApiKey();

            if (!this.RestClient.Headers.ContainsKey(Apikey))
            {
                this.RestClient.Headers.Add(Apikey, apiKey);
            }
        }

        /// <summary>
        /// Method to get CommandJson.
        /// </summary>
        /// <param name="responseJson">The input json.</param>
        /// <returns>Command Json</returns>
        private string GetCommandJson(string responseJson)
        {
            // Returning null here makes the checksum step hash a null input rather than throwing
            // in the split below.
            if (string.IsNullOrEmpty(responseJson))
            {
                Logger.Info("Input JSON is null. Command JSON cannot be retrieved.");
                return null;
            }

            // The split relies on the exact byte sequence ,"command": with no whitespace. For
            // {"checksum":"x","command":{"a":1}} the second piece is {"a":1}} and dropping its
            // last character, the closing brace of the outer object, leaves {"a":1}. This assumes
            // "command" is the last property; anything after it would stay in the hashed text.
            var jsonResponse = Regex.Split(responseJson, ",\"command\":");
            var commandJson = jsonResponse[1].Substring(0, jsonResponse[1].Length - 1);
            return commandJson;
        }

        /// <summary>
        /// Method to IsProcureChecksumAndValidateSuccess.
        /// </summary>
        /// <param name="response">The Remote Command.</param>
        /// <param name="inputJson">The Input in Json format.</param>
        /// <returns>bool</returns>
        private bool IsProcureChecksumAndValidateSuccess(RemoteCommandResponse response, string inputJson)
        {
            // The extracted command text is hashed and compared with the Checksum field of the
            // deserialized reply; a null reply object would throw here, but both callers check for
            // null first.
            return ChecksumValidatorUtility.VerifyData(ChecksumValidatorUtility.GetCheckSumValue(inputJson), response.Checksum);
        }
    }
}
