using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Migration
{
    /// <summary>
    /// Quarantine folders of the antivirus products on this PC, left out of folder sizes and copies.
    /// The folders come from the setting AntivirusQuarantineLocations (';'-separated); only those
    /// that exist are returned.
    /// </summary>
    public static class AntivirusUnifier
    {
        public static HashSet<string> GetQuarantineLocations()
        {
            string setting = ConfigReader.GetValue(SettingScope.Default, "AntivirusQuarantineLocations", false) ?? string.Empty;
            return new HashSet<string>(
                setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(path => path.Trim()).Where(path => Directory.Exists(path)),
                StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
