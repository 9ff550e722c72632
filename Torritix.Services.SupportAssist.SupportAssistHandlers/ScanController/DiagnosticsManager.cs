// Registered by the agent's container; nothing of the first commit calls it.
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    public interface IDiagnosticsManager { }

    public class DiagnosticsManager : IDiagnosticsManager { }
}
