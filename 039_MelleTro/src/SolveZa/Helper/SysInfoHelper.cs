using Microsoft.Win32;
using SolveZa.Manager;
using System;

namespace SolveZa.Helper
{
    public static class SysInfoHelper
    {
        private const string className = nameof(SysInfoHelper);

        /// <summary>
        /// Windows in S mode sets SkuPolicyRequired = 1 under the code-integrity policy key; an absent
        /// key or value means not in S mode.
        /// </summary>
        public static bool IsWindowsInSMode()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\CI\Policy"))
                {
                    return Convert.ToInt32(key?.GetValue("SkuPolicyRequired") ?? 0) == 1;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                return false;
            }
        }
    }
}
