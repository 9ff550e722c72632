using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;
using Torritix.ServiceOS.Exceptions;

namespace Torritix.ServiceOS
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "Torritix/ServiceOS/V1", ConfigurationName = "Torritix.ServiceOS.IInstantRestoreWcfService", CallbackContract = typeof(IInstantRestoreWcfServiceCallback), SessionMode = SessionMode.Required)]
    public interface IInstantRestoreWcfService
    {
        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/RegisterInstantRestoreClient", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/RegisterInstantRestoreClientResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        bool RegisterInstantRestoreClient(string name, string version);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/RegisterInstantRestoreClient", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/RegisterInstantRestoreClientResponse")]
        System.Threading.Tasks.Task<bool> RegisterInstantRestoreClientAsync(string name, string version);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/UnregisterInstantRestoreClient", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/UnregisterInstantRestoreClientResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        bool UnregisterInstantRestoreClient();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/UnregisterInstantRestoreClient", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/UnregisterInstantRestoreClientResponse")]
        System.Threading.Tasks.Task<bool> UnregisterInstantRestoreClientAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/EnableInstantRestore", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/EnableInstantRestoreResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        bool EnableInstantRestore(bool enable);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/EnableInstantRestore", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/EnableInstantRestoreResponse")]
        System.Threading.Tasks.Task<bool> EnableInstantRestoreAsync(bool enable);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ResetInstantRestore", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ResetInstantRestoreResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        bool ResetInstantRestore();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ResetInstantRestore", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ResetInstantRestoreResponse")]
        System.Threading.Tasks.Task<bool> ResetInstantRestoreAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/IsInstantRestoreInstalled", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/IsInstantRestoreInstalledResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        bool IsInstantRestoreInstalled();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/IsInstantRestoreInstalled", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/IsInstantRestoreInstalledResponse")]
        Task<bool> IsInstantRestoreInstalledAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/IsInstantRestoreEnabled", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/IsInstantRestoreEnabledResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        bool IsInstantRestoreEnabled();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/IsInstantRestoreEnabled", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/IsInstantRestoreEnabledResponse")]
        Task<bool> IsInstantRestoreEnabledAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/SnapshotCreationFeatureStatus", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/SnapshotCreationFeatureStatusResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        SnapshotCreationStatusResultData SnapshotCreationFeatureStatus();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/SnapshotCreationFeatureStatus", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/SnapshotCreationFeatureStatusResponse")]
        System.Threading.Tasks.Task<SnapshotCreationStatusResultData> SnapshotCreationFeatureStatusAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/SetSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/SetSnapshotsSpaceQuotaResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        string SetSnapshotsSpaceQuota(int volumeTotalSpaceMB);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/SetSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/SetSnapshotsSpaceQuotaResponse")]
        System.Threading.Tasks.Task<string> SetSnapshotsSpaceQuotaAsync(int volumeTotalSpaceMB);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsSpaceQuotaResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        int GetSnapshotsSpaceQuota();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsSpaceQuotaResponse")]
        System.Threading.Tasks.Task<int> GetSnapshotsSpaceQuotaAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetMinimumSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetMinimumSnapshotsSpaceQuotaResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        int GetMinimumSnapshotsSpaceQuota();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetMinimumSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetMinimumSnapshotsSpaceQuotaResponse")]
        System.Threading.Tasks.Task<int> GetMinimumSnapshotsSpaceQuotaAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetRecommendedSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetRecommendedSnapshotsSpaceQuotaResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        int GetRecommendedSnapshotsSpaceQuota();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetRecommendedSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetRecommendedSnapshotsSpaceQuotaResponse")]
        System.Threading.Tasks.Task<int> GetRecommendedSnapshotsSpaceQuotaAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetMaximumSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetMaximumSnapshotsSpaceQuotaResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        int GetMaximumSnapshotsSpaceQuota();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetMaximumSnapshotsSpaceQuota", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetMaximumSnapshotsSpaceQuotaResponse")]
        System.Threading.Tasks.Task<int> GetMaximumSnapshotsSpaceQuotaAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsUsedSpace", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsUsedSpaceResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        int GetSnapshotsUsedSpace();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsUsedSpace", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsUsedSpaceResponse")]
        System.Threading.Tasks.Task<int> GetSnapshotsUsedSpaceAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsCount", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsCountResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        int GetSnapshotsCount();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsCount", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsCountResponse")]
        System.Threading.Tasks.Task<int> GetSnapshotsCountAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ListSnapshots", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ListSnapshotsResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        Torritix.ServiceOS.SnapshotData[] ListSnapshots();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ListSnapshots", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ListSnapshotsResponse")]
        Task<Torritix.ServiceOS.SnapshotData[]> ListSnapshotsAsync();

        [OperationContract(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/CreateSnapshot", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/CreateSnapshotResponse")]
        [FaultContract(typeof(ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        string CreateSnapshot(string description, bool force, bool ifNeededOnly);

        [OperationContract(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/CreateSnapshot", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/CreateSnapshotResponse")]
        Task<string> CreateSnapshotAsync(string description, bool force, bool ifNeededOnly);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/RecordNewEvents", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/RecordNewEventsResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        bool RecordNewEvents();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/RecordNewEvents", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/RecordNewEventsResponse")]
        Task<bool> RecordNewEventsAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ApplySnapshot", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ApplySnapshotResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        bool ApplySnapshot(int snapshotId);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ApplySnapshot", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ApplySnapshotResponse")]
        System.Threading.Tasks.Task<bool> ApplySnapshotAsync(int snapshotId);

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetApplySnapshotResult", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetApplySnapshotResultResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        string GetApplySnapshotResult();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetApplySnapshotResult", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetApplySnapshotResultResponse")]
        Task<string> GetApplySnapshotResultAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetApplySnapshotCompleteResult", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetApplySnapshotCompleteResultResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        ApplySnapshotResultData GetApplySnapshotCompleteResult();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetApplySnapshotCompleteResult", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetApplySnapshotCompleteResultResponse")]
        System.Threading.Tasks.Task<Torritix.ServiceOS.ApplySnapshotResultData> GetApplySnapshotCompleteResultAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/DeleteLatestSnapshot", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/DeleteLatestSnapshotResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        string DeleteLatestSnapshot();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/DeleteLatestSnapshot", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/DeleteLatestSnapshotResponse")]
        System.Threading.Tasks.Task<string> DeleteLatestSnapshotAsync();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsCreationMode", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsCreationModeResponse")]
        [FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/ServiceException", Name = "ServiceException")]
        string GetSnapshotsCreationMode();

        [OperationContractAttribute(Action = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsCreationMode", ReplyAction = "Torritix/ServiceOS/V1/IInstantRestoreWcfService/GetSnapshotsCreationModeResponse")]
        System.Threading.Tasks.Task<string> GetSnapshotsCreationModeAsync();
    }
}
