namespace Torritix.ServiceOS {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SnapshotCreationStatusData", Namespace="Torritix/ServiceOS/V1")]
    public enum SnapshotCreationStatusData : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DISABLE = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RUNNING = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAUSED = 2,
    }
    
    public enum SnapshotCreationStatus {
        
        DISABLE = 0,
        
        RUNNING = 1,
        
        PAUSED = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="Torritix/ServiceOS/V1", ConfigurationName="Torritix.ServiceOS.IOSRecoveryWcfService", CallbackContract=typeof(IOSRecoveryWcfServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IOSRecoveryWcfService {
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/RegisterInstantRestoreClient", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/RegisterOSRecoveryClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool RegisterOSRecoveryClient(string name, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/RegisterInstantRestoreClient", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/RegisterOSRecoveryClientResponse")]
        System.Threading.Tasks.Task<bool> RegisterOSRecoveryClientAsync(string name, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/UnregisterInstantRestoreClient", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/UnregisterOSRecoveryClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool UnregisterOSRecoveryClient();
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/UnregisterInstantRestoreClient", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/UnregisterOSRecoveryClientResponse")]
        System.Threading.Tasks.Task<bool> UnregisterOSRecoveryClientAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/GetHostVersion", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/GetHostVersionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        string GetHostVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/GetHostVersion", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/GetHostVersionResponse")]
        System.Threading.Tasks.Task<string> GetHostVersionAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ApplyOSReset", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ApplyOSResetResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool ApplyOSReset();
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ApplyOSReset", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ApplyOSResetResponse")]
        System.Threading.Tasks.Task<bool> ApplyOSResetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/SetNextBootToServiceOS", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/SetNextBootToServiceOSResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool SetNextBootToServiceOS(bool bSet);
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/SetNextBootToServiceOS", ReplyAction="Torritix/ServiceOS/V1/IOSRecoveryWcfService/SetNextBootToServiceOSResponse")]
        System.Threading.Tasks.Task<bool> SetNextBootToServiceOSAsync(bool bSet);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IOSRecoveryWcfServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyResult")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServiceException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SnapshotCreationStatusResultData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SnapshotCreationStatusData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SnapshotData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SnapshotData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SnapshotEventData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SnapshotEventData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ApplySnapshotResultData))]
        void OnServiceNotifyResult(object context, string result);
    }

    public interface ISDKLogger
    {
        void Debug(string text2Log);
        void Info(string text2Log);
        void Warn(string text2Log);
        void Error(string text2Log);
        void Fatal(string text2Log);

        void Debug(bool condition, string text2Log);
        void Info(bool condition, string text2Log);
        void Warn(bool condition, string text2Log);
        void Error(bool condition, string text2Log);
        void Fatal(bool condition, string text2Log);
    }

    public delegate void ServiceOSResultCallback(object context, object response);

    public delegate void ServiceOSExceptionCallback(object context, object exception);

    public interface IServiceOSSvc
    {
        void Setup(ISDKLogger logger);
        string GetSDKVersion();

        void GetServiceVersion(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<string> GetServiceVersionAsync();
        string GetServiceVersion();

        void IsInstantRestoreEnabled(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<bool> IsInstantRestoreEnabledAsync();
        bool IsInstantRestoreEnabled();

        void EnableInstantRestore(bool enable, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<bool> EnableInstantRestoreAsync(bool enable);
        bool EnableInstantRestore(bool enable);

        void SnapshotCreationFeatureStatus(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<SnapshotCreationStatusResult> SnapshotCreationFeatureStatusAsync();
        SnapshotCreationStatusResult SnapshotCreationFeatureStatus();

        void ResetInstantRestore(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<bool> ResetInstantRestoreAsync();
        bool ResetInstantRestore();

        void SetSnapshotsSpaceQuota(int quota, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<string> SetSnapshotsSpaceQuotaAsync(int quota);
        string SetSnapshotsSpaceQuota(int quota);

        void GetSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<int> GetSnapshotsSpaceQuotaAsync();
        int GetSnapshotsSpaceQuota();

        void GetMinimumSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<int> GetMinimumSnapshotsSpaceQuotaAsync();
        int GetMinimumSnapshotsSpaceQuota();

        void GetRecommendedSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<int> GetRecommendedSnapshotsSpaceQuotaAsync();
        int GetRecommendedSnapshotsSpaceQuota();

        void GetMaximumSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<int> GetMaximumSnapshotsSpaceQuotaAsync();
        int GetMaximumSnapshotsSpaceQuota();

        void GetSnapshotsUsedSpace(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<int> GetSnapshotsUsedSpaceAsync();
        int GetSnapshotsUsedSpace();

        void GetSnapshotsCount(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<int> GetSnapshotsCountAsync();
        int GetSnapshotsCount();

        void ListSnapshots(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<System.Collections.Generic.List<Snapshot>> ListSnapshotsAsync();
        System.Collections.Generic.List<Snapshot> ListSnapshots();

        void DeleteLatestSnapshot(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<string> DeleteLatestSnapshotAsync();
        string DeleteLatestSnapshot();

        void CreateSnapshot(string description, bool force, bool ifNeededOnly, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<string> CreateSnapshotAsync(string description, bool force, bool ifNeededOnly);
        string CreateSnapshot(string description, bool force, bool ifNeededOnly);

        void RecordNewEvents(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<bool> RecordNewEventsAsync();
        bool RecordNewEvents();

        void ApplySnapshot(int snapshotId, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<bool> ApplySnapshotAsync(int snapshotId);
        bool ApplySnapshot(int snapshotId);

        void SetNextBootToServiceOS(bool bSet, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<bool> SetNextBootToServiceOSAsync(bool bSet);
        bool SetNextBootToServiceOS(bool bSet);

        void GetApplySnapshotResult(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<ApplySnapshotResult> GetApplySnapshotResultAsync();
        ApplySnapshotResult GetApplySnapshotResult();

        void GetSnapshotsCreationMode(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<string> GetSnapshotsCreationModeAsync();
        string GetSnapshotsCreationMode();

        void ApplyOSReset(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        System.Threading.Tasks.Task<bool> ApplyOSResetAsync();
        bool ApplyOSReset();
    }
}
