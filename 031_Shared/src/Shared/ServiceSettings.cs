/*
 * Holds the process-wide settings as static state shared by every caller in the process, with no
 * locking. A static constructor runs once, before first use, and resolves the fixed folders and
 * file paths. Each folder comes from appSettings through Setting or from a default, and later
 * paths are built from earlier ones, so the order of its assignments matters. Those paths are
 * read-only afterwards. Every other value is a settable static property that starts at its type
 * default or initializer and is neither parsed nor checked here. The helpers that build executable
 * paths join a file name to BinariesDirectory, which must be assigned first.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Shared
{
    /// <summary>
    /// Tools that honour this attribute leave the whole class out of coverage figures, including
    /// the static constructor and its path logic.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ServiceSettings
    {
        private static readonly ILogger log;
        /// <summary>
        /// Holds this class's own Type, assigned as the first step of the static constructor.
        /// </summary>
        private static readonly Type declaringType;
        /// <summary>
        /// The fixed folders: each one is read from the program's appSettings under the property's
        /// name, else it lies under the CDM folder in CommonApplicationData (the databases under the
        /// local application data on the old PC and the roaming one on the new PC).
        /// </summary>
        static ServiceSettings()
        {
            // C# runs the static field initializers below, such as the true defaults and the 60000
            // and 240000 values, before this body starts, so nothing here has to set them. Static
            // readonly fields can be written only in their initializers or in this constructor.
            declaringType = typeof(ServiceSettings);
            // CommonApplicationData is the machine-wide data folder, ProgramData on a typical
            // Windows install, and is the root of the default CDM tree below.
            // ProgramFilesDirectory is only stored and exposed; it is not used to build any other
            // path.
            commonApplicationDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            programFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // cdmDirectory must be set before the lines that combine it. If it were moved below
            // them, Path.Combine would get null and throw ArgumentNullException, which a static
            // constructor turns into TypeInitializationException on every later use of the class.
            // An appSettings value for CdmDirectory moves every default derived from it:
            // CdmDirectory = D:\Cdm gives D:\Cdm\Binaries\x64, unless Binaries64Directory has its
            // own value.
            cdmDirectory = Setting("CdmDirectory", System.IO.Path.Combine(commonApplicationDataDir, "SupportAssist", "Client", "CDM"));
            // By default the exclusion list file sits directly in the CDM folder. An
            // ExclusionListPath setting replaces the whole file path, file name included.
            exclusionListPath = Setting("ExclusionListPath", System.IO.Path.Combine(cdmDirectory, "ExclusionList.json"));
            // Both binary folders are only stored here. The helpers that build executable paths do
            // not read them; they use the settable BinariesDirectory instead.
            binaries32Directory = Setting("Binaries32Directory", System.IO.Path.Combine(cdmDirectory, "Binaries", "x86"));
            binaries64Directory = Setting("Binaries64Directory", System.IO.Path.Combine(cdmDirectory, "Binaries", "x64"));
            // The two database folders default to per-user folders rather than anything under CDM,
            // so a CdmDirectory override leaves them in place. They are resolved when the class is
            // first used, so they belong to the account the process runs under at that moment.
            dbDirectoryOldPC = Setting("DbDirectoryOldPC", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            dbDirectoryNewPC = Setting("DbDirectoryNewPC", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            // Each transfer folder can be moved by its own key. With no key, it sits under
            // FileTransfer in the CDM folder, with NewPC and OldPC side by side.
            rCloneDirectoryNewPC = Setting("RCloneDirectoryNewPC", System.IO.Path.Combine(cdmDirectory, "FileTransfer", "NewPC"));
            rCloneDirectoryOldPC = Setting("RCloneDirectoryOldPC", System.IO.Path.Combine(cdmDirectory, "FileTransfer", "OldPC"));
            // The five files under each transfer folder have no appSettings keys of their own and
            // always follow their folder. With RCloneDirectoryNewPC set to D:\T, the filter file
            // is D:\T\filter.txt and the key file is D:\T\client.key. Both folders use the same
            // file names, so only the folder tells a NewPC file from an OldPC one.
            rCloneFilterFilePathNewPC = System.IO.Path.Combine(rCloneDirectoryNewPC, "filter.txt");
            rcloneConfigFilePathNewPC = System.IO.Path.Combine(rCloneDirectoryNewPC, "transfer.conf");
            rcloneClientPublicKeyPathNewPC = System.IO.Path.Combine(rCloneDirectoryNewPC, "client.cer");
            rcloneClientPrivateKeyPathNewPC = System.IO.Path.Combine(rCloneDirectoryNewPC, "client.key");
            rcloneCACertificatePathNewPC = System.IO.Path.Combine(rCloneDirectoryNewPC, "ca.cer");
            // This block repeats the five NewPC names against the OldPC folder. A file added to
            // one side has no counterpart on the other unless it is added here as well, with its
            // own field and property.
            rCloneFilterFilePathOldPC = System.IO.Path.Combine(rCloneDirectoryOldPC, "filter.txt");
            rcloneConfigFilePathOldPC = System.IO.Path.Combine(rCloneDirectoryOldPC, "transfer.conf");
            rcloneClientPublicKeyPathOldPC = System.IO.Path.Combine(rCloneDirectoryOldPC, "client.cer");
            rcloneClientPrivateKeyPathOldPC = System.IO.Path.Combine(rCloneDirectoryOldPC, "client.key");
            rcloneCACertificatePathOldPC = System.IO.Path.Combine(rCloneDirectoryOldPC, "ca.cer");
        }

        /// <summary>
        /// Returns the appSettings value for key when it has any non-blank text, else fallback. A
        /// missing key yields null from AppSettings, and null, empty and all-whitespace values all
        /// pick the fallback, so a key that is present but blank behaves as if absent. A chosen
        /// value is returned exactly as written, untrimmed and unchecked, so ' D:\x' keeps its
        /// leading space.
        /// </summary>
        private static string Setting(string key, string fallback)
        {
            // AppSettings comes from the configuration file of the running process. Each
            // executable that uses this class can therefore resolve different folders from its own
            // file.
            string value = System.Configuration.ConfigurationManager.AppSettings[key];
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }

        /// <summary>
        /// Starts at 0 until assigned, not at DefaultVersion, which is a separate constant.
        /// </summary>
        private static int applicationVersion;
        public static int ApplicationVersion
        {
            get { return applicationVersion; }
            set { applicationVersion = value; }
        }
        /// <summary>
        /// These file transfer settings are kept as text and start null. Nothing here parses or
        /// validates them, so a count or threshold reaches its reader exactly as it was set.
        /// </summary>
        private static string fileTransferUtilBandwidthLimit = null;
        public static string FileTransferUtilBandwidthLimit
        {
            get { return fileTransferUtilBandwidthLimit; }
            set { fileTransferUtilBandwidthLimit = value; }
        }
        private static string fileTransferUtilParallelTransferCount = null;
        public static string FileTransferUtilParallelTransferCount
        {
            get { return fileTransferUtilParallelTransferCount; }
            set { fileTransferUtilParallelTransferCount = value; }
        }
        private static string logProcessingTaskCount = null;
        public static string LogProcessingTaskCount
        {
            get { return logProcessingTaskCount; }
            set { logProcessingTaskCount = value; }
        }
        private static string fileTransferUtilMultiThreadStreamCount = null;
        public static string FileTransferUtilMultiThreadStreamCount
        {
            get { return fileTransferUtilMultiThreadStreamCount; }
            set { fileTransferUtilMultiThreadStreamCount = value; }
        }
        private static string fileTransferUtilLargeFileThreshold = null;
        public static string FileTransferUtilLargeFileThreshold
        {
            get { return fileTransferUtilLargeFileThreshold; }
            set { fileTransferUtilLargeFileThreshold = value; }
        }
        /// <summary>
        /// Only these three bools start true; every other bool in the class starts false until set.
        /// </summary>
        private static bool shouldSendLogsConfig = true;
        public static bool ShouldSendLogsConfig
        {
            get { return shouldSendLogsConfig; }
            set { shouldSendLogsConfig = value; }
        }
        private static bool shouldCorrectSystemTime = true;
        public static bool ShouldCorrectSystemTime
        {
            get { return shouldCorrectSystemTime; }
            set { shouldCorrectSystemTime = value; }
        }
        private static bool shouldChangeNewPCTime = true;
        public static bool ShouldChangeNewPCTime
        {
            get { return shouldChangeNewPCTime; }
            set { shouldChangeNewPCTime = value; }
        }
        /// <summary>
        /// Builds the path on each call from the current BinariesDirectory, so a later reassignment
        /// changes the result. While BinariesDirectory is still null, Path.Combine throws
        /// ArgumentNullException; there is no fallback to Binaries32Directory or
        /// Binaries64Directory. BinariesDirectory = C:\B gives C:\B joined with
        /// TorritixFileTransferUtilExeName.
        /// </summary>
        public static string GetFileTransferUtilExePath()
        {
            return System.IO.Path.Combine(BinariesDirectory, TorritixFileTransferUtilExeName);
        }
        /// <summary>
        /// These names are const, so the compiler copies their values into each assembly that
        /// references them. Changing one here has no effect on an already built consumer until that
        /// consumer is rebuilt too. The Torritix prefix in the member names does not match the Nimbra
        /// text of the values, so search by value as well as by name.
        /// </summary>
        public const string TorritixSearchServiceName = "NimbraSearchService";
        public const string TorritixSearchServiceExeName = "NimbraSearchService.exe";
        public const string TorritixSearchUtilName = "NimbraSearchUtil";
        public const string TorritixSearchUtilExeName = "NimbraSearchUtil.exe";
        public const string TorritixDataManagerName = "NimbraDataManager";
        public const string TorritixDataManagerExeName = "NimbraDataManager.exe";
        public const string IxviDexDllName = "IxviDex.dll";
        public const string TorritixFileTransferUtilName = "NimbraFileTransferUtil";
        public const string TorritixFileTransferUtilExeName = "NimbraFileTransferUtil.exe";
        public const string EverythingIniName = "Everything.ini";
        /// <summary>
        /// The ports and the port range start at 0 until set. Nothing here checks that they are
        /// valid port numbers or that ApplicationPortStartRange is not above
        /// ApplicationPortEndRange.
        /// </summary>
        private static int controlChannelPort;
        public static int ControlChannelPort
        {
            get { return controlChannelPort; }
            set { controlChannelPort = value; }
        }
        private static int fileChannelPort;
        public static int FileChannelPort
        {
            get { return fileChannelPort; }
            set { fileChannelPort = value; }
        }
        private static int applicationPortStartRange;
        public static int ApplicationPortStartRange
        {
            get { return applicationPortStartRange; }
            set { applicationPortStartRange = value; }
        }
        private static int applicationPortEndRange;
        public static int ApplicationPortEndRange
        {
            get { return applicationPortEndRange; }
            set { applicationPortEndRange = value; }
        }
        /// <summary>
        /// Like the other ints in this group, this starts at 0 until assigned. No minimum or
        /// maximum is enforced on set, and the code states no unit.
        /// </summary>
        private static int taskReadInterval;
        public static int TaskReadInterval
        {
            get { return taskReadInterval; }
            set { taskReadInterval = value; }
        }
        private static int messageReadInterval;
        public static int MessageReadInterval
        {
            get { return messageReadInterval; }
            set { messageReadInterval = value; }
        }
        private static int pingSendInterval;
        public static int PingSendInterval
        {
            get { return pingSendInterval; }
            set { pingSendInterval = value; }
        }
        private static int maxPacketSize;
        public static int MaxPacketSize
        {
            get { return maxPacketSize; }
            set { maxPacketSize = value; }
        }
        private static bool forceCloseSocket;
        public static bool ForceCloseSocket
        {
            get { return forceCloseSocket; }
            set { forceCloseSocket = value; }
        }
        private static int maxKeepAliveMisses;
        public static int MaxKeepAliveMisses
        {
            get { return maxKeepAliveMisses; }
            set { maxKeepAliveMisses = value; }
        }
        private static int broadcastInterval;
        public static int BroadcastInterval
        {
            get { return broadcastInterval; }
            set { broadcastInterval = value; }
        }
        private static int manualDiscoveryCycleInterval;
        public static int ManualDiscoveryCycleInterval
        {
            get { return manualDiscoveryCycleInterval; }
            set { manualDiscoveryCycleInterval = value; }
        }
        private static bool broadcastEnabled;
        public static bool BroadcastEnabled
        {
            get { return broadcastEnabled; }
            set { broadcastEnabled = value; }
        }
        private static int allowableWelcomeDelayMillis;
        public static int AllowableWelcomeDelayMillis
        {
            get { return allowableWelcomeDelayMillis; }
            set { allowableWelcomeDelayMillis = value; }
        }
        private static bool skipManualDiscovery;
        public static bool SkipManualDiscovery
        {
            get { return skipManualDiscovery; }
            set { skipManualDiscovery = value; }
        }
        private static int manualDiscoveryTimeout;
        public static int ManualDiscoveryTimeout
        {
            get { return manualDiscoveryTimeout; }
            set { manualDiscoveryTimeout = value; }
        }
        private static int manualDiscoverySendTimeout;
        public static int ManualDiscoverySendTimeout
        {
            get { return manualDiscoverySendTimeout; }
            set { manualDiscoverySendTimeout = value; }
        }
        private static int manualDiscoveryMaxParallel;
        public static int ManualDiscoveryMaxParallel
        {
            get { return manualDiscoveryMaxParallel; }
            set { manualDiscoveryMaxParallel = value; }
        }
        private static int manualDiscoveryThresholdUp;
        public static int ManualDiscoveryThresholdUp
        {
            get { return manualDiscoveryThresholdUp; }
            set { manualDiscoveryThresholdUp = value; }
        }
        private static int manualDiscoveryThresholdLow;
        public static int ManualDiscoveryThresholdLow
        {
            get { return manualDiscoveryThresholdLow; }
            set { manualDiscoveryThresholdLow = value; }
        }
        private static int newPCDateTimeDifferenceAllowanceHours;
        public static int NewPCDateTimeDifferenceAllowanceHours
        {
            get { return newPCDateTimeDifferenceAllowanceHours; }
            set { newPCDateTimeDifferenceAllowanceHours = value; }
        }
        /// <summary>
        /// This and the whitelist check timeout further down are the only ints with non-zero
        /// defaults, 60000 here. The initializer applies before the static constructor, so the
        /// value is in place on first read even if it is never set.
        /// </summary>
        private static int maximumBackoffDurationForReconnection = 60000;
        public static int MaximumBackoffDurationForReconnection
        {
            get { return maximumBackoffDurationForReconnection; }
            set { maximumBackoffDurationForReconnection = value; }
        }
        /// <summary>
        /// The folders and files from here through the OldPC CA certificate path are readonly and
        /// have no setters, apart from BinariesDirectory. They stay fixed for the life of the
        /// process once the static constructor has run; moving one means changing appSettings and
        /// restarting.
        /// </summary>
        private static readonly string commonApplicationDataDir;
        public static string CommonApplicationDataDir
        {
            get { return commonApplicationDataDir; }
        }
        private static readonly string programFilesDirectory;
        public static string ProgramFilesDirectory
        {
            get { return programFilesDirectory; }
        }
        private static readonly string exclusionListPath;
        public static string ExclusionListPath
        {
            get { return exclusionListPath; }
        }
        private static readonly string binaries32Directory;
        public static string Binaries32Directory
        {
            get { return binaries32Directory; }
        }
        private static readonly string binaries64Directory;
        public static string Binaries64Directory
        {
            get { return binaries64Directory; }
        }
        /// <summary>
        /// This is the only settable folder in this group and starts null. Every executable path
        /// helper reads it.
        /// </summary>
        private static string binariesDirectory = null;
        public static string BinariesDirectory
        {
            get { return binariesDirectory; }
            set { binariesDirectory = value; }
        }
        private static readonly string rCloneDirectoryNewPC;
        public static string RCloneDirectoryNewPC
        {
            get { return rCloneDirectoryNewPC; }
        }
        private static readonly string rCloneDirectoryOldPC;
        public static string RCloneDirectoryOldPC
        {
            get { return rCloneDirectoryOldPC; }
        }
        private static readonly string cdmDirectory;
        public static string CdmDirectory
        {
            get { return cdmDirectory; }
        }
        private static readonly string dbDirectoryOldPC;
        public static string DbDirectoryOldPC
        {
            get { return dbDirectoryOldPC; }
        }
        private static readonly string dbDirectoryNewPC;
        public static string DbDirectoryNewPC
        {
            get { return dbDirectoryNewPC; }
        }
        private static readonly string rCloneFilterFilePathNewPC;
        public static string RCloneFilterFilePathNewPC
        {
            get { return rCloneFilterFilePathNewPC; }
        }
        private static readonly string rcloneConfigFilePathNewPC;
        public static string RcloneConfigFilePathNewPC
        {
            get { return rcloneConfigFilePathNewPC; }
        }
        private static readonly string rcloneClientPublicKeyPathNewPC;
        public static string RcloneClientPublicKeyPathNewPC
        {
            get { return rcloneClientPublicKeyPathNewPC; }
        }
        private static readonly string rcloneClientPrivateKeyPathNewPC;
        public static string RcloneClientPrivateKeyPathNewPC
        {
            get { return rcloneClientPrivateKeyPathNewPC; }
        }
        private static readonly string rcloneCACertificatePathNewPC;
        public static string RcloneCACertificatePathNewPC
        {
            get { return rcloneCACertificatePathNewPC; }
        }
        private static readonly string rCloneFilterFilePathOldPC;
        public static string RCloneFilterFilePathOldPC
        {
            get { return rCloneFilterFilePathOldPC; }
        }
        private static readonly string rcloneConfigFilePathOldPC;
        public static string RcloneConfigFilePathOldPC
        {
            get { return rcloneConfigFilePathOldPC; }
        }
        private static readonly string rcloneClientPublicKeyPathOldPC;
        public static string RcloneClientPublicKeyPathOldPC
        {
            get { return rcloneClientPublicKeyPathOldPC; }
        }
        private static readonly string rcloneClientPrivateKeyPathOldPC;
        public static string RcloneClientPrivateKeyPathOldPC
        {
            get { return rcloneClientPrivateKeyPathOldPC; }
        }
        private static readonly string rcloneCACertificatePathOldPC;
        public static string RcloneCACertificatePathOldPC
        {
            get { return rcloneCACertificatePathOldPC; }
        }
        /// <summary>
        /// Starts null. Whatever path is assigned is returned as is, with no check that the file
        /// exists.
        /// </summary>
        private static string mcAfeeExecutablePath = null;
        public static string pathToMcAfeeExecutable
        {
            get { return mcAfeeExecutablePath; }
            set { mcAfeeExecutablePath = value; }
        }
        /// <summary>
        /// Holds 240000 until set, applied before the static constructor like the other
        /// initializers.
        /// </summary>
        private static int mcAfeeWhiteListCheckTimeOut = 240000;
        public static int McAfeeWhiteListCheckTimeOut
        {
            get { return mcAfeeWhiteListCheckTimeOut; }
            set { mcAfeeWhiteListCheckTimeOut = value; }
        }
        private static bool enableMcAfeeWhiteListing;
        public static bool EnableMcAfeeWhiteListing
        {
            get { return enableMcAfeeWhiteListing; }
            set { enableMcAfeeWhiteListing = value; }
        }
        /// <summary>
        /// As a const, its value is compiled into each reader. Reading it, like reading any const
        /// in this class, does not run the static constructor.
        /// </summary>
        public const int DefaultVersion = 1;
        public static readonly byte[] embeddedKeyBytes;
        public static readonly byte[] embeddedCertBytes;
        /// <summary>
        /// The two authentication codes and the two settings strings beside them are plain settable
        /// text, null until assigned. Nothing here ties a code to its string or checks one against
        /// the other.
        /// </summary>
        private static string settingsInfoAuthenticationCode;
        public static string SettingsInfoAuthenticationCode
        {
            get { return settingsInfoAuthenticationCode; }
            set { settingsInfoAuthenticationCode = value; }
        }
        private static string settingsExportAuthenticationCode;
        public static string SettingsExportAuthenticationCode
        {
            get { return settingsExportAuthenticationCode; }
            set { settingsExportAuthenticationCode = value; }
        }
        private static string settingsInfo;
        public static string SettingsInfo
        {
            get { return settingsInfo; }
            set { settingsInfo = value; }
        }
        private static string settingsExport;
        public static string SettingsExport
        {
            get { return settingsExport; }
            set { settingsExport = value; }
        }
        /// <summary>
        /// These three timeouts start at 0 until set. The names give seconds for the first two and
        /// milliseconds for the third, and the code converts none of them.
        /// </summary>
        private static int migrationInfoTimeoutSeconds;
        public static int MigrationInfoTimeoutSeconds
        {
            get { return migrationInfoTimeoutSeconds; }
            set { migrationInfoTimeoutSeconds = value; }
        }
        private static int folderTreeDetailsTimeoutSeconds;
        public static int FolderTreeDetailsTimeoutSeconds
        {
            get { return folderTreeDetailsTimeoutSeconds; }
            set { folderTreeDetailsTimeoutSeconds = value; }
        }
        private static int estimatedTimeFileCreateTimeoutInMilliseconds;
        public static int EstimatedTimeFileCreateTimeoutInMilliseconds
        {
            get { return estimatedTimeFileCreateTimeoutInMilliseconds; }
            set { estimatedTimeFileCreateTimeoutInMilliseconds = value; }
        }
        /// <summary>
        /// The NewPC timeout and retry settings are text, like the other transfer settings, and
        /// this class has no OldPC counterparts for them.
        /// </summary>
        private static string fileTransferUtilTimeOutNewPC = null;
        public static string FileTransferUtilTimeOutNewPC
        {
            get { return fileTransferUtilTimeOutNewPC; }
            set { fileTransferUtilTimeOutNewPC = value; }
        }
        private static string fileTransferUtilConnectionTimeOutNewPC = null;
        public static string FileTransferUtilConnectionTimeOutNewPC
        {
            get { return fileTransferUtilConnectionTimeOutNewPC; }
            set { fileTransferUtilConnectionTimeOutNewPC = value; }
        }
        private static string fileTransferUtilLowLevelRetriesNewPC = null;
        public static string FileTransferUtilLowLevelRetriesNewPC
        {
            get { return fileTransferUtilLowLevelRetriesNewPC; }
            set { fileTransferUtilLowLevelRetriesNewPC = value; }
        }
        private static string fileTransferUtilHighLevelRetriesNewPC = null;
        public static string FileTransferUtilHighLevelRetriesNewPC
        {
            get { return fileTransferUtilHighLevelRetriesNewPC; }
            set { fileTransferUtilHighLevelRetriesNewPC = value; }
        }
        private static string fileTransferUtilMaxBacklog = null;
        public static string FileTransferUtilMaxBacklog
        {
            get { return fileTransferUtilMaxBacklog; }
            set { fileTransferUtilMaxBacklog = value; }
        }
        private static string fileTransferUtilDirCacheTime = null;
        public static string FileTransferUtilDirCacheTime
        {
            get { return fileTransferUtilDirCacheTime; }
            set { fileTransferUtilDirCacheTime = value; }
        }
        /// <summary>
        /// The stats duration is kept twice, as int milliseconds and as text, in separate fields.
        /// Setting one leaves the other unchanged, so a caller that changes the interval has to set
        /// both to keep them in agreement.
        /// </summary>
        private static int fileTransferUtilStatsDurationMillis;
        public static int FileTransferUtilStatsDurationMillis
        {
            get { return fileTransferUtilStatsDurationMillis; }
            set { fileTransferUtilStatsDurationMillis = value; }
        }
        private static string fileTransferUtilStatsDuration = null;
        public static string FileTransferUtilStatsDuration
        {
            get { return fileTransferUtilStatsDuration; }
            set { fileTransferUtilStatsDuration = value; }
        }
        /// <summary>
        /// The test file variants follow the same pattern, again with independent int and text
        /// fields.
        /// </summary>
        private static int fileTransferUtilTestFileStatsDurationMillis;
        public static int FileTransferUtilTestFileStatsDurationMillis
        {
            get { return fileTransferUtilTestFileStatsDurationMillis; }
            set { fileTransferUtilTestFileStatsDurationMillis = value; }
        }
        private static string fileTransferUtilTestFileStatsDuration = null;
        public static string FileTransferUtilTestFileStatsDuration
        {
            get { return fileTransferUtilTestFileStatsDuration; }
            set { fileTransferUtilTestFileStatsDuration = value; }
        }
        private static int fileTransferUtilReportSpeedSamples;
        public static int FileTransferUtilReportSpeedSamples
        {
            get { return fileTransferUtilReportSpeedSamples; }
            set { fileTransferUtilReportSpeedSamples = value; }
        }
        private static int fileTransferUtilTestFileSpeedSamples;
        public static int FileTransferUtilTestFileSpeedSamples
        {
            get { return fileTransferUtilTestFileSpeedSamples; }
            set { fileTransferUtilTestFileSpeedSamples = value; }
        }
        private static int fileTransferUtilTestFileTotalCount;
        public static int FileTransferUtilTestFileTotalCount
        {
            get { return fileTransferUtilTestFileTotalCount; }
            set { fileTransferUtilTestFileTotalCount = value; }
        }
        private static string fileTransferUtilVerboseFlag = null;
        public static string FileTransferUtilVerboseFlag
        {
            get { return fileTransferUtilVerboseFlag; }
            set { fileTransferUtilVerboseFlag = value; }
        }
        private static bool fileTransferUtilForceKill;
        public static bool FileTransferUtilForceKill
        {
            get { return fileTransferUtilForceKill; }
            set { fileTransferUtilForceKill = value; }
        }
        private static bool enableFileTransferUtilCpuMonitor;
        public static bool EnableFileTransferUtilCpuMonitor
        {
            get { return enableFileTransferUtilCpuMonitor; }
            set { enableFileTransferUtilCpuMonitor = value; }
        }
        private static int fileTransferUtilFolderCopyMaxRetryCount;
        public static int FileTransferUtilFolderCopyMaxRetryCount
        {
            get { return fileTransferUtilFolderCopyMaxRetryCount; }
            set { fileTransferUtilFolderCopyMaxRetryCount = value; }
        }
        private static int fileTransferUtilDataSizeIncreaseMaxWait;
        public static int FileTransferUtilDataSizeIncreaseMaxWait
        {
            get { return fileTransferUtilDataSizeIncreaseMaxWait; }
            set { fileTransferUtilDataSizeIncreaseMaxWait = value; }
        }
        private static int fileTransferUtilLogWriteBatchPeriodMillis;
        public static int FileTransferUtilLogWriteBatchPeriodMillis
        {
            get { return fileTransferUtilLogWriteBatchPeriodMillis; }
            set { fileTransferUtilLogWriteBatchPeriodMillis = value; }
        }
        private static int concurrentListCommandTasks;
        public static int ConcurrentListCommandTasks
        {
            get { return concurrentListCommandTasks; }
            set { concurrentListCommandTasks = value; }
        }
        private static string backupDirOverride;
        public static string BackupDirOverride
        {
            get { return backupDirOverride; }
            set { backupDirOverride = value; }
        }
        private static int fileMigrationServerStartMaxWaitTime;
        public static int FileMigrationServerStartMaxWaitTime
        {
            get { return fileMigrationServerStartMaxWaitTime; }
            set { fileMigrationServerStartMaxWaitTime = value; }
        }
        public static readonly string DefaultSettingsPath;
        public static readonly string DefaultExclusionPath;
        public static readonly string DefaultLogPath;
        public static readonly string DefaultDataPath;
        public static readonly string DefaultTempPath;
        public static readonly string DefaultBackupPath;
        /// <summary>
        /// In C#, \\ is the escape for a single backslash, so PathSeparator is one character long.
        /// ForwardSlash and AllFilesPattern use forward slashes instead.
        /// </summary>
        public const string PathSeparator = "\\";
        public const string ForwardSlash = "/";
        public const string AllFilesPattern = "/**";
        private static int cdmFirewallTcpProtocol;
        public static int CdmFirewallTcpProtocol
        {
            get { return cdmFirewallTcpProtocol; }
            set { cdmFirewallTcpProtocol = value; }
        }
        private static int cdmFirewallUdpProtocol;
        public static int CdmFirewallUdpProtocol
        {
            get { return cdmFirewallUdpProtocol; }
            set { cdmFirewallUdpProtocol = value; }
        }

        public const string McFirewallToolExeName = "McFirewallTool.exe";
        public const string McAfeeCertsFileName = "McAfeeCerts.xml";
        public const string McAfeeFolderName = "McAfee";

        /// <summary>
        /// The property comes before its backing field, which C# allows. The field declared after
        /// it still starts null.
        /// </summary>
        public static string CdmFirewallGroup
        {
            get { return cdmFirewallGroup; }
            set { cdmFirewallGroup = value; }
        }

        private static string cdmFirewallGroup;
        /// <summary>
        /// The bind address is held as text, null until set, and is not parsed into an address
        /// here.
        /// </summary>
        public static string DiscoveryBindAddress
        {
            get { return discoveryBindAddress; }
            set { discoveryBindAddress = value; }
        }

        private static string discoveryBindAddress;

        /// <summary>
        /// The interface types are held as one string, null until set, and are not split or parsed
        /// here.
        /// </summary>
        public static string CdmFirewallInterfaceTypes
        {
            get { return cdmFirewallInterfaceTypes; }
            set { cdmFirewallInterfaceTypes = value; }
        }

        private static string cdmFirewallInterfaceTypes;

        /// <summary>
        /// CopyMetaData and CopyFileDates are text values, null until set, rather than bools like
        /// RetryCopyOfSkippedFiles.
        /// </summary>
        private static string copyMetaData = null;
        public static string CopyMetaData
        {
            get { return copyMetaData; }
            set { copyMetaData = value; }
        }

        private static string copyFileDates = null;
        public static string CopyFileDates
        {
            get { return copyFileDates; }
            set { copyFileDates = value; }
        }

        /// <summary>
        /// The explicit false matches the default a bool field would get anyway.
        /// </summary>
        private static bool retryCopyOfSkippedFiles = false;

        public static bool RetryCopyOfSkippedFiles
        {
            get { return retryCopyOfSkippedFiles; }
            set { retryCopyOfSkippedFiles = value; }
        }

        /// <summary>
        /// Follows the same pattern as GetFileTransferUtilExePath: the path is built from
        /// BinariesDirectory on every call, and the call throws while that folder is null.
        /// </summary>
        public static string GetSearchUtilExePath()
        {
            return System.IO.Path.Combine(BinariesDirectory, TorritixSearchUtilExeName);
        }

        public static string GetSearchServiceExePath()
        {
            return System.IO.Path.Combine(BinariesDirectory, TorritixSearchServiceExeName);
        }

        /// <summary>
        /// The ini file is looked for next to the executables in BinariesDirectory, not in the CDM
        /// folder.
        /// </summary>
        public static string GetEverythingIniPath()
        {
            return System.IO.Path.Combine(BinariesDirectory, EverythingIniName);
        }

        /// <summary>
        /// GetExecutingAssembly names the assembly holding this class, not the entry executable of
        /// the process. When the library is loaded from another folder, the result follows the
        /// library. The folder depends on neither BinariesDirectory nor CdmDirectory.
        /// </summary>
        public static string GetCommonDataFilePath()
        {
            // The folder of this assembly, read again on every call.
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

    }
}
