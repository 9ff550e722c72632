namespace Torritix.ServiceOS
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class InstantRestoreWcfServiceClient : System.ServiceModel.DuplexClientBase<Torritix.ServiceOS.IInstantRestoreWcfService>, Torritix.ServiceOS.IInstantRestoreWcfService {
        
        public InstantRestoreWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public InstantRestoreWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public InstantRestoreWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public InstantRestoreWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public InstantRestoreWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public bool RegisterInstantRestoreClient(string name, string version) {
            return base.Channel.RegisterInstantRestoreClient(name, version);
        }
        
        public System.Threading.Tasks.Task<bool> RegisterInstantRestoreClientAsync(string name, string version) {
            return base.Channel.RegisterInstantRestoreClientAsync(name, version);
        }
        
        public bool UnregisterInstantRestoreClient() {
            return base.Channel.UnregisterInstantRestoreClient();
        }
        
        public System.Threading.Tasks.Task<bool> UnregisterInstantRestoreClientAsync() {
            return base.Channel.UnregisterInstantRestoreClientAsync();
        }
        
        public bool EnableInstantRestore(bool enable) {
            return base.Channel.EnableInstantRestore(enable);
        }
        
        public System.Threading.Tasks.Task<bool> EnableInstantRestoreAsync(bool enable) {
            return base.Channel.EnableInstantRestoreAsync(enable);
        }
        
        public bool ResetInstantRestore() {
            return base.Channel.ResetInstantRestore();
        }
        
        public System.Threading.Tasks.Task<bool> ResetInstantRestoreAsync() {
            return base.Channel.ResetInstantRestoreAsync();
        }
        
        public bool IsInstantRestoreInstalled() {
            return base.Channel.IsInstantRestoreInstalled();
        }
        
        public System.Threading.Tasks.Task<bool> IsInstantRestoreInstalledAsync() {
            return base.Channel.IsInstantRestoreInstalledAsync();
        }
        
        public bool IsInstantRestoreEnabled() {
            return base.Channel.IsInstantRestoreEnabled();
        }
        
        public System.Threading.Tasks.Task<bool> IsInstantRestoreEnabledAsync() {
            return base.Channel.IsInstantRestoreEnabledAsync();
        }
        
        public SnapshotCreationStatusResultData SnapshotCreationFeatureStatus() {
            return base.Channel.SnapshotCreationFeatureStatus();
        }
        
        public System.Threading.Tasks.Task<SnapshotCreationStatusResultData> SnapshotCreationFeatureStatusAsync() {
            return base.Channel.SnapshotCreationFeatureStatusAsync();
        }
        
        public string SetSnapshotsSpaceQuota(int volumeTotalSpaceMB) {
            return base.Channel.SetSnapshotsSpaceQuota(volumeTotalSpaceMB);
        }
        
        public System.Threading.Tasks.Task<string> SetSnapshotsSpaceQuotaAsync(int volumeTotalSpaceMB) {
            return base.Channel.SetSnapshotsSpaceQuotaAsync(volumeTotalSpaceMB);
        }
        
        public int GetSnapshotsSpaceQuota() {
            return base.Channel.GetSnapshotsSpaceQuota();
        }
        
        public System.Threading.Tasks.Task<int> GetSnapshotsSpaceQuotaAsync() {
            return base.Channel.GetSnapshotsSpaceQuotaAsync();
        }
        
        public int GetMinimumSnapshotsSpaceQuota() {
            return base.Channel.GetMinimumSnapshotsSpaceQuota();
        }
        
        public System.Threading.Tasks.Task<int> GetMinimumSnapshotsSpaceQuotaAsync() {
            return base.Channel.GetMinimumSnapshotsSpaceQuotaAsync();
        }
        
        public int GetRecommendedSnapshotsSpaceQuota() {
            return base.Channel.GetRecommendedSnapshotsSpaceQuota();
        }
        
        public System.Threading.Tasks.Task<int> GetRecommendedSnapshotsSpaceQuotaAsync() {
            return base.Channel.GetRecommendedSnapshotsSpaceQuotaAsync();
        }
        
        public int GetMaximumSnapshotsSpaceQuota() {
            return base.Channel.GetMaximumSnapshotsSpaceQuota();
        }
        
        public System.Threading.Tasks.Task<int> GetMaximumSnapshotsSpaceQuotaAsync() {
            return base.Channel.GetMaximumSnapshotsSpaceQuotaAsync();
        }
        
        public int GetSnapshotsUsedSpace() {
            return base.Channel.GetSnapshotsUsedSpace();
        }
        
        public System.Threading.Tasks.Task<int> GetSnapshotsUsedSpaceAsync() {
            return base.Channel.GetSnapshotsUsedSpaceAsync();
        }
        
        public int GetSnapshotsCount() {
            return base.Channel.GetSnapshotsCount();
        }
        
        public System.Threading.Tasks.Task<int> GetSnapshotsCountAsync() {
            return base.Channel.GetSnapshotsCountAsync();
        }
        
        public Torritix.ServiceOS.SnapshotData[] ListSnapshots() {
            return base.Channel.ListSnapshots();
        }
        
        public System.Threading.Tasks.Task<Torritix.ServiceOS.SnapshotData[]> ListSnapshotsAsync() {
            return base.Channel.ListSnapshotsAsync();
        }
        
        public string CreateSnapshot(string description, bool force, bool ifNeededOnly) {
            return base.Channel.CreateSnapshot(description, force, ifNeededOnly);
        }
        
        public System.Threading.Tasks.Task<string> CreateSnapshotAsync(string description, bool force, bool ifNeededOnly) {
            return base.Channel.CreateSnapshotAsync(description, force, ifNeededOnly);
        }
        
        public bool RecordNewEvents() {
            return base.Channel.RecordNewEvents();
        }
        
        public System.Threading.Tasks.Task<bool> RecordNewEventsAsync() {
            return base.Channel.RecordNewEventsAsync();
        }
        
        public bool ApplySnapshot(int snapshotId) {
            return base.Channel.ApplySnapshot(snapshotId);
        }
        
        public System.Threading.Tasks.Task<bool> ApplySnapshotAsync(int snapshotId) {
            return base.Channel.ApplySnapshotAsync(snapshotId);
        }
        
        public string GetApplySnapshotResult() {
            return base.Channel.GetApplySnapshotResult();
        }
        
        public System.Threading.Tasks.Task<string> GetApplySnapshotResultAsync() {
            return base.Channel.GetApplySnapshotResultAsync();
        }
        
        public Torritix.ServiceOS.ApplySnapshotResultData GetApplySnapshotCompleteResult() {
            return base.Channel.GetApplySnapshotCompleteResult();
        }
        
        public System.Threading.Tasks.Task<Torritix.ServiceOS.ApplySnapshotResultData> GetApplySnapshotCompleteResultAsync() {
            return base.Channel.GetApplySnapshotCompleteResultAsync();
        }
        
        public string DeleteLatestSnapshot() {
            return base.Channel.DeleteLatestSnapshot();
        }
        
        public System.Threading.Tasks.Task<string> DeleteLatestSnapshotAsync() {
            return base.Channel.DeleteLatestSnapshotAsync();
        }
        
        public string GetSnapshotsCreationMode() {
            return base.Channel.GetSnapshotsCreationMode();
        }
        
        public System.Threading.Tasks.Task<string> GetSnapshotsCreationModeAsync() {
            return base.Channel.GetSnapshotsCreationModeAsync();
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SnapshotData", Namespace="Torritix/ServiceOS/V1")]
    public class SnapshotData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.DateTime CreationTimeField;
        
        private string DescriptionField;
        
        private Torritix.ServiceOS.SnapshotEventData[] EventsField;
        
        private int IDField;
        
        private int TypeField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreationTime {
            get {
                return this.CreationTimeField;
            }
            set {
                this.CreationTimeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Torritix.ServiceOS.SnapshotEventData[] Events {
            get {
                return this.EventsField;
            }
            set {
                this.EventsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Type {
            get {
                return this.TypeField;
            }
            set {
                this.TypeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SnapshotEventData", Namespace="Torritix/ServiceOS/V1")]
    public class SnapshotEventData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.DateTime CreationTimeField;
        
        private string DescriptionField;
        
        private int IDField;
        
        private int TypeField;
        
        private string VersionField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreationTime {
            get {
                return this.CreationTimeField;
            }
            set {
                this.CreationTimeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Type {
            get {
                return this.TypeField;
            }
            set {
                this.TypeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                this.VersionField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApplySnapshotResultData", Namespace="Torritix/ServiceOS/V1")]
    public class ApplySnapshotResultData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private Torritix.ServiceOS.SnapshotData AppliedSnapshotField;
        
        private System.DateTime AppliedTimeField;
        
        private string ResultField;
        
        private Torritix.ServiceOS.SnapshotEventData[] RolledBackEventsField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Torritix.ServiceOS.SnapshotData AppliedSnapshot {
            get {
                return this.AppliedSnapshotField;
            }
            set {
                this.AppliedSnapshotField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime AppliedTime {
            get {
                return this.AppliedTimeField;
            }
            set {
                this.AppliedTimeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Result {
            get {
                return this.ResultField;
            }
            set {
                this.ResultField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Torritix.ServiceOS.SnapshotEventData[] RolledBackEvents {
            get {
                return this.RolledBackEventsField;
            }
            set {
                this.RolledBackEventsField = value;
            }
        }
    }
}
