/*
 * Contract deciding from a message whether follow-up action is needed.
 */
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WorkflowEngine.Handler
{
    public interface IAckActionRequired
    {
        bool CheckForActionNeeded(BaseModel message);
    }
}
