using System;
using System.IO;
using System.Net;
using System.Text;
using Torritix.Services.SupportAssist.Notification;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ClientApis
{
    /// <summary>
    /// The relay of InvokeWebApiCall through the agent's IWebApiClient (028), which holds the local web site's
    /// host and Katana port but no call of its own.
    /// </summary>
    public static class WebApiClientRelay
    {
        /// <summary>Calls relativeUrl on the local site with the HTTP verb (GET when empty) and body; returns the reply body.</summary>
        public static string InvokeWebApiCall(this IWebApiClient webApiClient, string relativeUrl, string httpVerb, string body)
        {
            var client = (WebApiClient)webApiClient;
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri("http://" + client.HostName + ":" + client.Port + "/"), relativeUrl ?? string.Empty));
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
