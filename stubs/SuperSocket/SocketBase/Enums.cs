// Stand-in for SuperSocket 1.6's server enums and session delegates (SuperSocket.SocketBase), not served by
// NuGet here.
namespace SuperSocket.SocketBase
{
    public enum ServerState
    {
        NotInitialized,
        NotStarted,
        Running
    }

    public enum SocketMode
    {
        Tcp
    }

    /// <summary>Why a session ended.</summary>
    public enum CloseReason
    {
        /// <summary>The server was stopped.</summary>
        ServerShutdown,
        /// <summary>The client sent a close frame.</summary>
        ClientClosing,
        /// <summary>The server's code closed the session.</summary>
        ServerClosing,
        /// <summary>The client broke the protocol (or sent more than MaxRequestLength).</summary>
        ProtocolError,
        /// <summary>The connection broke.</summary>
        SocketError,
        InternalError
    }

    public delegate void SessionHandler<TSession>(TSession session);

    public delegate void SessionHandler<TSession, TParam>(TSession session, TParam value);
}
