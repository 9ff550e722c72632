using System;
using System.IO;
using System.Net;
using System.Text;
using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.WorkflowEngine
{
    /// <summary>
    /// Client of the agent's local web site (HostName:KatanaPort) through which client requests of type
    /// InvokeWebApiCall are relayed.
    /// </summary>
    public interface IWebApiClient
    {
        /// <summary>Calls relativeUrl on the local site with the HTTP verb (GET when empty) and body; returns the reply body.</summary>
        string InvokeWebApiCall(string relativeUrl, string httpVerb, string body);
    }

    public class WebApiClient : IWebApiClient
    {
        private readonly IKeyProvider _keyProvider;
        private readonly string _baseUrl;

        public WebApiClient(IKeyProvider keyProvider, string hostName, int port)
        {
            _keyProvider = keyProvider;
            _baseUrl = "http://" + hostName + ":" + port + "/";
        }

        public string InvokeWebApiCall(string relativeUrl, string httpVerb, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(_baseUrl), relativeUrl ?? string.Empty));
            request.Method = string.IsNullOrEmpty(httpVerb) ? "GET" : httpVerb.ToUpperInvariant();
            if (!string.IsNullOrEmpty(body) && request.Method != "GET")
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
