/*
 * Keeps one WebSocketSession in a static field shared across the process, so a new assignment
 * replaces the session every reader sees.
 */
using CdmMessaging;
using CdmMessaging;
using SuperSocket.WebSocket;
using SuperSocket.SocketBase.Protocol;
using IxviDex.Events;
using CdmMessaging;

namespace MessageRouting
{
    internal sealed class SessionStore
    {
        internal static WebSocketSession Session;
    }
}
