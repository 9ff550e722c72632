using System;
using System.Threading;

namespace Migration
{
    public interface IMessageSender
    {
        /// <summary>
        /// Every send needs a resolver, which maps a name to an IMessageChannel.
        /// </summary>
        void SendMessage(string topic, string message, IConnectionSettings settings, CancellationToken cancellationToken, IRouteResolver resolver);
        /// <summary>
        /// scheduledAt defaults to null when omitted; sequence and channel are always required from
        /// the caller.
        /// </summary>
        void ScheduleMessage(string topic, string payload, IConnectionSettings settings, CancellationToken cancellationToken, IChannel channel, long sequence, DateTime? scheduledAt = default(DateTime?));
        bool IsConnected();
        bool IsReady();
        bool IsClosed();
        bool HasTopic(string topic);
        event PairingRequestHandler MessageReceived;
    }
}
