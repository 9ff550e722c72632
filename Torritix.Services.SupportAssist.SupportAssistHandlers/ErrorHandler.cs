using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// MessageID "Error": ResolveHandler posts Error/HandleError (ErrorNo, ErrorMessage) when a message cannot
    /// be handled; the error goes to the message's target client.
    /// </summary>
    public class ErrorHandler : IRequestHandler
    {
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        public void HandleError(BaseModel message)
        {
            WorkflowEngineManager.SendResponse(message);
        }
    }
}
