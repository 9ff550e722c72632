namespace Migration
{
    using System;
    using Microsoft.Win32;

    internal static class NativeMethods
    {
        /// <summary>The Windows product name (e.g. "Windows 10 Pro"); the OS's version string where the registry has none.</summary>
        public static string GetOSVersion()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                return key?.GetValue("ProductName") as string ?? Environment.OSVersion.VersionString;
            }
        }
    }
}
