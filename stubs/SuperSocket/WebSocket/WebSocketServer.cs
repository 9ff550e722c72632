// Stand-in for SuperSocket 1.6's WebSocket server (SuperSocket.WebSocket.WebSocketServer), not served by
// NuGet here: listens on the configured address and port, over TLS with the configured certificate or over
// plain TCP without one, answers the RFC 6455 opening handshake (with the client's subprotocol) and runs one
// WebSocketSession per client.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;

namespace SuperSocket.WebSocket
{
    public class WebSocketServer : IWebSocketServer, IDisposable
    {
        /// <summary>Ping periods of TLS sessions: for a few seconds after a message, and otherwise (see WebSocketSession.StartPings).</summary>
        private const int TlsPingMilliseconds = 10, TlsIdlePingMilliseconds = 100;
        private readonly ConcurrentDictionary<string, WebSocketSession> sessions = new ConcurrentDictionary<string, WebSocketSession>();
        private readonly object stateLock = new object();
        private ServerConfig config;
        private X509Certificate2 certificate;
        private SslProtocols sslProtocols;
        private TcpListener listener;

        public WebSocketServer()
        {
            State = ServerState.NotInitialized;
        }

        public ServerState State { get; private set; }

        public event SessionHandler<WebSocketSession> NewSessionConnected;

        public event SessionHandler<WebSocketSession, string> NewMessageReceived;

        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        /// <summary>Takes the configuration and loads its certificate; false when the certificate cannot be loaded.</summary>
        public bool Setup(ServerConfig config)
        {
            if (config == null)
            {
                return false;
            }
            X509Certificate2 cert = null;
            SslProtocols protocols = SslProtocols.Tls12;
            if (config.Certificate != null && !string.IsNullOrEmpty(config.Certificate.FilePath))
            {
                try
                {
                    cert = new X509Certificate2(config.Certificate.FilePath, config.Certificate.Password ?? string.Empty, X509KeyStorageFlags.Exportable);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("WebSocketServer: certificate " + config.Certificate.FilePath + " not loaded: " + ex.Message);
                    return false;
                }
                SslProtocols named;
                if (!string.IsNullOrEmpty(config.Security) && Enum.TryParse(config.Security, true, out named) && named != SslProtocols.None)
                {
                    protocols = named;
                }
            }
            lock (stateLock)
            {
                this.config = config;
                certificate = cert;
                sslProtocols = protocols;
                if (State == ServerState.NotInitialized)
                {
                    State = ServerState.NotStarted;
                }
            }
            return true;
        }

        /// <summary>Same as <see cref="Setup(ServerConfig)"/>; the server has no pluggable factories, filters or commands, so the other arguments are not used.</summary>
        public bool Setup(ServerConfig config, object socketServerFactory, object receiveFilterFactory, object logFactory, object connectionFilters, IEnumerable commandLoaders)
        {
            return Setup(config);
        }

        /// <summary>Starts listening; false when not set up or the address cannot be bound.</summary>
        public bool Start()
        {
            lock (stateLock)
            {
                if (State == ServerState.Running)
                {
                    return true;
                }
                if (config == null)
                {
                    return false;
                }
                IPAddress address = string.IsNullOrEmpty(config.Ip) || config.Ip.Equals("Any", StringComparison.OrdinalIgnoreCase)
                    ? IPAddress.Any : IPAddress.Parse(config.Ip);
                var newListener = new TcpListener(address, config.Port);
                try
                {
                    newListener.Start();
                }
                catch (SocketException ex)
                {
                    Trace.TraceError("WebSocketServer: cannot listen on " + address + ":" + config.Port + ": " + ex.Message);
                    return false;
                }
                listener = newListener;
                State = ServerState.Running;
                new Thread(() => AcceptLoop(newListener)) { IsBackground = true, Name = (config.Name ?? "WebSocketServer") + " accept" }.Start();
                return true;
            }
        }

        /// <summary>Stops listening and closes every session with <see cref="CloseReason.ServerShutdown"/>.</summary>
        public void Stop()
        {
            lock (stateLock)
            {
                if (State != ServerState.Running)
                {
                    return;
                }
                State = ServerState.NotStarted;
                listener.Stop();
                listener = null;
            }
            foreach (var session in GetAllSessions())
            {
                session.Close(CloseReason.ServerShutdown);
            }
        }

        public IEnumerable<WebSocketSession> GetAllSessions()
        {
            return sessions.Values.ToArray();
        }

        public WebSocketSession GetSessionByID(string sessionID)
        {
            WebSocketSession session;
            return sessionID != null && sessions.TryGetValue(sessionID, out session) ? session : null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop(TcpListener acceptor)
        {
            while (true)
            {
                Socket client;
                try
                {
                    client = acceptor.AcceptSocket();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = (config.Name ?? "WebSocketServer") + " session" }.Start();
            }
        }

        private void Serve(Socket client)
        {
            ServerConfig current = config;
            if (current.ReceiveBufferSize > 0) client.ReceiveBufferSize = current.ReceiveBufferSize;
            if (current.SendBufferSize > 0) client.SendBufferSize = current.SendBufferSize;
            var transport = new SocketSession(client);
            WebSocketSession session;
            try
            {
                transport.Open(certificate, sslProtocols);
                session = WebSocketSession.Accept(transport, current.MaxRequestLength);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("WebSocketServer: handshake with " + transport.RemoteEndPoint + " failed: " + ex.Message);
                session = null;
            }
            if (session == null)
            {
                transport.Close(CloseReason.ProtocolError);
                return;
            }
            session.Closed += reason => OnClosed(session, reason);
            sessions[session.SessionID] = session;
            if (State != ServerState.Running)
            {
                session.Close(CloseReason.ServerShutdown);
                return;
            }
            if (certificate != null)
            {
                session.StartPings(TlsPingMilliseconds, TlsIdlePingMilliseconds);
            }
            Raise(() => NewSessionConnected?.Invoke(session));
            session.ReceiveLoop(text => Raise(() => NewMessageReceived?.Invoke(session, text)));
        }

        private void OnClosed(WebSocketSession session, CloseReason reason)
        {
            WebSocketSession removed;
            sessions.TryRemove(session.SessionID, out removed);
            Raise(() => SessionClosed?.Invoke(session, reason));
        }

        private static void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                // A failing handler must not end the session's connection.
                Trace.TraceError("WebSocketServer: event handler failed: " + ex);
            }
        }
    }
}
