/*
 * Contract for sending a model to a client through an assignable delivery callback.
 */
using Torritix.Services.SupportAssist.DomainModel;


namespace Torritix.Services.SupportAssist.WorkflowEngine.Dispatcher
{

    public interface IDispatcher
    {
        SendMessageToClient SendResponse { get; set; }

        void Send(BaseModel message);
    }
}
