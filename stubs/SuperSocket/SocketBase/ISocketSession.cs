// Stand-in for SuperSocket 1.6's transport session (SuperSocket.SocketBase), not served by NuGet here: the
// connected socket under an application session, plain TCP or TLS.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace SuperSocket.SocketBase
{
    public interface ISocketSession
    {
        /// <summary>The connected socket.</summary>
        Socket Client { get; }

        /// <summary>Closes the connection; the session's owner is told once, with the first reason given.</summary>
        void Close(CloseReason reason);
    }

    /// <summary>One accepted connection and the stream over it (an <see cref="SslStream"/> when a certificate is given).</summary>
    public sealed class SocketSession : ISocketSession
    {
        private int closed;

        public SocketSession(Socket client)
        {
            Client = client;
            RemoteEndPoint = (IPEndPoint)client.RemoteEndPoint;
        }

        public Socket Client { get; }

        public IPEndPoint RemoteEndPoint { get; }

        public Stream Stream { get; private set; }

        public bool IsClosed => closed != 0;

        /// <summary>Raised once when the connection is closed.</summary>
        public event Action<CloseReason> Closed;

        /// <summary>Opens the stream: TLS as the server with <paramref name="certificate"/>, or plain TCP when it is null.</summary>
        public void Open(X509Certificate2 certificate, SslProtocols protocols)
        {
            Stream stream = new NetworkStream(Client, false);
            if (certificate != null)
            {
                var ssl = new SslStream(stream, false);
                ssl.AuthenticateAsServer(certificate, false, protocols, false);
                stream = ssl;
            }
            Stream = stream;
        }

        public void Close(CloseReason reason)
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
            {
                return;
            }
            try { Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            try { Stream?.Dispose(); } catch (Exception) { }
            try { Client.Close(); } catch (Exception) { }
            Closed?.Invoke(reason);
        }
    }
}
