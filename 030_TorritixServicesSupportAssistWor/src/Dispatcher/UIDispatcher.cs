/*
 * Delivers models to the UI client while keeping "Registration" exclusive: once a registration
 * request is sent, other messages are queued until its response goes out. Send either queues a
 * message, or delivers it and updates the in-flight operation. The loop started by the constructor
 * waits for queued messages, waits for the hold to end, then feeds each one back through Send.
 * Both paths share the queue and the operation fields under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.WorkflowEngine.Dispatcher
{
    public class UIDispatcher : IDispatcher
    {
        private static readonly Torritix.Services.SupportAssist.Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(UIDispatcher), "");

        /// <summary>
        /// Send invokes this directly, so it has to be assigned before any message reaches the
        /// delivery branch.
        /// </summary>
        public SendMessageToClient SendResponse { get; set; }

        [Unity.Dependency]
        public WorkFlowSession.IWorkflowSessionManager SessionManager { get; set; }

        #region Member

        public string Context { get; set; }

        /// <summary>
        /// Signalled when a registration response is sent, releasing the loop if it is waiting on a
        /// held message.
        /// </summary>
        private AutoResetEvent resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Signalled on each enqueue so the loop re-checks the queue count.
        /// </summary>
        private AutoResetEvent countEvent = new AutoResetEvent(false);

        public string CurrentOperation { get; set; }

        public MessageType OperationStatus { get; set; }
        #endregion

        /// <summary>
        /// Defines the sequest is priority request or normal one
        /// </summary>
        private List<string> priorityOpeartion = new List<string>() {
            "Registration"
        };

        private Queue<BaseModel> messageQueue = new Queue<BaseModel>();

        private readonly object syncRoot = new object();

        /// <summary>
        /// The pending-message loop starts here and runs for the life of the process (or its
        /// domain): only the thread's abort ends it.
        /// </summary>
        public UIDispatcher()
        {
            System.Threading.Tasks.Task.Run(() => this.DispatchPendingMessage());
        }

        public void Send(BaseModel message)
        {
            lock (syncRoot)
            {
                // Hold rule, for example: CurrentOperation is "Registration" with status Request
                // and a "Status" message arrives, so it is queued. The "Registration" response
                // itself passes because its id matches.
                if (CurrentOperation != message.MessageHeader.MessageID &&
                    priorityOpeartion.Contains(this.CurrentOperation) &&
                    this.OperationStatus == MessageType.Request)
                {
                    messageQueue.Enqueue(message);
                    countEvent.Set();
                }
                else
                {
                    // The UI client's web-socket session id is looked up on every send.
                    SendResponse(message, SessionManager.GetWebSocketSessionId(ClientSource.UIClient));
                    if (this.priorityOpeartion.Contains(message.MessageHeader.MessageID) &&
                        message.MetaData.MessageType == MessageType.Request)
                    {
                        // A registration request starts the hold for every other message id.
                        this.CurrentOperation = message.MessageHeader.MessageID;
                        this.OperationStatus = message.MetaData.MessageType;
                    }
                    else if (this.priorityOpeartion.Contains(message.MessageHeader.MessageID) &&
                        message.MetaData.MessageType == MessageType.Response)
                    {
                        // Clearing the operation ends the hold, and the Set wakes the loop.
                        this.CurrentOperation = null;
                        this.OperationStatus = MessageType.Acknowledge;
                        resetEvent.Set();
                    }
                }
            }
        }

        private void DispatchPendingMessage()
        {
            while (true)
            {
                try
                {
                    // Waits until a message is queued. Several Sets before a wait count as one, so
                    // the count is re-checked.
                    while (messageQueue.Count == 0)
                        countEvent.WaitOne();

                    bool held;
                    lock (syncRoot)
                        held = messageQueue.Peek().MessageHeader.MessageID != this.CurrentOperation && priorityOpeartion.Contains(this.CurrentOperation) && this.OperationStatus == MessageType.Request;
                    if (held)
                        resetEvent.WaitOne();

                    lock (syncRoot)
                    {
                        var newMessage = messageQueue.Dequeue();
                        // Send takes syncRoot again (Monitor is reentrant) and re-runs the hold
                        // test, so a message can go back to the tail.
                        Send(newMessage);
                    }

                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    // Errors are logged and the loop continues, so one failure does not stop later
                    // dispatches; the abort that ends the process (or its domain) ends the loop.
                    Logger.Error("Retrying again since error occurred during fetching pending item : ", ex);
                }
            }
        }
    }
}
