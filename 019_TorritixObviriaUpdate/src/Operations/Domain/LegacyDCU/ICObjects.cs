using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain.Models;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects
{
    /// <summary>
    /// A system catalog (Manifest): its base location and its software components.
    /// </summary>
    public sealed class DupCatalogManifest
    {
        public string BaseLocation { get; set; }
        public string BaseLocationProtocols { get; set; }
        public List<SoftwareComponent> SoftwareComponents { get; set; } = new List<SoftwareComponent>();

        public string BaseLocationUri => PdkCatalog.ToUri(BaseLocation, BaseLocationProtocols);

        public static DupCatalogManifest Load(string xmlPath)
        {
            var root = XDocument.Load(xmlPath).Root;
            return new DupCatalogManifest
            {
                BaseLocation = string.IsNullOrEmpty((string) root.Attribute("baseLocation"))
                    ? Path.GetDirectoryName(Path.GetFullPath(xmlPath))
                    : (string) root.Attribute("baseLocation"),
                BaseLocationProtocols = (string) root.Attribute("baseLocationAccessProtocols"),
                SoftwareComponents = root.Elements("SoftwareComponent").Select(SoftwareComponent.Parse).ToList()
            };
        }
    }

    public sealed class SoftwareComponent
    {
        public string PackageId { get; set; }
        public string Name { get; set; }
        public string VendorVersion { get; set; }
        public string ManifestPath { get; set; }
        public string PackageType { get; set; }
        public string Category { get; set; }
        public string Criticality { get; set; }
        public bool IsIsv { get; set; }
        public string HashMD5 { get; set; }
        public long Size { get; set; }
        public bool RebootRequired { get; set; }
        public ComponentSupportedSystems SupportedSystems { get; set; }
        public ComponentOperatingSystems SupportedOperatingSystems { get; set; }

        public static SoftwareComponent Parse(XElement element)
        {
            var systems = element.Element("SupportedSystems");
            var oss = element.Element("SupportedOperatingSystems");
            return new SoftwareComponent
            {
                PackageId = (string) element.Attribute("packageID"),
                Name = (string) element.Element("Name") ?? (string) element.Attribute("packageID"),
                VendorVersion = (string) element.Attribute("vendorVersion") ?? "0",
                ManifestPath = (string) element.Attribute("path") ?? string.Empty,
                PackageType = (string) element.Attribute("packageType") ?? string.Empty,
                Category = (string) element.Attribute("category"),
                Criticality = (string) element.Attribute("criticality") ?? "Optional",
                IsIsv = (bool?) element.Attribute("isv") ?? false,
                HashMD5 = (string) element.Attribute("hashMD5"),
                Size = (long?) element.Attribute("size") ?? 0,
                RebootRequired = (bool?) element.Attribute("rebootRequired") ?? false,
                SupportedSystems = systems == null ? null : new ComponentSupportedSystems
                {
                    Brands = systems.Elements("Brand").Select(b => new ComponentBrand
                    {
                        Models = b.Elements("Model").Select(m => new ComponentModel { SystemID = (string) m.Attribute("systemID") }).ToList()
                    }).ToList()
                },
                SupportedOperatingSystems = oss == null ? null : new ComponentOperatingSystems
                {
                    OSs = oss.Elements("OperatingSystem").Select(o => new ComponentOS
                    {
                        Vendor = (string) o.Attribute("osVendor"),
                        Version = (string) o.Attribute("osVersion"),
                        CpuArchitecture = (string) o.Attribute("osArch")
                    }).ToList()
                }
            };
        }

        public TorritixUpdatePackageInfo ToPackageInfo(string baseLocationUri) => new TorritixUpdatePackageInfo
        {
            PackageId = PackageId,
            Name = Name,
            Version = VendorVersion,
            Category = Category,
            Path = ManifestPath,
            BaseLocation = baseLocationUri,
            HashMD5 = HashMD5,
            Size = Size,
            RebootRequired = RebootRequired
        };
    }

    public sealed class ComponentSupportedSystems
    {
        public List<ComponentBrand> Brands { get; set; } = new List<ComponentBrand>();
    }

    public sealed class ComponentBrand
    {
        public List<ComponentModel> Models { get; set; } = new List<ComponentModel>();
    }

    public sealed class ComponentModel
    {
        public string SystemID { get; set; }
    }

    public sealed class ComponentOperatingSystems
    {
        public List<ComponentOS> OSs { get; set; } = new List<ComponentOS>();
    }

    public sealed class ComponentOS
    {
        public string Vendor { get; set; }
        public string Version { get; set; }
        public string CpuArchitecture { get; set; }
    }

    public sealed class InvColOperatingSystem
    {
        public string Vendor { get; set; }
        public string Version { get; set; }
        public string Arch { get; set; }
    }

    /// <summary>
    /// What the scan knows of this machine: its system id, its operating system and the packages
    /// this service has installed.
    /// </summary>
    public sealed class ScanInventory
    {
        private const string DmiSkuPath = "/sys/class/dmi/id/product_sku";

        public string SystemId { get; set; }
        public InvColOperatingSystem OperatingSystem { get; set; }
        public Dictionary<string, string> InstalledVersions { get; set; } = new Dictionary<string, string>();

        public string GetSystemID() => SystemId;

        public InvColOperatingSystem GetOperatingSystemInfo() => OperatingSystem;

        private static string InstalledFilePath => Path.Combine(ServiceCfg.DataPath, "InstalledPackages.xml");

        public static ScanInventory Collect()
        {
            string systemId = ServiceCfg.Inventory.SystemId;
            if (string.IsNullOrEmpty(systemId) && File.Exists(DmiSkuPath))
                systemId = File.ReadAllText(DmiSkuPath).Trim();
            var installed = new Dictionary<string, string>();
            if (File.Exists(InstalledFilePath))
                using (var stream = File.OpenRead(InstalledFilePath))
                    installed = (Dictionary<string, string>) new DataContractSerializer(typeof(Dictionary<string, string>)).ReadObject(stream);
            return new ScanInventory
            {
                SystemId = string.IsNullOrEmpty(systemId) ? "0" : systemId,
                OperatingSystem = new InvColOperatingSystem
                {
                    Vendor = Environment.OSVersion.Platform == PlatformID.Unix ? "Linux" : "Microsoft",
                    Version = Environment.OSVersion.Version.ToString(2),
                    Arch = Environment.Is64BitOperatingSystem ? "x64" : "x86"
                },
                InstalledVersions = installed
            };
        }

        /// <summary>Records a package this service installed.</summary>
        public static void RecordInstalled(TorritixUpdatePackageInfo package)
        {
            var installed = Collect().InstalledVersions;
            installed[package.PackageId] = package.Version;
            using (var stream = File.Create(InstalledFilePath))
                new DataContractSerializer(typeof(Dictionary<string, string>)).WriteObject(stream, installed);
        }

        /// <summary>True when the component is not installed or a newer version than the installed one.</summary>
        public bool IsApplicable(SoftwareComponent component) =>
            !InstalledVersions.TryGetValue(component.PackageId ?? string.Empty, out var installed)
            || CompareVersions(component.VendorVersion, installed) > 0;

        private static int CompareVersions(string a, string b) =>
            Version.TryParse(a, out var va) && Version.TryParse(b, out var vb) ? va.CompareTo(vb) : string.CompareOrdinal(a, b);

        public string ToXml() => new XElement("SVMInventory",
            new XElement("System", new XAttribute("systemID", SystemId)),
            new XElement("OperatingSystem",
                new XAttribute("osVendor", OperatingSystem.Vendor),
                new XAttribute("osVersion", OperatingSystem.Version),
                new XAttribute("osArch", OperatingSystem.Arch)),
            InstalledVersions.Select(p => new XElement("Package", new XAttribute("packageID", p.Key), new XAttribute("version", p.Value))))
            .ToString();
    }
}

namespace Torritix.Obviria.Update.Operations.Domain
{
    using System.Threading;
    using Torritix.Obviria.ServiceShell.Proxy;
    using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;

    public static class InventoryDomain
    {
        public static string GetSystemIdFromInventory(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            return ScanInventory.Collect().GetSystemID();
        }
    }
}
