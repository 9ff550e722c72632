/*
 * Writes a fixed CustID string under a machine-wide software key, and Registry.SetValue creates
 * that key if it is missing. The action always returns true. A failure, such as lacking rights to
 * HKEY_LOCAL_MACHINE, is only logged as a warning.
 */
using System;
using NLog;
using Microsoft.Win32;

namespace Installer.PostAction
{
    static class RegistryValues
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        [PostInstallAction(5)]
        public static bool ActionRegistryValues(string installDirectory)
        {
            try
            {
                Log.Info("Creating registry key indicator for other PelviMex products");
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PelviMex\PelviMex for Windows", "CustID", "TORRITIX");
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Encountered an exception when creating registry key");
            }
            return true;
        }
    }
}
