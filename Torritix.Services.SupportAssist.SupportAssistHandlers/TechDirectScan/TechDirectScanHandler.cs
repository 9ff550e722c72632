using Torritix.Services.SupportAssist.WorkflowEngine.Handler;

// Handlers the agent's container registers; no message of the first commit reaches them, so they have only
// what IRequestHandler needs.
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan
{
    public class TechDirectScanHandler : IRequestHandler { }

}
