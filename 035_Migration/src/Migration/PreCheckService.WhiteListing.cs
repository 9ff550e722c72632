using System;
using System.Collections.Generic;

namespace Migration
{
    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        /// <summary>The CDM data folder the McAfee tool is extracted to (ends with a separator).</summary>
        private static readonly string CDATAFOLDER = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\SupportAssist\\Client\\CDM\\";

        private static string WhiteListToolPath;

        /// <summary>Set by the first whitelisting run; later pre-checks do not run the tool again.</summary>
        private static bool WhiteListingAttempted;

        /// <summary>The installed applications, read once.</summary>
        private static List<string> InstalledApplications;

        private static int ProcessTimeout
        {
            get { return ConfigReader.GetInt("WhiteListingTimeoutInMilliseconds"); }
        }

        private static bool IsMcAfeeWhitelistRequired()
        {
            return ConfigReader.GetBool("McAfeeWhitelistingEnabled");
        }
    }
}
