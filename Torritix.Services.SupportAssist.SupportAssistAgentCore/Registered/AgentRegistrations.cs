// Types that the agent's full container (011 DependencyConfig) registers and that no file of the agent describes:
// each has only what its interface needs (nothing).
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.HotKeys;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Hotkeys;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public interface INetworkConnectivityProcessor
    {
    }

    public class NetworkConnectivityProcessor : INetworkConnectivityProcessor
    {
        public NetworkConnectivityProcessor(string connectivityTestUrl)
        {
        }
    }

    public interface IServiceStatusProvider
    {
    }

    public class ServiceStatusProvider : IServiceStatusProvider
    {
    }

    public interface IValidationProcess
    {
    }

    public class ValidationProcess : IValidationProcess
    {
    }

    public interface ISupportAssistCommercialProcessor
    {
    }

    public class SupportAssistCommercialProcessor : ISupportAssistCommercialProcessor
    {
        public SupportAssistCommercialProcessor(IKeyProvider keyProvider, IKeyProvider keyProvider1)
        {
        }
    }

    public interface IPrivacySettingsCheck
    {
    }

    public class PrivacySettingsCheck : IPrivacySettingsCheck
    {
    }

    public interface IAnonymousRegistration
    {
    }

    public class AnonymousRegistration : IAnonymousRegistration
    {
    }

    public interface ISupportAssistProcessorUtility
    {
    }

    public class SupportAssistProcessorUtility : ISupportAssistProcessorUtility
    {
    }

    public interface IPassiveMaintenanceScanManager
    {
    }

    public class PassiveMaintenanceScanManager : IPassiveMaintenanceScanManager
    {
    }

    public interface IPassiveDriverScanNotificationManager
    {
    }

    public class PassiveDriverScanNotificationManager : IPassiveDriverScanNotificationManager
    {
    }

    public interface ISupportAssistBroadCastListener
    {
    }

    public class SupportAssistBroadCastListener : ISupportAssistBroadCastListener
    {
    }

    public interface ISupportAssistBroadCastPublisher
    {
    }

    public class SupportAssistBroadCastPublisher : ISupportAssistBroadCastPublisher
    {
    }

    public interface ISreProcessStatusChecker
    {
    }

    public class SreProcessStatusChecker : ISreProcessStatusChecker
    {
    }

    public interface ICommunication
    {
    }

    public interface ISupportAssistPackage
    {
    }

    public interface ISupportAssistWorkflowTasks
    {
    }

    public interface IDailyWorkflowTask
    {
    }

    public interface IScheduledWorkflowTask
    {
    }

    public interface IKeyCodeConverter
    {
        void SetFieldValue(string value);
    }

    /// <summary>
    /// Holds the field value the Bootstrapper resets at start.
    /// </summary>
    public abstract class KeyCodeConverter : IKeyCodeConverter
    {
        protected string FieldValue { get; private set; }

        public void SetFieldValue(string value)
        {
            FieldValue = value;
        }
    }

    /// <summary>
    /// The container the agent's classes resolve from (set by the full container's configuration).
    /// </summary>
    public static class UnityResolver
    {
        public static Unity.IUnityContainer Container { get; set; }
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial
{
    public class ConsumerSupportAssistWorkFlowTasks : ISupportAssistWorkflowTasks
    {
    }

    public class CommercialCommunication : ICommunication
    {
    }

    public class CommercialSupportAssistPackage : ISupportAssistPackage
    {
    }

    public class CommercialSupportAssistWorkflowTasks : ISupportAssistWorkflowTasks
    {
    }

    public class CommercialDailyWorkflowTask : IDailyWorkflowTask
    {
    }

    public class CommercialScheduledWorkflowTask : IScheduledWorkflowTask
    {
    }

    public class CommercialKeyCodeConverter : KeyCodeConverter
    {
    }

    public class PromanageCommunication : ICommunication
    {
    }

    public class PromanageSupportAssistPackage : ISupportAssistPackage
    {
    }

    public class PromanageSupportAssistWorkFlow : ISupportAssistWorkflowTasks
    {
    }

    public class PromanageDailyWorkflowTask : IDailyWorkflowTask
    {
    }

    public class PromanageScheduledWorkflowTask : IScheduledWorkflowTask
    {
    }

    public class PromanageKeyCodeConverter : KeyCodeConverter
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer
{
    public class ConsumerCommunication : ICommunication
    {
    }

    public class ConsumerSupportAssistPackage : ISupportAssistPackage
    {
    }

    public class ConsumerDailyWorkflowTask : IDailyWorkflowTask
    {
    }

    public class ConsumerScheduledWorkflowTask : IScheduledWorkflowTask
    {
    }

    public class ConsumerKeyCodeConverter : KeyCodeConverter
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.HotKeys
{
    public interface IHotkeyWrapper
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Hotkeys
{
    public class HotKeyWrapper : IHotkeyWrapper
    {
        public HotKeyWrapper(string toolKitName)
        {
        }
    }
}

