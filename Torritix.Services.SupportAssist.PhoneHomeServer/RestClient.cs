using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// JSON over HTTP(S): the request object is sent as the body (POST/PUT), the response body is read as TResponseDto.
    /// The server certificate is checked as the agent's other clients check it.
    /// </summary>
    public class RestClient : IRestClient
    {
        public TResponseDto PerformAction<TRequestDto, TResponseDto>(HttpRestVerb verb, string requestUriString, Dictionary<string, string> requestHeaders, TRequestDto requestDto)
        {
            HttpWebRequest request = CreateRequest(verb, requestUriString, requestHeaders);
            if (verb == HttpRestVerb.POST || verb == HttpRestVerb.PUT)
            {
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(requestDto));
                request.ContentType = "application/json";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            return Read<TResponseDto>(request);
        }

        public T GetResponse<T>(string requestUriString, Dictionary<string, string> requestHeaders)
        {
            return Read<T>(CreateRequest(HttpRestVerb.GET, requestUriString, requestHeaders));
        }

        private static HttpWebRequest CreateRequest(HttpRestVerb verb, string requestUriString, Dictionary<string, string> requestHeaders)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUriString);
            request.Method = verb.ToString();
            request.UserAgent = ApplicationConstant.UserAgentValue;
            request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");
            if (requestHeaders != null)
            {
                foreach (var header in requestHeaders)
                {
                    request.Headers[header.Key] = header.Value;
                }
            }

            return request;
        }

        private static T Read<T>(HttpWebRequest request)
        {
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }
    }
}
