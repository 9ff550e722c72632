using CdmMessaging.Controller;
using CdmMessaging.Message;
using SuperSocket.WebSocket;
using SuperSocket.SocketBase.Protocol;
using IxviDex.Events;
using CdmMessaging.Message.DataMessage;

namespace MessageRouting
{
    internal sealed class SessionStore
    {
        /// <summary>
        /// Static, so it holds one session at a time; storing a new session replaces the earlier
        /// one.
        /// </summary>
        internal static WebSocketSession Session;
    }
}
