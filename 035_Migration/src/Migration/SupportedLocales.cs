/*
 * Holds locale location and code pairs, as built by the configuration section handler, and
 * resolves the machine's system locale to a culture name. GetSystemLocaleId reads the registry's
 * default language and falls back to PowerShell when that value is absent.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class LocaleEntry
    {
        public string location { get; set; }

        public string Code { get; set; }

        public LocaleEntry()
        {
        }
    }

    public static class LocaleHelper
    {
        #region Private
        #region Variables
        private static readonly ILogger log = LogManager.Instance.GetLogger(string.Empty);
        private static readonly Type classType = MethodBase.GetCurrentMethod().DeclaringType;
        #endregion
        #endregion

        public static string GetSystemLocaleId(PowershellAction powershellAction)
        {
            var retVal = string.Empty;
            var locale = 0;

            try
            {
                var defaultLanguage = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Nls\Language\")?.GetValue("Default");
                if (defaultLanguage == null)
                {
                    var WinSystemLocale = powershellAction?.SafeInvokeReturningObjectCollection("Get-WinSystemLocale");
                    // The fallback returns the first result's string form, or an empty string when
                    // PowerShell yields nothing or powershellAction is null.
                    return WinSystemLocale?.FirstOrDefault()?.BaseObject?.ToString() ?? string.Empty;
                }
                else if (int.TryParse(defaultLanguage.ToString(), System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out locale))
                {
                    retVal = CultureInfo.GetCultureInfo(locale).ToString();
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, for example when GetCultureInfo rejects the parsed id, so
                // callers still see the failure.
                log.ErrorFormat(classType, "Invalid locale id:{0}", ex.Message);
                throw;
            }

            return retVal;
        }
    }
}
