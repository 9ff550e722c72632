using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution
{
    /// <summary>
    /// The agent's remote-command processor as the troubleshoot site (048 KatanaMiddleware) reads it.
    /// </summary>
    public interface ISupportAssistRemoteCommandProcessor
    {
        DeviceOverviewAndServiceInformation GetDeviceOverviewAndServiceInformation();

        RemoteCommandExecutionStatus ProcessSupportAssistTechDirectRemoteCommands(RemoteCommandExecutionModeEnum mode);

        ActiveTroubleshootSessionStatus GetActiveTroubleshootSessionRunStatus();
    }

    public enum RemoteCommandExecutionModeEnum
    {
        Normal
    }

    /// <summary>Device overview shown on the troubleshoot site's system information page.</summary>
    public class DeviceOverviewAndServiceInformation
    {
        public string ServiceTag { get; set; }
        public string DeviceModelType { get; set; }
        public string ExpressServiceCode { get; set; }
        public string SystemName { get; set; }
        public string OperatingSystem { get; set; }
        public string BiosVersion { get; set; }
        public string Entitlement { get; set; }
        public string WarrantyExpiration { get; set; }
        public string SupportAssistVersion { get; set; }
        public string SystemImageSrc { get; set; }
        public string OperatingSystemLanguage { get; set; }
    }

    /// <summary>Run status of the active troubleshoot session (the status as a RemoteCommandExecutionStatus name).</summary>
    public class ActiveTroubleshootSessionStatus
    {
        public string RemoteCommandExecutionStatus { get; set; }
        public bool IsAcPowerSupplyRequired { get; set; }
    }
}
