using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.PolicyManager;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public interface ISupportAssistAlertProcessor
    {
        IEnumerable<Alert> GetDDVAlerts(string alertFileName, bool onlyValidAlerts = false);

        IEnumerable<Alert> GetDiagnosticAlerts(string diagFileName, string sysInfoFileName, bool allAlerts = false);

        IEnumerable<Alert> Filter(IEnumerable<Alert> alerts);

        IEnumerable<Alert> GetAlertsByDispatchAttribute(IEnumerable<Alert> alerts, bool dispatchAttribute);

        bool IsScheduleScan(string diagsFile);

        Alert GetManualAlert(string serviceTag, string issueType);
    }

    /// <summary>
    /// The agent's alerts: DDV and diagnostic results filtered by the alert policies, the split by dispatch attribute,
    /// and the alert for a manually reported issue.
    /// </summary>
    public abstract class SupportAssistAlertProcessor : ISupportAssistAlertProcessor
    {
        [Dependency]
        public IAlertPolicyManager AlertPolicyManager { get; set; }

        public IEnumerable<Alert> GetDDVAlerts(string alertFileName, bool onlyValidAlerts = false) => AlertPolicyManager.GetDDVFilteredAlerts(alertFileName, onlyValidAlerts);

        public IEnumerable<Alert> GetDiagnosticAlerts(string diagFileName, string sysInfoFileName, bool allAlerts = false) => AlertPolicyManager.GetDiagnosticFilteredAlerts(diagFileName, sysInfoFileName, allAlerts);

        public IEnumerable<Alert> Filter(IEnumerable<Alert> alerts) => AlertPolicyManager.Filter(alerts);

        public IEnumerable<Alert> GetAlertsByDispatchAttribute(IEnumerable<Alert> alerts, bool dispatchAttribute) => AlertPolicyManager.GetAlertsByDispatchAttribute(alerts, dispatchAttribute);

        public bool IsScheduleScan(string diagsFile) => AlertPolicyManager.IsScheduleScan(diagsFile);

        public Alert GetManualAlert(string serviceTag, string issueType) => AlertPolicyManager.GetManualAlert(serviceTag, issueType);
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer
{
    public class ConsumerSupportAssistAlertProcessor : SupportAssistAlertProcessor
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial
{
    public class CommercialSupportAssistAlertProcessor : SupportAssistAlertProcessor
    {
    }

    public class PromanageSupportAssistAlertProcessor : SupportAssistAlertProcessor
    {
    }
}
