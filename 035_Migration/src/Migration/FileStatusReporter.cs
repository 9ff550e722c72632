/*
 * Several background tasks drain a shared WorkQueue of transfer log lines. Each line is split into
 * fields, sorted by its level and status text, and used to update shared counters, running
 * transfer-speed and ETA figures, and a per-path tree of FileTransferResult rows in the database.
 * Flush starts the tasks, and each one loops in ReportFilesStatus until migrationTerminated is
 * set, the queue throws InvalidOperationException, or another exception breaks the take. Counters,
 * connectivity flags, the stopwatch and the retry dictionary are static, so every task and every
 * instance shares them, with separate lock objects guarding them. SetMigrationTerminated2(false)
 * resets that state before a new run, and CreateFileCountRecord2 must run before
 * UpdateFileCountRecord2 can persist anything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Shared;
using App.DataTransfer;

namespace Migration
{
    /// <summary>
    /// Each instance owns its own database context and record repository, which Dispose releases.
    /// Almost all other state is static, so a short-lived instance, such as the one task 0 creates
    /// for periodic saves, sees the same counters as the long-running ones.
    /// </summary>
    public sealed class FileStatusReporter : IStatusSink, IDisposable
    {
        #region Variabls Declarations and Event Handlers
        /// <summary>
        /// Stays null until CreateFileCountRecord2 stores the inserted row; until then
        /// UpdateFileCountRecord2 does nothing.
        /// </summary>
        static MigrationFileCount fileCountRecord;
        /// <summary>
        /// Raised at most once per lost period, when reconnect lines keep arriving after the
        /// configured timeout; CopyResumed or SetMigrationTerminated2(false) clears the flag that
        /// blocks repeats.
        /// </summary>
        public static event ConnectionLostHandler ConnectionLost;
        public static event CopyResumedHandler CopyResumed;
        /// <summary>
        /// Null until Flush runs, and each Flush call replaces it with a new list, so callers can
        /// wait on the tasks it holds.
        /// </summary>
        public List<Task> LogProcessingTasks { get; set; } = null;

        private readonly MigrationHistoryContext fileSystemAccess = new MigrationHistoryContext();
        private readonly DriveMigrationStatistics driveMigrationStatistics = DriveMigrationStatistics.Instance;
        private readonly FileRecordRepository recordStore = new FileRecordRepository();
        /// <summary>
        /// When this text appears in any field after the second ": ", the line counts as a
        /// reconnect notice and goes to the connectivity-timer branch rather than to file
        /// classification.
        /// </summary>
        readonly string reconnectAttempt = @"Attempting reconnect.";

        /// <summary>
        /// These texts are matched against the sixth ": "-field of failed lines to pick skipping
        /// reason 2954 (file in use) or 2955 (drive errors).
        /// </summary>
        readonly string fileBeingUsed = "The process cannot access the file because it is being used by another process";
        readonly string incorrectDriveLabel = "The filename, directory name, or volume label syntax is incorrect";
        readonly string deviceDoesnotExist = "A device which does not exist was specified";
        readonly string wrongDisk = "The wrong diskette is in the drive";
        readonly string externalFileAltered = "The volume for a file has been externally altered so that the opened file is no longer valid";

        /// <summary>
        /// Read once per instance; it sets how many reporting tasks Flush starts, and a value of 0
        /// starts none.
        /// </summary>
        private readonly int logProcessingTaskCount = Convert.ToInt32(ConfigReader.GetValue(SettingScope.AppSettings, "LogProcessingTaskCount", true), CultureInfo.InvariantCulture);

        private static readonly ILogger logger = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(FileStatusReporter);

        /// <summary>
        /// Markers matched with Contains against the split fields; the first two test field 0 and
        /// most others test field 3.
        /// </summary>
        public static readonly string InfoLevel = "INFO";
        public static readonly string ErrorLevel = "ERROR";
        public static readonly string CopiedStatus = "Copied (new)";
        public static readonly string MovedStatus = "Moved (server side)";
        public static readonly string FailedStatus = "Failed to copy";
        public static readonly string RemovingFailedStatus = "Removing failed copy";
        public static readonly string EtaSeparator = ", <|ETA|> ";
        public static readonly string CopyStartedStatus = "Copy started";
        public static readonly string SizesIdenticalStatus = "<|Sizes identical|>";

        /// <summary>
        /// Result counters, incremented with Interlocked from any task and reset to 0 only by
        /// SetMigrationTerminated2(false) in this class.
        /// </summary>
        private static long copiedCount = 0;
        private static long alreadyExistingCount = 0;
        private static long replacedCount = 0;
        public static long skippedFilesCount = 0;

        /// <summary>
        /// Separate locks let tree building, drive statistics, database count updates, stats
        /// closing and retry counting each run on one task at a time without blocking the others.
        /// </summary>
        private static object fileCountLock = new object();
        private static object rtFileTransferLock = new object();
        private static object dbUpdateLock = new object();
        private static object formatFilesUpdateLock = new object();
        private static object printedFilesUpdateLock = new object();

        /// <summary>
        /// The reporting loops test this flag only between items, so setting it stops each task
        /// after the line it is handling.
        /// </summary>
        private static bool migrationTerminated = false;

        private static object fileChannelConnectivityLock = new object();

        /// <summary>
        /// Connectivity state is shared by all tasks under fileChannelConnectivityLock. Despite its
        /// name, firstFilePathCameOutTimeInReportingQueue holds a PendingTransferSize byte snapshot
        /// taken when loss is first seen, not a time.
        /// </summary>
        static bool IsFileChannelConnectionLost = false;
        private static bool fileChannelConnectivityTimerStarted = false;
        private static bool fileChannelConnectivityLostEventRaised = false;
        static TimeSpan FileChannelConnectivityLostTimeSpan = TimeSpan.FromSeconds(Convert.ToInt32(SettingsReader.GetValue(SettingScope.Application, "FileChannelConnectivityLostInSeconds", true), CultureInfo.InvariantCulture)); //any more than this time, file channel has lost connectivity
        /// <summary>
        /// Started at type load, then restarted when reconnect lines first appear; its elapsed time
        /// is compared against FileChannelConnectivityLostTimeSpan.
        /// </summary>
        static Stopwatch fileChannelConnectivityStopWatch = Stopwatch.StartNew();
        private static long firstFilePathCameOutTimeInReportingQueue = 0;

        private static TransferSpeedConverter transferSpeedConverter = new TransferSpeedConverter(CultureInfo.CurrentCulture);

        /// <summary>
        /// For example, a configured value of 1000 gives a factor of 1, so a byte delta is passed
        /// to ToBytesPerSecond unchanged.
        /// </summary>
        private static decimal byteConvertFactor = Convert.ToDecimal(ConfigReader.GetValue(SettingScope.AppSettings, "ByteConvertFactor", true), CultureInfo.InvariantCulture) / Convert.ToDecimal(1000);

        /// <summary>
        /// Separators used by the three Parse methods: ":" picks the fourth piece of the line, "/"
        /// splits done from total, "," splits off the total, and "." drops the decimal part of the
        /// speed.
        /// </summary>
        private static string newPCDrivePathMapString = ":";
        private static string newPCDrivePathMapHash = ",";
        private static string dotString = ".";
        private static string slashString = "/";

        /// <summary>
        /// Number of ERROR lines for the same path that must arrive before the failure is recorded.
        /// </summary>
        private static int maxRetryAttempt = Convert.ToInt32(ConfigReader.GetValue(SettingScope.AppSettings, "MaxRetryAttempt", true), CultureInfo.InvariantCulture);
        /// <summary>
        /// Keyed by drive name + subdirectory + file field; the value counts the ERROR lines seen
        /// for that path, and this class only adds and increments entries.
        /// </summary>
        public static ConcurrentDictionary<string, int> logFailureAttempts = new ConcurrentDictionary<string, int>();
        #endregion

        #region Methods
        /// <summary>
        /// Inserts a row holding the current counters and keeps the returned record for later
        /// updates. It takes no lock, so it should run before the reporting tasks begin updating.
        /// </summary>
        public void CreateFileCountRecord2()
        {
            logger.Trace(logSourceType, "Start Implementation: CreateFileCountRecord()");
            MigrationFileCount fileCountRecordForCentralDB = new MigrationFileCount();
            fileCountRecordForCentralDB.MigrationId = MigrationInfo.Current.MigrationId;
            fileCountRecordForCentralDB.SuccessFilesCount = copiedCount;
            fileCountRecordForCentralDB.BackedupFilesCount = replacedCount;
            fileCountRecordForCentralDB.SkippedFilesCount = skippedFilesCount;
            fileCountRecordForCentralDB.AlreadyExistingFilesCount = alreadyExistingCount;
            fileCountRecord = recordStore.Insert(fileCountRecordForCentralDB);
            logger.Trace(logSourceType, "End Implementation: CreateFileCountRecord()");
        }
        /// <summary>
        /// Copies the live counters onto the stored record and saves it. The counters are read
        /// without their Interlocked partners, so the saved values are a snapshot that other tasks
        /// may move past at once.
        /// </summary>
        public void UpdateFileCountRecord2()
        {
            lock (dbUpdateLock)
            {
                logger.Debug(logSourceType, "Start Implementation: UpdateFileCountRecord()");
                if (fileCountRecord != null)
                {
                    logger.Trace(logSourceType, "Copied Files={0}, Replaced Files={1}, Skipped Files={2}, AlreadyExisting Files={3}", copiedCount, replacedCount, skippedFilesCount, alreadyExistingCount);
                    fileCountRecord.SuccessFilesCount = copiedCount;
                    fileCountRecord.BackedupFilesCount = replacedCount;
                    fileCountRecord.SkippedFilesCount = skippedFilesCount;
                    fileCountRecord.AlreadyExistingFilesCount = alreadyExistingCount;
                    fileCountRecord = recordStore.Update(fileCountRecord);
                }
                logger.Debug(logSourceType, "End Implementation: UpdateFileCountRecord()");
            }
        }
        /// <summary>
        /// Serialised with formatFilesUpdateLock, so the periodic save on task 0 and any other
        /// caller do not call Close at the same time.
        /// </summary>
        public void UpdateRealTimeStatsRecord2()
        {
            lock (formatFilesUpdateLock)
            {
                logger.Trace(logSourceType, "Start Implementation: UpdateRealTimeStatsRecord()");
                driveMigrationStatistics.Close();
                logger.Trace(logSourceType, "End Implementation: UpdateRealTimeStatsRecord()");
            }
        }
        /// <summary>
        /// Starts logProcessingTaskCount tasks, each running ReportFilesStatus with its own index;
        /// only index 0 also performs the periodic database save. An exception that escapes a task
        /// goes to the peer connection when RoutePolicy returns one, and is dropped otherwise.
        /// </summary>
        public void Flush()
        {
            logger.Trace(logSourceType, "Start Implementation: StartCapturingFileStatus()");
            LogProcessingTasks = new List<Task>();
            for (int i = 0; i < logProcessingTaskCount; i++)
            {
                // Copies the loop variable so each lambda keeps its own value (0, 1, 2 …) rather
                // than a shared variable that has already reached the final count when the task
                // runs.
                int index = i;
                LogProcessingTasks.Add(Task.Run(() =>
                {
                    try
                    {
                        ReportFilesStatus(index);
                    }
                    catch (Exception ex)
                    {
                        IPeerConnection _ravenClient = RoutePolicy.GetConnection();
                        if (_ravenClient != null)
                        {
                            _ravenClient.ReportError(ex);
                        }
                    }
                }));
            }
            logger.Trace(logSourceType, "End Implementation: StartCapturingFileStatus()");
        }
        /// <summary>
        /// The main loop for one task: take a record, split its log line, update the shared state,
        /// and, for result lines, either update drive statistics or write the result tree. A
        /// failure on one line is logged and the loop moves on; a failure while taking from the
        /// queue ends the task.
        /// </summary>
        public void ReportFilesStatus(int index)
        {
            logger.Trace(logSourceType, "Start Implementation: FilesStatusReporting:{0}", index);
            WorkQueue reportingQueue = WorkQueue.Instance;
            FileChannelClient fileChannelClient = FileChannelClient.Instance;
            // These live across iterations; status, skipping reason and message keep their values
            // until TestForPasswordError clears them, which happens after each recorded result and
            // on the retry paths.
            string driveName = "", currentPath = "", subdirectoryName = "", logLine = "", newPCDrivePath = "", backupDirectory = "", passwordMessage = "", newPCDriveName = "";
            string[] temp;
            int currentFileTransferStatus = 0;
            long currentFileSize = 0;
            int skippingReason = 0;
            int failureAttempt = 0;
            DateTime fileTransferStatsLastUpdateTimestamp = DateTime.Now;
            // Task 0 saves counters to the database no sooner than 60 seconds after start, and 60
            // seconds after each later save.
            if (index == 0)
            {
                DateTime tempTime = DateTime.Now;
                fileTransferStatsLastUpdateTimestamp = tempTime.AddSeconds(60);
            }
            while (!migrationTerminated)
            {
                try
                {
                    // An InvalidOperationException from Take is treated as the queue having been
                    // emptied and completed, and the task exits normally.
                    PathRewriteRecord logObject = reportingQueue.Take();
                    driveName = logObject.OldPCDriveName;
                    subdirectoryName = logObject.OldPCSubdirectoryPath;
                    logLine = logObject.LogLine;
                    newPCDrivePath = logObject.NewPCSubdirectoryPath;
                    backupDirectory = logObject.BackupDirectory;
                    newPCDriveName = logObject.NewPCDriveName;
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(logSourceType, "File status reporting Queue: driveName=<!{0}!>, subdirectoryName=<!{1}!>, newPCDrivePath=<!{2}!>, backupDirectory=<!{3}!>, newPCDriveName=<!{4}!>, logLine=<{5}>", driveName, subdirectoryName, newPCDrivePath, backupDirectory, newPCDriveName, logLine);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    logger.Info(logSourceType, "Reporting Queue is successfully emptied");
                    logger.LogException(logSourceType, "Exception while taking from reportingQueue:", ex);
                    break;
                }
                catch (Exception ex)
                {
                    logger.Error(logSourceType, "Breaking out of the log processing task due to exception={0}", ex);
                    break;
                }

                try
                {
                    // Fields by position: 0 has the level, 1 the relative file path, 2 the size, 3
                    // the status, 5 the error detail; e.g. "X INFO: dir/a.txt: 1024: Copied (new)"
                    // gives ["X INFO", "dir/a.txt", "1024", "Copied (new)"]. Short lines make
                    // later indexing throw, which the outer catch logs.
                    temp = logLine.Split(new string[] { ": " }, StringSplitOptions.None);
                    if (!temp.Skip(2).Any(x => x.Contains(reconnectAttempt)))
                    {
                        // Any non-reconnect line can end a lost period, but only once
                        // PendingTransferSize has grown past the snapshot taken when loss began,
                        // which shows bytes are moving again.
                        lock (fileChannelConnectivityLock)
                        {
                            if (fileChannelConnectivityStopWatch.IsRunning && IsFileChannelConnectionLost)
                            {
                                if (DriveMigrationStatistics.Instance.PendingTransferSize > firstFilePathCameOutTimeInReportingQueue)
                                {
                                    logger.Info(logSourceType, "Stopping the timer since the files have started copying again");
                                    fileChannelConnectivityStopWatch.Stop();
                                    fileChannelConnectivityTimerStarted = false;
                                    IsFileChannelConnectionLost = false;
                                    fileChannelConnectivityLostEventRaised = false;
                                    firstFilePathCameOutTimeInReportingQueue = 0;
                                    CopyResumed?.Invoke();
                                }
                            }
                        }
                        // A progress line: the transferred and total bytes come from the fourth
                        // ":"-piece. Once transferred reaches the total, a speed of 0 is reported.
                        if (temp[0].Contains(InfoLevel) && logLine.Contains(EtaSeparator))
                        {
                            long transferredBytes = ParseFileSizeBytes(logLine);
                            if (ParseTotalBytes(logLine) > transferredBytes)
                            {
                                long speed = 0;
                                if (DriveMigrationStatistics.Instance.PendingTransferSize > 0)
                                {
                                    // With a previous pending value the speed comes from the byte
                                    // delta; e.g. previous 1,000,000 and now 3,000,000 with factor
                                    // 1 passes 2,000,000 to the converter. The new value then
                                    // becomes the baseline for the next sample.
                                    speed = transferSpeedConverter.ToBytesPerSecond(Convert.ToDecimal(transferredBytes - DriveMigrationStatistics.Instance.PendingTransferSize) / byteConvertFactor);
                                    DriveMigrationStatistics.Instance.PendingTransferSize = transferredBytes;
                                }
                                else
                                {
                                    // With no baseline, such as after a copy-command-completed
                                    // line zeroed it, the speed printed in the line is used
                                    // directly.
                                    DriveMigrationStatistics.Instance.PendingTransferSize = transferredBytes;
                                    speed = ParseBytesPerSecond(logLine);
                                }
                                UpdateTransferSpeed(speed);
                            }
                            else
                            {
                                UpdateTransferSpeed(0);
                            }
                        }
                        else if (temp[0].Contains(InfoLevel) && temp[3].Contains(CopyStartedStatus))
                        {
                            string filePath = $"{newPCDrivePath}{temp[1]}";
                            filePath = filePath.Replace("/", "\\");
                            bool isAdded = fileChannelClient.filesCreated.TryAdd(filePath, 1);
                        }
                        else if (temp[0].Contains(InfoLevel) && (temp[3].Contains(CopiedStatus) || temp[3].Contains(SizesIdenticalStatus)))
                        {
                            // Status 1 means newly copied. A path with no recorded start goes into
                            // unProcessedFiles instead of being removed from filesCreated.
                            if (temp[3].Contains(CopiedStatus))
                            {
                                currentFileTransferStatus = 1;
                                Interlocked.Increment(ref copiedCount);
                                string copiedPath = $"{newPCDrivePath}{temp[1]}";
                                copiedPath = copiedPath.Replace("/", "\\");
                                if (fileChannelClient.filesCreated.ContainsKey(copiedPath))
                                {
                                    int removedValue;
                                    bool isRemoved = fileChannelClient.filesCreated.TryRemove(copiedPath, out removedValue);
                                }
                                else
                                {
                                    logger.Info(logSourceType, "UnProcessed path : <!" + copiedPath + "!>");
                                    bool isAdded = fileChannelClient.unProcessedFiles.TryAdd(copiedPath, 1);
                                }
                            }
                            else
                            {
                                // Status 4 means sizes were identical, which counts as an already
                                // existing file.
                                currentFileTransferStatus = 4;
                                Interlocked.Increment(ref alreadyExistingCount);
                            }
                        }
                        else if (temp[0].Contains(InfoLevel) && temp[3].Contains(MovedStatus))
                        {
                            // Status 2 means the file was moved aside, so the path recorded below
                            // is under backupDirectory.
                            currentFileTransferStatus = 2;
                            Interlocked.Increment(ref replacedCount);
                        }
                        else if (logLine.Contains("<|Copy command completed for a folder.|>") || logLine.Contains("<|Copy command completed for a file.|>"))
                        {
                            // A finished copy command folds the current migration's completed size
                            // into the aggregate and clears the pending baseline. The next
                            // progress line then takes the first-sample speed branch.
                            DriveMigrationStatistics.Instance.AggregatedCompletedTransferSize = DriveMigrationStatistics.Instance.CurrentMigrationCompletedTransferSize;
                            DriveMigrationStatistics.Instance.PendingTransferSize = 0;
                        }
                        else if (temp[0].Contains(ErrorLevel))
                        {
                            logger.Trace(logSourceType, "Rclone printed Error log line=<{0}>", logLine);
                            // The lock makes the read, increment and decision atomic across tasks.
                            // With maxRetryAttempt 3, the first and second ERROR lines for a path
                            // only count and continue; the third brings the count to 3 and falls
                            // through. Any later line skips the increment and also falls through,
                            // so it is recorded again.
                            lock (printedFilesUpdateLock)
                            {
                                string errorHash = $"{driveName}{subdirectoryName}{temp[1]}";
                                if (logFailureAttempts.TryGetValue(errorHash, out failureAttempt))
                                {
                                    if (failureAttempt < maxRetryAttempt)
                                    {
                                        logger.Debug(logSourceType, "Log Processing For Path=<!{0}!>, failureAttempt={1}", errorHash, failureAttempt);
                                        // Plain indexer assignment is safe here only because every
                                        // writer to this dictionary inside the loop holds
                                        // printedFilesUpdateLock.
                                        logFailureAttempts[errorHash] = ++failureAttempt;
                                        //check if it was the last attempt before throwing 'Permission denied' - to the receiver flow
                                        if (failureAttempt == maxRetryAttempt)
                                        {
                                            logger.Debug(logSourceType, "Log Processing For Path=<!{0}!>, failureAttempt={1} in last attempt", errorHash, failureAttempt);
                                        }
                                        else
                                        {
                                            if (failureAttempt > maxRetryAttempt)
                                            {
                                                logger.Warn(logSourceType, "Additional error loglines Found in Dictioanry For Path=<!{0}!>, failureAttempt={1}", errorHash, failureAttempt);
                                            }
                                            passwordMessage = TestForPasswordError(passwordMessage, out currentFileTransferStatus, out skippingReason);
                                            continue;//haven't tried the maximum  times
                                        }
                                    }
                                }
                                else
                                {
                                    logFailureAttempts.TryAdd(errorHash, 1);
                                    passwordMessage = TestForPasswordError(passwordMessage, out currentFileTransferStatus, out skippingReason);
                                    continue;
                                }
                            }
                            // Picks the skip message and error code: "Removing failed copy"
                            // without "Failed to copy" gives 2953, file in use gives 2954, drive
                            // errors give 2955, and any other failure gives 2956. An ERROR line
                            // matching none of these leaves status 0 and is dropped below.
                            if (!temp[3].Contains(FailedStatus) && temp[3].Contains(RemovingFailedStatus))
                            {
                                passwordMessage = "File permission was denied";
                                currentFileTransferStatus = 3;
                                skippingReason = 2953;
                                Interlocked.Increment(ref skippedFilesCount);
                            }
                            else if (temp[3].Contains(FailedStatus) && temp[5].Contains(fileBeingUsed))
                            {
                                passwordMessage = "The process cannot access the file because it is being used by another process";
                                currentFileTransferStatus = 3;
                                skippingReason = 2954;
                                Interlocked.Increment(ref skippedFilesCount);
                            }
                            else if (temp[3].Contains(FailedStatus) && (temp[5].Contains(incorrectDriveLabel) || temp[5].Contains(deviceDoesnotExist) || temp[5].Contains(wrongDisk) || temp[5].Contains(externalFileAltered)))
                            {
                                passwordMessage = "External drive was removed to which the files were getting copied";
                                currentFileTransferStatus = 3;
                                skippingReason = 2955;
                                Interlocked.Increment(ref skippedFilesCount);
                            }
                            else if (temp[3].Contains(FailedStatus))
                            {
                                string Reason = "Failed to migrate this file. ";
                                // Keeps the text after the first "Failed to copy: " in the whole
                                // line as the reason detail.
                                passwordMessage = Reason + logLine.Split(new string[] { FailedStatus + ": " }, StringSplitOptions.None)[1];
                                currentFileTransferStatus = 3;
                                skippingReason = 2956;
                                Interlocked.Increment(ref skippedFilesCount);
                            }
                        }
                        // Lines that set no status, such as progress, copy-started and completion
                        // lines, stop here. This also skips task 0's periodic save for that
                        // iteration.
                        if (currentFileTransferStatus == 0)
                        {
                            continue;
                        }
                        // Parsed with the invariant culture; a non-numeric size field throws and
                        // the outer catch logs the line.
                        currentFileSize = long.Parse(temp[2], CultureInfo.InvariantCulture);
                        currentPath = currentFileTransferStatus == 2 ? $"{backupDirectory}{temp[1]}" : $"{driveName}{subdirectoryName}{temp[1]}";
                        // Copied and identical files only update the drive statistics; moved and
                        // skipped files are written into the database tree with their size.
                        if (currentFileTransferStatus == 1 || currentFileTransferStatus == 4)
                        {
                            lock (rtFileTransferLock)
                            {
                                driveMigrationStatistics.Update(driveName, currentFileSize,
                                    currentFileTransferStatus);
                            }
                        }
                        else
                        {
                            lock (fileCountLock)
                            {
                                // Backslashes are required, because PrepareFileTransferResultTree2
                                // walks the path by "\".
                                currentPath = currentPath.Replace("/", "\\");
                                logger.Debug(logSourceType, "Starting constructing tree for path <!{0}!>", currentPath);
                                PrepareFileTransferResultTree2(currentPath, currentFileSize, currentFileTransferStatus, passwordMessage, skippingReason);
                                logger.Debug(logSourceType, "Ending constructing tree for path <!{0}!>", currentPath);
                            }
                        }
                        // Clears the status, reason and message so the next line starts from
                        // status 0.
                        passwordMessage = TestForPasswordError(passwordMessage, out currentFileTransferStatus, out skippingReason);
                    }
                    else
                    {
                        // The first reconnect line of a lost period restarts the stopwatch and
                        // snapshots PendingTransferSize. The timeout is checked only when further
                        // reconnect lines arrive, and ConnectionLost fires once after it passes.
                        lock (fileChannelConnectivityLock)
                        {
                            IsFileChannelConnectionLost = true;
                            if (IsFileChannelConnectionLost && !fileChannelConnectivityTimerStarted)
                            {
                                logger.Info(logSourceType, "File channel connectivity lost. Starting the timer");
                                fileChannelConnectivityStopWatch.Restart();
                                fileChannelConnectivityTimerStarted = true;
                                firstFilePathCameOutTimeInReportingQueue = DriveMigrationStatistics.Instance.PendingTransferSize;
                            }
                            if (fileChannelConnectivityStopWatch.Elapsed > FileChannelConnectivityLostTimeSpan)
                            {
                                if (fileChannelConnectivityStopWatch.IsRunning && !fileChannelConnectivityLostEventRaised)
                                {
                                    logger.Info(logSourceType, "File channel connectivity lost and Timedout. Stopping the timer and raising the FileChannelConnectionLostEvent");
                                    fileChannelConnectivityLostEventRaised = true;
                                    ConnectionLost?.Invoke();
                                }
                            }
                        }
                    }
                    // Uses a throwaway instance so its own database context is disposed after the
                    // save, while the static fileCountRecord and counters are shared. The next
                    // save is scheduled 60 seconds after this one finishes.
                    if (index == 0)
                    {
                        DateTime currentTime = DateTime.Now;
                        if (currentTime.CompareTo(fileTransferStatsLastUpdateTimestamp) > 0)
                        {
                            logger.Info(logSourceType, "Trying to update file transfer stats in DB.");
                            using (FileStatusReporter statsReporter = new FileStatusReporter())
                            {
                                statsReporter.UpdateFileCountRecord2();
                                statsReporter.UpdateRealTimeStatsRecord2();
                            }
                            currentTime = DateTime.Now;
                            fileTransferStatsLastUpdateTimestamp = currentTime.AddSeconds(60);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(logSourceType, "Failed processing logline:<!{0}!>,Exception:{1}", logLine, ex);
                }
                // Same test as the loop condition; ends the task right after the current line once
                // termination is set.
                if (!migrationTerminated)
                {
                    continue;
                }
                else
                {
                    break;
                }
            }
            if (migrationTerminated)
            {
                logger.Trace(logSourceType, "migrationTerminated={0}", migrationTerminated);
            }
            logger.Trace(logSourceType, "End Implementation: FilesStatusReporting:{0}", index);
        }
        /// <summary>
        /// Ignores its name: it always sets status and skipping reason to 0, and returns "" for any
        /// non-empty message. A null or empty message is returned unchanged.
        /// </summary>
        private static string TestForPasswordError(string passwordMessage, out int currentFileTransferStatus, out int skippingReason)
        {
            currentFileTransferStatus = 0;
            skippingReason = 0;
            if (!String.IsNullOrEmpty(passwordMessage))
            {
                passwordMessage = "";
            }
            return passwordMessage;
        }
        /// <summary>
        /// For a fourth ":"-piece like " 1048576 / 4194304, 25%, 524288.5 Bytes/s", the part after
        /// the first "/" is " 4194304, 25%, 524288.5 Bytes". Its text before the first "," is
        /// trimmed to give 4194304.
        /// </summary>
        public static long ParseTotalBytes(string logLineToken)
        {
            string valueWithUnitType = logLineToken.Split(new string[] { newPCDrivePathMapString }, StringSplitOptions.None)[3];
            string totalValue = valueWithUnitType.Split(new string[] { slashString }, StringSplitOptions.None)[1];
            string totalValueWithoutComma = totalValue.Split(new string[] { newPCDrivePathMapHash }, StringSplitOptions.None)[0];

            return Convert.ToInt64(totalValueWithoutComma.Trim(), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Stores the sample and keeps ReservedTransferSize as a running mean over
        /// PartialTransferSize samples. It is seeded from LastTransferSpeed, or 1,048,576 when
        /// there is no earlier speed. Then it derives the bytes remaining and stores remaining
        /// divided by a chosen speed in QueuedTransferSize, never below 0.
        /// </summary>
        public static void UpdateTransferSpeed(long bytesTransfered)
        {
            DriveMigrationStatistics statistics = DriveMigrationStatistics.Instance;
            statistics.UnaccountedTransferSize = bytesTransfered;
            double speedForETA = 0;
            if (statistics.ReservedTransferSize <= 0)
            {
                if (TransferSpeedEstimator.LastTransferSpeed > 0)
                {
                    statistics.ReservedTransferSize = TransferSpeedEstimator.LastTransferSpeed;
                }
                else
                {
                    statistics.ReservedTransferSize = 1048576;
                }
                // When the mean was just seeded, that seed is also used as the ETA speed, and the
                // tuning below is skipped.
                speedForETA = statistics.ReservedTransferSize;
            }
            long speed;
            if (bytesTransfered > 0)
            {
                speed = bytesTransfered;
            }
            else
            {
                // A zero sample counts as the current mean, so an idle reading does not pull the
                // average down.
                speed = statistics.ReservedTransferSize;
            }
            statistics.PartialTransferSize++;
            // Example: mean 1000 with the sample count going to 2 and a sample of 3000 gives (1000
            // × 1 + 3000) / 2 = 2000.
            statistics.ReservedTransferSize = (statistics.ReservedTransferSize * (statistics.PartialTransferSize - 1) + speed) /
                                                                statistics.PartialTransferSize;
            // The total grows if done plus pending bytes exceed it, so the remaining byte count
            // never goes negative here.
            if ((statistics.AggregatedCompletedTransferSize + statistics.PendingTransferSize) > statistics.CurrentMigrationTotalTransferSize)
            {
                statistics.CurrentMigrationTotalTransferSize = (statistics.AggregatedCompletedTransferSize + statistics.PendingTransferSize);
            }
            long estimatedBytes = statistics.CurrentMigrationTotalTransferSize - (statistics.AggregatedCompletedTransferSize + statistics.PendingTransferSize);
            // estimatedPercent is the share of the total already done; currentPercent is the
            // sample as a percentage of the mean.
            double estimatedPercent = (double)((statistics.CurrentMigrationTotalTransferSize - estimatedBytes) * 100) / (double)statistics.CurrentMigrationTotalTransferSize;
            double currentPercent = (double)(bytesTransfered * 100) / (double)statistics.ReservedTransferSize;
            {
                if (speedForETA > 0)
                {
                    logger.Debug(logSourceType, "SpeedForETA already set: {0}", speedForETA);
                }
                else if (bytesTransfered > statistics.ReservedTransferSize)
                {
                    speedForETA = statistics.ReservedTransferSize;
                } //LOGIC OF ETA FINE TUNING
                else if (estimatedPercent < 70)
                {
                    if (currentPercent < 30)
                    {
                        speedForETA = statistics.ReservedTransferSize * 0.3;
                    }
                    else
                    {
                        speedForETA = bytesTransfered;
                    }
                }
                else if (estimatedPercent < 95 && currentPercent < 10)
                {
                    speedForETA = statistics.ReservedTransferSize / 10d;
                }
                else if (currentPercent < 1)
                {
                    speedForETA = statistics.ReservedTransferSize / 100d;
                }
                else
                {
                    speedForETA = bytesTransfered;
                }
            }
            long etaValue = (long)(estimatedBytes / speedForETA);
            if (etaValue < 0)
            {
                statistics.QueuedTransferSize = 0;
            }
            else
            {
                statistics.QueuedTransferSize = etaValue;
            }
        }
        /// <summary>
        /// For the same example piece, the third ","-field " 524288.5 Bytes/s" is cut at the first
        /// "." and trimmed, giving 524288.
        /// </summary>
        public static long ParseBytesPerSecond(string logLineToken)
        {
            string valueWithUnitType = logLineToken.Split(new string[] { newPCDrivePathMapString }, StringSplitOptions.None)[3];
            string valueWithUnitTypeWithoutComma = valueWithUnitType.Split(new string[] { newPCDrivePathMapHash }, StringSplitOptions.None)[2];
            string valueWithBits = valueWithUnitTypeWithoutComma.Split(new string[] { dotString }, StringSplitOptions.None)[0];

            return Convert.ToInt64(valueWithBits.Trim(), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// For the same example piece, the text before the first "/" is trimmed to give 1048576.
        /// </summary>
        public static long ParseFileSizeBytes(string logLineToken)
        {
            string valueWithUnitType = logLineToken.Split(new string[] { newPCDrivePathMapString }, StringSplitOptions.None)[3];
            string transferredValue = valueWithUnitType.Split(new string[] { slashString }, StringSplitOptions.None)[0];
            return Convert.ToInt64(transferredValue.Trim(), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Walks the path one "\" segment at a time. Each directory level is upserted with its
        /// replaced or skipped size added, and a leaf row is then inserted. For "C:\a\b.txt", "C:\"
        /// becomes a RootDirectory with parent 0, "C:\a\" a Directory whose parent is the id of
        /// "C:\", and "C:\a\b.txt" a File whose parent is the id of "C:\a\". Errors are logged, not
        /// rethrown.
        /// </summary>
        public void PrepareFileTransferResultTree2(string absolutePath, long fileSize, int fileTransferStatus, string errorMessage, int skippingReason)
        {
            logger.Trace(logSourceType, "Start Implementation: PrepareFileTransferResultTree(currentFilePath=<!{0}!>, currentFileSize={1}, currentFileTransferStatus={2}, skippingReason={3})", absolutePath, fileSize, fileTransferStatus, errorMessage);
            try
            {
                if (!string.IsNullOrEmpty(absolutePath))
                {
                    int driveNameIndex = absolutePath.IndexOf("\\", StringComparison.InvariantCulture);
                    // currentPath starts as the drive part up to and including the first "\", and
                    // subPath holds the rest still to be walked.
                    string subPath = absolutePath.Substring(driveNameIndex + 1);
                    string currentPath = absolutePath.Substring(0, driveNameIndex + 1);
                    string parentPath = "";
                    while (!currentPath.Equals(absolutePath, StringComparison.InvariantCulture))
                    {
                        string[] splitString = currentPath.Split('\\');
                        splitString = splitString.Take(splitString.Length - 1).ToArray();
                        FileTransferResult tempNodeValue = new FileTransferResult();
                        tempNodeValue.MigrationId = MigrationInfo.Current.MigrationId;
                        tempNodeValue.Path = currentPath;
                        // A split of a directory path ending in "\" leaves an empty last element,
                        // which is dropped. One remaining element means the drive root, whose
                        // parent id is 0.
                        tempNodeValue.Entity = (splitString.Length == 1) ? "RootDirectory" : "Directory";
                        // Relies on the parent row having been inserted or found on the previous
                        // pass of this loop.
                        tempNodeValue.Parent = (splitString.Length == 1) ? 0 : fileSystemAccess.FindIdByPath(parentPath);
                        tempNodeValue = UpdateCurrentPathSizeAndType2(tempNodeValue, fileTransferStatus, fileSize);
                        tempNodeValue.SkippingReason = StringHolder.Text;
                        tempNodeValue.ErrorCode = null;
                        FileTransferResult filesTransferInformationRecordParentNode =
                        fileSystemAccess.FindByPath(tempNodeValue.Path);
                        if (filesTransferInformationRecordParentNode == null)
                        {
                            filesTransferInformationRecordParentNode = fileSystemAccess.Insert(tempNodeValue);
                        }
                        else
                        {
                            filesTransferInformationRecordParentNode = UpdateCurrentPathSizeAndType2(filesTransferInformationRecordParentNode, fileTransferStatus, fileSize);
                            var isUpdated = fileSystemAccess.Update(filesTransferInformationRecordParentNode);
                        }
                        parentPath = currentPath;
                        // Appends the next segment with its trailing "\". When no "\" is left, the
                        // whole remainder is the leaf name and currentPath becomes absolutePath,
                        // which ends the loop.
                        currentPath = subPath.IndexOf("\\", StringComparison.InvariantCulture) != -1
                            ? currentPath + subPath.Substring(0, subPath.IndexOf("\\", StringComparison.InvariantCulture) + 1)
                            : currentPath + subPath;
                        subPath = subPath.Substring(subPath.IndexOf("\\", StringComparison.InvariantCulture) + 1);
                    }

                    // The leaf is inserted on every call without first being looked up, unlike the
                    // directory levels above it.
                    FileTransferResult tempNode = new FileTransferResult();
                    tempNode.MigrationId = MigrationInfo.Current.MigrationId;
                    tempNode.Path = currentPath;
                    tempNode.ReplacedSize = (fileTransferStatus == 2) ? fileSize : 0;
                    tempNode.SkippedSize = (fileTransferStatus == 3) ? fileSize : 0;
                    // A path ending in "\" is recorded as a Directory leaf; anything else is a
                    // File.
                    tempNode.Entity = tempNode.Path.EndsWith("\\", StringComparison.InvariantCulture) ? "Directory" : "File";
                    tempNode.Parent = fileSystemAccess.FindIdByPath(parentPath);
                    tempNode.IsReplaced = fileTransferStatus == 2;
                    tempNode.IsSkipped = fileTransferStatus == 3;
                    tempNode.SkippingReason = !string.IsNullOrEmpty(errorMessage) ? errorMessage : StringHolder.Text;
                    // Only skipped results (status 3) carry an error code, which is the skipping
                    // reason chosen by the caller, e.g. 2956.
                    tempNode.ErrorCode = fileTransferStatus != 3 ? (long?)null : skippingReason;
                    FileTransferResult fileTransferStaterecord = fileSystemAccess.Insert(tempNode);
                }

            }
            catch (Exception exp)
            {
                logger.Error(logSourceType, "Error while updating fileTransferResults for path: {0}, status: {1}, error: {2}", absolutePath, fileTransferStatus, exp.Message);
            }
            logger.Trace(logSourceType, "End Implementation: PrepareFileTransferResultTree(currentFilePath=<!{0}!>, currentFileSize={1}, currentFileTransferStatus={2}, skippingReason={3})", absolutePath, fileSize, fileTransferStatus, errorMessage);
        }

        #region Database Utilities
        /// <summary>
        /// Status 2 adds the size to ReplacedSize and sets IsReplaced; status 3 adds it to
        /// SkippedSize and sets IsSkipped. Other statuses and a null node are returned unchanged.
        /// </summary>
        public static FileTransferResult UpdateCurrentPathSizeAndType2(FileTransferResult dbNode, int currentFileTransferStatus, long currentFileSize)
        {
            logger.Debug(logSourceType, "Start Implementation: UpdateCurrentPathSizeAndType(currentFileTransferStatus={0}, currentFileSize={1})", currentFileTransferStatus, currentFileSize);
            if (dbNode != null && currentFileTransferStatus == 2)
            {
                dbNode.ReplacedSize = dbNode.ReplacedSize + currentFileSize;
                dbNode.IsReplaced = true;
            }
            else if (dbNode != null && currentFileTransferStatus == 3)
            {
                dbNode.SkippedSize = dbNode.SkippedSize + currentFileSize;
                dbNode.IsSkipped = true;
            }
            logger.Debug(logSourceType, "End Implementation: UpdateCurrentPathSizeAndType(currentFileTransferStatus={0}, currentFileSize={1})", currentFileTransferStatus, currentFileSize);
            return dbNode;
        }
        #endregion

        /// <summary>
        /// True makes every reporting loop stop after its current line. False clears the counters
        /// and connectivity state for a new run, but tasks that already exited stay exited until
        /// Flush starts new ones. logFailureAttempts and fileCountRecord are left as they are.
        /// </summary>
        public void SetMigrationTerminated2(bool value)
        {
            logger.Trace(logSourceType, "Start Implementation: SetMigrationTerminated(value={0})", value);
            migrationTerminated = value;
            if (!value)
            {
                logger.Trace(logSourceType, "Updating file counters to 0 as the Value is={0}", value);
                copiedCount = 0; replacedCount = 0; skippedFilesCount = 0; alreadyExistingCount = 0;
                IsFileChannelConnectionLost = false;
                fileChannelConnectivityTimerStarted = false;
                fileChannelConnectivityLostEventRaised = false;
                firstFilePathCameOutTimeInReportingQueue = 0;
                if (fileChannelConnectivityStopWatch.IsRunning)
                {
                    // A stopped stopwatch is left as is here; the next reconnect line calls
                    // Restart anyway.
                    fileChannelConnectivityStopWatch.Reset();
                }
            }
            logger.Trace(logSourceType, "Setting Copied Files={0}, Replaced Files={1}, Skipped Files={2}, AlreadyExisting Files={3}", copiedCount, replacedCount, skippedFilesCount, alreadyExistingCount);
            logger.Trace(logSourceType, "End Implementation: SetMigrationTerminated(value={0})", value);
        }
        /// <summary>
        /// Disposes the two owned data objects once; later calls do nothing because disposed is
        /// already set.
        /// </summary>
        protected void ReleaseResources(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    fileSystemAccess.Dispose();
                    recordStore.Dispose();
                }
                disposed = true;
            }
        }
        bool disposed = false;

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Handler types for the static ConnectionLost and CopyResumed events; neither carries
        /// arguments, so subscribers only learn that the state changed.
        /// </summary>
        public delegate void ConnectionLostHandler();
        public delegate void CopyResumedHandler();
    }
}
