namespace Torritix.Services.SupportAssist.SupportAssistTechDirectService
{
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SecurityUtility;
    using Torritix.Services.SupportAssist.SupportAssistTechDirectService.Interfaces;
    using Torritix.Services.SupportAssist.UtilityFiles;

    using Newtonsoft.Json;

    /// <summary>
    /// The RestClient class.
    /// </summary>
    public class RestClient : IRestClient
    {
        /// <summary>
        /// The _logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(RestClient), "");

        /// <summary>
        /// The common name expected in the server certificate.
        /// </summary>
        private const string CertificateCommonName = ".vendor.example";

        /// <summary>
        /// Initializes a new instance of the <see cref="RestClient"/> class.
        /// </summary>
        public RestClient()
        {
            Headers = new System.Collections.Generic.Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the Headers.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// The GetResponse.
        /// </summary>
        /// <typeparam name="TResponseDto">Deserialized Response Object</typeparam>
        /// <param name="requestUri">The request Uri.</param>
        /// <returns>
        /// Returns Deserialized Response Object
        /// </returns>
        public TResponseDto GetResponse<TResponseDto>(string requestUri)
        {
            // Every failure, including network, TLS and deserialization errors, is logged and
            // turned into default(TResponseDto); nothing is thrown to the caller.
            try
            {
                Logger.Debug("> GetResponse");
                var request = this.CreateGetHttpWebRequestAndAddHeaders(requestUri);

                TResponseDto destination = default(TResponseDto);

                // The callback is set on this request only, so the common-name check applies to
                // this call and leaves the process-wide certificate policy untouched.
                request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, CertificateCommonName);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    var serializer = new DataContractJsonSerializer(typeof(TResponseDto));

                    var stream = response.GetResponseStream();
                    if (stream == null)
                    {
                        // A missing body yields the default of TResponseDto, which is null for
                        // reference types, so callers cannot tell it from a failed call.
                        return destination;
                    }

                    destination = (TResponseDto)serializer.ReadObject(stream);
                }

                Logger.Debug("<< GetResponse");
                return destination;
            }
            catch(Exception ex)
            {
                Logger.Error("Error in GetResponse Method", ex);
                return default(TResponseDto);
            }
        }

