using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Serialize.Linq.Nodes;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.ServiceShell.Proxy;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The update service's contract, as the Update class serves it.
    /// </summary>
    [ServiceContract(Namespace = "http://torritix/obviria/update")]
    public interface IUpdate
    {
        [OperationContract]
        Stream GetActivityLog(ApplicationInfo applicationInfo, TimeRange timeRange, Language language,
            LogFormat logFormat = LogFormat.Torritix, PackageType packageType = default(PackageType));

        [OperationContract] Guid GetInventoryData(ApplicationInfo applicationInfo);
        [OperationContract] Stream GetUpdateHistory(ApplicationInfo applicationInfo);
        [OperationContract] DateTime GetLastCheck(ApplicationInfo applicationInfo);

        [OperationContract]
        Guid GetApplicableUpdatesData(ApplicationInfo applicationInfo, ExpressionNode filter = null,
            ProxyInfo proxyInfo = null, Uri catalogLocation = null);

        [OperationContract] Guid GetMandatoryUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null);

        [OperationContract]
        Guid GetApplicableUpdatesIncludeIsvIgnoreData(ApplicationInfo applicationInfo, ExpressionNode filter = null,
            ProxyInfo proxyInfo = null, Uri catalogLocation = null);

        [OperationContract] Guid GetApplicableISVUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null);

        [OperationContract]
        Guid DownloadUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents,
            ProxyInfo proxyInfo = null, Uri catalogLocation = null);

        [OperationContract]
        Guid ApplyUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents,
            bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri catalogLocation = null,
            Dictionary<string, object> extendedParameters = null, bool overrideState = false);

        [OperationContract]
        Guid ApplyDriverRestore(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null,
            Uri cabFilePath = null);

        [OperationContract]
        Guid ApplyDriverRestoreExtParams(ApplicationInfo applicationInfo, bool rebootConsent = false,
            ProxyInfo proxyInfo = null, Uri cabFilePath = null, Dictionary<string, object> extendedParameters = null);

        [OperationContract]
        Guid ApplyAndLockISVUpdates(ApplicationInfo applicationInfo, List<IsvDevice> updateComponents,
            bool rebootConsent = false, ProxyInfo proxyInfo = null);

        [OperationContract] PendingInstallUpdatesData GetPendingInstallUpdates(ApplicationInfo applicationInfo);
        [OperationContract] List<ISVComponent> GetISVLocks();
        [OperationContract] void UnlockISVComponent(ISVComponent isvComponent);
        [OperationContract] void UnlockAllISVComponents();
        [OperationContract] Guid IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo);
        [OperationContract] OperationProgress GetCurrentOperationProgress();
        [OperationContract] OperationProgress GetOperationProgress(Guid operationId);
        [OperationContract] OperationRequest GetCurrentOperationRequest();
        [OperationContract] OperationResult GetOperationResult(Guid operationId);
        [OperationContract] void CancelCurrentOperation(ApplicationInfo applicationInfo);
    }
}
