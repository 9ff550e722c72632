/*
 * Turns a response string into a MessageEventArguments event, raised on the caller's thread;
 * SetResponse does nothing when no handler is subscribed.
 */
using Torritix.Services.SupportAssist.WebsocketConnection;
using System;
using Torritix.Services.SupportAssist.CommunicationPipe;

namespace Torritix.Services.SupportAssist.SupportAssist
{
    public class SAClientMessageDispatcher : IWebSocketClientMessageDispatcher
    {
        public event EventHandler<MessageEventArguments> OnMessageReceived;
        public void SetResponse(string responseData)
        {
            OnMessageReceived?.Invoke(this, new MessageEventArguments(responseData));
        }
    }
}
