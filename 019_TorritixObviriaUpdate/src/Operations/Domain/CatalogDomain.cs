using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Xml;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;

using LogManager = Torritix.Obviria.Logger.LogManager;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Business logic methods for obtaining and reading catalogs
    /// </summary>
    public class CatalogDomain
    {
        /// <summary>
        ///  Logger for given class
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(typeof(CatalogDomain));

        private const string MANIFEST = "Manifest";
        private const string INVENTORY_COMPONENT = "InventoryComponent";
        private const string CRYPTOGRAPHY = "Cryptography";
        private const string HASH = "Hash";

        /// <summary>
        /// Downloads the IndexCatalog and verifies the Digital Signature
        /// </summary>
        public static string GetIndexCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);
            
            Logger.Info("Getting Index Catalog");
            string indexCatalog = string.Empty;
            try
            {
                string catalogDownloadPath = Path.GetFullPath(Path.Combine(ServiceCfg.ApplicationData.TempPath, "CatalogIndexPC.cab"));
                string xmlPath = Path.GetFullPath(Path.Combine(ServiceCfg.ApplicationData.TempPath, "CatalogIndexPC.xml"));
                // A cached index catalog is reused while it is younger than the cache timeout, and
                // in that case nothing is downloaded or verified again.
                if (File.Exists(xmlPath) && (DateTime.Now - File.GetLastWriteTime(xmlPath)) < ServiceCfg.Applicability.CacheTimeoutPeriod)
                {
                    Logger.Debug("Using existing index catalog");
                    return xmlPath;
                }

                // The folders are tried in order and the first one that downloads, verifies and
                // extracts wins. Each attempt writes to the same cab and xml paths.
                foreach (var url in PdkCatalog.CatalogFolderUrlStrings)
                {
                    var uri = new Uri(url + "CatalogIndexPC.cab");

                    if (DownloadVerifyAndExtractCab(appName, uri, catalogDownloadPath, xmlPath, proxyInfo, cancellationToken)) // Download, Verify, Extract
                    {
                        return xmlPath;
                    }

                    // Unable to download, verify, or extract the index catalog. Moving to the next link
                }

                Logger.Warn("Unable to download, verify, or extract the index catalog.");
            }
            catch (RemoteDownloadException ex)
            {
                Logger.Error($"Failed to download Index Catalog, '{ex.Message}'");
                throw;
            }
            catch (Exception exception)
            {
                // Unable to download and or verify index catalog
                Logger.Debug("Failed to get Index Catalog", exception);
            }

            // Return Empty to indicate that it's not a valid Index Catalog
            return indexCatalog;
        }

        /// <summary>
        /// Parses PDKIndexCatalog.xml and returns PdkCatalog
        /// </summary>
        public static PdkCatalog GetCatalogInformationFromIndexCatalog(string indexCatalog, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, bool forceCompact = false)
        {
            var pdkCatalog = new PdkCatalog();

            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);

            try
            {
                // With no system ID there is no model to match, so the caller gets null instead of
                // a catalog.
                string systemId = InventoryDomain.GetSystemIdFromInventory(appName, proxyInfo, cancellationToken);
                if (string.IsNullOrEmpty(systemId))
                {
                    return null;
                }

                // Must explicitly set a flag because the enterprise build doesn't support .NET 4.5 Method Parameter Attributes
                var isCompact = false;
                var isComprehensive = false;

                var root = XDocument.Load(TolerantXmlTextReader.Create(indexCatalog));
                // First() throws when the attribute is missing. That exception is logged and
                // rethrown by the catch below.
                pdkCatalog.BaseLocation = root.Elements().Attributes("baseLocation").First().Value;
                pdkCatalog.BaseLocationProtocols = root.Elements().Attributes("baseLocationAccessProtocols").First().Value;
                // When the catalog names no access protocols, they are derived from the base
                // location.
                if (string.IsNullOrEmpty(pdkCatalog.BaseLocationProtocols))
                {
                    pdkCatalog.BaseLocationProtocols = RemoteFile.GetDefaultProtocol(pdkCatalog.BaseLocation);
                }
                // Every model's system ID is collected, but only the GroupManifest whose model
                // matches this machine sets the path and the collector type.
                foreach (var model in root.Elements().Elements().Where(manifest => manifest.Name.LocalName.Equals("GroupManifest")))
                {
                    var elements =
                        model.Elements()
                            .Elements()
                            .Where(supportedSystem => supportedSystem.Name.LocalName.ToString().Equals("Brand"))
                            .Elements()
                            .Where(brand => brand.Name.LocalName.ToString().Equals("Model")).ToList();

                    var systemIds = elements.Attributes("systemID").Select(x => x.Value);
                    if (pdkCatalog.SystemIds == null)
                    {
                        pdkCatalog.SystemIds = new List<string>();
                    }

                    pdkCatalog.SystemIds.AddRange(systemIds);

                    foreach (var element in elements)
                    {
                        var id = element.Attributes("systemID").First().Value;

                        // The match is exact and case-sensitive.
                        if (systemId.Equals(id))
                        {
                            if (model.Elements()
                                .Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation"))
                                .Attributes("inventoryCollectorType").First().Value.Equals("COMPACT"))
                            {
                                isCompact = true;
                            }
                            if (model.Elements()
                                .Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation"))
                                .Attributes("inventoryCollectorType").First().Value.Equals("COMPREHENSIVE"))
                            {
                                isComprehensive = true;
                            }

                            pdkCatalog.Path = model.Elements()
                                .Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation"))
                                .Attributes("path").First().Value;
                            // This only stops the search in the current GroupManifest. A later
                            // group that also matches overwrites the path and can set the other
                            // collector flag as well.
                            break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(pdkCatalog.Path))
                {
                    Logger.Info($"System ID ('{systemId}') was not found in the index catalog.");
                }

                // Forcing compact mode is applied after the match, so it can pick the COMPACT
                // component even when the matched model asked for COMPREHENSIVE.
                if (forceCompact)
                {
                    isCompact = true;
                }

                // Get hash algorithm and value for the inventory application
                foreach (var ele in root.Elements().Elements().Where(components => components.Name.LocalName.Equals(INVENTORY_COMPONENT)))
                {
                    string type = ele.Attributes("inventoryCollectorType").First().Value;

                    // Only the first InventoryComponent whose collector type agrees with a set
                    // flag is used. If neither flag is set, no version, path or hashes are filled
                    // in.
                    if ((isCompact && type.Equals("COMPACT")) || (isComprehensive && type.Equals("COMPREHENSIVE")))
                    {
                        Version version;
                        // When parsing fails, the version comes out as null.
                        Version.TryParse(ele.Attributes("vendorVersion").First().Value, out version);
                        pdkCatalog.Version = version;

                        pdkCatalog.InventoryAppPath = ele.Attributes("path").First().Value;
                        // Hashes are read from the grandchildren that carry attributes. The
                        // algorithm names must parse as HashType members, and any other names are
                        // skipped.
                        foreach (var hash in ele.Elements().Where(x => x.HasElements).Elements().Where(x => x.HasAttributes))
                        {
                            HashType hashType;
                            if (Enum.TryParse(hash.Attribute("algorithm").Value, out hashType))
                            {
                                pdkCatalog.HashDictionary[hashType] = hash.Value;
                            }
                        }

                        // Found inventory component, break
                        break;
                    }
                }
            }
            catch (Exception)
            {
                Logger.Debug($"Failed to read Index catalog [{indexCatalog}]");
                throw;
            }

            return pdkCatalog;
        }

        /// <summary>
        /// Parses CatalogPC.xml and returns PdkCatalog
        /// </summary>
        public static PdkCatalog GetCatalogInformationFromSystemCatalog(string systemCatalog)
        {
            var pdkCatalog = new PdkCatalog();
            try
            {
                Uri uri;
                // A file URI is reduced to its local path so that File.Open and
                // Path.GetDirectoryName can use it. Any other string is treated as a plain file
                // path.
                if (Uri.TryCreate(systemCatalog, UriKind.Absolute, out uri))
                {
                    systemCatalog = uri.LocalPath;
                }

                using (var stream = File.Open(systemCatalog, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var reader = XmlReader.Create(stream))
                    {
                        // This is the path of open elements, used to check where a Hash element
                        // sits. For example, the stack [Hash, Cryptography, InventoryComponent,
                        // Manifest] matches a Manifest > InventoryComponent > Cryptography > Hash
                        // nesting.
                        var levels = new Stack<string>();

                        // If the Hash element and a valid algorithm attribute value are in the right place, this will be set and then
                        //  reset upon reading the text node
                        string algorithm = null;
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    levels.Push(reader.Name);
                                    switch (reader.Name)
                                    {
                                        case MANIFEST:
                                            try
                                            {
                                                pdkCatalog.BaseLocation = reader.GetAttribute("baseLocation");
                                                if (string.IsNullOrEmpty(pdkCatalog.BaseLocation))
                                                {
                                                    // When the catalog has no baseLocation, package
                                                    // paths are taken relative to the folder that holds
                                                    // the catalog file.
                                                    pdkCatalog.BaseLocation = Path.GetDirectoryName(systemCatalog);
                                                    Logger.Info($"'baseLocation' attribute is empty in [{systemCatalog}], defaulting to [{pdkCatalog.BaseLocation}]");
                                                }
                                                pdkCatalog.BaseLocationProtocols = reader.GetAttribute("baseLocationAccessProtocols");
                                                if (string.IsNullOrEmpty(pdkCatalog.BaseLocationProtocols))
                                                {
                                                    pdkCatalog.BaseLocationProtocols = RemoteFile.GetDefaultProtocol(pdkCatalog.BaseLocation);
                                                    Logger.Info($"'baseLocationAccessProtocols' attribute is empty in [{systemCatalog}], defaulting to [{pdkCatalog.BaseLocationProtocols}]");

                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Debug("Unable to read 'baseLocation' attribute");
                                                Logger.Error(ex.StackTrace);
                                            }
                                            break;

                                        case INVENTORY_COMPONENT:
                                            try
                                            {
                                                Version version = new Version("0.0.0.0");
                                                string versionText = reader.GetAttribute("vendorVersion");
                                                if (versionText != null)
                                                {
                                                    Version.TryParse(versionText, out version);
                                                }
                                                pdkCatalog.Version = version;
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Debug("Unable to read 'vendorVersion' attribute");
                                                Logger.Error(ex.StackTrace);
                                            }

                                            try
                                            {
                                                // The MD5 entry is always written here, even as null
                                                // when the attribute is absent. A Hash element read
                                                // later for MD5 replaces it.
                                                pdkCatalog.HashDictionary[HashType.MD5] = reader.GetAttribute("hashMD5");
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Debug("Unable to read 'hashMD5' attribute");
                                                Logger.Error(ex.StackTrace);
                                            }

                                            try
                                            {
                                                pdkCatalog.InventoryAppPath = reader.GetAttribute("path");
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Debug("Unable to read 'path' attribute");
                                                Logger.Error(ex.StackTrace);
                                            }

                                            break;
                                        
                                        case HASH:
                                            var levelArray = levels.ToArray();
                                            // The stack holds element names with the innermost
                                            // first, so index 0 is the current Hash element and
                                            // index 3 must be Manifest. Only a Hash sitting
                                            // exactly at
                                            // Manifest/InventoryComponent/Cryptography/Hash
                                            // records its algorithm; any other Hash leaves it
                                            // unset.
                                            if (levelArray.Length != 4 || !levelArray[3].Equals(MANIFEST) || !levelArray[2].Equals(INVENTORY_COMPONENT) || !levelArray[1].Equals(CRYPTOGRAPHY)) break;
                                            algorithm = reader.GetAttribute("algorithm");
                                            break;
                                    }
                                    // An empty element has no end node, so its name is popped here.
                                    if (reader.IsEmptyElement && INVENTORY_COMPONENT.Equals(levels.Pop()))
                                    {
                                        return pdkCatalog;
                                    }
                                    break;
                                case XmlNodeType.Text:
                                    // The text is stored only while it sits directly inside a
                                    // correctly placed Hash and its algorithm parses to a
                                    // HashType. An unknown algorithm name is dropped without an
                                    // error.
                                    var hashNode = levels.ToArray();
                                    HashType hashType;
                                    if (algorithm != null && 
                                        hashNode.Length == 4 && 
                                        hashNode[3].Equals(MANIFEST) && 
                                        hashNode[2].Equals(INVENTORY_COMPONENT) && 
                                        hashNode[1].Equals(CRYPTOGRAPHY) && 
                                        hashNode[0].Equals(HASH) &&  
                                        Enum.TryParse(algorithm, out hashType))
                                    {
                                        pdkCatalog.HashDictionary[hashType] = reader.Value;
                                    }
                                    // The algorithm is cleared after any text node, so one
                                    // algorithm attribute can apply to at most one value.
                                    algorithm = null;
                                    break;
                                case XmlNodeType.EndElement:
                                    // Every EndElement pops the name its start pushed, which keeps
                                    // the stack matched to the depth. Once InventoryComponent
                                    // closes, nothing later in the file is read, so any data after
                                    // it is never used.
                                    if (INVENTORY_COMPONENT.Equals(levels.Pop())) // Stop reading catalog file after the inventory component
                                    {
                                        return pdkCatalog;
                                    }
                                    break;
                                default:
                                    // Any node type not listed below ends up here and throws, and
                                    // the outer catch logs and rethrows it. C# allows the default
                                    // label to come before the other cases.
                                    throw new ArgumentOutOfRangeException("NodeType");
                                case XmlNodeType.None:
                                    break;
                                case XmlNodeType.Attribute:
                                    break;
                                case XmlNodeType.CDATA:
                                    break;
                                case XmlNodeType.EntityReference:
                                    break;
                                case XmlNodeType.Entity:
                                    break;
                                case XmlNodeType.ProcessingInstruction:
                                    break;
                                case XmlNodeType.Comment:
                                    break;
                                case XmlNodeType.Document:
                                    break;
                                case XmlNodeType.DocumentType:
                                    break;
                                case XmlNodeType.DocumentFragment:
                                    break;
                                case XmlNodeType.Notation:
                                    break;
                                case XmlNodeType.Whitespace:
                                    break;
                                case XmlNodeType.SignificantWhitespace:
                                    break;
                                case XmlNodeType.EndEntity:
                                    break;
                                case XmlNodeType.XmlDeclaration:
                                    break;
                            }
                            
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug($"An exception occurred while reading [{systemCatalog}]:", ex);
                throw;
            }

            return pdkCatalog;
        }

        /// <summary>
        /// Returns the file path of the local CatalogPC.xml
        /// </summary>
        /// <param name="appName">Name of the application desiring the file</param>
        /// <param name="proxyInfo">Info, if any, to use when obtaining the file</param>
        /// <param name="cancellationToken">Allows the caller to end the operation early</param>
        /// <param name="customCatalogPath">Path of the catalog; empty string means that the path should be taken from the registry.</param>
        /// <returns>Returns the file path of the local CatalogPC.xml, or string.Empty if the file can't be obtained or extracted.
        /// </returns>
        public static string GetSystemCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string customCatalogPath = "")
        {
            bool success = false;
            string systemCatalogPath = string.Empty;

            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);

            Logger.Info($"GetSystemCatalog({appName})");

            // A non-empty custom path replaces the registry list altogether, and only this one
            // location is tried.
            if (customCatalogPath != string.Empty)
            {
                Logger.Info($"Catalog path: {customCatalogPath}"); 
                // The && means extraction is attempted only after the download or local lookup has
                // produced an existing file.
                if (TryDownloadToCatalogPath(appName, customCatalogPath, proxyInfo, cancellationToken, ref systemCatalogPath) && 
                    TryExtractToCatalogPath(ref systemCatalogPath))
                {
                    success = true;
                }
            }
            else
            {
                /* Catalog(s) path(s) defined in registry */
                foreach (string catalogSource in Settings.General.CatalogsPath)
                {
                    Logger.Info($"Catalog path: {catalogSource}");
                    // The marker switches to the default index catalog and returns at once, so any
                    // entries after it are never tried.
                    if (catalogSource.Equals("$TORRITIX$")) // This setting enables users to use the Index Catalog directly
                    {
                        Logger.Info($"Using default index catalog");
                        return GetTorritixSystemCatalog(appName, proxyInfo, cancellationToken);
                    }
                    // The entries are tried in order. Each failure overwrites systemCatalogPath,
                    // so the warning below shows the last path attempted.
                    if (TryDownloadToCatalogPath(appName, catalogSource, proxyInfo, cancellationToken, ref systemCatalogPath) &&
                        TryExtractToCatalogPath(ref systemCatalogPath))
                    {
                        success = true;
                        break;
                    }
                    // Cannot find system catalog from current network share, moving to the next network share
                }
            }

            Logger.Info($"Is there a valid catalog?: {success}");

            if (success)
            {
                return systemCatalogPath;
            }

            Logger.Warn("Was unable to find a valid catalog path.");
            Logger.Warn($"The method resulted in file path of: {systemCatalogPath}");
            return string.Empty;
        }

        /// <summary>
        /// Attempts to detect where the catalog file is located based on the path parameter,
        /// then download and/or copy that file to the systemCatalogPath reference variable.
        /// </summary>
        /// <param name="appName">string, name of the calling application.</param>
        /// <param name="catalogPath">string, a full path to a remote or local catalog file. 
        /// Location of the catalog file.</param>
        /// <param name="proxy">instance of proxy object. Proxy data.</param>
        /// <param name="cancellationToken">instance of cancellation token object.</param>
        /// <param name="systemCatalogPath">string to update with the path of the catalog file.</param>
        /// <returns>Returns true if systemCatalogPath is not null and the resulting catalog file exists.
        /// Returns false if the path is null or if the catalog file could not be found.</returns>
        private static bool TryDownloadToCatalogPath(string appName, string catalogPath, ProxyInfo proxy, CancellationToken cancellationToken, ref String systemCatalogPath)
        {

            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);

            // A null reference is refused up front. Callers start with string.Empty.
            if (systemCatalogPath == null)
            {
                Logger.Warn("Catalog reference variable is false.");
                return false;
            }

            // Check the type of the given string and either:
            //  A) Try to download the file from the location, if it's remote
            //  B) Try to find  locally
            if (Shell.PathIsNetworkPath(catalogPath) || Shell.PathIsURL(catalogPath))
            {
                Logger.Info($"Catalog is remote download.");
                systemCatalogPath = DownloadCatalogFile(appName, catalogPath, proxy, cancellationToken);
            }
            else
            {
                Logger.Info($"Catalog is local file.");
                systemCatalogPath = LocalCatalogFile(catalogPath);
            }

            // Confirm the catalog exists
            if (File.Exists(systemCatalogPath))
            {
                return true;
            }

            Logger.Warn($"Catalog file not found at: {systemCatalogPath}");
            return false;
        }

        /// <summary>
        /// Downloads the catalog to a local file based on catalog path and returns the same local file
        /// </summary>
        /// <param name="appName">string, name of the calling application.</param>
        /// <param name="catalogPath">string, full path to the remote file.</param>
        /// <param name="proxyInfo">instance of proxyInfo object, local settings for the proxy.</param>
        /// <param name="cancellationToken">instance fo cancellationToken object, used to cancel.</param>
        /// <returns>Local file path of given remote file</returns>
        private static string DownloadCatalogFile(string appName, string catalogPath, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);

            string filename = Path.GetFileName(catalogPath);
            // Path.GetFileName gives null only for null input.
            if (filename == null)
            {
                Logger.Warn("DownloadCatalogFile catalogPath was null.");
                return null;
            }
            // The download keeps the remote file name. For example, a source ending in
            // CatalogPC.cab is saved as CatalogPC.cab in the temp folder.
            string systemCatalogPath = Path.GetFullPath(Path.Combine(ServiceCfg.ApplicationData.TempPath, filename));

            Logger.Info($"Downloading system catalog to: {systemCatalogPath}");

            // A failed download is only logged here. The File.Exists check in the caller decides
            // whether it worked.
            if (RemoteFile.Download(appName, new Uri(catalogPath), systemCatalogPath, proxyInfo, cancellationToken) == false)
            {
                Logger.Warn($"Could not download file at: {catalogPath}");
            }

            return systemCatalogPath;
        }

        /// <summary>
        /// Processes a given path and tries to find the file at that location on the local disk.
        /// </summary>
        /// <param name="catalogPath">String, path to locally downloaded catalog</param>
        /// <returns>Path to the given file</returns>
        private static string LocalCatalogFile(string catalogPath)
        {
            Logger.Info($"Local system catalog: {catalogPath}");
            // Variables are expanded before normalising. For example, %TEMP%\CatalogPC.xml becomes
            // an absolute path.
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(catalogPath));
        }

        /// <summary>
        /// Given a path:
        /// 1) detects the file type
        /// 2) uses unzipping if necessary
        /// 3) sets the systemCatalogPath reference variable
        /// </summary>
        /// <param name="systemCatalogPath">string, path to the maybe-not-yet-unzip file.</param>
        /// <returns>True if the input systemCatalogPath has been extracted to an xml file, false otherwise.</returns>
        private static bool TryExtractToCatalogPath(ref string systemCatalogPath)
        {
            // Assert that the input path to the catalog is not null
            if (systemCatalogPath == null)
            {
                Logger.Warn("TryExtractFile systemCatalogPath is null.");
                return false;
            }
            
            bool extracted;
            // The extension check ignores case. A cab is unpacked into the temp folder under the
            // same base name with .xml.
            if (Path.GetExtension(systemCatalogPath).ToLower().Equals(".cab"))
            {
                var destinationPath = ServiceCfg.ApplicationData.TempPath;
                var destinationFilename = Path.GetFileNameWithoutExtension(systemCatalogPath) + ".xml";
                string catalogPath = Path.GetFullPath(Path.Combine(destinationPath, destinationFilename));
                extracted = RemoteFile.ExtractSingleFileFromCab(systemCatalogPath, catalogPath);
                // The path is switched to the xml even when extraction fails, so the log and the
                // caller see the intended target.
                systemCatalogPath = catalogPath;
            }
            else if (Path.GetExtension(systemCatalogPath).ToLower().Equals(".xml"))
            {
                // An xml file is used in place and nothing is copied.
                extracted = true;
            }
            else
            {
                // Any other extension is rejected, even when the file exists.
                extracted = false;
                Logger.Warn($"Invalid catalog path: {systemCatalogPath}");
            }

            Logger.Info($"Using system catalog: {systemCatalogPath}");
            Logger.Info($"Was catalog extracted?: {extracted}");

            return extracted;
        }

        /// <summary>
        /// Returns a bool indicating if we're using a custom catalog path or not.
        /// It is false if there is no entry in the CatalogsPath array or if the 1st
        /// entry is "$TORRITIX$", which indicates use of the Torritix-maintained default catalog
        /// </summary>
        public static bool IsCatalogRegistrySettingCustom
        {
            get
            {
                var catalogPath = Settings.General.CatalogsPath.FirstOrDefault();
                // An empty list, or the marker as the first entry, means no custom catalog. Only
                // the first entry is looked at.
                return catalogPath != null && (catalogPath.Equals("$TORRITIX$") == false);
            }
        }

        /// <summary>
        /// Downloads and verifies/validates a given cab file, and extracts the xml within it.
        /// Catalog Path should just be a file name
        /// </summary>
        /// <param name="appName">string, name of the calling application.</param>
        /// <param name="uri">string, full path to the cab file.</param>
        /// <param name="catalogDownloadPath">string, full path to local path to download catalog file</param>
        /// <param name="xmlPath">string, full path to the xml file</param>
        /// <param name="proxyInfo">instance of proxyInfo object, local settings for the proxy.</param>
        /// <param name="cancellationToken">instance fo cancellationToken object, used to cancel.</param>
        /// <returns>True if the cab is successfully downloaded, verified, and extracted.</returns>
        private static bool DownloadVerifyAndExtractCab(
            string appName, 
            Uri uri, 
            string catalogDownloadPath,
            string xmlPath,
            ProxyInfo proxyInfo,
            CancellationToken cancellationToken
            )
        {
            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);

            // The order matters: the signature is checked before the cab is unpacked. An unsigned
            // cab is left on disk, but its xml is never extracted.
            if (RemoteFile.Download(appName, uri, catalogDownloadPath, proxyInfo, cancellationToken))
            {
                Logger.Info($"Verifying Torritix digital signature [{catalogDownloadPath}]");
                if (VerificationWrapper.SafeIsTorritixSigned(catalogDownloadPath) == false)
                {
                    Logger.Info($"Signature verification failed [{catalogDownloadPath}]");
                    return false;
                }

                //Verification was successful
                Logger.Info($"Torritix signature verified [{catalogDownloadPath}]");

                if (RemoteFile.ExtractSingleFileFromCab(catalogDownloadPath, xmlPath)) // Extract
                {
                    return true;
                }

                Logger.Info($"Failed to extract file [{xmlPath}] from CAB file [{catalogDownloadPath}]");
            }

            // Failed to get a valid system catalog 
            return false;
        }

        /// <summary>
        /// Gets the system catalog from Torritix's website
        /// </summary>
        private static string GetTorritixSystemCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            string systemCatalog = string.Empty;

            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);

            try
            {
                string indexCatalog = GetIndexCatalog(appName, proxyInfo, cancellationToken);
                if (string.IsNullOrEmpty(indexCatalog))
                {
                    return string.Empty;
                }

                var pClatalog = GetCatalogInformationFromIndexCatalog(indexCatalog, appName, proxyInfo, cancellationToken);
                // A null catalog (no system ID) and a missing path both end with an empty result.
                if (string.IsNullOrEmpty(pClatalog?.Path))
                {
                    return string.Empty;
                }

                var fullPath = new Uri((string.Format("{0}{1}", pClatalog.BaseLocationUri, pClatalog.Path)));
                string catalogDownloadPath = Path.GetFullPath(Path.Combine(ServiceCfg.ApplicationData.TempPath, Path.GetFileName(pClatalog.Path)));
                // The xml keeps the cab's base name. For example, CatalogPC.cab extracts to
                // CatalogPC.xml in the temp folder.
                string xmlPath = Path.GetFullPath(Path.Combine(ServiceCfg.ApplicationData.TempPath, Path.GetFileNameWithoutExtension(pClatalog.Path) + ".xml"));

                if (DownloadVerifyAndExtractCab(appName, fullPath, catalogDownloadPath, xmlPath, proxyInfo, cancellationToken))
                {
                    // System Catalog successfully downloaded, verified, and extracted.
                    systemCatalog = xmlPath;
                }
            }
            catch (RemoteDownloadException ex)
            {
                Logger.Debug("Failed to get system catalog", ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug("Failed to get system catalog", ex);
                throw;
            }

            return systemCatalog;
        }

        public static string LocalTempIsvCatalogExtractionDirectory
        {
            get
            {
                return Path.Combine(ServiceCfg.ApplicationData.TempPath, "IsvCatalog");
            }
        }

        public static string LocalIsvCatalogCabFilePath
        {
            get
            {
                return Path.Combine(LocalTempIsvCatalogExtractionDirectory, IsvCatalog.CabFile);
            }

        }

        public static string LocalIsvCatalogXmlFilePath
        {
            get
            {
                return Path.Combine(LocalTempIsvCatalogExtractionDirectory, IsvCatalog.XmlFile);
            }
        }

        public static Uri IsvCatalogCabUri()
        {
            return new Uri(PdkCatalog.CatalogFolderUrl + IsvCatalog.CabFile);
        }

        public static string GetIsvCatalog(string appName, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);

            // Download isv catalog
            var uri = IsvCatalogCabUri();
            var cabFile = LocalIsvCatalogCabFilePath;
            // Each failing step returns empty, and the order is download, then signature check,
            // then extraction.
            bool downloaded = RemoteFile.Download(appName, uri, cabFile, proxy, cancellationToken);
            if (!downloaded)
            {
                Logger.Warn($"Failed to download ISV catalog CAB file [{uri}]");
                return string.Empty;
            }

            Logger.Info($"Verifying Torritix digital signature [{cabFile}]");
            if (VerificationWrapper.SafeIsTorritixSigned(cabFile) == false)
            {
                Logger.Warn($"Signature verification failed [{cabFile}]");
                return string.Empty;
            }

            var xmlFile = LocalIsvCatalogXmlFilePath;
            bool extracted = RemoteFile.ExtractSingleFileFromCab(cabFile, xmlFile);
            if (!extracted)
            {
                Logger.Warn($"Failed to extract file [{xmlFile}] from ISV catalog CAB file [{cabFile}]");
                return string.Empty;
            }

            return xmlFile;
        }

        public static string LocalPrecedenceCatalogPath => Path.Combine(ServiceCfg.ApplicationData.TempPath, PrecedenceCatalog.CabFileName);

        public static string LocalPrecedenceCatalogXmlFile => Path.Combine(ServiceCfg.ApplicationData.TempPath, PrecedenceCatalog.XmlFileName);

        public static bool IsPrecendenceCatalogCabExtracted => File.Exists(LocalPrecedenceCatalogXmlFile);

        public static string GetPrecedenceCatalog(string appName, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            // Check to see if user has cancelled the deployment
            Updates.AbortIfCanceled(appName, cancellationToken);

            // Download catalog PC after getting path from Registry
            string sourceIncludingCab = GetRegistryCatalogPath() ?? PrecedenceCatalog.RemoteCabLocation;
            bool isRemoteCatalogPath = RemoteFile.IsValidUri(sourceIncludingCab);
            try
            {
                // A local path is never downloaded. The || skips the download, logs the error and
                // goes on to use the local file during extraction.
                if (!isRemoteCatalogPath || !RemoteFile.Download(appName, new Uri(sourceIncludingCab), LocalPrecedenceCatalogPath, proxy, cancellationToken))
                {
                    Logger.Error($"Failed to download precedence catalog: {sourceIncludingCab}");
                    // Unable to download precedence catalog; moving on to extract precedence catalog
                }
                else if (string.Equals(sourceIncludingCab, PrecedenceCatalog.RemoteCabLocation) &&
                         VerificationWrapper.SafeIsTorritixSigned(LocalPrecedenceCatalogPath) == false)
                {
                    Logger.Error($"Signature verification failed [{LocalPrecedenceCatalogPath}]");
                    File.Delete(LocalPrecedenceCatalogPath);
                }
            }
            catch (RemoteDownloadException ex)
            {
                Logger.Error($"Failed to download precedence catalog [{sourceIncludingCab}], '{ex.Message}'");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to download precedence catalog: {sourceIncludingCab} - {ex.Message}", ex);
            }

            ExtractPrecedenceCatalog(isRemoteCatalogPath, sourceIncludingCab);

            // Success is judged only by whether the xml exists, and that file may be left from a
            // previous run.
            return IsPrecendenceCatalogCabExtracted ? LocalPrecedenceCatalogXmlFile : string.Empty;
        }

        private static string GetRegistryCatalogPath()
        {
            // Check registry for path in “PrecedenceCatalog”
            foreach (string customPath in Settings.General.PrecedencePath)
            {
                // The marker picks the default remote cab and ends the search.
                if (customPath.Equals("$TORRITIX$"))
                {
                    return PrecedenceCatalog.RemoteCabLocation;
                }
                bool isRemote = RemoteFile.IsValidUri(customPath);
                // An entry is accepted if it is an existing file or a valid URI. Entries that fail
                // are skipped, and the default cab is used when none are accepted.
                if (!File.Exists(customPath) && !isRemote)
                {
                    Logger.Error("Service cannot find file location or does not have access to the file.");
                    // Moving on to next registry value (if one exists, default to the CloudRepoPC/precedencecatalogPC.cab)
                }
                else
                {
                    Logger.Info($"Precedence catalog specified: {customPath}");
                    return customPath;
                }
            }

            return PrecedenceCatalog.RemoteCabLocation;
        }

        private static void ExtractPrecedenceCatalog(bool isRemoteCatalogPath, string catalogSource)
        {
            // A local source is used directly, while a remote source depends on the downloaded cab
            // being present.
            bool fileExistsIn = !isRemoteCatalogPath && File.Exists(catalogSource);
            bool fileExistsDownloaded = isRemoteCatalogPath && File.Exists(LocalPrecedenceCatalogPath);
            string filePath = fileExistsIn ? catalogSource : LocalPrecedenceCatalogPath;

            if (!fileExistsIn && !fileExistsDownloaded)
            {
                Logger.Error($"Could not download or find catalog at: {catalogSource}");
                return;
            }

            string filePathPathUpper = Path.GetFullPath(filePath).ToUpperInvariant();
            string localPrecedenceXmlUpper = Path.GetFullPath(LocalPrecedenceCatalogXmlFile).ToUpperInvariant();
            // When the source already is the target xml (compared case-insensitively by full
            // path), nothing is done. Otherwise the delete below would remove the only copy.
            if (filePathPathUpper.Equals(localPrecedenceXmlUpper))
            {
                return;
            }

            // The old xml is removed first because File.Copy does not overwrite.
            if (File.Exists(LocalPrecedenceCatalogXmlFile))
            {
                File.Delete(LocalPrecedenceCatalogXmlFile);
            }

            // An xml source is copied as it is. Any other extension is treated as a cab.
            if (string.Equals(Path.GetExtension(filePath)?.ToUpperInvariant(), ".XML"))
            {
                File.Copy(filePath, LocalPrecedenceCatalogXmlFile);
                Logger.Info($"Using precedence catalog: {LocalPrecedenceCatalogXmlFile}");
            }
            else
            {
                bool extracted = RemoteFile.ExtractSingleFileFromCab(filePath, LocalPrecedenceCatalogXmlFile);
                if (extracted)
                {
                    Logger.Info($"Using precedence catalog: {LocalPrecedenceCatalogXmlFile}");
                }
                else
                {
                    Logger.Error($"Failed to extract precedence catalog: {filePath}");
                }
            }
        }
    }
}
