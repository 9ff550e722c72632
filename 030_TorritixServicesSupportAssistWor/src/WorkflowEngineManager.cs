/*
 * Entry point for messages going into and out of the workflow queue. Client JSON and internal
 * BaseModel requests are each handled on a thread-pool task. Both are checked for the fields
 * handlers need; external messages must also pass session validation, and internal ones take
 * SAClient's next sequence number. Each is then enqueued as a Request item for the consumer to
 * dispatch. SendResponse stamps outgoing requests with the target's sequence number and signature,
 * records them in the queue as Response items, and passes every message to the SendMessageToClient
 * delegate with the target's socket ID. The terminate methods mark a source's queued items as
 * Terminate, and TerminateSession also tears down the source's session.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Newtonsoft.Json;
using System;
using SuperSocket.WebSocket;
using Unity;
using Torritix.Services.SupportAssist.WorkflowEngine.Dispatcher;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.WorkflowEngine.UserInputRequestHandler;

namespace Torritix.Services.SupportAssist.WorkflowEngine
{
    public class WorkflowEngineManager : IWorkflowEngineManager
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WorkflowEngineManager));

        /// <summary>
        /// WorkFlowEngine lock
        /// </summary>
        private readonly object wfeLock = new object();

        #region Properties

        private SendMessageToClient sendMessageToClient;

        public SendMessageToClient SendMessageToClient
        {
            get { return sendMessageToClient; }
            // The delegate is forwarded to UIDispatcher only if that dependency is already set, so
            // assign this after injection.
            set { sendMessageToClient = value; if (UIDispatcher != null) UIDispatcher.SendResponse = value; }
        }

        [Dependency]
        public IQueueController<BaseQueueItem> Controller { get; set; }

        [Dependency]
        public IWorkflowSessionManager SessionManager { get; set; }

        [Dependency]
        public IAckActionRequired AckActionRequired { get; set; }

        [Dependency]
        public IDispatcher UIDispatcher { get; set; }
        
        #endregion
       
        #region Request Processing

        public void Execute(WebSocketSession session, string json)
        {
            // Returns at once; messages run in parallel tasks, so two messages from one client are
            // not guaranteed to be queued in arrival order.
            Task.Run(() =>
            {
                ProcessExternalRequest(session, json);
            });
        }

        public void Execute(BaseModel message)
        {
            Task.Run(() =>
            {
                ProcessInternalRequest(message);
            });
        }

        public void SendResponse(BaseModel response)
        {
            try
            {
                if (response == null)
                {
                    return;
                }

                // Because the status is Response, Enqueue does not wake the consumer and
                // WaitForTheNewItem never hands this item out.
                QueueItem item = new QueueItem { Message = response, Status = MessageType.Response };
                               
                if (response.MetaData.MessageType == MessageType.Ack)
                {
                    // The removal runs on a separate task and is not awaited before the message is
                    // sent.
                    RemoveItem(response);
                }
                else if (response.MetaData.MessageType == MessageType.Request)
                {
                    // For example, if the target has already handed out 4, this request carries 5
                    // and the target's current signature. A target missing from the session map
                    // throws, and the exception is logged below.
                    response.MetaData.SequenceNumber = SessionManager.GetSequenceNumer(response.MetaData.Target);
                    response.MetaData.SessionSignature = SessionManager.GetSessionSignature(response.MetaData.Target);

                    Controller.Enqueue(item);
                }

                // Every message type reaches the client here; the socket ID passed on is null when
                // the target has no socket attached.
                SendMessageToClient(response, SessionManager.GetWebSocketSessionId(response.MetaData.Target));
            }
            catch(Exception ex)
            {
                Logger.Error("Exception occurred while sending response to client : ", ex);
            }
        }

        public void TerminateSession(BaseModel message)
        {
            try
            {
                // Queued items are marked Terminate first, so the consumer stops picking them up;
                // then the socket is closed and the signature rotated.
                Controller.TerminateItem(message.MetaData.Source);
                SessionManager.TerminateSession(message.MetaData.Source);
            }
            catch(Exception ex)
            {
                Logger.Error("Error occurred while Terminating session : ", ex);
            }
        }

        /// <summary>
        /// Terminate all message of corresponding source from queue
        /// </summary>
        /// <param name="source"></param>
        public void TerminateMessages(ClientSource source)
        {
            try
            {
                Controller.TerminateItem(source);
            }
            catch(Exception ex)
            {
                Logger.Error("Error occurred while Terminating messages : ", ex);
            }
        }

        /// <summary>
        /// Builds the reply by swapping source and target and keeping the sequence number, version,
        /// message ID and command. The session signature is left null. Because the reply is typed
        /// Ack, SendResponse also tries a queue removal with it before sending.
        /// </summary>
        public void SendAcknowledgementAsync(BaseModel baseModel)
        {
            try
            {
                BaseModel AckModel = new BaseModel();

                AckModel.MetaData = new MetaData();
                AckModel.MessageHeader = new MessageHeader();

                AckModel.MetaData.Source = baseModel.MetaData.Target;
                AckModel.MetaData.Target = baseModel.MetaData.Source;
                AckModel.MetaData.SessionSignature = null;
                AckModel.MetaData.SequenceNumber = baseModel.MetaData.SequenceNumber;
                AckModel.MetaData.Version = baseModel.MetaData.Version;
                AckModel.MetaData.MessageType = MessageType.Ack;
                AckModel.MessageHeader.MessageID = baseModel.MessageHeader.MessageID;
                AckModel.MessageHeader.Command = baseModel.MessageHeader.Command;
                AckModel.MessageHeader.Status = true;

                SendResponse(AckModel);
                
                Logger.Info(string.Format("Ack message sent for MessageID-{0} and Command-{1}", baseModel.MessageHeader.MessageID, baseModel.MessageHeader.Command));
            }
            catch(Exception ex)
            {
                Logger.Error("Error occurred while sending ack message : ", ex);
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Method to process request from client.
        /// Queueing the request from client to the controller Queue.
        /// </summary>
        /// <param name="webSocketsession">web socket session of the client.</param>
        /// <param name="json">json message from client.</param>
        private void ProcessExternalRequest(WebSocketSession webSocketsession, string json)
        {
            try
            {
                Logger.Debug("Processing external message for request.");

                // An empty or "null" JSON string yields null and is rejected by IsValidMessage;
                // malformed JSON throws and is logged below.
                var request = (BaseModel)JsonConvert.DeserializeObject(json, typeof(BaseModel));

                if(!IsValidMessage(request))
                {
                    Logger.Error("Invalid external message, execution skipped. Provided message: " + json);
                    return;
                }

                // Besides checking the signature, this may attach or replace the client's socket;
                // see ValidateSession.
                if (!SessionManager.ValidateSession(request.MetaData.Source, request.MetaData.SessionSignature, webSocketsession))
                {
                    Logger.Error("Session ID Validation Failed");
                    Logger.Debug(string.Format("Session ID Received for {0}", request.MetaData.Source));
                    return;
                }

                if (request.MetaData.MessageType == MessageType.Ack)
                {
                    // removed before an ack that needs action is queued: a later removal could take that ack itself
                    Controller.Remove(new QueueItem { Message = request });
                    // Acks needing no action stop here. Those that need action are queued as
                    // Request items, so ResolveHandler calls the handler's "Ack" method.
                    if (!AckActionRequired.CheckForActionNeeded(request))
                        return;
                }

                QueueItem requestItem = new QueueItem();
                requestItem.Message = request;
                requestItem.Status = MessageType.Request;
                // Setting Source lets TerminateItem find this item when the client's session is
                // terminated.
                requestItem.Source = request.MetaData.Source;

                Controller.Enqueue(requestItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred during process external request : ", ex);                
            }
        }

        /// <summary>
        /// Process internal request from sa client
        /// </summary>
        /// <param name="message"></param>
        private void ProcessInternalRequest(BaseModel message)
        {
            try
            {
                if (!IsValidMessage(message))
                {
                    Logger.Error("Invalid internal message, execution skipped. Provided message: " + Newtonsoft.Json.JsonConvert.SerializeObject(message, new Newtonsoft.Json.Converters.StringEnumConverter()));
                    return;
                }

                Logger.Debug(string.Format("Processing internal message for request with message id : {0}", message.MessageHeader.MessageID));

                // Internal messages always take SAClient's counter, whatever source they name; no
                // signature is stamped.
                message.MetaData.SequenceNumber = SessionManager.GetSequenceNumer(ClientSource.SAClient);

                QueueItem requestItem = new QueueItem();
                requestItem.Message = message;
                requestItem.Status = MessageType.Request;
                requestItem.Source = message.MetaData.Source;

                Controller.Enqueue(requestItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred during process internal request : ", ex);
            }
        }

        private void RemoveItem(BaseModel model)
        { 
            // The Remove result is never read; the caller does not wait for the removal.
            Task<bool> task = Task.Run(() =>
            {
                return Controller.Remove(new QueueItem { Message = model });
            });
        }

        private bool IsValidMessage(BaseModel model)
        {
            // The message ID and command are required because ResolveHandler builds the handler
            // type name and method name from them.
            if (model == null || model.MetaData == null || model.MessageHeader == null ||
                string.IsNullOrEmpty(model.MessageHeader.Command) || string.IsNullOrEmpty(model.MessageHeader.MessageID))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
