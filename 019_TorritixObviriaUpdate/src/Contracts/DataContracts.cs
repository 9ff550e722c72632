using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Torritix.Obviria.FrameworkCore.ApplicationModel;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The proxy a client asks the service to use; no address means the system's proxy.
    /// </summary>
    [DataContract]
    public sealed class ProxyInfo
    {
        [DataMember] public string Address { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Password { get; set; }
    }

    [DataContract]
    public sealed class TimeRange
    {
        [DataMember] public DateTime From { get; set; } = DateTime.MinValue;
        [DataMember] public DateTime To { get; set; } = DateTime.MaxValue;

        public bool Contains(DateTime time) => time >= From && time <= To;
    }

    /// <summary>
    /// A language by its name; two languages are the same when their names match.
    /// </summary>
    [DataContract]
    public sealed class Language
    {
        public static readonly Language English = new Language { Name = "English" };

        [DataMember] public string Name { get; set; }

        public static bool operator ==(Language a, Language b) =>
            ReferenceEquals(a, b) || (!(a is null) && !(b is null) && string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

        public static bool operator !=(Language a, Language b) => !(a == b);

        public override bool Equals(object obj) => this == obj as Language;

        public override int GetHashCode() => (Name ?? string.Empty).ToLowerInvariant().GetHashCode();
    }

    [DataContract]
    public enum LogFormat
    {
        [EnumMember] Default,
        [EnumMember] Torritix
    }

    [DataContract]
    public enum PackageType
    {
        [EnumMember] Custom,
        [EnumMember] Standard
    }

    [DataContract]
    public enum ProgressStage
    {
        [EnumMember] Initialize,
        [EnumMember] Inventory,
        [EnumMember] Catalog,
        [EnumMember] Scan,
        [EnumMember] Download,
        [EnumMember] Apply,
        [EnumMember] Complete
    }

    /// <summary>
    /// One update package of a catalog as clients name it for download and install.
    /// </summary>
    [DataContract]
    public sealed class TorritixUpdatePackageInfo
    {
        [DataMember] public string PackageId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string Category { get; set; }
        [DataMember] public string Path { get; set; }
        [DataMember] public string BaseLocation { get; set; }
        [DataMember] public string HashMD5 { get; set; }
        [DataMember] public long Size { get; set; }
        [DataMember] public bool RebootRequired { get; set; }

        public override string ToString() => $"{Name} {Version} ({PackageId})";
    }

    /// <summary>
    /// A device whose driver comes from an independent software vendor (ISV).
    /// </summary>
    [DataContract]
    public sealed class IsvDevice
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public TorritixUpdatePackageInfo Package { get; set; }
    }

    /// <summary>
    /// An ISV component locked against updates.
    /// </summary>
    [DataContract]
    public sealed class ISVComponent
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Description { get; set; }

        public override string ToString() => $"{Description}-{Id}";
    }

    [DataContract]
    public sealed class PendingInstallUpdatesData
    {
        [DataMember] public List<TorritixUpdatePackageInfo> PendingInstallUpdates { get; set; } = new List<TorritixUpdatePackageInfo>();
    }

    [DataContract]
    public sealed class OperationRequest
    {
        [DataMember] public Guid OperationId { get; set; }
        [DataMember] public string OperationName { get; set; }
        [DataMember] public ApplicationInfo ApplicationInfo { get; set; }
        [DataMember] public List<TorritixUpdatePackageInfo> Packages { get; set; }
    }

    [DataContract]
    public sealed class OperationProgress
    {
        public OperationProgress(Guid operationId, string owner, string invocationName, string itemName,
            long bytesDownloaded, long totalBytesToDownload, int currentItem, int totalItems, ProgressStage stage,
            float stageCompletion, float completion, bool isCancellationRequested, bool isFaulted, bool isCanceled,
            bool isCompleted, Exception exception)
        {
            OperationId = operationId;
            Owner = owner;
            InvocationName = invocationName;
            ItemName = itemName;
            BytesDownloaded = bytesDownloaded;
            TotalBytesToDownload = totalBytesToDownload;
            CurrentItem = currentItem;
            TotalItems = totalItems;
            Stage = stage;
            StageCompletion = stageCompletion;
            Completion = completion;
            IsCancellationRequested = isCancellationRequested;
            IsFaulted = isFaulted;
            IsCanceled = isCanceled;
            IsCompleted = isCompleted;
            Error = exception?.GetBaseException().Message;
        }

        [DataMember] public Guid OperationId { get; private set; }
        [DataMember] public string Owner { get; private set; }
        [DataMember] public string InvocationName { get; private set; }
        [DataMember] public string ItemName { get; private set; }
        [DataMember] public long BytesDownloaded { get; private set; }
        [DataMember] public long TotalBytesToDownload { get; private set; }
        [DataMember] public int CurrentItem { get; private set; }
        [DataMember] public int TotalItems { get; private set; }
        [DataMember] public ProgressStage Stage { get; private set; }
        [DataMember] public float StageCompletion { get; private set; }
        [DataMember] public float Completion { get; private set; }
        [DataMember] public bool IsCancellationRequested { get; private set; }
        [DataMember] public bool IsFaulted { get; private set; }
        [DataMember] public bool IsCanceled { get; private set; }
        [DataMember] public bool IsCompleted { get; private set; }
        [DataMember] public string Error { get; private set; }
    }

    /// <summary>
    /// What an operation produced; the derived results carry the data of each kind of operation.
    /// </summary>
    [DataContract]
    [KnownType(typeof(OperationContainer.ReadyResult))]
    [KnownType(typeof(UpdatesResult))]
    [KnownType(typeof(InventoryResult))]
    [KnownType(typeof(ApplyOperationResult))]
    [KnownType(typeof(CatalogSupportResult))]
    public class OperationResult
    {
        [DataMember] public string Error { get; set; }
    }

    [DataContract]
    public class UpdatesResult : OperationResult
    {
        [DataMember] public List<TorritixUpdatePackageInfo> Updates { get; set; } = new List<TorritixUpdatePackageInfo>();
    }

    [DataContract]
    public class InventoryResult : OperationResult
    {
        [DataMember] public string InventoryXml { get; set; }
    }

    [DataContract]
    public class ApplyOperationResult : OperationResult
    {
        [DataMember] public bool? IsRebootRequired { get; set; }
        [DataMember] public List<TorritixUpdatePackageInfo> Installed { get; set; } = new List<TorritixUpdatePackageInfo>();
        [DataMember] public List<TorritixUpdatePackageInfo> Failed { get; set; } = new List<TorritixUpdatePackageInfo>();
    }

    [DataContract]
    public class CatalogSupportResult : OperationResult
    {
        [DataMember] public bool IsSupported { get; set; }
    }
}
