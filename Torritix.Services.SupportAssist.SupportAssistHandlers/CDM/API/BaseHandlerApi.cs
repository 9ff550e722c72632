using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    /// <summary>
    /// Relays a message between the UI session and the CDM session (the agent is the CDM's core).
    /// </summary>
    public interface IBaseHandlerApi
    {
        void Relay(BaseModel message, string cdmMessageId);
    }

    /// <summary>
    /// A message of the CDM goes to the UI; any other goes to the CDM under cdmMessageId, the way the CDM reads its
    /// core's messages: from "Core", a request as "New", signed with the CDM session's signature and without a
    /// version (the CDM refuses any version but its own). Sequence numbers pass unchanged, so that each side's ack
    /// names the message it answers.
    /// </summary>
    public class BaseHandlerApi : IBaseHandlerApi
    {
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        public void Relay(BaseModel message, string cdmMessageId)
        {
            bool toUi = message.MetaData.Source == ClientSource.CDM;
            ClientSource target = toUi ? ClientSource.UIClient : ClientSource.CDM;
            var relayed = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = toUi ? ClientSource.SupportAssistServer : ClientSource.Core,
                    Target = target,
                    MessageType = message.MetaData.MessageType == MessageType.Ack ? MessageType.Ack : toUi ? MessageType.Request : MessageType.New,
                    Version = toUi ? message.MetaData.Version : null,
                    SequenceNumber = message.MetaData.SequenceNumber,
                    AckRequired = message.MetaData.AckRequired,
                    SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(target)
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = toUi ? message.MessageHeader.MessageID : cdmMessageId,
                    Command = message.MessageHeader.Command,
                    Status = message.MessageHeader.Status,
                    Message = message.MessageHeader.Message,
                    ErrorDetails = message.MessageHeader.ErrorDetails
                }
            };
            WorkflowEngineManager.SendMessageToClient(relayed, WorkflowEngineManager.SessionManager.GetWebSocketSessionId(target));
        }
    }
}
