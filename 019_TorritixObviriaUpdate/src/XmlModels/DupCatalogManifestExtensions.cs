/*
 * Narrows a catalog's software components to those that fit one scanned machine. Both
 * GetSystemComponents overloads run the same chain. First they drop components of the Linux
 * package type. Then they keep components whose supported model list names the inventory's system
 * ID, or that list no models at all. Last, they keep components with at least one supported OS
 * matching the inventory's architecture, vendor and version. The two matching passes run in
 * parallel and guard a shared result list with a lock, so the output order need not follow the
 * input order.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;

    /// <summary>
    /// Class containing system level information.
    /// </summary>
    public static class DupCatalogManifestExtensions
    {
        /// <summary>
        /// RemoveLinuxComponents splits this on spaces and compares each resulting code with the
        /// upper-cased PackageType of every component.
        /// </summary>
        private const string LinuxPkgcode = "LLXP";    // Linux Package Code 
        /// <summary>
        /// Passed as includeUndefined, so components that name no supported models still pass the
        /// system ID filter.
        /// </summary>
        private const bool IncludeUndefinedComponents = true;

        /// <summary>
        /// Gets the system components.
        /// </summary>
        /// <param name="manifest">The manifest.</param>
        /// <param name="inventory">The inventory.</param>
        /// <returns>List of SoftwareComponents</returns>
        public static List<SoftwareComponent> GetSystemComponents(this DupCatalogManifest manifest,
            Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects.ScanInventory inventory)
        {
            // Components whose ManifestPath contains ".." are dropped before any other filter; the
            // list overload below applies no such path check.
            var components = manifest.SoftwareComponents.Where(component => !component.ManifestPath.Contains("..")).ToList();
            var criticalComponents = RemoveLinuxComponents(components);

            var systemId = inventory.GetSystemID();

            var componentsSupportedSystemsIncluded = GetInventorySystemIdComponents(criticalComponents, IncludeUndefinedComponents, systemId);

            var invOs = inventory.GetOperatingSystemInfo();
            var osComponents = GetInventoryOsComponents(componentsSupportedSystemsIncluded, invOs);

            return osComponents;
        }

        /// <summary>
        /// Gets the system components.
        /// </summary>
        /// <param name="components">The components.</param>
        /// <param name="inventory">The inventory.</param>
        /// <returns>List of SoftwareComponents</returns>
        public static List<SoftwareComponent> GetSystemComponents(List<SoftwareComponent> components, ScanInventory inventory)
        {
            // The parameter is reassigned at each stage; every stage builds a new list, so the
            // caller's list is left as it was.
            components = RemoveLinuxComponents(components);

            // includeUndefined, determine system type components
            var systemId = inventory.GetSystemID();

            components = GetInventorySystemIdComponents(components, IncludeUndefinedComponents, systemId);

            var invOs = inventory.GetOperatingSystemInfo();
            components = GetInventoryOsComponents(components, invOs);

            // return semi-final collection
            return components;
        }

        /// <summary>
        /// Gets the specific system components.
        /// </summary>
        /// <param name="listComponents">list of components</param>
        /// <param name="includeUndefined">if set to <c>true</c> include undefined.</param>
        /// <param name="systemId">The system id.</param>
        /// <returns>List of SoftwareComponents</returns>
        public static List<SoftwareComponent> GetInventorySystemIdComponents(List<SoftwareComponent> listComponents,
           bool includeUndefined, string systemId)
        {
            var list = new List<SoftwareComponent>();
            object sync = new object();
            try
            {
                // Each component may be handled on a different worker thread, and List<T> is not
                // thread-safe, hence the lock around every Add. An exception thrown by a worker
                // reaches the catch as an AggregateException, which is traced and rethrown.
                Parallel.ForEach(listComponents, component =>
                {
                    List<ComponentModel> models = new List<ComponentModel>();
                    if (component.SupportedSystems != null)
                    {
                        foreach (var brand in component.SupportedSystems.Brands)
                        {
                            models.AddRange(brand.Models);
                        }
                    }

                    // Models from every brand are pooled first; the break after the first match
                    // keeps a component from being added twice when several of its models match.
                    if (models.Count > 0) // populated?  We need to pull out matching ones
                    {
                        foreach (var model in models)
                        {
                            if (SystemIDsAreSame(model.SystemID, systemId))
                            {
                                lock (sync)
                                {
                                    list.Add(component);
                                }
                                break;
                            }
                        }
                    }
                    else if (includeUndefined)
                    {
                        lock (sync)
                        {
                            list.Add(component);
                        }
                    }
                });
                return list;
            }
            catch (Exception e)
            {

                Trace.WriteLine(e);
                throw;
            }

        }
        /// <summary>
        /// Gets the operating system compatible components.
        /// </summary>
        /// <param name="catalog">Catalog of update packages</param>
        /// <param name="invOs">The inventory operating system.</param>
        /// <returns>List of SoftwareComponents</returns>
        public static List<SoftwareComponent> GetInventoryOsComponents(List<SoftwareComponent> catalog, InvColOperatingSystem invOs)
        {
            var compatibleComponents = new List<SoftwareComponent>();
            var sync = new object();

            Parallel.ForEach(catalog, comp =>
            {
                // A missing or empty OS list counts as compatible with any operating system.
                if (comp.SupportedOperatingSystems == null || comp.SupportedOperatingSystems.OSs.Count <= 0)
                {
                    lock (sync)
                    {
                        compatibleComponents.Add(comp);   // If Supported OS is not defined add it by default. 
                    }
                }
                else
                {
                    foreach (var compOs in comp.SupportedOperatingSystems.OSs)
                    {
                        // The first compatible OS is enough; the break prevents the same component
                        // from being added once per matching OS.
                        if (!IsOsMismatch(compOs, invOs))
                        {
                            lock (sync)
                            {
                                compatibleComponents.Add(comp);
                            }
                            break;
                        }
                    }
                }

            });
            return compatibleComponents;
        }


        /// <summary>
        /// True when the component OS does not fit: vendor or version differ ignoring case, or the
        /// architecture differs and is not "all". Example: an empty component architecture becomes
        /// "x86"; against an inventory "x64" with equal vendor and version, both isArchMatch and
        /// isProp2 are true, so it is a mismatch. A component architecture of "All" would pass
        /// instead.
        /// </summary>
        private static bool IsOsMismatch(ComponentOS componentOs, InvColOperatingSystem inventoryOs)
        {
            var arch = componentOs.CpuArchitecture;
            if (string.IsNullOrEmpty(arch)) arch = "x86";

            // Despite its name, this is true when the two architectures differ.
            var isArchMatch = !string.Equals(arch, inventoryOs.Arch, StringComparison.CurrentCultureIgnoreCase);
            // Lower-casing first means "All" and "ALL" also count as matching any architecture.
            var isProp2 = arch.ToLower() != "all";
            var isProp3 = !string.Equals(componentOs.Vendor, inventoryOs.Vendor, StringComparison.CurrentCultureIgnoreCase);
            var isProp4 = !string.Equals(componentOs.Version, inventoryOs.Version, StringComparison.CurrentCultureIgnoreCase);

            return ((isProp2 && isArchMatch) || isProp3 || isProp4);
        }

        private static List<SoftwareComponent> RemoveLinuxComponents(List<SoftwareComponent> listComponents)
        {
            var filteredDuPsList = new List<SoftwareComponent>();
            var packageTypeCodes = LinuxPkgcode.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var packageTypeCode in packageTypeCodes)
            {
                // Keeps only components whose upper-cased PackageType differs from the code, so a
                // lower-case package type in the catalog is still removed.
                filteredDuPsList = listComponents.FindAll(component => component.PackageType.ToUpper() != packageTypeCode);
            }
            return filteredDuPsList;
        }

        private static bool SystemIDsAreSame(string platformBiosId, string systemId)
        {
            bool returnValue = false;
            var rx = new Regex(GetSystemIdRegEx(systemId), RegexOptions.CultureInvariant);
            if (rx.IsMatch(platformBiosId))
                returnValue = true;

            return returnValue;
        }

        // Use this pattern to possibly remove all preceding 0's
        private static string GetSystemIdRegEx(string id)
        {
            // Leading zeros are stripped from the inventory ID and then allowed any number of
            // times in the pattern. For example, "00A1" gives ^0*A1$, which matches "A1" and
            // "000A1" but not "A10". Because no IgnoreCase option is passed to the Regex, matching
            // stays case-sensitive.
            return string.Format("^0*{0}$", id.TrimStart(new char[] { '0' }));
        }
    }
}
