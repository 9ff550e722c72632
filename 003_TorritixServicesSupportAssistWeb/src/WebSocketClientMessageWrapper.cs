using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace Torritix.Services.SupportAssist.WebsocketConnection
{
    /// <summary>
    /// This interface provides methods for send a request through web socket client
    /// </summary>
    public interface IWebSocketClientMessageWrapper
    {
        /// <summary>
        /// This method will send the received client request as message to websocket client
        /// </summary>
        /// <param name="clientRequest">Request from client</param>
        /// <returns>Response for the client request</returns>
        string SendRequest(ClientRequest clientRequest);

        /// <summary>
        /// Initializes the web socket instance
        /// </summary>
        /// <param name="webSocketClient">The client to communicate with remote server</param>
        /// <param name="webSocketClientMessageDispatcher">The dispatcher to recieve messages from client</param>
        /// <param name="clientSource">Request client source</param>
        void Initialize(IWebSocketClient webSocketClient, IWebSocketClientMessageDispatcher webSocketClientMessageDispatcher, ClientSource clientSource, string sessionSignature);

        /// <summary>
        /// Disposes the WebSocket credentials
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// Class provides the web socket client communication implementation 
    /// </summary>
    public sealed class WebSocketClientMessageWrapper : IWebSocketClientMessageWrapper
    {
        #region Private Members

        /// <summary>
        /// Variable holds the logger object
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebSocketClientMessageWrapper), string.Empty);

        private static volatile WebSocketClientMessageWrapper _instance = null;

        private static readonly object _syncLockObj = new object();

        /// <summary>
        /// Held for a whole SendRequest, so one request at a time uses the shared event and
        /// response value: a reply wakes the one waiter and fills its response.
        /// </summary>
        private static readonly object _requestLock = new object();

        private const string MESSAGEID = "ClientRequest";

        private const string COMMAND = "GetApiResponse";

        private const string FAILD_RESPONSE = "ERROR: Response failed";

        private const string INIT_TIMEOUT_RESPONSE = "ERROR: Initialization timeout";

        private string _sessionSignature;

        private ClientSource _clientSource;

        private IWebSocketClient _webSocketClient;

        private IWebSocketClientMessageDispatcher _webSocketClientMessageDispatcher;

        private bool _isInitialized = false;

        private const int INIT_TIMEOUT = 30;

        private static AutoResetEvent _autoResetEvent = null;

        private System.Timers.Timer _initializedTimer = null;

        /// <summary>
        /// String value wil recieved becasue of that set
        /// </summary>
        private string ResponseValue { get; set; }

        #endregion

        /// <summary>
        /// One AutoResetEvent serves both the wait for initialization and the wait for each reply,
        /// so a Set from either the timeout timer or an incoming message wakes whichever wait is
        /// pending.
        /// </summary>
        private WebSocketClientMessageWrapper()
        {
            _autoResetEvent = new AutoResetEvent(false);
            _initializedTimer = new System.Timers.Timer(new TimeSpan(0, 0, INIT_TIMEOUT).TotalMilliseconds);
            _initializedTimer.Elapsed += OnInitializedTimeOut;
        }

        #region Public members

        /// <summary>
        /// Variable to check this class instance have already created if it's not create instance for the same using this object
        /// </summary>
        public static IWebSocketClientMessageWrapper Instance
        {
            // Double-checked locking: the volatile field and second null check make sure only one
            // instance is built when threads race on first access.
            get
            {
                if (_instance == null)
                {
                    lock (_syncLockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new WebSocketClientMessageWrapper();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Method initializes the instance
        /// </summary>
        /// <param name="webSocketClient">Web socket client instance</param>
        /// <param name="webSocketClientMessageDispatcher">Web socket message dispetcher</param>
        /// <param name="clientSource">Client that is interacting with web socket client</param>
        public void Initialize(IWebSocketClient webSocketClient, IWebSocketClientMessageDispatcher webSocketClientMessageDispatcher, ClientSource clientSource, string sessionSignature)
        {
            _webSocketClient = webSocketClient;
            _clientSource = clientSource;
            _sessionSignature = sessionSignature;
            
            // Unsubscribe from the previous dispatcher first so calling Initialize again does not
            // leave the handler attached twice or to an old dispatcher.
            if (_webSocketClientMessageDispatcher != null)
            {
                _webSocketClientMessageDispatcher.OnMessageReceived -= WebSocketClientMessageDispatcher_OnMessageReceived;
            }
            
            _webSocketClientMessageDispatcher = webSocketClientMessageDispatcher;
            
            if (_webSocketClientMessageDispatcher != null)
            {
                _webSocketClientMessageDispatcher.OnMessageReceived += WebSocketClientMessageDispatcher_OnMessageReceived;
            }

            // A previous Dispose closed the shared event; a new one makes the waits work again.
            if (_autoResetEvent.SafeWaitHandle.IsClosed)
            {
                _autoResetEvent = new AutoResetEvent(false);
            }

            _isInitialized = true;
        }

        /// <summary>
        /// Disposes the shared event and marks the instance uninitialized, after which the waits
        /// in SendRequest are skipped and requests return the initialization timeout at once. The
        /// singleton instance stays in place; the next Initialize creates a new event.
        /// </summary>
        public void Dispose()
        {
            _sessionSignature = string.Empty;
            _clientSource = ClientSource.Unknown;
            _webSocketClient = null;

            if (_webSocketClientMessageDispatcher != null)
            {
                _webSocketClientMessageDispatcher.OnMessageReceived -= WebSocketClientMessageDispatcher_OnMessageReceived;
            }

            _webSocketClientMessageDispatcher = null;
            _isInitialized = false;
            
            if (_autoResetEvent != null)
            {
                _autoResetEvent.Dispose();
            }
        }

        /// <summary>
        /// Method send a request throug websocket client communication pipe
        /// </summary>
        /// <param name="clientRequest">Request from client</param>
        /// <returns>Response from WebSocket client</returns>
        public string SendRequest(ClientRequest clientRequest)
        {
            lock (_requestLock)
            {
                try
                {
                    if (!_isInitialized)
                    {
                        if (!_autoResetEvent.SafeWaitHandle.IsClosed)
                        {
                            _initializedTimer.Start();
                            // The wait lasts INIT_TIMEOUT seconds, and the timer fires after the same
                            // 30 seconds to Set the event. Initialize itself never signals, so a
                            // caller here waits the full period even when initialization completes
                            // sooner.
                            _autoResetEvent.WaitOne(new TimeSpan(0, 0, INIT_TIMEOUT));
                        }

                        // Checked again after waking because the event may have been set by the timer
                        // or by a message rather than by initialization.
                        if (!_isInitialized)
                        {
                            return INIT_TIMEOUT_RESPONSE;
                        }
                    }

                    string requestData = JsonConvert.SerializeObject(GetRequestModel(clientRequest));
                
                    // Cleared before sending so that if no reply arrives within the wait, the caller
                    // gets an empty string rather than a previous response. The event is reset so a
                    // signal left by a late reply or the init timer does not end this wait early.
                    ResponseValue = string.Empty;
                    _autoResetEvent.Reset();

                    // With a null client nothing is sent, yet the method still waits up to 60 seconds
                    // below and returns the empty value.
                    if (_webSocketClient != null)
                    {
                        _webSocketClient.SendMessage(requestData);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception occured while web socket client sending messge to server : " + ex.Message);
                    return FAILD_RESPONSE;
                }
            
                Logger.Debug("Waiting for the response");

                // The event may be closed by Dispose; WaitOne on a closed handle would throw outside
                // the try block, so this check keeps the call from failing here.
                if (!_autoResetEvent.SafeWaitHandle.IsClosed)
                {
                    // The result of WaitOne is ignored: after 60 seconds without a reply the method
                    // returns whatever ResponseValue holds, normally empty.
                    _autoResetEvent.WaitOne(new TimeSpan(0, 0, 60));
                }

                return ResponseValue;
            }
        }

        /// <summary>
        /// Message received service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebSocketClientMessageDispatcher_OnMessageReceived(object sender, MessageEventArguments e)
        {
            if (e != null)
            {
                // A null event argument still signals the waiter, which then returns the empty
                // value set before sending.
                ResponseValue = e.Message;
            }

            if (!_autoResetEvent.SafeWaitHandle.IsClosed)
            {
                _autoResetEvent.Set();
            }
            
            Logger.Debug("Response received.");
        }

        /// <summary>
        /// Method to construct the base model
        /// </summary>
        /// <param name="clientRequest">Inventory request was sent from client</param>
        /// <returns>Returns BaseModel that is Required for web socket server</returns>
        private BaseModel GetRequestModel(ClientRequest clientRequest)
        {
            BaseModel baseModel = new BaseModel();

            // Every request asks for acknowledgement and is addressed to the support server,
            // carrying the session signature and source stored by Initialize.
            baseModel.MetaData = new MetaData { AckRequired = true, MessageType = MessageType.Request, Version = "1.0.0", SessionSignature = _sessionSignature, Source = _clientSource, Target = ClientSource.SupportAssistServer };
            // The message dictionary holds the client request under the same key used as the
            // message ID.
            baseModel.MessageHeader = new MessageHeader { MessageID = MESSAGEID, Command = COMMAND, Status = true, Message = new Dictionary<string, object>() };
            ((Dictionary<string, object>)baseModel.MessageHeader.Message).Add(MESSAGEID, clientRequest);
            
            return baseModel;
        }

        private void OnInitializedTimeOut(object sender, ElapsedEventArgs e)
        {
            // Stopped on first firing so the timer acts as a one-shot; SendRequest starts it again
            // on each uninitialized call.
            _initializedTimer.Stop();

            if (!_autoResetEvent.SafeWaitHandle.IsClosed)
            {
                _autoResetEvent.Set();
            }
        }

        #endregion
    }

    public interface IWebSocketClientMessageDispatcher
    {
        event EventHandler<MessageEventArguments> OnMessageReceived;
    }
}
