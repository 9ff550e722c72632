using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.Notification
{
    /// <summary>
    /// Client of the agent's local web API (host and Katana port from the settings). The
    /// notification commands hold one; none of its members is called by them.
    /// </summary>
    public interface IWebApiClient
    {
    }

    public class WebApiClient : IWebApiClient
    {
        public WebApiClient(IKeyProvider keyProvider, string hostName, int port)
        {
            KeyProvider = keyProvider;
            HostName = hostName;
            Port = port;
        }

        public IKeyProvider KeyProvider { get; private set; }
        public string HostName { get; private set; }
        public int Port { get; private set; }
    }
}
