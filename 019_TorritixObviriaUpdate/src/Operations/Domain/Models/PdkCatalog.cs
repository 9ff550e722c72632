using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    public enum HashType
    {
        MD5,
        SHA1,
        SHA256
    }

    /// <summary>
    /// Where a system catalog and its inventory collector are found, as an index or system catalog
    /// names them.
    /// </summary>
    public sealed class PdkCatalog
    {
        /// <summary>The catalog folders (setting Catalog/FolderUrls), tried in order.</summary>
        public static IEnumerable<string> CatalogFolderUrlStrings => ServiceCfg.Catalog.FolderUrls;

        public static string CatalogFolderUrl => CatalogFolderUrlStrings.First();

        public string BaseLocation { get; set; }
        public string BaseLocationProtocols { get; set; }
        public string Path { get; set; }
        public List<string> SystemIds { get; set; }
        public Version Version { get; set; }
        public string InventoryAppPath { get; set; }
        public Dictionary<HashType, string> HashDictionary { get; } = new Dictionary<HashType, string>();

        /// <summary>The base location as a URI prefix ending in '/', using the first access protocol listed.</summary>
        public string BaseLocationUri => ToUri(BaseLocation, BaseLocationProtocols);

        public static string ToUri(string baseLocation, string protocols)
        {
            var location = (baseLocation ?? string.Empty).Replace('\\', '/').TrimEnd('/') + "/";
            if (Uri.TryCreate(location, UriKind.Absolute, out var absolute) && !string.IsNullOrEmpty(absolute.Scheme) && location.Contains("://"))
                return location;
            var protocol = (protocols ?? "HTTPS").Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault() ?? "HTTPS";
            return protocol.Equals("FILE", StringComparison.OrdinalIgnoreCase)
                ? new Uri(location).AbsoluteUri
                : protocol.ToLowerInvariant() + "://" + location.TrimStart('/');
        }
    }
}

namespace Torritix.Obviria.Update.Operations.Domain
{
    using Torritix.Obviria.Update.Operations.Domain.Models;

    public static class IsvCatalog
    {
        public const string CabFile = "IsvCatalogPC.cab";
        public const string XmlFile = "IsvCatalogPC.xml";
    }

    public static class PrecedenceCatalog
    {
        public const string CabFileName = "PrecedenceCatalogPC.cab";
        public const string XmlFileName = "PrecedenceCatalogPC.xml";

        public static string RemoteCabLocation => PdkCatalog.CatalogFolderUrl + CabFileName;
    }
}
