using System;
using System.IO;
using System.Threading;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    /// <summary>
    /// Request/response over the agent's pipe: connects on construction, SendRequest waits for the agent's answer.
    /// </summary>
    public class CommunicationPipeClientHelper : ICommunicationPipeClientHelper
    {
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(60);
        private readonly ICommunicationPipeClient _client;
        private readonly AutoResetEvent _responseArrived = new AutoResetEvent(false);
        private string _response;

        public CommunicationPipeClientHelper()
            : this(new CommunicationPipeClient())
        {
        }

        public CommunicationPipeClientHelper(ICommunicationPipeClient client)
        {
            _client = client;
            _client.OnMessageReceived += (sender, e) =>
            {
                _response = e.Message;
                _responseArrived.Set();
            };
            _client.OnPipeClosed += (sender, e) => _responseArrived.Set();
            _client.Connect();
        }

        /// <summary>
        /// The last answer received.
        /// </summary>
        public string GetRecentResponse
        {
            get { return _response; }
        }

        public string SendRequest(string requestCommand)
        {
            _response = null;
            _responseArrived.Reset();
            _client.SendMessage(requestCommand);
            if (!_responseArrived.WaitOne(ResponseTimeout) || _response == null)
            {
                throw new IOException("No response from the agent over the pipe");
            }
            return _response;
        }

        public void ClosePipe()
        {
            _client.Disconnect();
        }
    }
}
