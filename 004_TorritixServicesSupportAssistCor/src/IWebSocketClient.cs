/*
 * WebSocket client contract whose outcomes arrive through events: server messages as strings,
 * connection state changes, disconnection and exceptions.
 */
using System;

namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure
{
    public interface IWebSocketClient
    {
        event EventHandler<string> OnServerMessageReceived;
        event EventHandler<WsClientConnectionState> OnConnected;
        event EventHandler OnDisConnected;
        event EventHandler<Exception> OnError;

        WsClientConnectionState ConnectionState { get; }

        /// <summary>
        /// The timeout is a byte, so it cannot exceed 255 seconds; it defaults to 30.
        /// </summary>
        void Connect(string url, string protocol, string certificatePath, byte maxConnectionTimeOutinSec = 30);

        void SendMessage(string message);

        void Disconnect();

        void Dispose();
    }
}
