using System.Collections.Generic;
using Microsoft.Win32;

namespace pelveRex.Common.Client.Drivers.Updates.Core
{
    /// <summary>
    /// Reads installed driver versions from the registry and gives the built-in filter list.
    /// </summary>
    public class DriverVersionHelper
    {
        /// <summary>
        /// The built-in filter drivers: registry-path filters when <paramref name="registryFilters"/>
        /// is true, uninstall-entry codes when false. The resource that lists them is not part of
        /// this code base, so the list is empty.
        /// </summary>
        public static List<MsiDriverUpgradeCode> GetFilterDriversFromResource(bool registryFilters)
        {
            return new List<MsiDriverUpgradeCode>();
        }

        /// <summary>
        /// Reads a value below HKEY_LOCAL_MACHINE; the last segment of <paramref name="valuePath"/>
        /// is the value name. The 64-bit or 32-bit registry view is chosen by
        /// <paramref name="is64Bit"/>. Returns null when the key or value is absent.
        /// </summary>
        public string GetIntelManagementComponentVersion(string valuePath, bool is64Bit)
        {
            var split = valuePath.LastIndexOf('\\');
            var keyPath = valuePath.Substring(0, split);
            var valueName = valuePath.Substring(split + 1);

            using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
            using (var key = hive.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName) as string;
            }
        }
    }
}
