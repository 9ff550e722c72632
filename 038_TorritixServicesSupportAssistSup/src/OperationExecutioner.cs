/*
 * Carries out a parsed operation by relaying it to a local server over a secure websocket and
 * returning that server's reply as a string. Execute hands both recognised operations to one
 * routine. That routine asks over a communication pipe for launch arguments, connects a websocket
 * client to the loopback address on the port they give, and sends a ClientRequest built from the
 * second to fourth command-line values through the shared WebSocketClientMessageWrapper. The
 * wrapper is initialised from the OnConnected handler, and matching server replies go to the
 * SAClientMessageDispatcher handed to it. The client is torn down after every call, whether it
 * succeeded or not.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.UnityConfig;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.Logger;
using Torritix.DordeTor.WebSocketClient;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;

namespace Torritix.Services.SupportAssist.SupportAssist
{
    public class OperationExecutioner
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(OperationExecutioner));
        #region Attributes
        private EOperation _operation;
        #endregion
        #region Properties
        /// <summary>
        /// Created per call in InitializeWebSocketClient and set back to null in
        /// DisposeSupportAssistWebSocketClient, so it is null between calls.
        /// </summary>
        private Torritix.DordeTor.WebSocketClient.WebSocketClient SupportAssistWebSocketClient { get; set; }
        private SAClientMessageDispatcher ClientMessageDispatcher { get; set; }
        /// <summary>
        /// Deserialised from the pipe's JSON reply once per call.
        /// </summary>
        private LaunchArgs SupportAssistLaunchArguments { get; set; }
        #endregion
        #region Constructors
        public OperationExecutioner(ICommunication communication)
        {
            // nothing to do
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns the server's reply for InvokeWebAPICall and RunDiags. It returns an empty string
        /// for None or for any failure along the way.
        /// </summary>
        public string Execute(OperationArgument arg) 
        {
            string messageData = string.Empty;

            _operation = arg.OperationValue;

            switch(_operation)
            {
                case EOperation.InvokeWebAPICall:
                case EOperation.RunDiags:
                    {
                        messageData = InvokeRunDiagsCommandUsingWebSocketClient(arg);
                        break;
                    }
            }
             
            return messageData;
        }
        #endregion
        #region Private Methods 
        /// <summary>
        /// Any exception in the steps below is logged and leaves the result empty. The finally
        /// block disposes the client whether the call succeeded, returned early or threw.
        /// </summary>
        private string InvokeRunDiagsCommandUsingWebSocketClient(OperationArgument value)
        {
            string responseFromDiagsManager = string.Empty;
            try
            {
                string systemLaunchArguments = GetLaunchArguments();

                if (string.IsNullOrEmpty(systemLaunchArguments))
                {
                    Logger.Error("Failed to get launch arguments to launch required process");
                    return string.Empty;
                }

                // This must come before InitializeWebSocketClient, because the OnConnected handler
                // reads SessionSignature from this property.
                SupportAssistLaunchArguments = JsonConvert.DeserializeObject<LaunchArgs>(systemLaunchArguments);
                
                InitializeWebSocketClient(SupportAssistLaunchArguments);

                // The state is read as soon as Connect returns. If the launch arguments
                // deserialised to null, no client exists here; the catch below logs the resulting
                // exception and the result stays empty.
                if( SupportAssistWebSocketClient.ConnectionState != WsClientConnectionState.CONNECTED)
                {
                    Logger.Error("Failed to execure RunDiags command. Rason: Failed to connect websocket server");
                    return string.Empty;
                }
                
                var postMessage = GetClientRequestObject(value, SupportAssistLaunchArguments);
                // The return value of SendRequest becomes the method's result, which Execute
                // passes back to Program for printing.
                responseFromDiagsManager = WebSocketClientMessageWrapper.Instance.SendRequest(postMessage);
                Logger.Info("Sucessfully RunDiags command send to server");
            }
            catch(Exception supportAssistAppException)
            {
                Logger.Error("Error occured while running RunDiags command: " + supportAssistAppException.Message);
            }
            finally
            {
                DisposeSupportAssistWebSocketClient();
            }
            return responseFromDiagsManager;
        }

        /// <summary>
        /// Asks the local service over the communication pipe for the launch arguments as a JSON
        /// string, naming the caller RunDiagsClient. An exception or an error reply gives an empty
        /// string, which the caller treats as failure.
        /// </summary>
        private string GetLaunchArguments()
        {
            string response = string.Empty;
            CommunicationPipeClientHelper clientPipeMessageHelper = null;

            try
            {

                clientPipeMessageHelper = new CommunicationPipeClientHelper();

                ClientRequest clientRequest = new ClientRequest()
                {
                    RequestType = "GetLaunchArguments",
                    RequestArguments = new List<Arguments>()
                    {
                        new Arguments()
                        {
                            Key = "ClientSource",
                            Value = ClientSource.RunDiagsClient.ToString()
                        }
                    }
                };

                response = clientPipeMessageHelper.SendRequest(JsonConvert.SerializeObject(clientRequest).ToString());
            }
            catch
            {
                response = string.Empty;
            }
            finally
            {
                // The pipe is closed even when SendRequest throws; the null check covers a failure
                // inside the helper's constructor.
                if (clientPipeMessageHelper != null)
                {
                    clientPipeMessageHelper.ClosePipe();
                }
            }

            // ToLower makes the check case-insensitive, so replies such as "Error: ..." and
            // "ERROR" are both rejected.
            if (response.ToLower().StartsWith("error"))
            {
                response = string.Empty;
            }

            Logger.Debug("Received launch arguments");
            return response;
        }
        /// <summary>
        /// Returns without creating a client when launchArgs is null. Otherwise it subscribes both
        /// handlers before Connect, so they are in place when the connection is made. It then
        /// connects over wss to the loopback address at the given port, passing the certificate
        /// path and 30 as the last argument.
        /// </summary>
        private void InitializeWebSocketClient(LaunchArgs launchArgs)
        {
            if (launchArgs == null)
            {
                return;
            }

            SupportAssistWebSocketClient = new Torritix.DordeTor.WebSocketClient.WebSocketClient();
            SupportAssistWebSocketClient.OnServerMessageReceived += new EventHandler<string>(SupportAssistWebSocketClient_OnServerMessageReceived);
            SupportAssistWebSocketClient.OnConnected += new EventHandler<WsClientConnectionState>(SupportAssistWebSocketClient_OnConnected);
            // always connect to websocket server with Transport-Layer Security (TLS) [wss]
            SupportAssistWebSocketClient.Connect("wss://127.0.0.1:" + launchArgs.WSPort , 
                                                    "basic",
                                                    launchArgs.CertificatePath,
                                                    30);
        }

        /// <summary>
        /// Runs when the client reports a connection. It creates the dispatcher and initialises the
        /// shared wrapper with this client, the dispatcher, the RunDiagsClient source and the
        /// session signature.
        /// </summary>
        private void SupportAssistWebSocketClient_OnConnected(object sender, WsClientConnectionState e)
        {
            ClientMessageDispatcher = new SAClientMessageDispatcher();
            WebSocketClientMessageWrapper.Instance.Initialize(SupportAssistWebSocketClient, ClientMessageDispatcher, ClientSource.RunDiagsClient, SupportAssistLaunchArguments.SessionSignature);         
            Logger.Info("SupportAssist: WebSocketClientMessageWrapper initialized sucessfully");
        }

        /// <summary>
        /// Forwards only messages whose header has MessageID ClientRequest, Command GetApiResponse
        /// and a ClientRequest entry; that entry is serialised back to JSON for the dispatcher.
        /// Other messages are ignored, and malformed JSON is logged rather than thrown back into
        /// the client.
        /// </summary>
        private void SupportAssistWebSocketClient_OnServerMessageReceived(object sender, string e)
        {
            try
            {
                BaseModel message = JsonConvert.DeserializeObject<BaseModel>(e);
                if (message != null && message.MessageHeader != null)
                {
                    if (message.MessageHeader.MessageID == "ClientRequest" && message.MessageHeader.Command == "GetApiResponse" 
                        && message.MessageHeader.Message != null && message.MessageHeader.Message.ContainsKey("ClientRequest"))
                    {
                        // Get client request value
                        // serialize to string
                        string responseData = JsonConvert.SerializeObject(message.MessageHeader.Message["ClientRequest"]);
                        // The null-conditional drops replies that arrive before OnConnected has
                        // created the dispatcher or after disposal has cleared it.
                        ClientMessageDispatcher?.SetResponse(responseData);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while getting ClientRequest from the message: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns at once when no client was created. Otherwise it disposes the shared wrapper
        /// first and detaches both handlers, so late events no longer reach this instance. It then
        /// disposes the client and clears both references, so the next call starts fresh.
        /// </summary>
        private void DisposeSupportAssistWebSocketClient()
        {
            if (SupportAssistWebSocketClient == null)
            {
                return;
            }

            // dispose websocketlib
            WebSocketClientMessageWrapper.Instance.Dispose();
            SupportAssistWebSocketClient.OnConnected -= SupportAssistWebSocketClient_OnConnected;
            SupportAssistWebSocketClient.OnServerMessageReceived -= SupportAssistWebSocketClient_OnServerMessageReceived;
            SupportAssistWebSocketClient.Dispose();
            SupportAssistWebSocketClient = null;
            ClientMessageDispatcher = null;
        }

        /// <summary>
        /// Sends only the values after the verb, and the request type is always InvokeWebApiCall
        /// whichever operation was parsed. For "RunDiags a b" the arguments are SecondArgument=a,
        /// ThiredArgument=b and FourthArgument empty.
        /// </summary>
        private ClientRequest GetClientRequestObject(OperationArgument value, LaunchArgs launchArgs)
        {
            List<Arguments> diagsArguments = new List<Arguments>();
            diagsArguments.Add(new Arguments() { Key = "SecondArgument", Value = value.SecondArgumentValue });
            diagsArguments.Add(new Arguments() { Key = "ThiredArgument", Value = value.ThirdArgumentValue });
            diagsArguments.Add(new Arguments() { Key = "FourthArgument", Value = value.FourthArgumentValue });

            return new ClientRequest()
            {
                RequestArguments = diagsArguments,
                RequestType = ClientApi.InvokeWebApiCall.ToString()
            };
        }
        #endregion
    }
}
