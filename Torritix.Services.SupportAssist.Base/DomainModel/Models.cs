using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Facts about this machine, gathered by the device details provider.
    /// </summary>
    public class DeviceDetails
    {
        public string InstallID { get; set; }
        public string IPAddress { get; set; }
        public string Country { get; set; }
        public string TimeZone { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public string OperatingSystem { get; set; }
        public string Company { get; set; }
        public string Type { get; set; }
        public string ServiceTag { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
        public string SystemType { get; set; }
        public string Processor { get; set; }
        public string SystemRam { get; set; }
        public string SystemId { get; set; }
        public string Platform { get; set; }
        public string ManufacturerCode { get; set; }
        public DateTime ManufacturingDate { get; set; }
        public DateTime FirstBootDate { get; set; }
        public string osVersion { get; set; }
        public string osSPVersion { get; set; }
        public string biosVersion { get; set; }
        public DateTime lastBootUpTime { get; set; }
        public string diskSize { get; set; }
        public string ServicePack { get; set; }
        public string EditionID { get; set; }
        public string OSArchitecture { get; set; }
    }

    public enum ESeverity
    {
        Normal = 0,
        Informational,
        Warning,
        Error
    }

    public enum ECaseSeverity
    {
        P1 = 1,
        P2,
        P3,
        P4
    }

    public enum EAlertResolutionType
    {
        Others = 0,
        AutoCase,
        Dispatch,
        SelfHelp
    }

    public enum ERecommendationStatus
    {
        None = 0,
        Dispatch
    }

    public class RecommendationDetails
    {
        public ERecommendationStatus Status { get; set; }
    }

    /// <summary>
    /// A hardware or software alert raised on this machine.
    /// </summary>
    public class Alert
    {
        public Alert()
        {
        }

        public Alert(string serviceTag)
        {
            ServiceTag = serviceTag;
        }

        public string ServiceTag { get; set; }
        public string EventSource { get; set; }
        public string EventId { get; set; }
        public string TrapId { get; set; }
        public string Message { get; set; }
        public ESeverity Severity { get; set; }
        public ECaseSeverity CaseSeverity { get; set; }
        public string Commodity { get; set; }
        public string DiagnosticExecutionCommand { get; set; }
        public string Entitlments { get; set; }
        public string AutoCaseType { get; set; }
        public EAlertResolutionType ResolutionType { get; set; }
        public bool IsScheduledOrMonitoredAlert { get; set; }
        public DateTime TimeStamp { get; set; }
        public RecommendationDetails RecommendationDetails { get; set; }
    }

    public class CustomerContact
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string CompanyName { get; set; }
        public string UserSecretCode { get; set; }
    }

    public class MyAccountToken
    {
        public string AccessToken { get; set; }
        public string RefereshToken { get; set; }
        public DateTime ModifiedTime { get; set; }
        public DateTime RefreshTokenModifiedTime { get; set; }
    }

    public enum ENotificationName
    {
        WarrantyStatus,
        DriverOutdated,
        ScanDownloadInstall,
        DeviceInprogress,
        TorritixAppOutage
    }

    public enum ENotificationStatus
    {
        Submitted = 0,
        Show,
        Shown,
        Deleted
    }

    /// <summary>
    /// One entry of the notification queue.
    /// </summary>
    public class NotificationModel
    {
        public long QueueId { get; set; }
        public string Name { get; set; }
        public int TypeId { get; set; }
        public int Priority { get; set; }
        public string TitleId { get; set; }
        public string DescriptionID { get; set; }
        public int SnoozingDuration { get; set; }
        public int PersistanceDuration { get; set; }
        public bool IsShownToUser { get; set; }
        public bool IsFromPcDr { get; set; }
        public bool IsShowTakeOverNotification { get; set; }
        public string SessionId { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    public class ClickFeedLogs
    {
        public string page { get; set; }
        public string pageSection { get; set; }
        public string details1 { get; set; }
        public string details2 { get; set; }
        public string sessionid { get; set; }
    }

    public class Warranty
    {
        public EWarrantyStatus Status { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string DisplayName { get; set; }
    }

    public class CaseDetails
    {
        public string CaseId { get; set; }
        public string Title { get; set; }
        public EServiceRequestType ServiceRequestType { get; set; }
        public string Status { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    public enum EOS
    {
        OTHER = 0,
        WIN_7,
        WIN_8,
        WIN_10
    }

    public enum ESupportAssistFeatures
    {
        None = 0,
        // Notification features: the notification name followed by "Notification".
        WarrantyStatusNotification,
        DriverOutdatedNotification,
        ScanDownloadInstallNotification,
        DeviceInprogressNotification,
        TorritixAppOutageNotification,
        PcdrNotification
    }

    public class FusDetails
    {
        public string FusId { get; set; }
        public string ResponseStatusCode { get; set; }
        public string ResponseMessage { get; set; }
        public UtilityFiles.EFileType FileType { get; set; }
    }

    public class ScanResult
    {
        public string FinalResult { get; set; }
        public int VirusDetected { get; set; }
        public int VirusDeleted { get; set; }
        public int SpywareDetected { get; set; }
        public int SpywareDeleted { get; set; }
    }

    /// <summary>
    /// What the heartbeat sends.
    /// </summary>
    public class HBRequestDetails
    {
        public DeviceDetails DeviceDetails { get; set; }
        public bool IsRegistered { get; set; }
        public bool UploadSetting { get; set; }
        public int ApplCrash { get; set; }
        public List<Alert> Alerts { get; set; }
        public List<ScanResult> SoftwareScanDetails { get; set; }
        public string LastQueriedEntitlementDate { get; set; }
    }

    public class CheckSumHBResponse
    {
    }

    public class HBResponseDetails
    {
        public bool Status { get; set; }
        public bool CallWarranty { get; set; }
        public CheckSumHBResponse checksumHBResponse { get; set; }
    }

    public class ServiceResponse
    {
        public bool IsSuccess { get; set; }
        public string Id { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class LanguageDetails
    {
        public string Language { get; set; }
        public string Culture { get; set; }
    }

    public enum RemoteCommandExecutionStatus
    {
        None = 0,
        RemoteCommandQueryInProgress,
        RemoteCommandExecutionInProgress,
        CheckForUpdatesInprogress,
        RemoteCommandExecutionCompletedSuccessfully,
        DriverInstallationRestartRequired,
        TroubleshootSessionAlreadyRunning
    }

    public class RemoteCommandRequestCriteria
    {
        public string ServiceTag { get; set; }
        public string Mode { get; set; }
        public string AccessToken { get; set; }
    }

    public class RemoteCommandStatus
    {
        public string ServiceTag { get; set; }
        public string Mode { get; set; }
        public string AccessToken { get; set; }
    }

    public class RemoteCommandResponse
    {
        public string Checksum { get; set; }
    }

    public class ServiceTagCollection
    {
    }

    public class ResponseDetails
    {
    }

    public class AssetDetails
    {
    }

    public class TorritixConnectDetails
    {
    }

    public class SiteConfigurationsInfo
    {
    }

    public class ChatResponse
    {
    }

    public class Address
    {
    }

    public class State
    {
    }

    public class Country
    {
    }

    /// <summary>
    /// Named (encrypted) values handed to the server access provider.
    /// </summary>
    public class KeyValueMapperInfo
    {
        public List<KeyValueMapper> KeyValue { get; set; } = new List<KeyValueMapper>();
    }

    public class KeyValueMapper
    {
        public string Name { get; set; }
        public string[] Value { get; set; }
    }
}
