using Torritix.Services.SupportAssist.WorkflowEngine.Handler;

// Registered by the agent's container (consumer edition); no message of the first commit reaches it.
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Excalibur
{
    public interface IExcaliburHandler { }

    public class ExcaliburHandler : IExcaliburHandler, IRequestHandler { }
}
