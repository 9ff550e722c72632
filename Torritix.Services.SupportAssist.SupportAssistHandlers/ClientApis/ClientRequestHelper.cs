using System;
using System.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Torritix.Services.SupportAssist.Notification;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ClientApis
{
    /// <summary>
    /// Runs a ClientRequest of a local client.
    /// </summary>
    public interface IClientRequestHelper
    {
        string Execute(ClientRequest request);
    }

    /// <summary>
    /// InvokeWebApiCall (relayed through IWebApiClient, see WebApiClientRelay): SecondArgument is the address on the agent's local web site, ThiredArgument the HTTP
    /// verb and FourthArgument the body (the keys as 038 sends them); the reply body is the answer.
    /// </summary>
    public class ClientRequestHelper : IClientRequestHelper
    {
        [Dependency]
        public IWebApiClient WebApiClient { get; set; }

        public string Execute(ClientRequest request)
        {
            if (!string.Equals(request?.RequestType, ClientApi.InvokeWebApiCall.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Unknown client request type: " + request?.RequestType);
            }
            Func<string, string> argument = key => request.RequestArguments?.FirstOrDefault(a => a.Key == key)?.Value;
            return WebApiClient.InvokeWebApiCall(argument("SecondArgument"), argument("ThiredArgument"), argument("FourthArgument"));
        }
    }
}
