using System;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.DordeTor.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Torritix.DordeTor.WebSocketClient
{
    /// <summary>
    /// To send secured data to or receive from WebSocket Server using wss (web socket secured)
    /// </summary>
    public class WebSocketClient : IWebSocketClient
    {
        /// <summary>
        /// Provides logging mechanism
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebSocketClient), "");
        /// <summary>
        /// Flag to identify dispose called state
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// To store WebSocket Client instance
        /// </summary>
        private WebSocket WssClient { get; set; }
        /// <summary>
        /// To store Websocket client reset event for waiting until Websocket client connected to the server
        /// </summary>
        private ManualResetEvent WebSocketClientResetEvent { get; set; }
        /// <summary>
        /// To store the timer instance to dispatch the retry request over a interval when websocket client connection failed or disconnected
        /// </summary>
        private Timer RetryTimer { get; set; }
        /// <summary>
        /// To store the Websocket client resetevent signaled state
        /// </summary>
        private bool WebSocketClientResetEventSignalState { get; set; }
        /// <summary>
        /// To hold the interval of retry request time
        /// </summary>
        private const byte RETRY_TIMEOUT_INSEC = 8;
        /// <summary>
        /// To store websocket url with port
        /// </summary>
        private string Url { get; set; }
        /// <summary>
        /// To store WebSocket protocol
        /// </summary>
        private string Protocol { get; set; }
        /// <summary>
        /// To store the maximum connection time out sec 
        /// </summary>
        private byte MaxConnectionTimeoutInSec { get; set; }
        /// <summary>
        /// To store the certificate path for client adn server certificate validation
        /// </summary>
        private string CertificatePath { get; set; }
        /// <summary>
        /// To hold the message received event
        /// </summary>
        public event EventHandler<string> OnServerMessageReceived;
        /// <summary>
        /// To hold connection success event
        /// </summary>
        public event EventHandler<WsClientConnectionState> OnConnected;
        /// <summary>
        ///  To hold disconnected event
        /// </summary>
        public event EventHandler OnDisConnected;
        /// <summary>
        /// To hold on error event
        /// </summary>
        public event EventHandler<Exception> OnError;
        /// <summary>
        /// To establish connection with WebSocket Server and await until OnOpen event raised or Timeout occurs
        /// </summary>
        /// <param name="url"></param>
        /// <param name="protocol"></param>
        /// <param name="certificatePath"></param>
        /// <param name="maxConnectionTimeOutinSec"></param>
        public void Connect(string url, string protocol, string certificatePath, byte maxConnectionTimeOutinSec = 30)
        {
            try
            {
                Logger.Info("initilizing websocket client connetion with websocket server started");
                // A byte caps the wait at 255 seconds. The default of 30 seconds with the 8-second
                // retry interval allows retry ticks at about 8, 16 and 24 seconds.
                MaxConnectionTimeoutInSec = maxConnectionTimeOutinSec;
                Url = url;
                Protocol = protocol;
                CertificatePath = certificatePath;

                // Open returns before the handshake completes, so the socket is usually still
                // connecting here. Success is reported later through Opened or the retry timer.
                ConnectToServer();
                if (WssClient != null && WssClient.State == WebSocketState.Open)
                {
                    Logger.Info("Websocket client state: " + WssClient.State.ToString());
                    // Returning here still runs the finally block, which raises OnConnected.
                    return;
                }

                // The timer starts before the reset event exists. A signal that arrives first is
                // dropped by the null check, but each later tick that finds the socket open
                // signals again.
                StartRetryTimer();
                WebSocketClientResetEvent = new ManualResetEvent(false);
                /* To handle the the websocket client reset event signaling state flag when OnOpen connection event skipped */

                WebSocketClientResetEventSignalState = false;
               
                // The flag is false during this wait, so retry ticks reconnect. WaitOne returns
                // false on timeout, and the outcome is judged from the socket state in finally,
                // not from this value.
                WebSocketClientResetEventSignalState = WebSocketClientResetEvent.WaitOne(new TimeSpan(0, 0, MaxConnectionTimeoutInSec));
                // Setting the flag true after the wait makes any tick still in flight skip
                // reconnecting. It stays true until the next Connect call.
                Logger.Info("Websocket client connection signaled value : " + WebSocketClientResetEventSignalState.ToString());
                /* To handle the the websocket client reset event signaling state flag when OnOpen connection event skipped */
                WebSocketClientResetEventSignalState = true;
              
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while WebSocket client connecting to WebSocket Server : " + ex.Message);
            }
            finally
            {
                try
                {
                    // The timer is stopped before the event is disposed, so no tick reconnects
                    // after Connect has returned.
                    StopRetryTimer();
                    DisposeWebSocketClientResetEvent();
                    // Exactly one of OnConnected or OnError is raised per Connect call, based on
                    // the socket state at this point.
                    if (WssClient != null && WssClient.State == WebSocketState.Open)
                    {
                        OnConnected?.Invoke(this, WsClientConnectionState.Open);
                    }
                    else
                    {
                        OnError?.Invoke(this, new Exception("Failed to connect WebSocket Server"));
                    }
                }
                catch (Exception innerEx)
                {
                    // Exceptions thrown by subscriber handlers end up here and are logged, not
                    // rethrown.
                    Logger.Error("Inner exception occured while creating connection with WebSocket server. Details: " + innerEx.Message);
                }
                var state = WssClient != null ? WssClient.State.ToString() : WebSocketState.None.ToString();
                Logger.Info("Websocket client state: " + state);
            }
        }

        /// <summary>
        /// To disconnect the web socket connection established and clear the resources in client
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // Stopping the timer first keeps a tick from opening a new socket while the
                // current one is torn down.
                StopRetryTimer();

                DisposeWebSocketClientResetEvent();

                DisposeWssClientObject();
                
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while disconnecting socket client. Details: " + ex.Message);
            }

        }

        /// <summary>
        /// To send message to the server
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(string message)
        {
            try
            {
                // Sending is skipped unless the socket is open. Neither this case nor a send
                // failure reaches the caller.
                if (WssClient == null || WssClient.State != WebSocketState.Open)
                {
                    Logger.Error("Failed to send the message to socket server: socket client is null");
                    return;
                }
                WssClient.Send(message);                
                Logger.Debug("Message send to socket server sucessfully");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while sending message: " + ex.Message);
            }
        }

        /// <summary>
        /// To get the connection state of the web socket
        /// </summary>
        public WsClientConnectionState ConnectionState
        {
            get
            {
                if (WssClient == null)
                {
                    return WsClientConnectionState.None;
                }
                WsClientConnectionState connectionState;
                // The socket state is mapped to WsClientConnectionState by name. If no name
                // matches, TryParse leaves the enum's default value.
                Enum.TryParse(WssClient.State.ToString(), out connectionState);
                return connectionState;
            }
        }

        /// <summary>
        /// To establish connection to WebSocket Server
        /// </summary>
        private void ConnectToServer()
        {
            try
            {
                /* To Dispose the object if previous dispose called with invalid object */
                if (WssClient != null)
                {
                    // An open socket is kept, so repeated calls from Connect and the timer do not
                    // drop a live link.
                    if (WssClient.State == WebSocketState.Open)
                    {
                        Logger.Info("Websocket client state: " + WssClient.State.ToString());
                        return;
                    }
                    // Handlers are detached before Close so closing the old socket does not raise
                    // OnWssClientClosed. That call would run Disconnect and tear down the retry
                    // timer and reset event in the middle of a Connect.
                    WssClient.Closed -= OnWssClientClosed;
                    WssClient.MessageReceived -= OnWssClientMessageReceived;
                    WssClient.Error -= OnWssClientError;
                    WssClient.Opened -= OnWssClientOpened;
                    WssClient.Close();
                    WssClient.Dispose();
                    WssClient = null;
                }

                // This sets the protocol for the whole process, not only this socket.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The socket itself is also limited to RFC 6455 and TLS 1.2.
                WssClient = new WebSocket(Url, Protocol, null, null, "", "",
                    WebSocketVersion.Rfc6455 /* To always the latest version of websocket protocol */, null,
                    SslProtocols.Tls12);
                /* This method intentionally added to handle the SSL protocol as Tls 1.2 since .net 4.0 do not handle the Tls 1.2 explicitly*/
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                /* To subscribe event handlers */
                WssClient.Closed += OnWssClientClosed;
                // Handlers are attached before Open so an early Opened or Error is not missed.
                WssClient.MessageReceived += OnWssClientMessageReceived;
                WssClient.Error += OnWssClientError;
                WssClient.Opened += OnWssClientOpened;
                WssClient.EnableAutoSendPing = true;
                // Pings go out every 30 seconds to keep the link alive.
                WssClient.AutoSendPingInterval = 30;//in seconds
                                                    /* To establish connection */
                WssClient.Open();
            }
            catch (Exception ex)
            {
                // Failures are swallowed so the next timer tick can retry.
                Logger.Error("Error occured while connecting to websocket server : " + ex.Message);
                // Ignoring exceptions so that socket re-connection will be attempted by timer
            }
        }

        /// <summary>
        /// To dispose the websocket client reset event and make as null
        /// </summary>
        private void DisposeWebSocketClientResetEvent()
        {
            // Nulling the field afterwards makes a later signal or second dispose a no-op.
            if (WebSocketClientResetEvent != null && !WebSocketClientResetEvent.SafeWaitHandle.IsInvalid)
            {
                WebSocketClientResetEvent.Close();
                WebSocketClientResetEvent.Dispose();
                WebSocketClientResetEvent = null;
            }
        }

        /// <summary>
        /// To handle the received callback from Server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWssClientMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            OnServerMessageReceived?.Invoke(this, e.Message);
        }

        /// <summary>
        /// To handle the websocket client closed callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWssClientClosed(object sender, EventArgs e)
        {
            // Disconnect runs first so the socket, timer and event are released before subscribers
            // hear of it. Nothing reconnects automatically; a new Connect call is needed.
            Disconnect();
            OnDisConnected?.Invoke(this, e);            
        }

        /// <summary>
        /// To handle the websocket opened callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWssClientOpened(object sender, EventArgs e)
        {
            // This wakes the WaitOne in Connect.
            SignalWebSocketClientResetEvent();
        }

        /// <summary>
        /// To handle the websocket error callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWssClientError(object sender, ErrorEventArgs e)
        {
            Logger.Error("Error occured by WebSocketClient : " + e.Exception.Message);
        }

        /// <summary>
        /// To specify the valid certificate policy for websocket clinet connection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The result depends on CertificateUtilityExtn.ValidateCertificate, given the
            // configured certificate path, the chain and this machine's host name.
            return (CertificateUtilityExtn.ValidateCertificate(CertificatePath, certificate, chain,
            Dns.GetHostName()));
        }
        
        /// <summary>
        /// To start repeated retry connection during connection retry interval
        /// </summary>
        private void StartRetryTimer()
        {
            // Only one retry timer exists at a time.
            if (RetryTimer != null)
            {
                return;
            }
            RetryTimer = new Timer();
            RetryTimer.Elapsed += OnRetryTimerElapsed;
            // 8 seconds gives an interval of 8000 ms. The timer keeps repeating until it is
            // stopped.
            RetryTimer.Interval =  new TimeSpan(0, 0, RETRY_TIMEOUT_INSEC).TotalMilliseconds;
            RetryTimer.Enabled = true;
            RetryTimer.Start();
        }

        /// <summary>
        /// To stop repeated retry connection during connection retry interval
        /// </summary>
        private void StopRetryTimer()
        {
            /* Dispose Retry timer - Start  */
            if (RetryTimer == null)
            {
                return;
            }
            RetryTimer.Enabled = false;
            // Unhooking stops further ticks, but a tick already dispatched to the thread pool may
            // still run.
            RetryTimer.Elapsed -= OnRetryTimerElapsed;
            RetryTimer.Stop();
            RetryTimer.Dispose();
            RetryTimer = null;
            /* Dispose Retry timer - End  */
        }

        /// <summary>
        /// To handle the retry timer event for retrying the websocket connection recursively
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRetryTimerElapsed(object sender, ElapsedEventArgs e)
        {            
            /* To skip the retry request when the websocket connection established already while re-connection - START */
            if (WssClient != null && WssClient.State == WebSocketState.Open)
            {
                /* to handle websocket reset event when OnOpen event of web scocket is skipped */
                SignalWebSocketClientResetEvent();
                // The socket may have opened without Opened reaching the handler, so the waiting
                // Connect is released here.
                return;
            }
            /* To skip the retry request when the websocket connection established already while re-connection - END */
            /* To skip the retry request while the websocket client connection already signalled - START */
            if (WebSocketClientResetEventSignalState)
            {
                // The wait in Connect is over, so no new socket is attempted.
                return;
            }
            /* To skip the retry request while the websocket client connection already signalled - END */
            Logger.Info("Re-trying websocket client connetion after failure.");
            ConnectToServer();
            /* To handle websocket example is already signalled from OnOpen event*/
            if (WssClient != null && WssClient.State == WebSocketState.Open)
            {
                // This covers an open that completed before the next tick.
                SignalWebSocketClientResetEvent();
                return;
            }
        }

        /// <summary>
        /// To dispose and unregister all the websocket client events
        /// </summary>
        private void DisposeWssClientObject()
        {
            if (WssClient == null)
            {
                /* WssClient already disposed */
                return;
            }

            /* To unsubcribe event handlers - START*/
            WssClient.Closed -= OnWssClientClosed;
            // Handlers are removed before Close so closing does not re-enter Disconnect through
            // Closed.
            WssClient.MessageReceived -= OnWssClientMessageReceived;
            WssClient.Error -= OnWssClientError;
            WssClient.Opened -= OnWssClientOpened;
            /* To unsubcribe event handlers - END*/

            WssClient.Close();
            WssClient.Dispose();
            WssClient = null;
        }

        /// <summary>
        /// To signal the websocket client reset event to indicate connection established, 
        /// signaling this flag will unblock the lock connection api method
        /// </summary>
        private void SignalWebSocketClientResetEvent()
        {
            /* To handle the websocket client reset event for some cases when Connect API raised second instance after disconnected state this statement will allow to signal the resetevent*/
            if (WebSocketClientResetEvent != null && !WebSocketClientResetEvent.SafeWaitHandle.IsClosed)
            {
                // The event may already be gone after Connect's finally or Disconnect. The checks
                // turn a late signal into a no-op.
                WebSocketClientResetEvent.Set();
            }
        }

        /// <summary>
        /// To dispose the WebSocket Client resources 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// To dispose the WebSocket Client managed resources when called explicitly, un-managed resources when called from Finalizer
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // From the finalizer, managed objects may already be finalized, so only an explicit
            // Dispose releases them.
            if (disposing)
            {
                /* Clear managed resources*/
                StopRetryTimer();
                DisposeWebSocketClientResetEvent();
                DisposeWssClientObject();
            }

            _disposed = true;
        }

        /// <summary>
        /// To Invoke the dispose mechanism before this instance get removed from server
        /// </summary>
        ~WebSocketClient()
        {
            Dispose(false);
        }
    }
}
