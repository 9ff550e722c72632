// Registered by the agent's container; nothing of the first commit calls it.
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public interface IPcDrScanStepGenerator { }

    public class PcDrScanStepGenerator : IPcDrScanStepGenerator { }
}
