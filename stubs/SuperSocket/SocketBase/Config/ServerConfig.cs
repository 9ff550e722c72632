// Stand-in for SuperSocket 1.6's server configuration (SuperSocket.SocketBase.Config), not served by
// NuGet here: only the settings that the code base's WebSocket servers (048, 022) fill in.
namespace SuperSocket.SocketBase.Config
{
    /// <summary>Settings of one listening server.</summary>
    public class ServerConfig
    {
        public string Name { get; set; }

        /// <summary>Address to listen on ("Any" or empty: all addresses).</summary>
        public string Ip { get; set; }

        public int Port { get; set; }

        public SocketMode Mode { get; set; }

        public int ReceiveBufferSize { get; set; }

        public int SendBufferSize { get; set; }

        /// <summary>Largest message accepted from a client in bytes (0: no limit).</summary>
        public int MaxRequestLength { get; set; }

        /// <summary>TLS protocol name (a <see cref="System.Security.Authentication.SslProtocols"/> name such as "Tls12"); used when a certificate is set.</summary>
        public string Security { get; set; }

        /// <summary>Server certificate: TLS is used when it names a file, plain TCP otherwise.</summary>
        public CertificateConfig Certificate { get; set; }
    }
}
