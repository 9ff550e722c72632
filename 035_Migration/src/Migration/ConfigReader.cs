namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;

    /// <summary>Where a setting is looked up; all scopes read the program's appSettings.</summary>
    public enum SettingScope
    {
        Application,
        AppSettings,
        Configuration,
        Default,
        Defaults,
        PCMigration,
        Project,
    }

    /// <summary>
    /// The program's settings: appSettings of the exe's config, falling back to the values below
    /// (the constants of the migration engine, which are not in the tree).
    /// </summary>
    public static class ConfigReader
    {
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "DiscoveryPort", "5310" },
            { "ProtocolVersion", "1" },
            { "DiscoveryBroadcastAddress", "255.255.255.255" },
            // Comma-separated local IPv4 addresses to listen on; empty = every non-loopback interface.
            { "DiscoveryLocalAddresses", "" },
            // Comma-separated addresses the TCP sweep probes; empty = x.x.x.1-254 of each local address.
            { "DiscoverySweepAddresses", "" },
            { "DisableManualDiscovery", "false" },
            { "EnableUdpBroadcast", "true" },
            { "WelcomeTimeoutInMilliseconds", "10000" },
            { "DiscoverySweepTimeoutInMilliseconds", "10000" },
            { "DiscoverySweepIntervalInMilliseconds", "5000" },
            { "DiscoveryConnectTimeoutInMilliseconds", "1000" },
            { "MaximumPacketSizeInBytes", "10485760" },
            { "RetryDelayBaseInSeconds", "2" },
            { "MaximumNumberOfRetryAttempts", "10" },
            { "MaxNumberOfFailuesForRetry", "20" },
            { "VerificationCodeRegenerationTimeoutInMilliseconds", "300000" },
            { "MaximumBackoffDurationInSeconds", "60" },
            { "PairingTimeoutInMilliseconds", "60000" },
            { "DuplicateCheckPerPairTimeoutInSeconds", "30" },
            { "DuplicateCheckPerPairMaxTimeoutInSeconds", "300" },
            { "DuplicateCheckMinDepth", "3" },
            { "MaxNumberOfDriveConcurrentTasks", "4" },
            { "FileSearchLineProcessBatchSize", "1000" },
            { "FileSearchTimeoutInMilliSeconds", "30000" },
            // Drive list and mapping: network drives (registry), removable drives, space kept free on
            // each new PC drive (percent of its free space, capped), folder name for a drive mapped
            // into another drive ({0} = the old PC's drive letter).
            { "FetchNetworkDrives", "true" },
            { "FetchRemovableDrives", "true" },
            { "MigrateRemovableDrives", "false" },
            { "PercentDriveSpaceBuffer", "10" },
            { "MaxDriveSpaceBufferInBytes", "21474836480" },
            { "MigrationCombinedDriveString", "Old PC Drive {0}" },
            { "ControlChannelPort", "5311" },
            { "DiscoveryBroadcastIntervalInMilliseconds", "2000" },
            { "FileChannelPort", "5312" },
            // File transfer: the old PC's remote name and user of the transfer tool's server,
            // status-line workers, stats interval in ms (ByteConvertFactor), error lines per file before
            // it counts as failed, seconds without progress before the file channel counts as lost.
            { "OldPCRemote", "OldPCRemote" },
            { "UserName", "cdm" },
            { "LogProcessingTaskCount", "2" },
            { "ByteConvertFactor", "1000" },
            { "MaxRetryAttempt", "3" },
            { "FileChannelConnectivityLostInSeconds", "60" },
            { "FileTransferUtilProcessExitWaitTimeoutInSeconds", "20" },
            { "EnableFileTransferUtilMemoryMonitor", "false" },
            // Setting this PC's clock to the other PC's (kernel32 SetSystemTime) is Windows-only.
            { "AutoDateChangeEnabled", "false" },
            // Pre-checks: firewall rules added after a passed pre-check, battery level (percent) needed on battery
            // power, McAfee firewall whitelisting and its tool's time-out.
            { "AutomaticallyAddFirewallRule", "true" },
            { "CriticalBatteryPercentage", "20" },
            { "McAfeeWhitelistingEnabled", "true" },
            { "WhiteListingTimeoutInMilliseconds", "300000" },
            // Exclusion list (ExclusionList.json next to the assembly) and the version it must carry.
            { "ExclusionListJsonPath", "ExclusionList.json" },
            { "ExclusionListJsonVersion", "1.0" },
            // Antivirus quarantine folders (';'-separated); those that exist are left out of sizes and copies.
            { "AntivirusQuarantineLocations", "" },
            // Stands in for the Windows folder where the OS gives none (its first two letters name the OS drive).
            { "WindowsFolder", "C:\\Windows" },
            // Longest run in seconds of the transfer speed estimate's test copy.
            { "TestFileTransferTime", "30" },
            { "CommitEverythingDatabaseToFileSystem", "false" },
            { "MaximumRetriesForDeletingEverythingDatabaseFile", "5" },
            { "SleepTimeBeforeNextTryToDeleteEverythingDatabaseFile", "200" },
        };

        public static string GetValue(SettingScope scope, string key, bool required)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (value == null)
            {
                Defaults.TryGetValue(key, out value);
            }

            return value;
        }

        public static string GetConfigurationValue(SettingScope scope, string key, bool required) { return GetValue(scope, key, required); }

        public static string GetSetting(SettingScope scope, string key, bool required) { return GetValue(scope, key, required); }

        public static string GetConfiguration(SettingScope scope, string key, bool required) { return GetValue(scope, key, required); }

        public static string GetAppSettingValue(SettingScope scope, string key, bool required) { return GetValue(scope, key, required); }

        public static string ReadSetting(SettingScope scope, string key, bool required) { return GetValue(scope, key, required); }

        public static bool getProperty(SettingScope scope, string key, bool required)
        {
            bool result;
            return bool.TryParse(GetValue(scope, key, required), out result) && result;
        }

        internal static int GetInt(string key)
        {
            return Convert.ToInt32(GetValue(SettingScope.Application, key, true), CultureInfo.InvariantCulture);
        }

        internal static bool GetBool(string key)
        {
            return getProperty(SettingScope.Application, key, true);
        }

        internal static List<string> GetList(string key)
        {
            var list = new List<string>();
            foreach (string item in (GetValue(SettingScope.Application, key, true) ?? string.Empty).Split(','))
            {
                if (item.Trim().Length > 0)
                {
                    list.Add(item.Trim());
                }
            }

            return list;
        }
    }

    /// <summary>Second name of <see cref="ConfigReader"/> used by some pieces.</summary>
    public static class SettingsReader
    {
        public static string GetSetting(SettingScope scope, string key, bool required) { return ConfigReader.GetValue(scope, key, required); }

        public static string GetValue(SettingScope scope, string key, bool required) { return ConfigReader.GetValue(scope, key, required); }
    }
}
