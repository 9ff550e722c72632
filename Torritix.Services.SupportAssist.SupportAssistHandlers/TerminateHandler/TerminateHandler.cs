using System;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TerminateHandler
{
    /// <summary>
    /// MessageID "Terminate": the web-socket server posts Terminate/SessionTerminated with the closed client in
    /// "WSClient"; that client's messages still in the queue are ended.
    /// </summary>
    public class TerminateHandler : IRequestHandler
    {
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        public void SessionTerminated(BaseModel message)
        {
            ClientSource source;
            if (Enum.TryParse(Convert.ToString(message.MessageHeader.Message["WSClient"]), out source))
            {
                WorkflowEngineManager.TerminateMessages(source);
            }
        }
    }
}
