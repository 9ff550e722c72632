/*
 * Accepts incoming TCP connections on a port and passes each one, wrapped in a TcpChannel, to the
 * subscribers of StatusChanged. SendAsync builds the listener through InitializeTcpListener,
 * starts it, and ties cancellation of the token to Reset, which stops the listener. It then
 * returns a background task that loops on accepting clients until the token is cancelled or the
 * listener is stopped. Each accepted client goes through ProcessTcpClient, and a failure for one
 * client is logged without ending the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    public sealed class TcpSocketServer : IRequestSender
    {
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(nameof(TcpListener));
        private static readonly Type logSourceType = typeof(TcpSocketServer);

        /// <summary>
        /// Both fields are overwritten on every SendAsync call, and Reset stops whichever listener
        /// was created last.
        /// </summary>
        private int _port;
        /// <summary>
        /// Null until InitializeTcpListener runs, so Reset may only be called after SendAsync has
        /// created the listener.
        /// </summary>
        private System.Net.Sockets.TcpListener _tcpListener;

        public event TcpSocketHandler StatusChanged;

        public Task SendAsync(int port, CancellationToken cancellationToken, string hostInterfaceForListening = "")
        {
            var thisClassLockRefForCallingStopListeningInSomeOtherClass = this;

            Logger.Trace(logSourceType, "StartListening - START: InitializeTcpListener");
            InitializeTcpListener(port, hostInterfaceForListening);
            Logger.Trace(logSourceType, "StartListening - END: InitializeTcpListener");
            // If the token is already cancelled, Register runs the callback at once, so Reset
            // stops the listener before it has been started and the check below returns.
            var cancellationTokenRegistration = cancellationToken.Register(() => thisClassLockRefForCallingStopListeningInSomeOtherClass.Reset());

            // A token cancelled before Start gives back a completed task, and the listener never
            // binds.
            if (cancellationToken.IsCancellationRequested)
            {
                Logger.Trace(logSourceType, "StartListening - Cancellation requested. Stop processing");
                return Task.FromResult(0);
            }

            try
            {
                Logger.Trace(logSourceType, "StartListening - START: tcp listener start");
                // On Unix a port whose last connections are in TIME_WAIT can only be bound again
                // with SO_REUSEADDR (Windows binds it without; there the option means sharing).
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    _tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _tcpListener.Start();
                Logger.Trace(logSourceType, "StartListening - END: tcp listener start");
            }
            catch (SocketException socketException)
            {
                Logger.Error(logSourceType, "StartListening - caught socket exception", socketException);
                // Only this message text is turned into PortInUseException; any other socket error
                // is rethrown unchanged.
                if (socketException.Message.Contains("Only one usage of each socket address (protocol/network address/port) is normally permitted"))
                {
                    Logger.Error(logSourceType, "StartListening - throwing port in use exception");
                    throw new IxviDex.Exceptions.PortInUseException();
                }

                throw;
            }

            // Each pass awaits one accept and its processing before the next accept begins, so
            // clients are handed over one at a time.
            return Task.Run(
                async () =>
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        Logger.Trace(logSourceType, "StartListening - cancellation requested - {0}", cancellationToken.IsCancellationRequested);
                        try
                        {
                            // Passing the token means that a cancellation before the inner task
                            // starts surfaces as a TaskCanceledException, which the general catch
                            // below logs at trace level because its message contains "canceled".
                            await Task.Run(
                                async () =>
                                {
                                    Logger.Trace(logSourceType, "StartListening - START: accept tcp client");
                                    // When Reset stops the listener, this pending accept ends with
                                    // an exception; the two catches below recognise that case and
                                    // break the loop.
                                    var tcpClient = await _tcpListener.AcceptTcpClientAsync();
                                    Logger.Trace(logSourceType, "StartListening - END: accept tcp client");
                                    Logger.Trace(logSourceType, "StartListening - START: process tcp client");
                                    try
                                    {
                                        // ProcessTcpClient already catches its own exceptions, so
                                        // this catch only guards against failures outside its try
                                        // block.
                                        ProcessTcpClient(tcpClient);
                                    }
                                    catch (Exception exception)
                                    {
                                        Logger.Error(logSourceType, "StartListening - caught exception", exception);
                                    }

                                    Logger.Trace(logSourceType, "StartListening - END: process tcp client");
                                },
                                cancellationToken);
                        }
                        catch (ObjectDisposedException objectDisposedException)
                        {
                            Logger.Trace(logSourceType, "StartListening - connection closed: " + objectDisposedException.Message);
                            break;
                        }
                        catch (InvalidOperationException invalidOperationException)
                        {
                            Logger.Trace(logSourceType, "StartListening - listener stopped: " + invalidOperationException.Message);
                            break;
                        }
                        catch (Exception exception)
                        {
                            // Unrecognised exceptions do not end the loop; it exits only when the
                            // token is cancelled or one of the two stop exceptions above is
                            // thrown.
                            if (exception.Message != null && exception.Message.Contains("canceled"))
                            {
                                Logger.Trace(logSourceType, "StartListening - caught exception: {0}", exception.Message);
                            }
                            else
                            {
                                Logger.Error(logSourceType, "StartListening - caught exception", exception);
                            }
                        }
                    }
                });
        }

        private void InitializeTcpListener(int port, string hostInterfaceForListening)
        {
            // Only zero and negative ports are rejected here. A port above 65535 is rejected by
            // the TcpListener constructor with its own exception, which is not caught below.
            if (port <= 0)
            {
                Logger.Error(logSourceType, "InitializeTcpListener - Port is less than 0");
                throw new ArgumentNullException("port");
            }

            try
            {
                Logger.Trace(logSourceType, "InitializeTcpListener - Attempting to bind to port <#{0}#>", port);
                _port = port;
                // An empty or whitespace host listens on every IPv4 interface through
                // IPAddress.Any. Otherwise the text must parse as an IP address, and a parse
                // failure propagates because only SocketException is caught.
                if (!string.IsNullOrWhiteSpace(hostInterfaceForListening))
                {
                    Logger.Trace(logSourceType, "InitializeTcpListener - starting tcpListener on local interface {0}", hostInterfaceForListening);
                    _tcpListener = new System.Net.Sockets.TcpListener(IPAddress.Parse(hostInterfaceForListening), _port);
                }
                else
                {
                    Logger.Trace(logSourceType, "InitializeTcpListener - starting tcpListener");
                    _tcpListener = new System.Net.Sockets.TcpListener(IPAddress.Any, _port);
                }
            }
            catch (SocketException socketException)
            {
                Logger.Error(logSourceType, "InitializeTcpListener - caught socket exception", socketException);
                // This message is mapped to an ArgumentException that names the requested host,
                // with the socket error kept as the inner exception.
                if (socketException.Message.Contains("The requested address is not valid in its context"))
                {
                    Logger.Error(logSourceType, "InitializeTcpListener - throwing invalid local endpoint exception");
                    throw new ArgumentException("Can not listen on " + hostInterfaceForListening, socketException);
                }

                throw;
            }
        }

        private void ProcessTcpClient(TcpClient tcpClient)
        {
            try
            {
                // Each connection gets its own channel, so subscribers never share transport state
                // between clients.
                var tcpMessageChannel = new TcpChannel();
                Logger.Trace(logSourceType, "ProcessTcpClient - START: InitializeTransport");
                tcpMessageChannel.InitializeTransport(tcpClient);

                Logger.Trace(logSourceType, "ProcessTcpClient - START: raise event for ClientConnected");
                // Copying the event to a local means that an unsubscribe on another thread between
                // the null check and the call cannot leave a null delegate to invoke.
                var clientConnected = StatusChanged;
                clientConnected?.Invoke(tcpMessageChannel);
                Logger.Trace(logSourceType, "ProcessTcpClient - END: raise event for ClientConnected");
            }
            catch (Exception exception)
            {
                // Errors from transport setup or from a subscriber are logged only as warnings,
                // and the accept loop carries on with the next client.
                Logger.Warning(logSourceType, "ProcessTcpClient - Rejected TcpSocket client due to: {0}", exception.Message);
            }
        }

        public void Reset()
        {
            Logger.Trace(logSourceType, "StopListening - tcp listener stop");
            // Stopping the listener makes the pending accept in the SendAsync loop throw, which
            // ends that loop.
            _tcpListener.Stop();
        }
    }
}
