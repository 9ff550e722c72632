using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    /// <summary>
    /// File transfer class which holds the state required for doing migration.
    /// Singleton, one instance is shared by all operations performed during migration.
    /// </summary>
    public sealed partial class FileChannelClient : IDisposable
    {
        #region Private Class Variables

        private static readonly Logger2 logger = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logType = typeof(FileChannelClient);
        private static readonly Logger2 diagnosticsLogger = LogManager.Instance.GetLogger("FileTransfer");
        private static readonly StringBuilder logBuilder = new StringBuilder();
        private static DateTime defaultStartTime = PairingStatus.DefaultStartTime;
        /// <summary>
        /// Lazy&lt;T&gt; with the default thread-safety mode runs the private constructor at most
        /// once, even when several threads read Instance at the same moment, so every caller shares
        /// one state object.
        /// </summary>
        private static readonly Lazy<FileChannelClient> instanceLazy = new Lazy<FileChannelClient>(() => new FileChannelClient());
        private static ConcurrentDictionary<char, FileMigrationPlanner> driveServers = new ConcurrentDictionary<char, FileMigrationPlanner>();
        private static CancellationTokenSource cancellationSource = new CancellationTokenSource();
        /// <summary>
        /// The token is taken from the source once, at type initialization. If cancellationSource
        /// is ever replaced, this field still holds the old source's token until it is assigned
        /// again.
        /// </summary>
        private static CancellationToken cancellationToken = cancellationSource.Token;
        private static readonly char[] pathSeparators = Holder057.Invoke(SingletonHolder30.Create());
        private static bool isInitialized = false;
        private static Task initialTask = TaskHolder.PendingTask;

        private int folderCount;

        private int errorCount;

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

        private bool disposed2;

        private bool folderFileRestartFlag;

        public const string FolderCopyCompletedMessage = "<|Copy command completed for a folder.|>";

        public const string FileCopyCompletedMessage = "<|Copy command completed for a file.|>";

        private ConcurrentDictionary<string, int> filesCreatedMap = new ConcurrentDictionary<string, int>();

        private ConcurrentDictionary<string, int> unProcessedFileMap = new ConcurrentDictionary<string, int>();

        private ConcurrentDictionary<string, int> processedFilePathMap = new ConcurrentDictionary<string, int>();

        private readonly HashSet<string> activeDrives2 = new HashSet<string>();

        private readonly List<string> exclusionPaths = new List<string>();
        private readonly List<Task> fileTransferTasks = new List<Task>();

        private ConcurrentDictionary<Task, bool> runningTasks = new ConcurrentDictionary<Task, bool>();

        private ConcurrentDictionary<Task, bool> completedTasks = new ConcurrentDictionary<Task, bool>();

        /// <summary>
        /// BlockingCollection wraps a ConcurrentQueue by default, so items come out in the order
        /// they were added. Take blocks while the collection is empty, until an item arrives or
        /// CompleteAdding is called.
        /// </summary>
        private BlockingCollection<string> folderQueue = new BlockingCollection<string>();
        private BlockingCollection<string> fileQueue = new BlockingCollection<string>();

        private List<DriveMapping> activeDrives = new List<DriveMapping>();

        private readonly WorkQueue reportQueue = WorkQueue.Instance;

        private ManualResetEvent shutdownEvent = new ManualResetEvent(false);

        /// <summary>
        /// Manual-reset, so once set it stays signaled and every waiter is released, including any
        /// that start waiting afterwards. It has to be Reset explicitly before a later run can wait
        /// on it again.
        /// </summary>
        private ManualResetEvent settingsZipDoneEvent = new ManualResetEvent(false);

        /// <summary>
        /// Auto-reset, so each Set releases only one waiting thread and then clears itself. A
        /// second waiter stays blocked until another Set.
        /// </summary>
        private AutoResetEvent serverReadyEvent = new AutoResetEvent(false);

        /// <summary>
        /// Manual-reset like the settings archive event: once set, it stays signaled for all
        /// waiters until it is Reset.
        /// </summary>
        private ManualResetEvent dbUpdateDoneEvent = new ManualResetEvent(false);

        private bool isCleanedUp;

        private bool isAccepting = true;

        private char? currentDriveLetter;

        private object backupToken = new object();

        private object fileLock = new object();

        private readonly object stateLock = new object();

        public const char FieldSeparator = '|';

        //To track Backup progress
        private SemaphoreSlim copySemaphore = new SemaphoreSlim(1, 1);

        private Dictionary<char, List<string>> allowRules;

        private Dictionary<char, List<string>> denyRules;

        private object disposeLock = new object();

        private bool disposed;

        #endregion Private Class Variables

        #region Constructors

        /// <summary>
        /// Private so that Instance is the only way to get an instance.
        /// </summary>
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
        /// Callers get the live dictionary rather than a copy, so changes they make are seen by
        /// every other user of the instance.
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
        /// The list itself is handed out, and List&lt;T&gt; is not thread-safe, so callers adding
        /// or reading tasks from several threads must coordinate with each other.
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
            // The setter is private, so outside code can only Set, Reset or wait on this event and
            // never swap it for another one.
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
    }
}
