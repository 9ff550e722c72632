using Torritix.Services.SupportAssist.Logger;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace Torritix.Services.SupportAssist.SupportAssistBrowserHelper
{
    public class SignalRPersistentClient
    {
        #region Variables
        private string _listeningPort;
        public string SignalRUrl { get; set; }
        public string ESupportId { get; set; }
        public string ListeningPort
        {
            get
            {
                return _listeningPort;
            }

            set
            {
                if (ServicePorts.Contains(value))
                {
                    _listeningPort = value;
                }
            }
        }
        public Connection Connection { get; set; }
        public DateTime LastActivityTimeStamp { get; set; }
        public static SignalRPersistentClient Instance => _instance ?? (_instance = new SignalRPersistentClient());
        private static SignalRPersistentClient _instance;
        private ILogger _logger;
        private ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(SignalRPersistentClient), string.Empty));
        private static readonly List<string> ServicePorts = new List<string> { "8884", "8883", "8886", "8885" };
        public ApplicationConstant ApplicationConstant { get; set; }
        #endregion

        #region Private methods

        private async void StartService(string url, string eSupId)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                Connection = new Connection(url, $"uid={ESupportId}");
                Connection.Received += ProcessRequest;
                Connection.TransportConnectTimeout = TimeSpan.FromMinutes(60);
                await Connection.Start();
                LastActivityTimeStamp = DateTime.Now;
            }
            catch (Exception exception)
            {
                Logger.Error($"An exception occurred while starting SignalR connection:{exception}");
            }
        }
        private void ProcessRequest(string data)
        {
            try
            {
                LastActivityTimeStamp = DateTime.Now;
                var responseData = GetResponseFromService(data);
                ProcessResponse(responseData);
            }

            catch (Exception exception)
            {
                Logger.Error($"An exception occurred while processing the request from SignalR server:{exception}");
            }
        }

        private void ProcessResponse(string responseData)
        {
            try
            {
                LastActivityTimeStamp = DateTime.Now;
                Connection.Send(responseData).Wait();
                Logger.Info("Response sent:" + responseData);
            }
            catch (Exception exception)
            {
                Logger.Error($"An exception occurred while sending the response to SignalR server:{exception}");
            }
        }
        #endregion

        #region Public methods
        public void Initialize(Dictionary<string, string> commandLineArgs)
        {
            try
            {
                SignalRUrl = ApplicationConstant.SignalRServerUrl;
                ESupportId = HttpUtility.UrlEncode(commandLineArgs.FirstOrDefault(x => x.Key.ToLower().Contains("id")).Value);
                ListeningPort = commandLineArgs.FirstOrDefault(x => x.Key.ToLower().Equals("port")).Value;
                StopSignalRConnection();
                StartService(SignalRUrl, ESupportId);
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occurred while initializing SignalR :" + exception.Message);
            }
        }

        public void StopSignalRConnection()
        {
            if (Instance.Connection != null && Instance.Connection.State == ConnectionState.Connected)
            {
                Logger.Info("Stopping the existing connection");
                Instance.Connection.Stop();
            }
        }

        public string GetResponseFromService(string data)
        {
            try
            {
                Logger.Info("Data received from SignalR server:" + data);
                var helperUri = new Uri(data);
                if (ListeningPort == null)
                {
                    // A port outside ServicePorts was refused: relay nothing rather than call the default port.
                    throw new InvalidOperationException("No listening port among " + string.Join(",", ServicePorts));
                }

                var serviceUrl = ApplicationConstant.LoopbackAddress + ":" + ListeningPort;
                var queryNameValuePairs = HttpUtility.ParseQueryString(helperUri.Query);
                var queryString = string.Empty;
                var postdata = HttpUtility.UrlDecode(queryNameValuePairs["postdata"]);
                if (postdata != null)
                {
                    queryString = postdata;
                }
                
                queryNameValuePairs.Remove("postdata");
                var request = (HttpWebRequest)WebRequest.Create(serviceUrl + $"{helperUri.LocalPath}?{queryNameValuePairs}");
                request.Method = queryString == null || queryString.Equals(string.Empty) || queryString.Equals("undefined") ? "GET" : "POST";
                request.Referer = "http://browserhelper-agent.example";
                request.Headers["origin"] = "http://browserhelper-agent.example";
                request.Timeout = 3600000;
                if (request.Method == "POST")
                {
                    using (var stream = request.GetRequestStream())
                    {
                        Logger.Info("Method name:" + helperUri.LocalPath.Split('/')[2] + " Request body:" + queryString);
                        var bytes = Encoding.ASCII.GetBytes(queryString);
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Close();
                    }
                }
                else
                {
                    Logger.Info("Method name:" + helperUri.LocalPath.Split('/')[2]);
                }
                
                using (var webResponse = request.GetResponse())
                {
                    var result = string.Empty;
                    var dataStream = webResponse.GetResponseStream();
                    // Open the stream using a StreamReader for easy access.
                    if (dataStream != null)
                    {
                        var reader = new StreamReader(dataStream, System.Text.Encoding.UTF8);
                        result = reader.ReadToEnd();
                        reader.Close();
                    }
                    return result;
                }
            }
            catch (Exception exception)
            {
                Logger.Error($"An exception occurred while getting the response from HTTP Listener:{exception}");
            }
            return string.Empty;
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var isValid = false;
            try
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                if (chain != null && chain.ChainStatus != null)
                {
                    for (var i = 0; i < chain.ChainStatus.Length; i++)
                    {
                        if (chain.ChainStatus.Any() && chain.ChainStatus[i].Status == X509ChainStatusFlags.UntrustedRoot)
                        {
                            if (chain.ChainPolicy != null)
                            {
                                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                                chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                                if (!chain.Build((X509Certificate2)certificate))
                                {
                                    isValid = false;
                                    Logger.Error("Chain is invalid for SignalR server certificate");
                                }
                                else
                                {
                                    isValid = true;
                                    Logger.Info("SignalR certificate is valid");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occurred while validating for SignalR server certificate" + exception);
            }

            return isValid;
        }
        #endregion

        #region Constructor
        private SignalRPersistentClient()
        {
            ApplicationConstant = new ApplicationConstant();
        }
        #endregion
    }
}
