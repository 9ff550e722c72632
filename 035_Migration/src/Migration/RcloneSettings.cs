using System;
using System.Globalization;
using System.IO;

namespace Migration
{
    /// <summary>
    /// Settings of the file transfer tool (an rclone build, TorritixFileTransferUtil.exe) and of its
    /// work folders, from the program's settings. FileTransferUtilPath names the tool the program starts.
    /// </summary>
    public static class RcloneSettings
    {
        private static string Get(string key, string fallback)
        {
            return ConfigReader.GetValue(SettingScope.Application, key, false) ?? fallback;
        }

        public static string ExecutablePath { get { return Get("FileTransferUtilPath", Path.Combine(PathProvider.GetPackageDirectory(), "TorritixFileTransferUtil.exe")); } }

        /// <summary>Name of the tool's processes (its file name without extension).</summary>
        public static string ProcessName { get { return Path.GetFileNameWithoutExtension(ExecutablePath); } }

        public static string WorkFolder { get { return Get("FileTransferWorkFolder", Path.Combine(Path.GetTempPath(), "FileTransferUtil")); } }

        // New PC (client): its config, its certificate (certificate.cer/privatekey.key) and the old PC's.
        public static string ClientFolder { get { return Path.Combine(WorkFolder, "Client"); } }
        public static string ConfigPath { get { return Path.Combine(ClientFolder, "rclone.conf"); } }
        public static string ClientCertificateFolder { get { return Path.Combine(ClientFolder, "Certificates"); } }
        public static string ClientCertPath { get { return Path.Combine(ClientCertificateFolder, "certificate.cer"); } }
        public static string ClientKeyPath { get { return Path.Combine(ClientCertificateFolder, "privatekey.key"); } }
        public static string CaCertPath { get { return Path.Combine(ClientCertificateFolder, "oldpc.cer"); } }
        public static string ExcludeFilterFilePath { get { return Path.Combine(ClientFolder, "ExcludeFilter.txt"); } }
        public static string FilterPrioritisedFilePath { get { return Path.Combine(ClientFolder, "FilterPrioritised.txt"); } }

        // Old PC (server): its config, logs, filter file, its certificate and the new PC's.
        public static string ServerFolder { get { return Path.Combine(WorkFolder, "Server"); } }
        public static string ServerConfigPath { get { return Path.Combine(ServerFolder, "rclone.conf"); } }
        public static string ServerFilterFilePath { get { return Path.Combine(ServerFolder, "filter.txt"); } }
        public static string ServerCertificateFolder { get { return Path.Combine(ServerFolder, "Certificates"); } }
        public static string ServerCertificatePath { get { return Path.Combine(ServerCertificateFolder, "certificate.cer"); } }
        public static string ServerKeyPath { get { return Path.Combine(ServerCertificateFolder, "privatekey.key"); } }
        public static string ClientCaPath { get { return Path.Combine(ServerCertificateFolder, "newpc.cer"); } }

        public static string BandwidthLimit { get { return Get("FileTransferBandwidthLimit", "0"); } }
        public static string TransferCount { get { return Get("FileTransferTransfers", "4"); } }
        public static string MultiThreadStreams { get { return Get("FileTransferMultiThreadStreams", "4"); } }
        public static string MultiThreadCutoff { get { return Get("FileTransferMultiThreadCutoff", "250M"); } }
        public static string StatsInterval { get { return Get("FileTransferStatsInterval", "1s"); } }
        public static string Retries { get { return Get("FileTransferRetries", "3"); } }
        public static string Timeout { get { return Get("FileTransferTimeout", "5m"); } }
        public static string ConnectTimeout { get { return Get("FileTransferConnectTimeout", "1m"); } }
        public static string MaxBacklog { get { return Get("FileTransferMaxBacklog", "10000"); } }
        public static string LowLevelRetries { get { return Get("FileTransferLowLevelRetries", "10"); } }
        public static string DirCacheTime { get { return Get("FileTransferDirCacheTime", "5m"); } }

        /// <summary>Options for every command and the server / for every command / for the copies and listings.</summary>
        public static string ExtraArgsOne { get { return Get("FileTransferExtraArgsOne", "-v"); } }
        public static string ExtraArgsTwo { get { return Get("FileTransferExtraArgsTwo", ""); } }
        public static string ExtraArgsThree { get { return Get("FileTransferExtraArgsThree", "--use-json-log"); } }

        public static string BackupDirOverride { get { return Get("FileTransferBackupDirOverride", "NA"); } }
        public static int CopyRetryCount { get { return GetInt("FileTransferCopyRetryCount", 0); } }
        public static int MaxCopyRetries { get { return GetInt("FileTransferMaxCopyRetries", 2); } }
        public static int ListTaskCount { get { return GetInt("FileTransferListTaskCount", 2); } }
        /// <summary>A copy is stopped and started again when the file channel loses its connection.</summary>
        public static bool IsProgressTrackingEnabled { get { return Get("FileTransferRestartOnConnectionLoss", "false") == "true"; } }
        public static bool IsSkippedListProcessingEnabled { get { return Get("FileTransferSkippedListProcessing", "false") == "true"; } }
        public static long MemoryLimitInBytes { get { return GetInt("FileTransferUtilMemoryLimitInMB", 1024) * 1048576L; } }
        public static int ServerLogReadAttempts { get { return GetInt("FileTransferServerLogReadAttempts", 10); } }
        public static int LogFlushIntervalMilliseconds { get { return GetInt("FileTransferLogFlushIntervalMilliseconds", 2000); } }

        /// <summary>Port range of the old PC's server; 0 and 0 = any free port.</summary>
        public static int MinimumPort { get { return GetInt("FileChannelMinimumPort", 0); } }
        public static int MaximumPort { get { return GetInt("FileChannelMaximumPort", 0); } }

        private static int GetInt(string key, int fallback)
        {
            int value;
            return int.TryParse(Get(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }
    }
}
