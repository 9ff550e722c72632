// Types that the agent's full container (011 DependencyConfig) registers and that no file of the agent describes:
// each has only what its interface needs (nothing).
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.SupportAssistHandlers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Settings;
using Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan.FlowRunners;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public interface ILaunchSREFlow
    {
    }

    public class LaunchSREFlow : ILaunchSREFlow
    {
    }

    public interface IPrepStepFlow
    {
    }

    public class PrepStepFlow : IPrepStepFlow
    {
    }

    public interface ICleanFilesScanFlow
    {
    }

    public class CleanFilesScanFlow : ICleanFilesScanFlow
    {
    }

    public interface ICleanFilesFixFlow
    {
    }

    public class CleanFilesFixFlow : ICleanFilesFixFlow
    {
    }

    public interface ITunePerformanceScanFlow
    {
    }

    public class TunePerformanceScanFlow : ITunePerformanceScanFlow
    {
    }

    public interface ITunePerformanceFixFlow
    {
    }

    public class TunePerformanceFixFlow : ITunePerformanceFixFlow
    {
    }

    public interface IOptimizeNetworkScanFlow
    {
    }

    public class OptimizeNetworkScanFlow : IOptimizeNetworkScanFlow
    {
    }

    public interface IOptimizeNetworkFixFlow
    {
    }

    public class OptimizeNetworkFixFlow : IOptimizeNetworkFixFlow
    {
    }

    public interface IDIYTroubleShootFlow
    {
    }

    public class DIYTroubleShootFlow : IDIYTroubleShootFlow
    {
    }

    public interface ISecurityScanFlow
    {
    }

    public class SecurityScanFlow : ISecurityScanFlow
    {
    }

    public interface IHandlerUtilityHelper
    {
    }

    public class ConsumerHandlerUtilityHelper : IHandlerUtilityHelper
    {
    }

    public interface IHandlerHelper
    {
    }

    public class ConsumerHandlerHelper : IHandlerHelper
    {
    }

    public interface IScheduleScanHandler
    {
    }

    public class ConsumerScheduleScanHandler : IScheduleScanHandler
    {
    }

    public class CommercialHandlerUtilityHelper : IHandlerUtilityHelper
    {
    }

    public class CommercialHandlerHelper : IHandlerHelper
    {
    }

    public class CommercialScheduleScanHandler : IScheduleScanHandler
    {
    }

    public class PromanageHandlerUtilityHelper : IHandlerUtilityHelper
    {
    }

    public class ProManageHandlerHelper : IHandlerHelper
    {
    }

    public class ProManageScheduleScanHandler : IScheduleScanHandler
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    public interface IDataMigrationInfo
    {
    }

    public class DataMigrationInfo : IDataMigrationInfo
    {
    }

    public interface IInitMessageStructure
    {
    }

    public class InitMessageStructure : IInitMessageStructure
    {
    }

    public interface IPreCheckHandlerApi
    {
    }

    public class PreCheckHandlerApi : IPreCheckHandlerApi
    {
    }

    public interface IPairingHandlerApi
    {
    }

    public class PairingHandlerApi : IPairingHandlerApi
    {
    }

    public interface IMigrationInfoHandlerApi
    {
    }

    public class MigrationInfoHandlerApi : IMigrationInfoHandlerApi
    {
    }

    public interface ICompatibilityHandlerApi
    {
    }

    public class CompatibilityHandlerApi : ICompatibilityHandlerApi
    {
    }

    public interface IMigrationHandlerApi
    {
    }

    public class MigrationHandlerApi : IMigrationHandlerApi
    {
    }

    public interface IErrorHandlerApi
    {
    }

    public class ErrorHandlerApi : IErrorHandlerApi
    {
    }

    public interface IMessageTracker
    {
    }

    public class MessageTracker : IMessageTracker
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr
{
    public interface IPcdrCertificateValidation
    {
    }

    public class PcdrCertificateValidation : IPcdrCertificateValidation
    {
    }

    public interface IPcDrNamePipeClient
    {
    }

    public class PcDrNamePipeClient : IPcDrNamePipeClient
    {
    }

    public interface IHardwareScanResponseHelper
    {
    }

    public class HardwareScanResponseHelper : IHardwareScanResponseHelper
    {
    }

    public interface INamePipeClientFlowRunner
    {
    }

    public class NamePipeClientFlowRunner : INamePipeClientFlowRunner
    {
    }

    public interface IEnumerationFlowRunner
    {
    }

    public class EnumerationFlowRunner : IEnumerationFlowRunner
    {
    }

    public interface IHardwareTestFlowRunner
    {
    }

    public class HardwareTestFlowRunner : IHardwareTestFlowRunner
    {
    }

    public interface IForceEnumerationFlowRunner
    {
    }

    public class ForceEnumerationFlowRunner : IForceEnumerationFlowRunner
    {
    }

    public interface IPcDrConnectionManager
    {
    }

    public class PcDrConnectionManager : IPcDrConnectionManager
    {
    }

    public interface IRequestedDiagnosticsInfo
    {
    }

    public class RequestedDiagnosticsInfo : IRequestedDiagnosticsInfo
    {
    }

    public interface INotificationHelper
    {
    }

    public class NotificationHelper : INotificationHelper
    {
    }

    public interface IPcDrBlockingJobHandler
    {
    }

    public class PcDrBlockingJobHandler : IPcDrBlockingJobHandler
    {
    }

    public interface IDriversAndDownloadFlowRunner
    {
    }

    public class DriversAndDownloadFlowRunner : IDriversAndDownloadFlowRunner
    {
    }

    public interface ITerminatePcDrFlowRunner
    {
    }

    public class TerminatePcDrFlowRunner : ITerminatePcDrFlowRunner
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    public interface IHandlerUtilityWrapper
    {
    }

    public class HandlerUtilityWrapper : IHandlerUtilityWrapper
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    public interface IScanFactory
    {
    }

    public class ScanFactory : IScanFactory
    {
    }

    public interface IBaseScnFlowInfo
    {
    }

    public class BaseScnFlowInfo : IBaseScnFlowInfo
    {
    }

    public interface IScanFlowInformation
    {
    }

    public class ScanFlowInformation : IScanFlowInformation
    {
    }

    public interface IScanFactoryInfo
    {
    }

    public class ScanFactoryInfo : IScanFactoryInfo
    {
    }

    public interface IScanFactoryInfoList
    {
    }

    public class FactoryInfoList : IScanFactoryInfoList
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Settings
{
    public interface IEntitlementChecker
    {
    }

    public class EntitlementChecker : IEntitlementChecker
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan.FlowRunners
{
    public interface ITechDirectAntivirusCommandScanFlow
    {
    }

    public class TechDirectAntivirusCommandScanFlow : ITechDirectAntivirusCommandScanFlow
    {
    }

    public interface ITechDirectSpywareCommandScanFlow
    {
    }

    public class TechDirectSpywareCommandScanFlow : ITechDirectSpywareCommandScanFlow
    {
    }

    public interface ISystemReadinessFlowRunner
    {
    }

    public class SystemReadinessFlowRunner : ISystemReadinessFlowRunner
    {
    }

    public interface ITechDirectResponseFlowRunner
    {
    }

    public class TechDirectResponseFlowRunner : ITechDirectResponseFlowRunner
    {
    }

    public interface ITechDirectScanAntiVirusPreConditionsMetFlowRunner
    {
    }

    public class TechDirectScanAntiVirusPreConditionsMetFlowRunner : ITechDirectScanAntiVirusPreConditionsMetFlowRunner
    {
    }

    public interface ITerminateSREFlowRunner
    {
    }

    public class TerminateSREFlowRunner : ITerminateSREFlowRunner
    {
    }

    public interface ITechDirectScanErrorHandler
    {
    }

    public class TechDirectScanErrorHandler : ITechDirectScanErrorHandler
    {
    }

    public interface ITechDirectScanSuccessHandler
    {
    }

    public class TechDirectScanSuccessHandler : ITechDirectScanSuccessHandler
    {
    }

    public interface ITechDirectDriverScanFlowRunner
    {
    }

    public class TechDirectDriverScanFlowRunner : ITechDirectDriverScanFlowRunner
    {
    }

    public interface ITechDirectDriverFixFlowRunner
    {
    }

    public class TechDirectDriverFixFlowRunner : ITechDirectDriverFixFlowRunner
    {
    }
}
