using NLog;
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace Installer.PostAction
{
    internal static class UpdateServicePipeTimeout
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// In DCO resources we've seen that our SpeedScan service could take up to 30 seconds (includes both notebooks and desktops)
        /// to respond to a service control manager status request (probably because of heavy/CPU bound reading of large
        /// measurement files (50MB-200MB) in our connector).
        ///
        /// If the response exceeds 30 seconds, Windows SCM will give up waiting for a response.
        ///
        /// This action changes the PIPE time out globally for Windows (to deal with potentially other services with similar issues) to 60 seconds
        /// </summary>
        [PostInstallActionAttribute(order: 2)]
        public static bool ActionUpdateServicePipeTimeout(string installDirectory)
        {
            try
            {
                Log.Info("ActionUpdateServicePipeTimeout");
                // The value may be missing, a DWORD or some other type; ToString and TryParse
                // handle any of them.
                object retVal = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control", "ServicesPipeTimeout", null);

                bool setRegistryValue = true;
                if (retVal != null)
                {
                    int currentValue;
                    // A value that can't be parsed as an integer is treated as missing and gets
                    // overwritten.
                    if (Int32.TryParse(retVal.ToString(), out currentValue))
                    {
                        const int minAcceptedTimeout = 60000;

                        // Larger values are kept, so this action only ever raises the timeout and
                        // never lowers one set higher elsewhere.
                        if (currentValue >= minAcceptedTimeout)
                        {
                            Log.Info(string.Format("The current ServicesPipeTimeout value is already set at or above {0}ms.  Current value is {1}, not changing.", minAcceptedTimeout, currentValue));
                            setRegistryValue = false;
                        }
                    }
                }
                if (setRegistryValue)
                {
                    Log.Info("Setting the value of ServicesPipeTimeout to 60000.");
                    // An int is written as REG_DWORD in milliseconds. The SCM reads this value
                    // only at boot, so it takes effect after a restart.
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control", "ServicesPipeTimeout", 60000);
                }
            }
            catch (System.Exception ex)
            {
                Log.Warn(ex, "Error when updating the ServicePipeTimeout value - this is not a fatal error");
                // Failure here is logged only; every path returns true, so this action never fails
                // the install.
                return true;
            }
            return true;
        }
    }

}
