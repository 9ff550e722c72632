using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Serialize.Linq.Nodes;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations
{
    public sealed class GetInventoryDataOperation : Operation
    {
        public GetInventoryDataOperation(ApplicationInfo applicationInfo) : base(applicationInfo) { }

        protected override OperationResult Execute(CancellationToken cancellationToken)
        {
            Report(ProgressStage.Inventory, "Inventory", 0f, 0.1f);
            var inventory = ScanInventory.Collect();
            Updates.AbortIfCanceled(ApplicationName, cancellationToken);
            return new InventoryResult { InventoryXml = inventory.ToXml() };
        }
    }

    /// <summary>
    /// Finds the updates of a catalog that apply to this machine: the catalog is obtained (downloaded,
    /// its signature checked and extracted), then its components are matched against this
    /// machine's inventory.
    /// </summary>
    public abstract class ScanOperation : Operation
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(ScanOperation));
        protected readonly ProxyInfo ProxyInfo;
        private readonly Uri _CatalogLocation;

        protected ScanOperation(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, Uri catalogLocation = null)
            : base(applicationInfo)
        {
            ProxyInfo = proxyInfo;
            _CatalogLocation = catalogLocation;
        }

        protected override OperationResult Execute(CancellationToken cancellationToken)
        {
            Logger.ActivityNormal(ApplicationName, "Checking for updates");
            Report(ProgressStage.Catalog, "Catalog", 0f, 0.1f);
            var catalogXml = GetCatalog(cancellationToken);
            if (string.IsNullOrEmpty(catalogXml))
                throw new InvalidOperationException("No valid update catalog could be obtained");

            Report(ProgressStage.Inventory, "Inventory", 0f, 0.5f);
            var manifest = DupCatalogManifest.Load(catalogXml);
            var inventory = ScanInventory.Collect();
            Updates.AbortIfCanceled(ApplicationName, cancellationToken);

            Report(ProgressStage.Scan, "Applicability", 0f, 0.7f);
            var components = manifest.GetSystemComponents(inventory)
                .Where(inventory.IsApplicable)
                .Where(Select)
                .OrderBy(c => c.PackageId, StringComparer.Ordinal)
                .ToList();
            Logger.ActivityNormal(ApplicationName, $"Found {components.Count} applicable update(s)");
            return new UpdatesResult { Updates = components.Select(c => c.ToPackageInfo(manifest.BaseLocationUri)).ToList() };
        }

        protected virtual string GetCatalog(CancellationToken cancellationToken) =>
            _CatalogLocation == null
                ? CatalogDomain.GetSystemCatalog(ApplicationName, ProxyInfo, cancellationToken)
                : CatalogDomain.GetSystemCatalog(ApplicationName, ProxyInfo, cancellationToken, _CatalogLocation.ToString());

        /// <summary>Which of the applicable components this scan reports.</summary>
        protected abstract bool Select(SoftwareComponent component);

        protected static bool IsLocked(SoftwareComponent component) =>
            IgnoreList.IsvLocks.Any(l => l.Id == component.PackageId);
    }

    /// <summary>The applicable updates of the catalog, ISV components left out.</summary>
    public sealed class GetPdkUpdates : ScanOperation
    {
        public GetPdkUpdates(PluginManager pluginManager, ApplicationInfo applicationInfo, Uri catalogLocation,
            ExpressionNode filter, ProxyInfo proxyInfo)
            : base(applicationInfo, proxyInfo, catalogLocation) { }

        protected override bool Select(SoftwareComponent component) => !component.IsIsv;
    }

    /// <summary>The applicable updates the catalog marks urgent.</summary>
    public sealed class GetPrescribedUpdates : ScanOperation
    {
        public GetPrescribedUpdates(ApplicationInfo applicationInfo, ProxyInfo proxyInfo)
            : base(applicationInfo, proxyInfo) { }

        protected override bool Select(SoftwareComponent component) =>
            !component.IsIsv && string.Equals(component.Criticality, "Urgent", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>All applicable updates including ISV ones, except the locked ISV components.</summary>
    public sealed class GetUpdatesIncludingIsvIgnore : ScanOperation
    {
        public GetUpdatesIncludingIsvIgnore(PluginManager pluginManager, ApplicationInfo applicationInfo,
            Uri catalogLocation, ExpressionNode filter, ProxyInfo proxyInfo)
            : base(applicationInfo, proxyInfo, catalogLocation) { }

        protected override bool Select(SoftwareComponent component) => !component.IsIsv || !IsLocked(component);
    }

    /// <summary>The applicable updates of the ISV catalog, except the locked ones.</summary>
    public sealed class GetIsvUpdates : ScanOperation
    {
        public GetIsvUpdates(ApplicationInfo applicationInfo, ProxyInfo proxyInfo)
            : base(applicationInfo, proxyInfo) { }

        protected override string GetCatalog(CancellationToken cancellationToken) =>
            CatalogDomain.GetIsvCatalog(ApplicationName, ProxyInfo, cancellationToken);

        protected override bool Select(SoftwareComponent component) => !IsLocked(component);
    }

    /// <summary>Whether the vendor's index catalog lists this machine's system id.</summary>
    public sealed class IsTorritixCatalogSupported : Operation
    {
        private readonly ProxyInfo _ProxyInfo;

        public IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo) : base(applicationInfo)
        {
            _ProxyInfo = proxyInfo;
        }

        protected override OperationResult Execute(CancellationToken cancellationToken)
        {
            Report(ProgressStage.Catalog, "Index catalog", 0f, 0.2f);
            var index = CatalogDomain.GetIndexCatalog(ApplicationName, _ProxyInfo, cancellationToken);
            if (string.IsNullOrEmpty(index))
                return new CatalogSupportResult { IsSupported = false, Error = "The index catalog could not be obtained" };
            var catalog = CatalogDomain.GetCatalogInformationFromIndexCatalog(index, ApplicationName, _ProxyInfo, cancellationToken);
            return new CatalogSupportResult { IsSupported = !string.IsNullOrEmpty(catalog?.Path) };
        }
    }
}