        /// <summary>
        /// Method to GetResponseStream
        /// </summary>
        /// <param name="requestUri">The request Uri</param>
        /// <returns>The Json Response.</returns>
        public string GetResponseStream(string requestUri)
        {
            // Returns null on any failure, so callers should treat null and empty text alike as no
            // response.
            try
            {
                Logger.Debug(">> GetResponseStream");
                var request = CreateGetHttpWebRequestAndAddHeaders(requestUri);

                string response = string.Empty;

                request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, CertificateCommonName);

                using (var returnedResponse = (HttpWebResponse)request.GetResponse())
                {

                    var stream = returnedResponse.GetResponseStream();
                    // The reader is read to the end while the response is still open; the body is
                    // returned as raw text so the caller can checksum the exact bytes received.
                    response = stream == null ? null : new StreamReader(stream).ReadToEnd();
                }

                Logger.Debug("<< GetResponseStream");
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in GetResponseStream Method", ex);
                return null;
            }
        }

        /// <summary>
        /// The Method to Put.
        /// </summary>
        /// <typeparam name="TRequestDto">Dto Class Name which is to be sent to the web service.</typeparam>
        /// <typeparam name="TResponseDto">Deserialized Response Object</typeparam>
        /// <param name="requestUri">The request Uri.</param>
        /// <param name="requestDto">Object to be sent as request body.</param>
        /// <returns>Deserialized Response Object</returns>
        public TResponseDto Put<TRequestDto, TResponseDto>(string requestUri, TRequestDto requestDto)
        {
            try
            {
                Logger.Debug("> Put");

                var request = this.CreatePutHttpWebRequestAndAddHeaders(requestUri);

                TResponseDto destination = default(TResponseDto);

                // The validation callback is added before GetRequestStream opens the connection,
                // so the TLS handshake runs through it.
                request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, CertificateCommonName);

                // The body must be fully written before GetResponse is called, because
                // HttpWebRequest sends the request only when the response is requested.
                using (var stream = request.GetRequestStream())
                {
                    string requestJson = JsonConvert.SerializeObject(requestDto);
                    // The JSON is sent as UTF-8 with no byte order mark, so Content-Type needs no
                    // charset.
                    byte[] byteArray = Encoding.UTF8.GetBytes(requestJson);

                    stream.Write(byteArray, 0, byteArray.Length);

                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        destination = this.GetObjectFromJsonResponse<TRequestDto, TResponseDto>(response);
                    }

                    // Close is called after the response has been read; the using block would
                    // close the stream anyway.
                    stream.Close();
                }

                Logger.Debug("<< Put");
                return destination;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in Put Method", ex);
                return default(TResponseDto);
            }
        }

        /// <summary>
        /// The Method to Put.
        /// </summary>
        /// <typeparam name="TRequestDto">Dto Class Name which is to be sent to the web service.</typeparam>
        /// <typeparam name="TResponseDto">Deserialized Response Object</typeparam>
        /// <param name="requestUri">The request Uri.</param>
        /// <param name="requestDto">Object to be sent as request body.</param>
        /// <returns>Json Response Object</returns>
        public string PutWithResponseStream<TRequestDto, TResponseDto>(string requestUri, TRequestDto requestDto)
        {
            // The TResponseDto type parameter is not used here; the raw JSON string is returned
            // instead.
            try
            {
                Logger.Debug(">> PutWithResponseStream");

                var request = this.CreatePutHttpWebRequestAndAddHeaders(requestUri);

                string jsonResponse;

                // Same ordering as in Put: attach the certificate check, write the body, then
                // request the response.
                request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, CertificateCommonName);
                using (var stream = request.GetRequestStream())
                {
                    string requestJson = JsonConvert.SerializeObject(requestDto);
                    byte[] byteArray = Encoding.UTF8.GetBytes(requestJson);

                    stream.Write(byteArray, 0, byteArray.Length);
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        var responseStream = response.GetResponseStream();

                        jsonResponse = responseStream == null
                                    ? null
                                    : new StreamReader(responseStream).ReadToEnd();
                    }

                    stream.Close();
                }

                Logger.Debug("<< PutWithResponseStream");
                return jsonResponse;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in PutWithResponseStream Method", ex);
                return null;
            }
        }

        /// <summary>
        /// The CreateGetHttpWebRequestAndAddHeaders Method.
        /// </summary>
        /// <param name="requestUri">The request Url.</param>
        /// <returns>HttpWebRequest</returns>
        private HttpWebRequest CreateGetHttpWebRequestAndAddHeaders(string requestUri)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.Method = "GET";
            request.Accept = "application/json";
            request.UserAgent = ApplicationConstant.UserAgentValue;

            // Every entry in Headers is copied onto each request, so values added once by the
            // service stay for all later calls on this instance.
            foreach (var key in this.Headers)
            {
                // WebHeaderCollection.Add throws for restricted headers such as Content-Type or
                // User-Agent, so these must not be put in Headers.
                request.Headers.Add(key.Key, this.Headers[key.Key]);
            }

            return request;
        }

        /// <summary>
        /// CreatePutHttpWebRequestAndAddHeaders Method.
        /// </summary>
        /// <param name="requestUri">The request Url.</param>
        /// <returns>HttpWebRequest</returns>
        private HttpWebRequest CreatePutHttpWebRequestAndAddHeaders(string requestUri)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.Method = "PUT";
            request.ContentType = "application/json";
            request.UserAgent = ApplicationConstant.UserAgentValue;

            foreach (var key in this.Headers)
            {
                request.Headers.Add(key.Key, this.Headers[key.Key]);
            }

            return request;
        }

        /// <summary>
        /// The method GetObjectFromJsonResponse.
        /// </summary>
        /// <typeparam name="TRequestDto">Dto Class Name which is to be sent to the web service.</typeparam>
        /// <typeparam name="TResponseDto">Deserialized Response Object</typeparam>
        /// <param name="response">Http web response</param>
        /// <returns>Deserialized Response Object</returns>
        private TResponseDto GetObjectFromJsonResponse<TRequestDto, TResponseDto>(HttpWebResponse response)
        {
            // TRequestDto is not used; it only mirrors the type parameters of the calling method.
            var serializer = new DataContractJsonSerializer(typeof(TResponseDto));

            var stream = response.GetResponseStream();
            if (stream == null)
            {
                return default(TResponseDto);
            }

            TResponseDto sourceToReturn = (TResponseDto)serializer.ReadObject(stream);
            return sourceToReturn;
        }
    }
}
