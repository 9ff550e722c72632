/*
 * Connects this process to a local secure websocket server and routes the server's messages
 * onward. SetWebsocketClientConnection first fetches launch arguments as JSON through
 * CommunicationPipeClientHelper and stores them in the static ApplicationInfo. It then builds a
 * WebSocketClient from their port and certificate path, and calls ExcaliburApiCommunication once
 * with null. Incoming messages are parsed into BaseModel and checked for required fields;
 * responses are dropped, and requests go to ExcaliburApiCommunication.
 * ApplicationInfo.WebSocketClient is shared state: it is set on connect and cleared by the
 * disconnect handler, and CloseWebsocketClientConnection checks it for null.
 */
using System;
using Torritix.DordeTor.WebSocketClient;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Torritix.Services.SupportAssist.Logger;
using WsClientConnectionState = Torritix.Services.SupportAssist.SupportAssistInfrastructure.WsClientConnectionState;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistExcalibur
{
    public class ExcaliburWebsocketConnection
    {
        #region Private Variables
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ExcaliburWebsocketConnection));
        private readonly string websocketBaseURL = "wss://127.0.0.1:";
        #endregion

        #region Public Methods
        /// <summary>
        /// Method to create websocket connection to Excalibur application
        /// </summary>        
        /// <returns>true if the websocket connection is setup else false</returns>
        public bool SetWebsocketClientConnection()
        {
            try
            {
                // An empty result covers a pipe exception as well as a reply starting with
                // "error", and both abort setup here.
                string result = GetLaunchArguments();
                if (string.IsNullOrEmpty(result))
                {
                    Logger.Error("Failed to get launch arguments to launch Excalibur process");
                    return false;
                }
                // Stored globally before InitializeWebSocketClient runs, because that method reads
                // the port and certificate path from ApplicationInfo rather than taking
                // parameters; a JSON "null" reply leaves it null and makes that method return
                // false.
                ApplicationInfo.SupportAssistLaunchArguments = JsonConvert.DeserializeObject<LaunchArgs>(result);
                if (!InitializeWebSocketClient())
                {
                    Logger.Error("Failed to connect Excalibur to websocket server");
                    return false;
                }

                // Passes null here, while ProcessCoreRequest later passes each parsed incoming
                // request to the same method.
                ExcaliburApiCommunication.InitializeExcaliburApiCommunication(null);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occured while setting WebsocketClientConnection. {ex.Message}");
            }
            // Reached only when an exception was caught above.
            return false;
        }

        /// <summary>
        /// Method to close websocket connection to Excalibur application
        /// </summary>        
        public void CloseWebsocketClientConnection()
        {
            try
            {
                // The disconnect handler sets the shared client to null, so this check stops a
                // second disconnect or dispose after the server has already dropped the
                // connection.
                if (ApplicationInfo.WebSocketClient != null)
                {
                    ApplicationInfo.WebSocketClient.Disconnect();
                    ApplicationInfo.WebSocketClient.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occured while Closing WebsocketClientConnection. {ex.Message}");
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// To Initialize web socket connection to core
        /// </summary>
        /// <returns></returns>
        private bool InitializeWebSocketClient()
        {
            if (ApplicationInfo.SupportAssistLaunchArguments == null)
                return false;
            Logger.Info($"Initializing Websocket Connection for Excalibur");
            ApplicationInfo.WebSocketClient = new WebSocketClient();
            // Both handlers are attached before Connect, so events raised once connecting starts
            // are not missed.
            ApplicationInfo.WebSocketClient.OnDisConnected += SupportAssistWebSocketClient_OnDisConnected;
            ApplicationInfo.WebSocketClient.OnServerMessageReceived += SupportAssistWebSocketClient_OnServerMessageReceived;
            // The address is the base URL plus the launch-argument port, and the certificate path
            // also comes from the launch arguments.
            ApplicationInfo.WebSocketClient.Connect(websocketBaseURL + ApplicationInfo.SupportAssistLaunchArguments.WSPort.ToString(), "basic", ApplicationInfo.SupportAssistLaunchArguments.CertificatePath, 30);
            // Success is judged only by the state after Connect returns. The null check covers the
            // disconnect handler having already cleared the shared reference.
            return (ApplicationInfo.WebSocketClient != null && ApplicationInfo.WebSocketClient.ConnectionState == WsClientConnectionState.CONNECTED);
        }

        /// <summary>
        /// Raised when websocket client disconnects
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SupportAssistWebSocketClient_OnDisConnected(object sender, EventArgs e)
        {
            Logger.Info("WebSocket Client - Excalibur disconnected");
            // Returns early if the client was already cleared, so the cleanup below runs at most
            // once per client.
            if (ApplicationInfo.WebSocketClient == null)
                return;
            // The message wrapper singleton is disposed together with the connection.
            WebSocketClientMessageWrapper.Instance.Dispose();
            // Detaches the message handler so the disposed client cannot deliver further messages
            // here.
            ApplicationInfo.WebSocketClient.OnServerMessageReceived -= SupportAssistWebSocketClient_OnServerMessageReceived;
            ApplicationInfo.WebSocketClient.Dispose();
            // Clearing the shared reference is what makes CloseWebsocketClientConnection and the
            // success check in InitializeWebSocketClient see that no client exists.
            ApplicationInfo.WebSocketClient = null;
        }

        /// <summary>
        /// Raised when  message is received from SupportAssist application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        private void SupportAssistWebSocketClient_OnServerMessageReceived(object sender, string message)
        {
            Logger.Info("processing message received from Core to Excalibur.");
            Logger.Debug("Message Recevied by Excalibur " + message);
            try
            {
                // Any exception is logged and swallowed, so one bad message does not escape into
                // the websocket client's event dispatch.
                ProcessCoreRequest(message);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while getting ClientRequest from the message: " + ex.Message);
            }
        }

        /// <summary>
        /// Process Core request
        /// </summary>
        /// <param name="message"></param>
        private void ProcessCoreRequest(string message)
        {
            try
            {
                // A message that is the JSON literal null yields a null model, which
                // IsValidMessage rejects.
                BaseModel messageModel = (BaseModel)JsonConvert.DeserializeObject(message, typeof(BaseModel));
                if (!IsValidMessage(messageModel))
                {
                    Logger.Error($"Invalid external message, execution skipped. Provided message: {message}");
                    return;
                }
                // Only requests are forwarded; response messages are dropped without being logged.
                if (messageModel.MetaData.MessageType == MessageType.Response)
                {
                    return;
                }
                ExcaliburApiCommunication.InitializeExcaliburApiCommunication(messageModel);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred during process external request : ", ex);
            }
        }

        /// <summary>
        /// Bool method to validate if the message sent from core is valid
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private bool IsValidMessage(BaseModel model)
        {
            // A message is accepted only if MetaData and MessageHeader exist and the header has a
            // non-empty Command and MessageID; any one missing rejects it.
            if (model == null || model.MetaData == null || model.MessageHeader == null || string.IsNullOrEmpty(model.MessageHeader.Command) || string.IsNullOrEmpty(model.MessageHeader.MessageID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to get launch arguments of SupportAssist application
        /// </summary>
        /// <returns></returns>
        private string GetLaunchArguments()
        {
            // Starts empty so that an exception before SendRequest still leaves a non-null string
            // for the prefix check below.
            string getLaunchArgsResult = string.Empty;
            CommunicationPipeClientHelper supportAssistClientRequestHelper = null;
            try
            {
                supportAssistClientRequestHelper = new CommunicationPipeClientHelper();
                // The request names the operation GetLaunchArguments and carries one ClientSource
                // argument set to the enum member name SupportAssistExcalibur.
                ClientRequest getLaunchArgsrequest = new ClientRequest
                {
                    RequestType = "GetLaunchArguments", //No I18N
                    RequestArguments = new System.Collections.Generic.List<Arguments>()
                    {
                        new Arguments
                        {
                            Key = "ClientSource",
                            Value = ClientSource.SupportAssistExcalibur.ToString()
                        }
                    }
                };

                getLaunchArgsResult = supportAssistClientRequestHelper.SendRequest(JsonConvert.SerializeObject(getLaunchArgsrequest).ToString());
            }
            catch
            {
                getLaunchArgsResult = string.Empty;
            }
            finally
            {
                // Runs after both success and failure; the null-conditional covers a constructor
                // that threw before the helper was assigned.
                supportAssistClientRequestHelper?.ClosePipe();
            }

            // The comparison ignores case, so replies such as "Error: ..." or "ERROR" both become
            // empty and are treated as failure by the caller.
            if (getLaunchArgsResult.ToLower().StartsWith("error"))
            {
                getLaunchArgsResult = string.Empty;
            }

            Logger.Debug("Received launch arguments " + getLaunchArgsResult);
            return getLaunchArgsResult;
        }
        #endregion
    }
}
