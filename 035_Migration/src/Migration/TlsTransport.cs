/*
 * Opens a TLS 1.2 client connection that presents a client certificate from a PFX file and accepts
 * the server only when its certificate hash is in a caller-supplied list. Connect validates its
 * arguments, imports the PFX, opens TCP (optionally from a given local address), records the
 * endpoint strings behind Address and Name, stores its parameters, and then runs the handshake.
 * The validation callback sets _acceptAllRemember on a hash match, and EnsureConnected uses that
 * flag to decide whether to close and rerun Connect with the stored parameters.
 * ServerCertificateHashWhiteList must be set before Connect, because the callback reads it during
 * the handshake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace Migration
{
    public sealed class TlsTransport : ITransport, IPeerSession, IConnectionSettings, IMessageChannel, IDisposable
    {
            /// <summary>
            /// Entries are compared with GetCertHashString output, the uppercase hex SHA-1 hash,
            /// and List.Contains is case-sensitive.
            /// </summary>
            private List<string> _serverCertificateHashWhiteList;
			/// <summary>
			/// Certificates from the PFX are offered to the server as client credentials during
			/// AuthenticateAsClient.
			/// </summary>
			X509Certificate2Collection _X509CertificateCollection;

			string _guid;
            string _remoteGuid;
            string _hostname;
            /// <summary>
            /// These values are kept so EnsureConnected can repeat Connect without the caller.
            /// </summary>
            string _client_pfx_file;
            string _client_pfx_password;
            int _port;

            public TlsTransport()
            {
            }

            /// <summary>
            /// Wraps a connection that already exists and sets the flag so EnsureConnected never
            /// reconnects it.
            /// </summary>
            internal TlsTransport(TcpClient tcpClient, SslStream sslStream)
            {
                _tcpClient = tcpClient;
                _sslStream = sslStream;
                _guid = tcpClient.Client.LocalEndPoint.ToString();
                _remoteGuid = tcpClient.Client.RemoteEndPoint.ToString();
                _acceptAllRemember = true;
            }

            private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);
            private static readonly Type logSourceType = typeof(TlsTransport);

            public override string Address
            {
                get
                {
                    return _guid;
                }
            }
            public override string Name
            {
                get
                {
                    return _remoteGuid;
                }
            }

			public List<string> ServerCertificateHashWhiteList
			{
				set
				{
					_serverCertificateHashWhiteList = value;
					return;
				}

				get
				{
					return _serverCertificateHashWhiteList;
				}
			}

			// this method Connect For Client
			public void Connect(
                 string hostname
                ,string client_pfx_file
                ,string client_pfx_password
                ,int port
				,string local_address = ""
				)
            {

                // Zero and negative ports are rejected here, while ports above 65535 are left for
                // TcpClient to reject.
                if (port <= 0)
                {

                    throw new ArgumentException("port");
                    
                }
                if (string.IsNullOrEmpty(client_pfx_file)) {

                    throw new ArgumentException("pfxFileLocation");
                    
                }
                if (string.IsNullOrEmpty(client_pfx_password))
                {

                    throw new ArgumentException("pfxPassword");
                    
                }
                if (string.IsNullOrEmpty(hostname))
                {

                    throw new ArgumentException("hostname");
                    
                }
                if (!File.Exists(client_pfx_file)) {

                    throw new FileNotFoundException("PFX certificate file not found", client_pfx_file);
                    
                }
                _X509CertificateCollection = new X509Certificate2Collection();
                try
                {
                    // PersistKeySet keeps the imported private key in the key store rather than
                    // dropping it with the collection.
                    _X509CertificateCollection.Import(client_pfx_file, client_pfx_password, X509KeyStorageFlags.PersistKeySet);

                }
                catch (CryptographicException ce)
                {

                    throw new ArgumentException("Invalid PFX file", ce);
                    
                }
				// With an empty local_address the operating system picks the outgoing interface.
				if (string.IsNullOrEmpty(local_address))
				{

					try
					{

						_tcpClient = new TcpClient(hostname, port);
					}
					catch (SocketException se)
					{

						TraceLog.Warn(logSourceType, "InitializeTransport - caught SocketException: " + se.ToString());
						throw new IxviDex.Exceptions.TlsConnectFailedException("Unable to connect to TLS server on specified port", se);
					}
				} else
				{
					try
					{

						// Port 0 lets the system choose an ephemeral port on the given address,
						// and a malformed address throws FormatException, which this catch does
						// not handle.
						_tcpClient = new TcpClient(new IPEndPoint(IPAddress.Parse(local_address), 0));
						_tcpClient.Connect(hostname, port);

					}
					catch (SocketException se)
					{

						TraceLog.Warn(logSourceType, "InitializeTransport - caught SocketException", se);
						throw new IxviDex.Exceptions.TlsConnectFailedException("Unable to connect to TLS server on specified port", se);
					}
				}
				_guid = _tcpClient.Client.LocalEndPoint.ToString();
                _remoteGuid = _tcpClient.Client.RemoteEndPoint.ToString();
                _hostname = hostname;
                _client_pfx_file = client_pfx_file;
                _client_pfx_password = client_pfx_password;
                _port = port;
                
                try
                {
                    // Passing false means disposing the SslStream also closes the underlying
                    // network stream.
                    _sslStream = new SslStream(_tcpClient.GetStream(), false, RemoteCertificateValidationCallback);
                
                    ((SslStream)_sslStream).AuthenticateAsClient(hostname, _X509CertificateCollection, SslProtocols.Tls12, true);
                }
                catch (IOException ioe)
                {

                    TraceLog.Warn(logSourceType, "InitializeTransport - caught IOException", ioe);
                    throw new IxviDex.Exceptions.TlsConnectFailedException("Unable to connect to TLS server on specified port", ioe);
                }

            }
            public void EnsureConnected()
            {

                // The flag is set only by a successful hash match or by the internal constructor.
                if (!_acceptAllRemember)
                {
					if (!AcceptAllOnceEnabled) {
						Close();
						Connect(_hostname, _client_pfx_file, _client_pfx_password, _port, "");
					}
                }

            }
			/// <summary>
			/// Neither the chain nor the policy errors are consulted, so a listed hash is accepted
			/// even with SslPolicyErrors.RemoteCertificateNameMismatch, and an unlisted one fails
			/// the handshake.
			/// </summary>
			bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
            {

				if (ServerCertificateHashWhiteList.Contains(certificate.GetCertHashString()))
				{

					_acceptAllRemember = true;
					return true;
				}

				return false;
            }
			/// <summary>
			/// This overload always throws, so callers must use the five-parameter Connect.
			/// </summary>
			public override void Connect(string hostname, int port, String certFile)
			{
				throw new NotSupportedException();
			}
    }
}
