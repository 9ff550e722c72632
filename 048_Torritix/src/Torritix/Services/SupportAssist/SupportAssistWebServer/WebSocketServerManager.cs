/*
 * Runs a local WebSocket server on the loopback address, passing each client message to the
 * workflow engine and sending the engine's responses back to the right client by session ID.
 * StartServer tries one start; if the server is not running, a timer calls StartSocketServer every
 * four seconds while the caller waits up to fifteen seconds on an AutoResetEvent that the timer
 * handler signals. StopServer closes every client session, unhooks the engine callback, disposes
 * the server and clears the session manager, and Restart runs StopServer and then StartServer. A
 * static lock keeps start and stop from running over each other on the shared WebSocketServer
 * property.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;
using System;
using System.Net;
using System.Threading;
using System.Timers;
using DiagAppConstants = Torritix.Services.SupportAssist.UtilityFiles.ApplicationConstant;

namespace Torritix.Services.SupportAssist.SupportAssistWebServer
{
    /// <summary>
    /// Provide end point to start, stop and restart websocket server. This communication will send to and from UI.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class WebSocketServerManager : IWebSocketServerManager, IDisposable
    {
        #region Private member variable
        /// <summary>
        /// Logger object of WebSocketServerManager class
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebSocketServerManager));

        /// <summary>
        /// Holds delay starting server in sec
        /// </summary>
        private byte ServerRestartDelayTimeInSec { get; set; } = 4;

        /// <summary>
        /// Hold server tracking timer instance
        /// </summary>
        private System.Timers.Timer ServerTackingTimer { get; set; }

        /// <summary>
        /// Hold web socket server auto reset event
        /// </summary>
        private AutoResetEvent WebSocketAutoResetEvent { get; set; }

        /// <summary>
        /// Maximum wait threshold
        /// </summary>
        private const byte MaximumWaitingTimeoutInSec = 15;

        /// <summary>
        /// Thread locking sync object
        /// </summary>
        private static object _serverLockingSyncObject = new object();

        /// <summary>
        /// Flag to indicate object has been disposed.
        /// </summary>
        private bool _disposed = false;
        #endregion

        #region Dependency Injection
        /// <summary>
        /// Instance of workflow engine manager, this instance will inject from caller during constructor initialization
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Instance of web socket server, this instance will inject from caller during constructor initialization
        /// </summary>
        [Dependency]
        public WebSocketServer WebSocketServer { get; set; }

        /// <summary>
        /// Instance of session manager, this instance will inject from caller during constructor initialization
        /// </summary>
        [Dependency]
        public IWorkflowSessionManager SessionManager { get; set; }
        #endregion

        #region Start | Stop | Restart server
        /// <summary>
        /// This method start SupportAssistService webSocket server and listen new message from UI.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void StartServer()
        {
            // A start failure does not throw here: StartSocketServer catches its own errors, so
            // failure shows only as a server that is not in the Running state.
            try
            {
                Logger.Info("SupportAssist socket server initialization Started.");
                StartSocketServer();
                // Returning here still runs the finally block, so the session and the
                // WebsocketStarted flag are set on the fast path as well.
                if (WebSocketServer != null && WebSocketServer.State == ServerState.Running)
                {
                    Logger.Info("SupportAssist socket server state: " + WebSocketServer.State.ToString());
                    return;
                }

                // The first tick comes after ServerRestartDelayTimeInSec seconds. Its handler
                // signals the event created on the next line.
                StartServerRetryTimer();
                WebSocketAutoResetEvent = new AutoResetEvent(false);
                // The wait lasts at most 15 seconds, so with a 4-second interval there are ticks
                // at 4, 8 and 12 seconds before it gives up. The result is only logged; the real
                // outcome is read from the server state in the finally block.
                bool isServerRestarted = WebSocketAutoResetEvent.WaitOne(new TimeSpan(0, 0, MaximumWaitingTimeoutInSec));
                Logger.Info("SupportAssist socket server retry waiting signal status: " + isServerRestarted.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while starting Support Assist socket server. Details:" + ex.Message);
            }
            finally
            {
                try
                {
                    // The timer is stopped whether the start succeeded, failed or timed out, so no
                    // retries go on after StartServer returns.
                    StopServerTrackingTimer();
                    // A session is created even when the server did not reach the Running state.
                    SessionManager.CreateSession();
                    // The field is set back to null, so the next call to StartServer creates a
                    // fresh event.
                    DisposeWebSocketAutoResetEvent();
                    // The published flag is taken from the actual server state at the end, not
                    // from the wait result above.
                    ResponseEventHandler.WebsocketStarted = ((WebSocketServer == null) ? false : (WebSocketServer.State == ServerState.Running));
                }
                catch (Exception ex)
                {
                    // This inner catch keeps cleanup errors from leaving the finally block, so the
                    // final state is still logged.
                    Logger.Error("Inner exception occured while starting support assist socker server. Details: " + ex.Message);
                }
                Logger.Info("SupportAssist socket server initialization finished with state: " + ResponseEventHandler.WebsocketStarted.ToString());
            }
        }


        /// <summary>
        /// This method stop SupportAssistService webSocket server.
        /// </summary>
        public bool StopServer()
        {
            // The result stays false when there is no server or when the teardown throws.
            bool isStopped = false;
            try
            {
                Logger.Info("SupportAssist socket server shutdown Started.");

                // This is the same static lock that StartSocketServer uses, including when the
                // retry timer calls it, so a stop cannot run in the middle of a start.
                lock (_serverLockingSyncObject)
                {
                    // When no server exists, this returns false without clearing sessions, and
                    // Restart then skips the start.
                    if (WebSocketServer == null) { return isStopped; }
                    Logger.Info("SupportAssist socket server state :" + WebSocketServer.State.ToString());
                    string remoteEndPoint = string.Empty;
                    // A server that exists but is not running is left in place. Its sessions are
                    // still cleared and true is returned, and StartSocketServer replaces that
                    // server later.
                    if (WebSocketServer.State == ServerState.Running)
                    {
                        // For each client, the raw socket is disconnected, closed and disposed,
                        // and then both the socket session and the WebSocket session are closed
                        // with ServerShutdown.
                        foreach (var socketSession in WebSocketServer.GetAllSessions())
                        {
                            // The endpoint is read before the session is closed, so the log line
                            // below can still use it.
                            remoteEndPoint = socketSession.RemoteEndPoint.ToString();
                            if (socketSession.SocketSession != null)
                            {
                                socketSession.SocketSession.Client?.Disconnect(false);
                                socketSession.SocketSession.Client?.Close();
                                socketSession.SocketSession.Client?.Dispose();
                                socketSession.SocketSession.Close(CloseReason.ServerShutdown);
                            }
                            socketSession.Close(CloseReason.ServerShutdown);
                            Logger.Debug("Socket server session disposed with remote endpoint: " + remoteEndPoint);
                        }
                        // Unhooking first means later engine responses are no longer routed
                        // through a server that is being torn down.
                        WorkflowEngineManager.SendMessageToClient -= SendResponseToClient;
                        WebSocketServer.Stop();
                        WebSocketServer.Dispose();
                        // Clearing the reference sends the next StartSocketServer call down its
                        // create-new path.
                        WebSocketServer = null;
                    }
                    SessionManager.DisposeAllSession();
                    isStopped = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while stopping SupportAssist socket server. Details" + ex.ToString());
                isStopped = false;
            }
            return isStopped;
        }


        /// <summary>
        /// Restart the websocket server
        /// </summary>
        /// <param name="reason">Details about restart reason</param>
        /// <returns>If true server restart successfully else false</returns>
        public bool Restart(string reason)
        {
            bool result;
            try
            {
                Logger.Info("Restarting SupportAssist socket server, reason: " + reason);
                result = StopServer();
                if (result)
                {
                    StartServer();
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Error("Error occured while restarting SupportAssist socket server. Details " + ex.ToString());
            }

            return result;
        }
        #endregion

        #region Private worker method
        /// <summary>
        /// Start super socket (web socket) server support assist
        /// </summary>
        private void StartSocketServer()
        {
            // This method works under the lock. A null server is created, a running server is left
            // alone, and any other server is unhooked, stopped, disposed and replaced before new
            // handlers are attached.
            try
            {
                lock (_serverLockingSyncObject)
                {
                    if (WebSocketServer == null)
                    {
                        WebSocketServer = new WebSocketServer();
                    }
                    else
                    {
                        if (WebSocketServer.State == ServerState.Running)
                        {
                            Logger.Info("SupportAssist socket server is running.");
                            return;
                        }
                        else if (WorkflowEngineManager.SendMessageToClient != null && WorkflowEngineManager.SendMessageToClient?.GetInvocationList().Length > 0)
                        {
                            WebSocketServer.NewMessageReceived -= new SessionHandler<WebSocketSession, string>(OnNewMessageReceived);
                            WebSocketServer.NewSessionConnected -= new SessionHandler<WebSocketSession>(OnNewSessionConnected);
                            WebSocketServer.SessionClosed -= new SessionHandler<WebSocketSession, CloseReason>(OnClientSessionClosed);
                            WorkflowEngineManager.SendMessageToClient -= SendResponseToClient;
                        }
                        // The old server is stopped and disposed even when no handlers needed
                        // removing.
                        WebSocketServer.Stop();
                        WebSocketServer.Dispose();
                        WebSocketServer = null;
                        WebSocketServer = new WebSocketServer();
                    }
                    // These handlers go onto the new server instance. Together with the removals
                    // above and in StopServer, they keep SendResponseToClient from being
                    // subscribed twice across retries.
                    WebSocketServer.NewMessageReceived += new SessionHandler<WebSocketSession, string>(OnNewMessageReceived);
                    WebSocketServer.NewSessionConnected += new SessionHandler<WebSocketSession>(OnNewSessionConnected);
                    WebSocketServer.SessionClosed += new SessionHandler<WebSocketSession, CloseReason>(OnClientSessionClosed);
                    WorkflowEngineManager.SendMessageToClient += SendResponseToClient;
                    // A port is picked again on every start attempt, so it can change across
                    // restarts. It is stored in the shared constant for other code to read.
                    DiagAppConstants.WebSocketPort = CommonUtility.GetFreeAvailablePort(9012, 6000);
                    string certificase = CertificateUtility.GetCertificate();
                    var serverConfig = new ServerConfig() 
                    {
                        Name = "SupportAssistSocketServer",
                        Ip = "127.0.0.1",
                        ReceiveBufferSize = 5000000,
                        SendBufferSize = 5000000,
                        MaxRequestLength = 5000000,
                        Port = DiagAppConstants.WebSocketPort,
                        Mode = SocketMode.Tcp,
                        Security = SecurityProtocolType.Tls12.ToString(),
                        Certificate = new CertificateConfig
                        {
                            FilePath = certificase, Password = ""
                        }
                    };
                    
                    // If Setup or Start throws, the catch below logs it and the server stays out
                    // of the Running state, which makes StartServer fall back to the retry timer.
                    WebSocketServer.Setup(serverConfig);
                    WebSocketServer.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while starting super socket server. Details:" + ex.Message);
            }
        }


        /// <summary>
        /// Method to send response to client after processing server request
        /// </summary>
        /// <param name="model">instance of BaseModel class</param>
        /// <param name="sessionId">Session id</param>
        private void SendResponseToClient(BaseModel model, string sessionId)
        {
            // The engine calls this through its SendMessageToClient event. The session ID it
            // passes is used to find the target WebSocket session.
            try
            {
                // An empty or null ID cannot be matched to any session, so the message is dropped
                // with a warning.
                if (string.IsNullOrEmpty(sessionId))
                {
                    Logger.Warn("Failed to send message to client, reason SessionID is null");
                    return;
                }
                WebSocketSession session = WebSocketServer.GetSessionByID(sessionId);
                if (session == null)
                {
                    Logger.Error("Failed to send message to client with session id: " + sessionId);
                    return;
                }
                // StringEnumConverter writes enum values by name instead of by number.
                string json = JsonConvert.SerializeObject(model, new StringEnumConverter());
                session.Send(json);
                Logger.Info("Message sent to client: " + model.MetaData.Target.ToString() + " with MessageID: " + model.MessageHeader.MessageID + " and Command: " + model.MessageHeader.Command);
                // When the message dictionary holds a proxy password or proxy connection settings
                // key, only a marker is logged instead of the full JSON.
                if (model.MessageHeader != null && model.MessageHeader.Message != null && (model.MessageHeader.Message.ContainsKey("ProxyPassword") ||
                    model.MessageHeader.Message.ContainsKey("ProxyConnectionSettings")))
                {
                    Logger.Info("Sent message to client : Contains Confidentail information");
                }
                else
                {
                    Logger.Debug("Sent message to client : " + json);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while sending message to the client: " + ex.Message);
            }
        }


        /// <summary>
        /// Event `OnNewSessionConnected` fire when a new client tries to connect to the server
        /// </summary>
        /// <param name="session">Instance of web socket session</param>
        private void OnNewSessionConnected(WebSocketSession session)
        {
            Logger.Info("Newly connected session id: " + session.SessionID);
            // A session with no underlying socket or client cannot be used, so the server closes
            // it with InternalError.
            if (session.SocketSession == null || session.SocketSession.Client == null)// If client connected with issue then connection closed.
            {
                Logger.Error("Error in connected client session, closing by server.");
                session.Close(CloseReason.InternalError);
            }
        }


        /// <summary>
        /// Event triggered when a message is received by the server from client.
        /// </summary>
        /// <param name="session">Instance of WebSocketSession</param>
        /// <param name="value">Message received from the client</param>
        private void OnNewMessageReceived(WebSocketSession session, string value)
        {
            // The log records which registered client sent the message, looked up by session ID,
            // not the message itself.
            Logger.Info("Message received from client : " + WorkflowEngineManager.SessionManager.GetClientByWebSocketSessionID(session.SessionID));
            // This is a substring match on the raw text, so any message that mentions either key
            // is kept out of the debug log.
            if (!string.IsNullOrEmpty(value) && (value.Contains("ProxyPassword") || value.Contains("ProxyConnectionSettings")))
            {
                Logger.Debug("Received message details : contains confidentail information.");
            }
            else
            {
                Logger.Debug("Received client meessage as : " + value);
            }
            // Every message goes to the engine together with its originating session, which lets
            // responses come back through SendResponseToClient by session ID.
            WorkflowEngineManager.Execute(session, value);
        }


        /// <summary>
        /// This method will fire when user session closed
        /// </summary>
        /// <param name="session">Instance of WebSocketSession</param>
        /// <param name="value">Reason for session close (Refer `CloseReason` enum)</param>
        private void OnClientSessionClosed(WebSocketSession session, CloseReason value)
        {
            try
            {
                var webSocketClientDetails = SessionManager.FindSessionByWebSocketSessionId(session);
                // A closed socket with no registered client needs no further handling.
                if (webSocketClientDetails == null) return;
                Logger.Info(string.Format("{0} : socket clint session closed", webSocketClientDetails.Source));
                // The close message is pushed before the session is terminated, while the client's
                // Source is still known.
                PushSessionClosedMessage(webSocketClientDetails);
                SessionManager.TerminateSession(webSocketClientDetails.Source);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while closing client session by web socket manager. Details: " + ex.Message);
            }
        }


        /// <summary>
        /// This method will push the session terminate message to Workflow engine manager
        /// </summary>
        /// <param name="sessionClosedClient">Instance of SessionInfo</param>
        private void PushSessionClosedMessage(SessionInfo sessionClosedClient)
        {
            if (sessionClosedClient == null) return;
            // Clients with a source of None are not reported to the engine.
            if (sessionClosedClient.Source == ClientSource.None) return;
            // This builds an internal Close message from SelfHealingService to itself. The closed
            // client's source name is carried under the "WSClient" key.
            BaseModel baseModel = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.SelfHealingService,
                    Target = ClientSource.SelfHealingService,
                    Version = "1.0.0",
                    MessageType = MessageType.Close,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    Command = "SessionTerminated",
                    MessageID = "Terminate",
                    Status = true,
                    Message = new System.Collections.Generic.Dictionary<string, object>()
                }
            };

            baseModel.MessageHeader.Message.Add("WSClient", sessionClosedClient.Source.ToString());
            // The terminate message is only dispatched while the server is running.
            if (WebSocketServer.State == ServerState.Running)
            {
                WorkflowEngineManager.Execute(baseModel);
            }
        }
        #endregion

        #region Manage webSocket server tracking timer
        /// <summary>
        /// Start server retry timer, it will keep trying to start the server
        /// </summary>
        private void StartServerRetryTimer()
        {
            // This guard keeps a second StartServer call from creating a second timer.
            if (ServerTackingTimer != null)
                return;

            ServerTackingTimer = new System.Timers.Timer();
            ServerTackingTimer.Elapsed += new ElapsedEventHandler(OnServerTackingTimerElapsed);
            // With the default delay of 4, the interval is 4 × 1000 = 4000 ms.
            ServerTackingTimer.Interval = ServerRestartDelayTimeInSec * 1000;
            ServerTackingTimer.Enabled = true;
            // Setting Enabled to true and calling Start have the same effect on a
            // System.Timers.Timer.
            ServerTackingTimer.Start();
        }


        /// <summary>
        /// Stop server tackling timer
        /// </summary>
        private void StopServerTrackingTimer()
        {
            if (ServerTackingTimer == null)
                return;
            else
            {
                // The handler is detached and the timer disposed and set to null, so
                // StartServerRetryTimer can create a fresh one later.
                ServerTackingTimer.Enabled = false;
                ServerTackingTimer.Elapsed -= new ElapsedEventHandler(OnServerTackingTimerElapsed);
                ServerTackingTimer.Stop();
                ServerTackingTimer.Dispose();
                ServerTackingTimer = null;
            }
        }


        /// <summary>
        /// Dispose web sock server auto reset event
        /// </summary>
        private void DisposeWebSocketAutoResetEvent()
        {
            // The handle check skips the dispose when the handle is already invalid. Setting the
            // field to null makes later calls do nothing.
            if (WebSocketAutoResetEvent != null && !WebSocketAutoResetEvent.SafeWaitHandle.IsInvalid)
            {
                WebSocketAutoResetEvent.Close();
                WebSocketAutoResetEvent.Dispose();
                WebSocketAutoResetEvent = null;
            }
        }


        /// <summary>
        /// On timer elapsed, we are trying to start webSocket server within timer trigger period
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">elapsed event args</param>
        private void OnServerTackingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The timer ticks on a thread-pool thread. If the server is already running, the
            // handler just releases the waiting StartServer.
            if (WebSocketServer != null && WebSocketServer.State == ServerState.Running)
            {
                WebSocketAutoResetEvent.Set();
                return;
            }

            // This retry takes the same lock as StopServer and the first start attempt.
            StartSocketServer();
            
            // The waiter is signalled only on success. Otherwise the next tick tries again until
            // StartServer stops the timer.
            if (WebSocketServer != null && WebSocketServer.State == ServerState.Running)
            {
                WebSocketAutoResetEvent.Set();
            }
        }
        #endregion

        #region Dispose 

        /// <summary>
        /// Dispose all object
        /// </summary>
        public void Dispose()
        {
            // The finalizer is suppressed because the explicit dispose has already done all the
            // cleanup.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Dispose all object
        /// </summary>
        /// <param name="disposing">If True dispose all object else collects by garbage collector</param>
        protected virtual void Dispose(bool disposing)
        {
            // The log line comes before the disposed check, so it is written on every call.
            Logger.Info("SupportAssist socket server disposed");
            if (_disposed)
            {
                return;
            }

            // Managed members are touched only on an explicit dispose, because during finalization
            // they may already have been collected.
            if (disposing)
            {
                // The timer is stopped first, so no retry tick can restart the server while
                // StopServer tears it down.
                StopServerTrackingTimer();
                StopServer();
                DisposeWebSocketAutoResetEvent();
                ResponseEventHandler.WebsocketStarted = false;
            }
            _disposed = true;
        }


        /// <summary>
        /// Desctructor of WebSocketServerManager
        /// </summary>
        ~WebSocketServerManager()
        {
            // The finalizer only marks the object disposed, because the disposing argument is
            // false.
            Dispose(false);
        }
        #endregion
    }
}
