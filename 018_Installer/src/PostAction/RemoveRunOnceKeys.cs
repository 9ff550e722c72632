/*
 * Deletes a fixed list of named values from the machine-wide RunOnce key so Windows no longer runs
 * those entries. Each deletion is tried on its own, so one failure does not stop the rest, and the
 * action always returns true.
 */
using System;
using NLog;
using Microsoft.Win32;

namespace Installer.PostAction
{
    static class RemoveRunOnceKeys
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        [PostInstallAction(10)]
        public static bool ActionRemoveRunOnceKeys(string installDirectory)
        {
            try
            {
                Log.Info("ActionRemoveRunOnceKeys");
                // Try deleting all known versions of these RunOnce keys.  Each call will catch its own exceptions.
                String[] registryValues = { "MELDANIXRollBackDNR", "MELDANIX Healer", "MelvaToProfiler", "PCDMUSTREBOOT", "DSC3 updater", "SupportAssist Update", "MELDANIX updater", "SupportAssist REBOOT" };
                foreach (var valueName in registryValues)
                {
                    TryDeleteRunOnce(valueName);
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error when cleaning up RunOnce keys - this is not a fatal error");
            }
            return true;
        }

        /// <summary>
        /// The key is opened writable once per value, and a missing RunOnce key comes back as null
        /// and is skipped. DeleteValue with false does not throw when the value is absent, so
        /// running this again does no harm.
        /// </summary>
        static void TryDeleteRunOnce(String valueName)
        {
            try
            {
                const string runOnceKeyPath = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
                using (RegistryKey runOnceKey = Registry.LocalMachine.OpenSubKey(runOnceKeyPath, true))
                {
                    if (runOnceKey != null)
                    {
                        runOnceKey.DeleteValue(valueName, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error when trying to remove the " + valueName + " RunOnce key - this is not a fatal error");
            }
        }
    }
}
