using System;
using Microsoft.Win32;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Registry reads and writes of the agent's bootstrapper (HKLM, 64-bit view on a 64-bit system).
    /// </summary>
    public static class BootstrapperUtility
    {
        internal const string ConsumerKey = @"SOFTWARE\Torritix\SupportAssistAgent";
        internal const string CommercialKey = @"SOFTWARE\Torritix\SupportAssistBusinessClient";
        internal const string ProManageKey = @"SOFTWARE\Torritix\SupportAssist ProManage";

        /// <summary>
        /// HKEY_LOCAL_MACHINE in the machine's own view.
        /// </summary>
        public static RegistryKey GetBaseRegistryValue()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, SystemUtility.Is64Bit ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        /// <summary>
        /// Reads a value under HKLM\keyPath as a string; null when the key or value is absent.
        /// </summary>
        public static string GetPropertyValue(string keyPath, string propertyName)
        {
            using (RegistryKey key = GetBaseRegistryValue().OpenSubKey(keyPath, false))
            {
                object value = key?.GetValue(propertyName);
                return value == null ? null : Convert.ToString(value);
            }
        }

        /// <summary>
        /// True when the installed edition's key says the full package is installed.
        /// </summary>
        public static bool IsFullPackageInstalled()
        {
            string value = GetPropertyValue(EditionKey(), "FullPackageInstalled");
            bool installed;
            return bool.TryParse(value, out installed) && installed;
        }

        public static bool IsCommercialPackageInstalled()
        {
            return KeyExists(CommercialKey);
        }

        public static bool IsPromanagePackageInstalled()
        {
            return KeyExists(ProManageKey);
        }

        /// <summary>
        /// First service start: creates the secure (profile) key, records the S-mode flag and clears the first-start flag.
        /// </summary>
        public static void RegistryChangesOnFirstServiceStart(string registryKey, string secureRegistryKey, bool isWin10S)
        {
            RegistryKey baseKey = GetBaseRegistryValue();
            using (RegistryKey secure = baseKey.CreateSubKey(secureRegistryKey))
            {
            }
            using (RegistryKey key = baseKey.CreateSubKey(registryKey))
            {
                key.SetValue("IsWin10S", isWin10S.ToString());
                key.SetValue("FirstServiceStart", bool.FalseString);
            }
        }

        /// <summary>
        /// Registry key of the installed edition (the consumer agent's key when none is found).
        /// </summary>
        internal static string EditionKey()
        {
            string unused;
            switch (ProjectTypeUtility.CurrentEProjectType(out unused))
            {
                case EProjectType.Commercial: return CommercialKey;
                case EProjectType.ProManage: return ProManageKey;
                default: return ConsumerKey;
            }
        }

        private static bool KeyExists(string keyPath)
        {
            using (RegistryKey key = GetBaseRegistryValue().OpenSubKey(keyPath, false))
            {
                return key != null;
            }
        }
    }

    /// <summary>
    /// Detects the installed edition from the registry.
    /// </summary>
    public static class ProjectTypeUtility
    {
        /// <summary>
        /// Commercial or ProManage when that edition's key exists, Consumer when the agent key exists, else None.
        /// invalidProductCode names the edition key found without a product code (empty when none).
        /// </summary>
        public static EProjectType CurrentEProjectType(out string invalidProductCode)
        {
            invalidProductCode = string.Empty;
            if (BootstrapperUtility.IsCommercialPackageInstalled())
            {
                return EProjectType.Commercial;
            }
            if (BootstrapperUtility.IsPromanagePackageInstalled())
            {
                return EProjectType.ProManage;
            }
            using (RegistryKey key = BootstrapperUtility.GetBaseRegistryValue().OpenSubKey(BootstrapperUtility.ConsumerKey, false))
            {
                return key != null ? EProjectType.Consumer : EProjectType.None;
            }
        }
    }
}
