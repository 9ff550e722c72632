/*
 * Defines the socket contracts: IWebSocketClient extends the basic connect, send and disconnect
 * operations with a WebSocket4Net lifecycle and an AppClosed event. Also declares two message
 * delegates and static holders shared across the process.
 */
using System;
using System.Net.Sockets;
using CdmMessaging;
using CdmMessaging;
using Newtonsoft.Json;
using WebSocket4Net;
using IxviDex.Events;

namespace MessageRouting
{
    public interface ISocketOperations
    {
        void Connect();
        void Send(string message);
        void Disconnect();
    }

    public interface IWebSocketClient : ISocketOperations
    {
        event EventHandler<AppCloseEventArgs> AppClosed;
        WebSocket WebSocket { get; }
        void Open();
        void Reconnect();
        void Close();
        bool IsNetworkAndBatterSubscribe { get; set; }
    }

    internal sealed class TokenHolder
    {
        /// <summary>
        /// Typed as object, so readers must cast it to the expected type.
        /// </summary>
        internal static object Token;
    }

    /// <summary>
    /// Returns a MessageBase, so a handler can reply with a message.
    /// </summary>
    public delegate MessageBase MessageCallback(MessageBase message);
    /// <summary>
    /// Returns an AckResponse instead of a message.
    /// </summary>
    public delegate AckResponse MessageHandler(MessageBase message);

    internal sealed class HandlerStore
    {
        internal static MessageBase Handler;
    }
}
