/*
 * WebSocket connection states start at None = -1, so Connecting is 0; CONNECTED aliases Open.
 */
namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure
{
    public enum WsClientConnectionState
    {
        None = -1,
        Connecting,
        Open,
        Closing,
        Closed,
        CONNECTED = Open
    }
}
