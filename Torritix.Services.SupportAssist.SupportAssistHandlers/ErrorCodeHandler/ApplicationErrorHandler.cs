// Registered by the agent's container; nothing of the first commit calls it.
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler
{
    public interface IApplicationErrorHandler { }

    public class ApplicationErrorHandler : IApplicationErrorHandler { }
}
