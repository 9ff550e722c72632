namespace Torritix.Services.SupportAssist.DiagnosticDataProvider
{
    /// <summary>
    /// Runs diagnostics; registered by the agent's container (011). No caller uses a member of it.
    /// </summary>
    public interface IDiagnosticExecution
    {
    }

    public class DiagnosticExecution : IDiagnosticExecution
    {
    }
}
