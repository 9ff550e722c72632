using System;
using Microsoft.Win32;
using Torritix.Obviria.ServiceShell.Core;

namespace Torritix.Obviria.Storage
{
    /// <summary>
    /// The principal registry service: reads and writes this machine's registry with the rights of
    /// the service process. A path without a hive name goes to HKEY_LOCAL_MACHINE.
    /// </summary>
    public sealed class PrincipalRegistry : IRegistry
    {
        public object GetValue(string compositePath, object defaultValue)
        {
            Split(compositePath, out var hive, out var keyPath, out var valueName);
            using (var key = hive.OpenSubKey(keyPath, false))
                return key == null ? defaultValue : key.GetValue(valueName, defaultValue);
        }

        public void SetValue(string compositePath, object value, LocalRegistryValueKind valueKind)
        {
            Split(compositePath, out var hive, out var keyPath, out var valueName);
            using (var key = hive.CreateSubKey(keyPath))
                key.SetValue(valueName, value, (RegistryValueKind) valueKind);
        }

        public void DeleteValue(string compositePath)
        {
            Split(compositePath, out var hive, out var keyPath, out var valueName);
            using (var key = hive.OpenSubKey(keyPath, true))
                key?.DeleteValue(valueName, false);
        }

        private static void Split(string compositePath, out RegistryKey hive, out string keyPath, out string valueName)
        {
            string path = (compositePath ?? string.Empty).Trim('\\');
            int slash = path.IndexOf('\\');
            string first = slash < 0 ? path : path.Substring(0, slash);
            switch (first.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    hive = Registry.CurrentUser;
                    path = path.Substring(slash + 1);
                    break;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    hive = Registry.LocalMachine;
                    path = path.Substring(slash + 1);
                    break;
                default:
                    hive = Registry.LocalMachine;
                    break;
            }
            int last = path.LastIndexOf('\\');
            if (last < 0)
                throw new ArgumentException($"'{compositePath}' names no registry key", nameof(compositePath));
            keyPath = path.Substring(0, last);
            valueName = path.Substring(last + 1);
        }
    }

    /// <summary>
    /// Hands out the principal registry service; the service shell registers it as "Storage.Principal".
    /// </summary>
    public sealed class PrincipalRegistryFactory : IServiceFactory
    {
        public IDisposable Create<T>(out T service) where T : class
        {
            service = new PrincipalRegistry() as T
                ?? throw new NotSupportedException($"The principal registry serves no {typeof(T).Name}");
            return new Handle();
        }

        private sealed class Handle : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
