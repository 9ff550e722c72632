/*
 * Broadcasts forwarded event data through one shared WebSocket host set by SetTarget; the base
 * sender reaches that host through GetTransport.
 */
using System;
using IxviDex.Events;

namespace MessageRouting
{
    public sealed class EventForwarder : MessageSenderBase
    {
        private IWebSocketHost _client;

        private EventForwarder()
        {
        }

        private static readonly Lazy<EventForwarder> LazyCdmDllCaller = new Lazy<EventForwarder>(() => new EventForwarder());

        public static EventForwarder Instance => LazyCdmDllCaller.Value;

        public void SetTarget(IWebSocketHost Client)
        {
            _client = Client;
        }

        protected override ISocketOperations GetTransport()
        {
            return _client;
        }

        public void ForwardEvent(object emcSenderData)
        {
            // Reads the field once so the null check and the broadcast use the same host; events
            // forwarded before SetTarget are dropped.
            var tmpClient = _client;
            tmpClient?.Broadcast(emcSenderData);
        }
    }

}
