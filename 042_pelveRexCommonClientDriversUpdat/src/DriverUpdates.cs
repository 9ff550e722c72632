/*
 * Decides which driver updates to offer for one scanned machine by matching its inventory against
 * two XML catalogs: one maps MSI codes, PnP IDs and registry keys to driver IDs and versions, the
 * other holds the Driver elements. GetDriverUpdates runs its passes in a fixed order: MSI
 * packages, PnP devices, BIOS entries, then registry and uninstall-key checks that only collect
 * driver IDs to suppress. The early passes store a candidate in each item's Newest and MatchType.
 * The final pass reads those, compares versions again and drops the suppressed IDs. Helpers build
 * the OS filter for XPath, map a Driver element to an AgileDriver and order dotted versions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using pelveRex.Common.Client.Core;
using pelveRex.Common.Client.Drivers.Models;
using pelveRex.Common.Client.Drivers.Updates.Core;
using pelveRex.Common.Client.Drivers.Updates.Models;
using Microsoft.Win32;
using System.Linq;

namespace pelveRex.Common.Client.Drivers.Updates
{
    public class DriverUpdates
    {
        /// <summary>
        /// Matches driver known existing drivers to a mapped driver catalog
        /// </summary>
        /// <returns></returns>
        public ProductDeviceUpdates GetDriverUpdates(InventoryResult oScanResult)
        {
            var results = new ProductDeviceUpdates();
            results.ProductCode = oScanResult.ProductID;
            results.ServiceTag = oScanResult.Tag;
            results.OSCode = oScanResult.OS.Code;
            results.OSLocale = oScanResult.OS.Locale;
            results.ProductScanEnabled = oScanResult.ScanEnabled;

            // With scanning disabled, the result keeps the copied identity fields, an empty
            // Updates list and a null TorritixUpdate, because TorritixUpdate is assigned only at
            // the end.
            if (!results.ProductScanEnabled)
            {
                return results;
            }

            XmlDocument cat;
            XmlDocument xDriversDoc;
            try
            {
                // cat is queried under /Product/Packages and /Product/Devices for mapping entries
                // that carry DriverID and Version; xDriversDoc is queried under /Product/Drivers
                // for the Driver elements those IDs point to.
                cat = oScanResult.xDevicesDoc;
                xDriversDoc = oScanResult.xDriversDoc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Driver IDs to hold back. The MSI pass fills it on equal versions and the registry
            // and uninstall checks fill it too; it is read only in the final pass, so one ID here
            // suppresses that driver for every inventory item that resolved to it.
            var notNeeded = new List<string>();

            #region -- Packages --

            foreach (var package in oScanResult.Packages)
            {
                XmlNode matchedProductCatalogNode = null;

                // Only MSI packages are looked up; other package types keep whatever Newest they
                // came with. MatchType names the last lookup tried, so an unmatched MSI package
                // ends as MATCH_PKG_MSII.
                if (package.Type == InventoryObject.TYPE.MSI)
                {
                    package.MatchType = InventoryObject.MATCH_TYPE.MATCH_PKG_MSIU;

                    /*Attempt to match by upgrade code*/
                    if (!String.IsNullOrEmpty(package.UpgradeID))
                    {
                        // contains() is a substring test, so a Code attribute holding several
                        // codes matches any one of them; the first matching node in document order
                        // wins.
                        matchedProductCatalogNode = cat.SelectSingleNode("/Product/Packages/InstalledMsi[contains(@Code,'" + package.UpgradeID + "')]");
                    }


                    /*If we don't have a match try to match by product ID*/
                    if (matchedProductCatalogNode == null)
                    {
                        package.MatchType = InventoryObject.MATCH_TYPE.MATCH_PKG_MSII;

                        if (!string.IsNullOrEmpty(package.ID))
                        {
                            matchedProductCatalogNode = cat.SelectSingleNode("/Product/Packages/InstalledMsi[contains(@Code,'" + package.ID + "')]");
                        }
                    }
                }

                if (matchedProductCatalogNode != null)
                {
                    if (matchedProductCatalogNode.Attributes!=null)
                    {
                        // Every mapping node must carry DriverID and Version; a missing attribute
                        // makes .Value throw NullReferenceException and ends the whole call.
                        string driverId = matchedProductCatalogNode.Attributes["DriverID"].Value;
                        var OsQuery = GetOSQuery(oScanResult.OS.Code);
                        // With OS code "W10|W11" and ID "D1" this gives
                        // /Product/Drivers/Driver[@ID='D1' and ( contains(@OS,'W10') or
                        // contains(@OS,'W11') ) ]; an empty OS code adds no filter.
                        string xPath = "/Product/Drivers/Driver[@ID='" + driverId + "'" + OsQuery + " ]";

                        var possibleDriver = xDriversDoc.SelectSingleNode(xPath);
                        if (possibleDriver != null)
                        {
                            var driver = XmlToDriverObject(possibleDriver);
                            // The mapping node's Version replaces the Driver element's own version
                            // for comparisons, while TorritixOriginalVersion keeps the Driver
                            // element's value.
                            driver.TorritixVersion = matchedProductCatalogNode.Attributes["Version"].Value;

                            // Existing must be an InventoryDriver. Catalog "2.1" against installed
                            // "2.0" gives 1, and the driver becomes Newest. Equal versions, or a
                            // version that fails to parse (VersionCompare then returns 0), put the
                            // ID on notNeeded. An older catalog version skips the package.
                            switch (VersionCompare(driver.TorritixVersion, ((InventoryDriver)package.Existing).Version))
                            {
                                case 0:
                                    notNeeded.Add(driver.Id);
                                    break;
                                case 1:
                                    package.Newest = driver;
                                    break;
                                default:
                                    continue;// Known existing is greater than available        
                            }
                        }
                    }

                }
            }

            #endregion

            #region -- Devices --
            // Removes every "&REV_" segment together with its alphanumeric suffix; the pattern is
            // case-sensitive, while the Contains tests below upper-case the ID first.
            var regex = new Regex("&REV_[a-zA-Z0-9]+");

            foreach (InventoryDevice device in oScanResult.Devices)
            {
                if (string.IsNullOrEmpty(device.ID)) continue;

                // Candidate IDs run from most to least specific. For "X&SUBSYS_S1&REV_02" the list
                // becomes the full ID, then "X" (cut at &SUBSYS_), then "X&SUBSYS_S1" (REV
                // removed); the cut at &REV_ equals that last one and is skipped.
                var pnps = new List<string> { device.ID };

                if (device.ID.ToUpper().Contains("&SUBSYS_"))
                {
                    var pnp = device.ID.Substring(0, device.ID.ToUpper().IndexOf("&SUBSYS_"));
                    if (!pnps.Contains(pnp))
                        pnps.Add(pnp);
                }
                if (device.ID.ToUpper().Contains("&REV_"))
                {
                    pnps.Add(regex.Replace(device.ID, ""));
                    var pnp = device.ID.Substring(0, device.ID.ToUpper().IndexOf("&REV_"));
                    if (!pnps.Contains(pnp))
                        pnps.Add(pnp);
                }

                // The compatible ID and its variants are added without a duplicate check; a
                // duplicate only repeats the queries and adds the same nodes again, and an equal
                // candidate never replaces the current one below.
                if (!string.IsNullOrEmpty(device.CompatibleID))
                {
                    pnps.Add(device.CompatibleID);

                    if (device.CompatibleID.ToUpper().Contains("&SUBSYS_"))
                    {
                        var pnp = device.CompatibleID.Substring(0, device.CompatibleID.ToUpper().IndexOf("&SUBSYS_"));
                        if (!pnps.Contains(pnp))
                            pnps.Add(pnp);
                    }

                    if (device.CompatibleID.ToUpper().Contains("&REV_"))
                    {
                        pnps.Add(regex.Replace(device.CompatibleID, ""));
                        var pnp = device.CompatibleID.Substring(0, device.CompatibleID.ToUpper().IndexOf("&REV_"));
                        if (!pnps.Contains(pnp))
                            pnps.Add(pnp);
                    }
                }

                var pnpPackageNodes = new List<XmlNode>();

                var pnpDeviceNodes = new List<XmlNode>();

                foreach (string toMatch in pnps)
                {
                    // Apostrophes are removed because the ID sits inside a single-quoted XPath
                    // literal, where one would end the string early.
                    var matchPNP = toMatch.Contains("'") ? toMatch.Replace("'", "") : toMatch;
                    // Substring matching lets a short variant such as "X" hit every catalog code
                    // containing it, including codes for other subsystems or revisions.
                    var xPath = "/Product/Packages/PnP[contains(@Code,'" + matchPNP + "')]";

                    XmlNodeList nodes = cat.SelectNodes(xPath);
                    if (nodes != null)
                    {
                        foreach (XmlNode node in nodes)
                        {
                            pnpPackageNodes.Add(node);
                        }
                    }

                    // Device entries are filtered by OS here; package PnP entries are filtered
                    // only when their driver is looked up below.
                    var osQuery = GetOSQuery(oScanResult.OS.Code);
                    var xPath2 = "/Product/Devices/Device[contains(@PnP, '" + matchPNP + "')" + osQuery + "]";
                    nodes = cat.SelectNodes(xPath2);
                    if (nodes != null)
                    {
                        foreach (XmlNode node in nodes)
                        {

                            pnpDeviceNodes.Add(node);
                        }
                    }
                }

                // Device entries take precedence: package entries are consulted only when no
                // Device entry resolves to a Driver element for this OS. The installed version is
                // not consulted here; the final pass compares it.
                AgileDriver newestDriverFound = null;
                foreach (XmlNode matchedDeviceCatalogNode in pnpDeviceNodes)
                {
                    
                    string driverId = matchedDeviceCatalogNode.Attributes["DriverID"].Value;
                    var osQuery = GetOSQuery(oScanResult.OS.Code);
                    string xPath = "/Product/Drivers/Driver[@ID='" + driverId + "' " + osQuery + "]";

                    // Only the first Driver with this ID and OS is used; a mapping whose driver is
                    // absent for the OS is skipped.
                    var possibleDriver = xDriversDoc.SelectSingleNode(xPath);
                    if (possibleDriver != null)
                    {
                        var driver = XmlToDriverObject(possibleDriver);
                        driver.TorritixVersion = matchedDeviceCatalogNode.Attributes["Version"].Value;

                        // A candidate wins on a higher version, or on a later release date when
                        // the versions are equal; for example 2.0 from 2019 after 3.0 from 2018
                        // does not replace 3.0.
                        if (newestDriverFound == null || VersionCompare(driver.TorritixVersion, newestDriverFound.TorritixVersion) > 0 || (VersionCompare(driver.TorritixVersion, newestDriverFound.TorritixVersion) == 0 && driver.Released > newestDriverFound.Released))
                        {
                            newestDriverFound = driver;
                        }
                    }
                }


                // MATCH_INF_PNP versus MATCH_PKG_PNP later decides whether the update's files are
                // marked IsMup.
                if (newestDriverFound != null)
                {
                    device.MatchType = InventoryObject.MATCH_TYPE.MATCH_INF_PNP;
                    device.Newest = newestDriverFound;
                }
                else
                {
                    foreach (XmlNode matchedPackageCatalog in pnpPackageNodes)
                    {
                        string driverId = matchedPackageCatalog.Attributes["DriverID"].Value;
                        var osQuery = GetOSQuery(oScanResult.OS.Code);
                        string xPath = "/Product/Drivers/Driver[@ID='" + driverId + "' " + osQuery + "]";

                        var possibleDriver = xDriversDoc.SelectSingleNode(xPath);
                        if (possibleDriver != null)
                        {
                            var driver = XmlToDriverObject(possibleDriver);
                            driver.TorritixVersion = matchedPackageCatalog.Attributes["Version"].Value;

                            if (newestDriverFound == null || VersionCompare(driver.TorritixVersion, newestDriverFound.TorritixVersion) > 0 || (VersionCompare(driver.TorritixVersion, newestDriverFound.TorritixVersion) == 0 && driver.Released > newestDriverFound.Released))
                            {
                                newestDriverFound = driver;
                            }
                        }
                    }

                    // When neither list yields a driver, the device's MatchType and Newest stay as
                    // they came in.
                    if (newestDriverFound != null)
                    {
                        device.MatchType = InventoryObject.MATCH_TYPE.MATCH_PKG_PNP;
                        device.Newest = newestDriverFound;

                    }
                }
            }

            #endregion

            #region -- Bios --

            // Holds one clone of the BIOS device per BIOS Driver element, so the final pass judges
            // each catalog BIOS entry on its own and the original device stays unchanged.
            var devicesWithAvailableUpdatesInLoop = new List<InventoryDevice>();
            // Find Bios and bios updates methods

            if (oScanResult.BiosDevice != null)
            {
                var osQuery = GetOSQuery(oScanResult.OS.Code);
                // Selects by Type and Category alone, and no mapping Version is applied, so each
                // clone's TorritixVersion is the Driver element's own value.
                string xPath = "/Product/Drivers/Driver[@Type='BIOS' and contains(@Category,'BI')]";
                XmlNodeList biosDrivers = xDriversDoc.SelectNodes(xPath);
                InventoryDevice device = oScanResult.BiosDevice;
                foreach (XmlNode xnode in biosDrivers)
                {
                    var driver = XmlToDriverObject(xnode);

                    InventoryDevice inlineDev = new InventoryDevice();
                    inlineDev.Name = device.Name;
                    inlineDev.Existing = device.Existing;
                    inlineDev.CompatibleID = device.CompatibleID;
                    inlineDev.ID = device.ID;
                    inlineDev.Type = device.Type;
                    inlineDev.Newest = driver;
                    devicesWithAvailableUpdatesInLoop.Add(inlineDev);
                }
            }
            #endregion

            #region -- Registry --

            if (cat != null)
            {
                // Each Registry entry names a registry location in Key and a required version in
                // Version; an installed value at least that high suppresses the driver.
                XmlNodeList registryFilters = cat.SelectNodes("/Product/Packages/Registry");
                var FilterDrivers = new List<MsiDriverUpgradeCode>();

                foreach (XmlNode itemNode in registryFilters)
                {
                    var msiDriverUpgradeCode = new MsiDriverUpgradeCode
                    {
                        DriverId = itemNode.Attributes["DriverID"].Value,
                        UpgradeCode = itemNode.Attributes["Key"].Value,
                        Version = itemNode.Attributes["Version"].Value
                    };
                    FilterDrivers.Add(msiDriverUpgradeCode);
                }

                List<MsiDriverUpgradeCode> resourceMsiDriverUpgradeCodes = DriverVersionHelper.GetFilterDriversFromResource(true);
                FilterDrivers.AddRange(resourceMsiDriverUpgradeCodes);

                foreach (var msiDriver in FilterDrivers)
                {
                    var upgradeCode = msiDriver.UpgradeCode;
                    var itemVersion = msiDriver.Version;

                    // Registry.GetValue needs the full hive name, so the short form is expanded;
                    // an entry that still doesn't start with HKEY_LOCAL_MACHINE is skipped.
                    // Replace acts on every occurrence, not only the prefix.
                    upgradeCode = upgradeCode.Replace("HKLM", "HKEY_LOCAL_MACHINE");

                    if (upgradeCode.StartsWith("HKEY_LOCAL_MACHINE"))
                    {
                        var existingValStr = "";
                        // A Key ending in a backslash reads the key's default value. Otherwise the
                        // last segment is the value name: "HKEY_LOCAL_MACHINE\SOFTWARE\A\Ver"
                        // reads value "Ver" of key "HKEY_LOCAL_MACHINE\SOFTWARE\A" and falls back
                        // to that key's default value when the result is empty.
                        if (upgradeCode.EndsWith("\\"))
                        {
                            existingValStr = Registry.GetValue(upgradeCode, "", "") as string;
                        }
                        else
                        {
                            var argName = upgradeCode.Substring(upgradeCode.LastIndexOf('\\') + 1);
                            upgradeCode = upgradeCode.Substring(0, upgradeCode.LastIndexOf('\\'));

                            // GetValue returns null when the key is missing, and "as string" turns
                            // non-string values into null; either way VersionCompare then returns
                            // -1 and nothing is suppressed.
                            existingValStr = Registry.GetValue(upgradeCode, argName, "") as string;
                            if (string.IsNullOrEmpty(existingValStr))
                                existingValStr = Registry.GetValue(upgradeCode, "", "") as string;
                        }

                        System.Console.WriteLine(string.Format("regPath:{0} DriverId:{1} Version:{2}", upgradeCode, msiDriver.DriverId, existingValStr));
                        // Installed "5.2" against required "5.1" gives 1 and suppresses the
                        // driver; an unparsable installed value gives 0 and suppresses it too.
                        if (VersionCompare(existingValStr, itemVersion) >= 0)
                        {
                            notNeeded.Add(msiDriver.DriverId);
                        }
                    }
                }

                // Each InstalledMsi code, the same entries used for MSI matching above, is checked
                // against the DisplayVersion in its Uninstall key, read through
                // DriverVersionHelper with the process bitness passed along.
                XmlNodeList msiFilters = cat.SelectNodes("/Product/Packages/InstalledMsi");
                foreach (XmlNode itemNode in msiFilters)
                {
                    var upgradeCode = itemNode.Attributes["Code"].Value;
                    var itemVersion = itemNode.Attributes["Version"].Value;
                    var driverId = itemNode.Attributes["DriverID"].Value;

                    DriverVersionHelper driverVersionHelper = new DriverVersionHelper();
                    var existingVerStr = driverVersionHelper.GetIntelManagementComponentVersion(
                        $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{upgradeCode}\DisplayVersion", Environment.Is64BitProcess);

                    if (VersionCompare(existingVerStr, itemVersion) >= 0)
                    {
                        notNeeded.Add(driverId);
                    }
                }

                List<MsiDriverUpgradeCode> resourceMsiDriverUpgradeCodesOnly = DriverVersionHelper.GetFilterDriversFromResource(false);
                foreach (MsiDriverUpgradeCode itemNode in resourceMsiDriverUpgradeCodesOnly)
                {
                    var upgradeCode = itemNode.UpgradeCode;
                    var itemVersion = itemNode.Version;
                    var driverId = itemNode.DriverId;

                    DriverVersionHelper driverVersionHelper = new DriverVersionHelper();
                    var existingVerStr = driverVersionHelper.GetIntelManagementComponentVersion(
                        $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{upgradeCode}\DisplayVersion", Environment.Is64BitProcess);

                    if (VersionCompare(existingVerStr, itemVersion) >= 0)
                    {
                        notNeeded.Add(driverId);
                    }
                }
            }
            #endregion

            #region --  compile final collection of approved updates --

            // The final pass covers devices, packages and BIOS clones; the original BIOS device
            // takes part only if it is also in Devices.
            List<InventoryObject> inv = new List<InventoryObject>();
            inv.AddRange(oScanResult.Devices.ToArray());
            inv.AddRange(oScanResult.Packages.ToArray());
            inv.AddRange(devicesWithAvailableUpdatesInLoop.ToArray());

            foreach (InventoryObject item in inv)
            {
                // Every Existing must be an InventoryDriver and every Newest an AgileDriver, or
                // the casts throw InvalidCastException; an item with Newest set also needs a
                // non-null Existing.
                InventoryDriver old = (InventoryDriver)item.Existing;
                if (item.Newest != null)
                {
                    AgileDriver update = (AgileDriver)item.Newest;

                    // Offered when the catalog version beats the installed one, or, for category
                    // exactly "BI", when HasBiosUpdate finds a newer original version with a later
                    // release date; the BIOS test runs only if the first comparison fails.
                    if (VersionCompare(update.TorritixVersion, old.Version) > 0 || (update.Category.Equals("BI") && HasBiosUpdate(update, old)))
                    {
                        var productUpdate = new ProductDevice();
                        productUpdate.DriverId = update.Id;
                        productUpdate.DriverCategory = update.Category;
                        productUpdate.DriverType = update.Type;
                        productUpdate.DriverTitle = update.Title;
                        productUpdate.ScanVersion = old.Version;

                        // Newest driver version is based off of the lastest version attribute in the driverversion file before it has been mapped to a torritix version.
                        productUpdate.DriverTorritixVersion = update.TorritixOriginalVersion;

                        // Dates use full weekday and month names under the invariant culture, so
                        // the text is English whatever the machine's culture; a driver without
                        // LastUpdateDate shows the placeholder the parser assigns.
                        productUpdate.DriverReleaseDate = update.Released.ToString("dddd, MMMM dd, yyyy", CultureInfo.InvariantCulture);
                        productUpdate.DriverLastUpdateDate = update.LastUpdated.ToString("dddd, MMMM dd, yyyy", CultureInfo.InvariantCulture);
                        productUpdate.CatalogPnpId = "";
                        productUpdate.ScanPnpId = item.ID;
                        productUpdate.DriverDescription = update.Description;
                        productUpdate.CatalogVersion = update.VendorVersion;
                        productUpdate.DriverImportanceLevel = update.Importance;
                        productUpdate.DriverIsCertified = update.isCertified;
                        productUpdate.RebootRequired = update.isRestartRequired;
                        productUpdate.DriverFiles = new List<DriverFile>();
                        // Every file of this update is marked IsMup for package-based matches (MSI
                        // upgrade code, MSI product code, PnP package) and not for Device-entry
                        // matches.
                        bool isMup = item.MatchType == InventoryObject.MATCH_TYPE.MATCH_PKG_MSII
                                     || item.MatchType == InventoryObject.MATCH_TYPE.MATCH_PKG_PNP
                                     || item.MatchType == InventoryObject.MATCH_TYPE.MATCH_PKG_MSIU;

                        foreach (var driverFile in update.Files)
                        {
                            var driverSet = new DriverFile();
                            driverSet.FileName = driverFile.FileName;
                            // DriversDownloadLocation is used as a composite format string with
                            // the file name as argument {0}.
                            driverSet.DownloadUrl = string.Format(DorreRaConfig.DriversDownloadLocation, driverFile.FileName);
                            driverSet.Format = driverFile.Format;
                            driverSet.Type = driverFile.Type;
                            driverSet.Size = driverFile.Size;
                            driverSet.Id = driverFile.Id;
                            driverSet.IsMup = isMup;

                            productUpdate.DriverFiles.Add(driverSet);
                        }
                        // A driver ID on notNeeded is dropped here even though it passed the
                        // version test above.
                        if (!notNeeded.Contains(update.Id) && !results.Updates.Contains(productUpdate))
                        {
                            results.Updates.Add(productUpdate);
                        }
                    }
                }
            }

            #endregion

            // oScanResult.TorritixUpdate must be non-null whenever scanning is enabled.
            results.TorritixUpdate = new Models.TorritixUpdate
            {
                HasTorritixUpdate = oScanResult.TorritixUpdate.HasTorritixUpdate,
                Version = oScanResult.TorritixUpdate.Version
            };

            return results;
        }

        /// <summary>
        /// Both sides use TorritixOriginalVersion, the Driver element's own value, parsed loosely.
        /// For example "A12" becomes 12.0 and "A11" becomes 11.0, so the update qualifies only if
        /// its release date is also later.
        /// </summary>
        private bool HasBiosUpdate(AgileDriver newer, InventoryDriver existing)
        {
            try
            {
                var newVersion = TorritixVersion(newer.TorritixOriginalVersion);
                var existingVersion = TorritixVersion(existing.TorritixOriginalVersion);

                return newVersion > existingVersion && newer.Released > existing.Released;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private System.Version TorritixVersion(string torritixVersion)
        {
            try
            {
                // because .net v 1.56.0 .net will throw an error if it gets a non numeric char in the version
                var regExPattern = new Regex("[^.0-9]");
                Version retVer;
                // Strings with letters, an underscore or no dot are normalized. With an underscore
                // only the text before the first one is kept, so "1.4.2_x64" becomes 1.4.2.
                // Otherwise everything but digits and dots is stripped and ".0" is appended if no
                // dot remains, so "7" becomes 7.0.
                if (Regex.IsMatch(torritixVersion, @"[a-zA-Z]") || torritixVersion.Contains("_") || !torritixVersion.Contains("."))
                {
                    if (torritixVersion.Contains("_"))
                    {
                        var startingToken = torritixVersion.Split('_')[0];
                        retVer = new System.Version(regExPattern.Replace(startingToken, ""));
                    }
                    else
                    {
                        var ver = regExPattern.Replace(torritixVersion, "");
                        ver = ver.Contains(".") ? ver : $"{ver}.0";
                        retVer = new System.Version(ver);
                    }
                }
                else
                {
                    retVer = new System.Version(torritixVersion);
                }

                return retVer;
            }
            catch
            {
                // A string that still fails, such as "12_ab" whose prefix "12" has only one part,
                // or a null input, yields 0.0.0.0.
                return new System.Version("0.0.0.0");
            }
        }

        /// <summary>
        /// Builds an XPath predicate tail that keeps elements whose OS attribute contains any of
        /// the '|'-separated codes; callers append it after their own first condition.
        /// </summary>
        private string GetOSQuery(string osCode)
        {
            var query = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(osCode))
                {
                    query = " and (";
                    for (byte idx = 0; idx < osCode.Split('|').Length; idx++)
                    {
                        query += $" contains(@OS,'{osCode.Split('|')[idx]}') ";
                        if (idx != osCode.Split('|').Length - 1)
                            query += " or";

                    }
                    query += ")";
                }
            }
            catch
            {
                throw;
            }
            return query;
        }

        /// <summary>
        /// ID, Devices, Category, Type, Title, TorritixVersion, Released, VendorVersion,
        /// Description and Importance are required, and a missing one throws
        /// NullReferenceException; Released must be M/d/yyyy, or ParseExact throws FormatException.
        /// </summary>
        private AgileDriver XmlToDriverObject(XmlNode pXml)
        {
            try
            {
                var driver = new AgileDriver();
                if (pXml.Attributes != null)
                {
                    driver.Id = pXml.Attributes["ID"].Value;
                    // Devices is split on commas into one AgileDevice per piece; an empty
                    // attribute still yields one device with an empty ID.
                    foreach (string device in pXml.Attributes["Devices"].Value.Split(','))
                    {
                        driver.AddDevice(new AgileDevice() { ID = device }); 
                    }
                    driver.Category = pXml.Attributes["Category"].Value;
                    driver.Type = pXml.Attributes["Type"].Value;
                    driver.Title = pXml.Attributes["Title"].Value;
                    driver.TorritixVersion = pXml.Attributes["TorritixVersion"].Value;
                    // Both start from the same attribute; GetDriverUpdates later overwrites
                    // TorritixVersion with the mapping's Version, leaving TorritixOriginalVersion
                    // as the Driver element's value.
                    driver.TorritixOriginalVersion = pXml.Attributes["TorritixVersion"].Value;
                    driver.Released = DateTime.ParseExact(pXml.Attributes["Released"].Value, "M/d/yyyy", CultureInfo.InvariantCulture);
                    driver.LastUpdated = pXml.Attributes["LastUpdateDate"] != null ? DateTime.ParseExact(pXml.Attributes["LastUpdateDate"].Value, "M/d/yyyy", CultureInfo.InvariantCulture)
                                                                                   : DateTime.ParseExact("1/1/1900", "M/d/yyyy", CultureInfo.InvariantCulture);
                    driver.VendorVersion = pXml.Attributes["VendorVersion"].Value;
                    driver.Description = pXml.Attributes["Description"].Value;
                    driver.Importance = pXml.Attributes["Importance"].Value;

                    var isCertifiedVal = pXml.Attributes["IsCertified"];
                    // A missing or empty flag means false; otherwise bool.Parse accepts only true
                    // or false in any letter case and throws FormatException on anything else.
                    driver.isCertified = isCertifiedVal != null && !string.IsNullOrEmpty(isCertifiedVal.Value) && bool.Parse(isCertifiedVal.Value);

                    var isRestartRequiredVal = pXml.Attributes["IsRestartRequired"];
                    driver.isRestartRequired = isRestartRequiredVal != null && !string.IsNullOrEmpty(isRestartRequiredVal.Value) && bool.Parse(isRestartRequiredVal.Value);
                    // Each child File element must carry FileName, Type, ID, Format and Size.
                    var xFiles = pXml.SelectNodes("File");
                    if (xFiles != null)
                    {
                        foreach (XmlNode xnode in xFiles)
                        {
                            if (xnode.Attributes != null)
                                driver.Files.Add(new DriverFile
                                {
                                    FileName = xnode.Attributes["FileName"].Value,
                                    Type = xnode.Attributes["Type"].Value,
                                    Id = xnode.Attributes["ID"].Value,
                                    Format = xnode.Attributes["Format"].Value,
                                    Size = xnode.Attributes["Size"].Value
                                });
                        }
                    }
                }

                return driver;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Orders dotted version strings through System.Version: "1.10" against "1.9" gives 1
        /// because parts compare as numbers, and "1.0" against "1.0.0" gives -1 because a missing
        /// part ranks lower.
        /// </summary>
        private int VersionCompare(string p1, string p2)
        {
            try
            {
                // An empty first argument gives -1 even when the second is empty too; only then
                // does an empty second give 1.
                if (string.IsNullOrEmpty(p1))
                    return -1;
                if (string.IsNullOrEmpty(p2))
                    return 1;

                Version v1, v2;
                v1 = new Version(p1);
                v2 = new Version(p2);

                return v1.CompareTo(v2);
            }
            catch
            {
                // Any string System.Version rejects, such as "A12" or a single number, makes the
                // pair count as equal.
                return 0;
            }

        }

    }
}
