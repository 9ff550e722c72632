/*
 * Declares the callback delegate used to push models to a connected client. Also declares the
 * engine contract, which takes incoming JSON or models, sends responses and acknowledgements, and
 * ends sessions or pending messages per client source.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue;
using SuperSocket.WebSocket;

namespace Torritix.Services.SupportAssist.WorkflowEngine
{
    /// <summary>
    /// Delivers a model to the client with the given web-socket session id; UIDispatcher passes the
    /// UI client's id.
    /// </summary>
    public delegate void SendMessageToClient(BaseModel model, string sessionId);

    /// <summary>
    /// Workflow Engine Manager Interface
    /// </summary>
    public interface IWorkflowEngineManager
    {
        /// <summary>
        /// IQueue controller
        /// </summary>
        IQueueController<BaseQueueItem> Controller { get; set; }

        WorkFlowSession.IWorkflowSessionManager SessionManager { get; set; }

        void Execute(WebSocketSession session, string json);

        void Execute(BaseModel model);

        void SendResponse(BaseModel model);

        SendMessageToClient SendMessageToClient { get; set; }

        void TerminateSession(BaseModel message);

        void SendAcknowledgementAsync(BaseModel baseModel);

        void TerminateMessages(ClientSource source);
    }
}
