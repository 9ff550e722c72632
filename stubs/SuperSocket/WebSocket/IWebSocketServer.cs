// Stand-in for SuperSocket 1.6's WebSocket server contract (SuperSocket.WebSocket), not served by NuGet
// here: the service type under which the agent's container registers WebSocketServer.
namespace SuperSocket.WebSocket
{
    public interface IWebSocketServer
    {
    }
}
