/*
 * Contract for a handler that takes an acknowledgement message.
 */
using Torritix.Services.SupportAssist.DomainModel;


namespace Torritix.Services.SupportAssist.WorkflowEngine.Handler
{
    public interface IAckHandler
    {
        void Ack(BaseModel data);
    }
}
