/*
 * Holds the single, lazily created state object for moving files from an old PC to a new PC:
 * counters, child process handles, work queues, per-drive planners and signalling events shared by
 * every copy operation. Listing output reaches the instance through OutputHandlerContext, which
 * forwards each line to HandleOldPcOutput. ListCommandConsumer threads take "|"-separated lines
 * off a queue and add each file to the FileMigrationPlanner stored under its drive letter in the
 * static driveServers map. RetrySkippedFilesForDrive later walks a planner's to-be-copied list and
 * starts one file copy per entry, while AreUserBasedSettingsMigrated blocks until the settings-zip
 * event is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Migration
{
    /// <summary>
    /// File transfer class which holds the state required for doing migration.
    /// Singleton, one instance is shared by all operations performed during migration.
    /// </summary>
    public sealed partial class FileChannelClient : IDisposable
    {
        #region Private Class Variables

        private static readonly ILogger logger = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logType = typeof(FileChannelClient);
        private static readonly ILogger diagnosticsLogger = LogManager.Instance.GetLogger("FileTransfer");
        /// <summary>
        /// One buffer shared by all threads through the static field; HandleFinished passes it to
        /// WriteLogBuffer.
        /// </summary>
        private static readonly StringBuilder logBuilder = new StringBuilder();
        /// <summary>
        /// Captured once, when the type is first initialized, not when a migration starts.
        /// </summary>
        private static DateTime defaultStartTime = DateTime.UtcNow;
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode runs the private constructor once, on
        /// the first read of Instance; instance field initializers such as the userName config read
        /// run at that moment too.
        /// </summary>
        private static readonly Lazy<FileChannelClient> instanceLazy = new Lazy<FileChannelClient>(() => new FileChannelClient());
        /// <summary>
        /// Static so that the nested ListCommandConsumer, which holds no owner reference, can look
        /// up a planner by the first character of a line's remote field.
        /// </summary>
        private static ConcurrentDictionary<char, FileMigrationPlanner> driveServers = new ConcurrentDictionary<char, FileMigrationPlanner>();
        private static CancellationTokenSource cancellationSource = new CancellationTokenSource();
        private static CancellationToken cancellationToken = cancellationSource.Token;
        /// <summary>
        /// Holds the characters of Environment.NewLine, e.g. '\r' and '\n' on Windows, so splitting
        /// text on them yields one entry per line plus empty entries between "\r" and "\n" unless
        /// those are removed.
        /// </summary>
        private static readonly char[] pathSeparators = Environment.NewLine.ToCharArray();
        private static bool isInitialized = false;
        private static Task initialTask = null;

        private int folderCount;

        private int errorCount;

        /// <summary>
        /// Read from configuration when the singleton is built, so later changes to the setting are
        /// not seen by this instance.
        /// </summary>
        private readonly string userName = ConfigReader.GetValue(SettingScope.Default, "UserName", true);

        private string backupRoot = "Migration_Backup";

        private string ipAddress = "";
        private string hostName = "";
        private string addressType = "";
        private string rcloneHttpUrl = "";

        private readonly List<string> migratedPaths = new List<string>();
        private readonly List<string> copiedPaths = new List<string>();

        private Process copyProcess;
        private Process fileCopyProcess;
        private Process backupProcess;
        private Process restoreProcess;
        private Process hostProcess;
        private Process dbUpdateProcess;
        private Process cleanupProcess;

        private FileStatusReporter migrationState;

        //This has list of files which need to be avoided of copying
        private readonly List<string> excludedFileNames = new List<string> { "Thumbs.db" };

        private DateTime migrationStartedAt;

        private int copyProgress;

        private bool forceRetry;

        private bool folderFileRestartFlag;

        public const string FolderCopyCompletedMessage = "<|Copy command completed for a folder.|>";

        public const string FileCopyCompletedMessage = "<|Copy command completed for a file.|>";

        private ConcurrentDictionary<string, int> filesCreatedMap = new ConcurrentDictionary<string, int>();

        private ConcurrentDictionary<string, int> unProcessedFileMap = new ConcurrentDictionary<string, int>();

        private ConcurrentDictionary<string, int> processedFilePathMap = new ConcurrentDictionary<string, int>();

        private readonly HashSet<string> retryingPaths = new HashSet<string>();

        private readonly List<string> exclusionPaths = new List<string>();
        private readonly List<Task> fileTransferTasks = new List<Task>();

        private ConcurrentDictionary<Task, bool> runningTasks = new ConcurrentDictionary<Task, bool>();

        private ConcurrentDictionary<Task, bool> completedTasks = new ConcurrentDictionary<Task, bool>();

        /// <summary>
        /// BlockingCollection defaults to a FIFO ConcurrentQueue with no bound, so Add never blocks
        /// and Take waits until a line arrives.
        /// </summary>
        private BlockingCollection<string> folderQueue = new BlockingCollection<string>();
        private BlockingCollection<string> fileQueue = new BlockingCollection<string>();

        private List<App.DataTransfer.DriveMapping> activeDrives = new List<App.DataTransfer.DriveMapping>();

        private readonly WorkQueue reportQueue = WorkQueue.Instance;

        private ManualResetEvent shutdownEvent = new ManualResetEvent(false);

        private ManualResetEvent settingsZipDoneEvent = new ManualResetEvent(false);

        /// <summary>
        /// An AutoResetEvent lets one waiter through per Set and then resets itself, unlike the
        /// ManualResetEvents around it, which stay signalled until Reset is called.
        /// </summary>
        private AutoResetEvent serverReadyEvent = new AutoResetEvent(false);

        private ManualResetEvent dbUpdateDoneEvent = new ManualResetEvent(false);

        private bool isCleanedUp;

        private bool isAccepting = true;

        private char? currentDriveLetter;

        private object backupToken = new object();

        private object fileLock = new object();

        private readonly object stateLock = new object();

        /// <summary>
        /// Splits the listing lines ListCommandConsumer reads, which carry exactly four fields:
        /// file, remote, parent and the new-PC flag.
        /// </summary>
        public const char FieldSeparator = '|';

        //To track Backup progress
        private SemaphoreSlim copySemaphore = new SemaphoreSlim(1, 1);

        private Dictionary<char, List<string>> allowRules;

        private Dictionary<char, List<string>> denyRules;

        private object disposeLock = new object();

        private bool disposed;

        #endregion Private Class Variables

        #region Constructors

        private FileChannelClient()
        {
        }

        #endregion Constructors

        #region Properties

        //The name of temporary folder which is the base sub folder to copy app files
        private string BackupDirectory
        {
            get { return backupRoot; }
            set { backupRoot = value; }
        }

        private DateTime FileMigrationStartTime
        {
            get { return migrationStartedAt; }
            set { migrationStartedAt = value; }
        }

        /// <summary>
        /// Indicates whether the folder/file migration needs to be restarted
        /// </summary>
        public bool isFolderFileRestartNeeded
        {
            get { return folderFileRestartFlag; }
            set { folderFileRestartFlag = value; }
        }

        /// <summary>
        /// The getter hands out the live dictionary, so entries callers add or remove change this
        /// instance's state directly.
        /// </summary>
        public ConcurrentDictionary<string, int> filesCreated
        {
            get { return filesCreatedMap; }
            private set { filesCreatedMap = value; }
        }

        public ConcurrentDictionary<string, int> unProcessedFiles
        {
            get { return unProcessedFileMap; }
            private set { unProcessedFileMap = value; }
        }

        private ConcurrentDictionary<string, int> processedFilePaths
        {
            get { return processedFilePathMap; }
            set { processedFilePathMap = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy; tasks added through it are the ones this instance
        /// tracks.
        /// </summary>
        public List<Task> FileTransferListCommandTask
        {
            get { return fileTransferTasks; }
        }

        /// <summary>
        /// Singleton instance of a FileTransfer class.
        /// It holds the migration data and machine information
        /// </summary>
        public static FileChannelClient Instance => instanceLazy.Value;

        //Holds the status for copying ECDM settings zip folder success or failure
        public ManualResetEvent IsSettingsZipTransferCompleted
        {
            // Once set, the ManualResetEvent stays signalled, so every later WaitOne on it returns
            // at once until it is reset.
            get { return settingsZipDoneEvent; }
            private set { settingsZipDoneEvent = value; }
        }

        //Holds the status for ECDM Db files copy
        public ManualResetEvent IsDbUpdateCompleted
        {
            get { return dbUpdateDoneEvent; }
            private set { dbUpdateDoneEvent = value; }
        }

        #endregion Properties

        /// <summary>Name of the transfer log (stamped with the start time in InitiateFileTransfer).</summary>
        private string LogFileName = "FileTransfer";

        /// <summary>The new PC folder a copy writes into (empty parents of removed partial files are removed up to it).</summary>
        private string DestinationPath;

        private readonly List<string> FilterFileLocations = new List<string>();

        /// <summary>Set when a copy of the settings folder fails.</summary>
        private readonly ManualResetEvent ErrorEvent = new ManualResetEvent(false);

        /// <summary>A stopped (paused) copy ends with exit code -1 and is started again.</summary>
        private bool IsRetryAllowed;

        /// <summary>
        /// Evaluated on each access, so a changed RcloneSettings value takes effect the next time
        /// it is read.
        /// </summary>
        private static int LogFlushIntervalMilliseconds { get { return RcloneSettings.LogFlushIntervalMilliseconds; } }

        /// <summary>
        /// Each access calls RoutePolicy.GetConnection again instead of caching one connection.
        /// </summary>
        private static IPeerConnection FileMigrationSenderProcess { get { return RoutePolicy.GetConnection(); } }

        private void SetPaused(bool paused)
        {
            // True lets a copy that ends with exit code -1 be started again; false leaves such a
            // copy ended.
            IsRetryAllowed = paused;
        }

        private static void SetFileMigrationState(ConnectionState state)
        {
            MigrationSettings.fileMigrationState = state;
        }

        private static string GetSharePointBackupType()
        {
            return RcloneSettings.BackupDirOverride;
        }

        /// <summary>
        /// Takes the finished Task so it can be passed straight to a continuation; it flushes the
        /// buffered log whatever that task's outcome was.
        /// </summary>
        private static void HandleFinished(Task delay)
        {
            WriteLogBuffer();
        }

        /// <summary>Waits for the settings migration (when selected) to have sent its files.</summary>
        private bool AreUserBasedSettingsMigrated()
        {
            // Returns true at once when settings migration is not selected; otherwise WaitOne with
            // no timeout blocks the caller until the event is set and then returns true.
            return !MigrationSettings.IsSettingsMigrationSelected || IsSettingsZipTransferCompleted.WaitOne();
        }

        private static bool IsMigrationCenterPage1Complete()
        {
            // Reports only whether pairing was confirmed.
            return MigrationSettings.PairingConfirmed;
        }

        /// <summary>Copies the files that the listings left to copy (FileMigrationPlanner) for the drive.</summary>
        private void RetrySkippedFilesForDrive(char? driveLetter)
        {
            FileMigrationPlanner planner;
            // Returns without copying when no drive is given or no planner was registered for that
            // letter.
            if (driveLetter == null || !driveServers.TryGetValue(driveLetter.Value, out planner))
            {
                return;
            }

            // Matches the old-PC drive by its first character; when no mapping is found, the
            // target falls back to the planner's own new-PC drive followed by ":".
            App.DataTransfer.DriveMapping mapping = activeDrives.Find(d => d.OldPCDrive != null && d.OldPCDrive[0] == driveLetter.Value);
            foreach (string file in planner.ToBeCopiedFileList.GetAll())
            {
                // Example with new-PC drive D: "/Docs/a.txt" becomes "Docs/a.txt", its directory
                // "Docs" gives local path "D:\Docs"; a root file "/a.txt" has an empty directory,
                // so it gives "D:\".
                string remotePath = file.TrimStart('/');
                string localPath = planner.NewPCDrive + ":\\" + Path.GetDirectoryName(remotePath.Replace("/", "\\"));
                // Starts one copy per listed file, with the old drive's root (e.g. "C:\") and bare
                // drive ("C:") as the source arguments.
                RunRcloneCopyFile(driveLetter + ":\\", driveLetter + ":", remotePath, localPath, null, mapping == null ? planner.NewPCDrive + ":" : mapping.NewPCDrive, 0);
            }
        }

        /// <summary>The user profile folders the copy treats apart (logged-in user's home and libraries).</summary>
        private sealed class DelegateCache
        {
            /// <summary>
            /// One shared instance; every Is* member returns the same LoggedinUser flag and each
            /// Get* member returns one profile location, such as Desktop, Documents, Pictures,
            /// Music, Videos or Downloads.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            internal bool IsUserDrive(UserProfile profile) { return profile.LoggedinUser; }
            internal string GetRootPath(UserProfile profile) { return profile.UserHomeLocation; }
            internal bool IsPathValid(UserProfile profile) { return profile.LoggedinUser; }
            internal string GetDisplayName(UserProfile profile) { return profile.UserHomeLocation; }
            internal bool IsDirectoryEntry(UserProfile profile) { return profile.LoggedinUser; }
            internal string GetParentPath(UserProfile profile) { return profile.DesktopLocation; }
            internal bool IsFileEntry(UserProfile profile) { return profile.LoggedinUser; }
            internal string GetFileName(UserProfile profile) { return profile.DocumentsLocation; }
            internal bool IsSkippedEntry(UserProfile profile) { return profile.LoggedinUser; }
            internal string GetRemoteName(UserProfile profile) { return profile.PicturesLocation; }
            internal bool IsRetryEntry(UserProfile profile) { return profile.LoggedinUser; }
            internal string GetEntryPath(UserProfile profile) { return profile.MusicLocation; }
            internal bool IsHiddenEntry(UserProfile profile) { return profile.LoggedinUser; }
            internal string GetFolderName(UserProfile profile) { return profile.VideosLocation; }
            internal bool IsRemoteEntry(UserProfile profile) { return profile.LoggedinUser; }
            internal string GetSourcePath(UserProfile profile) { return profile.DownloadsLocation; }
        }

        /// <summary>One listing command of the old PC.</summary>
        private sealed class ListCommandContext
        {
            /// <summary>
            /// Lets the static nested handlers reach the instance method HandleOldPcOutput.
            /// </summary>
            public FileChannelClient Owner;
            public string RemoteName;
        }

        /// <summary>Queues each line the listing prints (fileQueue).</summary>
        private sealed class OutputHandlerContext
        {
            public ListCommandContext Remote;
            public string DestinationPath;

            internal void HandleStandardOutput(string data)
            {
                // Passes false as the last argument for every line of old-PC output, together with
                // the remote name and the destination this context was built with.
                Remote.Owner.HandleOldPcOutput(data, Remote.RemoteName, DestinationPath, false);
            }
        }

        /// <summary>Takes "file|remote|parent|isNewPC" lines off a listing queue into the drive's FileMigrationPlanner until the end marker "".</summary>
        private sealed class ListCommandConsumer
        {
            public BlockingCollection<string> ReportingQueue;
            public int ConsumerThreadId;

            internal void ProcessListCommandQueue()
            {
                try
                {
                    string line;
                    // Take blocks until a line is available; the empty string ends the loop.
                    while ((line = ReportingQueue.Take()) != "")
                    {
                        string[] parts = line.Split(FieldSeparator);
                        FileMigrationPlanner planner;
                        // Lines without exactly four fields, or whose remote's first character has
                        // no planner, are dropped without notice.
                        if (parts.Length == 4 && driveServers.TryGetValue(parts[1][0], out planner))
                        {
                            // Only the exact lowercase text "true" marks the entry for the new PC;
                            // "True" or any other value counts as false.
                            planner.AddFile(parts[0], parts[2], parts[3] == "true");
                        }
                    }

                    // Puts the end marker back so every other consumer on the same queue also sees
                    // it and stops, instead of blocking forever in Take.
                    ReportingQueue.Add("");
                }
                catch (InvalidOperationException)
                {
                    // The queue was completed or replaced by a clean-up.
                }
            }
        }
    }
}
