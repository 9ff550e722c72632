/*
 * Contract for a handler that executes one queued workflow item.
 */
using Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue;

namespace Torritix.Services.SupportAssist.WorkflowEngine.Handler
{
    public interface IResolveHandler
    {
        void Execute(BaseQueueItem request);
    }
}
