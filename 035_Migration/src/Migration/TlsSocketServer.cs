using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    public sealed class TlsSocketServer : IChannel, IRequestSender
    {
        #region Static Instance Variables
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(StringHolder.Text);

        private static readonly Type logSourceType = typeof(TlsSocketServer);

        /// <summary>
        ///     A cache of known certificates
        /// </summary>
        public static List<string> _clientCertificateHashWhiteList { get; set; }
        #endregion

        #region Instance Variabless
        /// <summary>
        ///     The port the Tcp listener will listen on
        /// </summary>
        private int _port;

        /// <summary>
        ///     The TCP listener
        /// </summary>
        private TcpListener _listener = null;

        /// <summary>
        ///     The certificate collection
        /// </summary>
        private X509Certificate2Collection _certificateCollection = null;

        /// <summary>
        ///     The IP address the Tcp listener is bound to
        /// </summary>
        private string _forIpAddress;

        /// <summary>
        ///     The location of the PFX certificate file
        /// </summary>
        private string _pfxFileLocation;

        /// <summary>
        ///     The password of the PFX certificate file
        /// </summary>
        private string _pfxPassword;

        /// <summary>
        ///     Whether the listener is stopping
        /// </summary>
        private bool _stopping;
        #endregion

        #region Public Properties
        /// <summary>
        ///     A cache of known certificate IDs
        /// </summary>
        public List<string> Names 
        {
            // This reads and writes the static list, so every server instance shares the same
            // approved hashes.
            get { return _clientCertificateHashWhiteList; } 
            set { _clientCertificateHashWhiteList = value; }
        }
        #endregion

        #region Public Events

        public event TcpSocketHandler StatusChanged;

        #endregion

        #region Public Methods
        /// <summary>
        ///     Start listening for incoming client requests
        /// </summary>
        /// <param name="port"></param>
        /// <param name="pfxFileLocation"></param>
        /// <param name="pfxPassword"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="forIpAddress"></param>
        /// <returns></returns>
        public async Task SendAsync(int port, string pfxFileLocation, string pfxPassword, CancellationToken cancellationToken, string forIpAddress = "")
        {
            // With no list supplied, an empty list is used, so every client certificate is
            // rejected until names are added.
            if (_clientCertificateHashWhiteList == null)
                _clientCertificateHashWhiteList = new List<string>();

            // This runs before the listener starts, so bad arguments throw without binding the
            // port. It also stores the settings that Flush reuses.
            ValidateInputAndLoadCertificate(port, forIpAddress, pfxFileLocation, pfxPassword);

            // Stop the listener once cancellation is requested
            var registration = cancellationToken.Register(OnCancelled);

            try
            {
                // Clearing this flag lets a restarted server enter the accept loop again.
                _stopping = false;
                // On Unix a port whose last connections are in TIME_WAIT can only be bound again
                // with SO_REUSEADDR (Windows binds it without; there the option means sharing).
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _listener.Start();
            }
            catch (SocketException sx)
            {
                // The check matches the English message text of the exception, so it only applies
                // when system messages are in English.
                if (sx.ToString().Contains("Only one usage of each socket address (protocol/network address/port) is normally permitted"))
                {
                    throw new InvalidOperationException();
                }

                throw;
            }

            // This task is not awaited, so SendAsync returns as soon as the listener has started,
            // while accepting continues in the background.
            var listeningTask = StartListeningAsync(cancellationToken);

            Logger.DebugFormat(logSourceType, "Started listening for client connection.");
        }

        /// <summary>
        ///     Stops the listener
        /// </summary>
        public void Reset()
        {
            // This throws if called before SendAsync has created the listener.
            _listener.Stop();
        }

        /// <summary>
        ///     Stops the listener and starts it again with the same settings
        /// </summary>
        /// <param name="cancellationToken"></param>
        public void Flush(CancellationToken cancellationToken)
        {
            Reset();

            // This pauses for two seconds between stopping and restarting before the same address
            // and port are bound again.
            Task.Delay(2000).Wait();

            // The restart uses the stored port, PFX path, password and address from the last
            // successful validation.
            var restartTask = SendAsync(_port, _pfxFileLocation, _pfxPassword, cancellationToken, _forIpAddress);
        }

        public Task SendAsync(int port, CancellationToken cancellationToken, string forIpAddress = "")
        {
            // This overload has no certificate, so the server only starts through the overload
            // that takes a PFX file.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Returns the hash of the server certificate
        /// </summary>
        /// <returns></returns>
        public string GetLabel()
        {
            // This requires a certificate to be loaded first, so it only works after SendAsync has
            // validated its inputs.
            return _certificateCollection[0].GetCertHashString();
        }
        #endregion

        #region Private Methods
        /// <summary>
        ///     Validates inputs, sets instances variables and loads the SSL certificate
        /// </summary>
        /// <param name="port"></param>
        /// <param name="forIpAddress"></param>
        /// <param name="pfxFileLocation"></param>
        /// <param name="pfxPassword"></param>
        private void ValidateInputAndLoadCertificate(int port, string forIpAddress, string pfxFileLocation, string pfxPassword)
        {
            // Check for the port
            if (port <= 0) throw new ArgumentOutOfRangeException("port");

            // Check for the certificate location
            if (string.IsNullOrEmpty(pfxFileLocation)) throw new ArgumentNullException("pfxFileLocation");

            // Check for the certificate password
            if (string.IsNullOrEmpty(pfxPassword)) throw new ArgumentNullException("pfxPassword");

            // Check that the certificate exists
            if (!File.Exists(pfxFileLocation)) throw new FileNotFoundException("PFX certificate file not found", pfxFileLocation);

            _certificateCollection = new X509Certificate2Collection();

            // load up the PFX certificate
            try
            {
                // PersistKeySet keeps the private key in the key store beyond the lifetime of this
                // collection.
                _certificateCollection.Import(pfxFileLocation, pfxPassword, X509KeyStorageFlags.PersistKeySet);
            }
            catch (CryptographicException cx)
            {
                // A wrong password or a corrupt file both surface here as a FileLoadException.
                throw new FileLoadException("Invalid PFX file", cx);
            }
            
            try
            { 
                _port = port;
                _forIpAddress = forIpAddress;
                _pfxPassword = pfxPassword;
                _pfxFileLocation = pfxFileLocation;

                // A null or empty address binds to all interfaces. Otherwise the text must parse
                // as an IP address.
                if (forIpAddress?.Length > 0)
                    _listener = new TcpListener(IPAddress.Parse(forIpAddress), _port);
                else
                    _listener = new TcpListener(IPAddress.Any, _port);
            }
            catch (SocketException sx)
            {
                if (sx.ToString().Contains("The requested address is not valid in its context"))
                {
                    throw new ApplicationException("Can not listen on " + forIpAddress, sx);
                }
            }
        }

        /// <summary>
        ///     Starts listening asynchronously for client requests
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task StartListeningAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Keep waiting for and accepting connections until the service is stopped
                while (!cancellationToken.IsCancellationRequested && !_stopping)
                {
                    // Each pass accepts one client and hands its authentication to a background
                    // task, so a slow handshake does not delay later connections.
                    await Task.Run(new Func<Task>(AcceptClientAsync), cancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                // Leaving the loop for any reason, including cancellation or an accept failure,
                // stops the listener.
                Reset();
            }
        }

        /// <summary>
        ///     Waits for and accepts a single client connection
        /// </summary>
        /// <returns></returns>
        private async Task AcceptClientAsync()
        {
            Logger.DebugFormat(logSourceType, "Waiting for client connection.");

            // Wait for TcpClient
            var client = await _listener.AcceptTcpClientAsync().ConfigureAwait(false);

            // This logs the TcpClient object itself, not its remote address.
            Logger.DebugFormat(logSourceType, "Accepted client connection for client: {0}", client);

            var processTask = Task.Run(() => ProcessTcpClient(client));
        }

        /// <summary>
        ///     Authenticates the client and hands the connection on
        /// </summary>
        /// <param name="client"></param>
        private void ProcessTcpClient(TcpClient client)
        {
            try
            {
                var sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateCertificate));

                // The server presents the first certificate from the PFX, requires a client
                // certificate, checks revocation and allows only TLS 1.2. Any handshake failure,
                // including a rejection by ValidateCertificate, lands in the catch below and drops
                // that client.
                sslStream.AuthenticateAsServer(_certificateCollection[0], true, SslProtocols.Tls12, true);

                // The handler receives both the client and the authenticated stream. Without a
                // subscriber the connection is authenticated and then left unused.
                StatusChanged?.Invoke(new TlsTransport(client, sslStream));
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat(logSourceType, "ProcessTcpClient - Rejected TlsSocket client due to: {0}", ex.ToString());
            }
        }

        /// <summary>
        ///     Accepts only client certificates whose hash is known
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                // This logs the whole approved list on every handshake.
                Logger.DebugFormat(logSourceType, "Known certificates - {0}", string.Join(",", Names));

                // A client that sends no certificate is refused.
                if (certificate == null)
                    return false;

                // Only the hash matters here: sslPolicyErrors and the chain are not consulted, so
                // a client whose certificate fails normal chain checks is still admitted if its
                // hash is listed. The match is an exact, case-sensitive string comparison against
                // GetCertHashString, which yields hex text.
                return Names.Contains(certificate.GetCertHashString());
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat(logSourceType, "ValidateCertificate - failed due to {0}", ex);
                return false;
            }
        }

        /// <summary>
        ///     Stops the listener when cancellation is requested
        /// </summary>
        private void OnCancelled()
        {
            // Stopping the listener makes a pending AcceptTcpClientAsync fail, which ends the
            // accept loop.
            Reset();
        }
        #endregion
    }
}
