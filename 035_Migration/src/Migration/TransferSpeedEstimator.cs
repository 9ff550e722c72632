/*
 * Measures how fast files move between two machines by timing the copy of a large test file,
 * across a two-packet exchange. StartEstimateTransferSpeed sends a request, and
 * HandleEstimateTransferSpeedRequestPacket answers it: it makes a 500 MiB random test file if none
 * exists and replies with that file's drive and program-data folder.
 * HandleEstimateTransferSpeedInfoPacket then runs GetFileTransferSpeedEstimate. That method starts
 * a copy process, waits on FileCreatedSignal until a FileSystemWatcher sees the test file arrive,
 * and polls the copy's log through GetLatestHistoricalTransferSpeed until the speed settles or the
 * time limit ends. The clamped speed is stored in EstimatedTransferTime, and the test files are
 * then deleted.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using CalvaDex.Packets.MigrationInfo;

namespace Migration
{
    public static class TransferSpeedEstimator
    {
        /// <summary>
        /// Used as the result when no speed sample above zero was measured. It is also the floor a
        /// sample must exceed before the loop may stop early as stable.
        /// </summary>
        public const long DefaultSpeedBytes = 1048576; // Default transfer speed in bytes per second. It is about one MB.
        /// <summary>
        /// Holds the highest sample from the last measurement, before clamping. It is written only
        /// when the watcher signal arrived in time.
        /// </summary>
        public static long LastTransferSpeed = 0;
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(TransferSpeedEstimator);

        /// <summary>
        /// Stays -1 until a measurement ends, and StartEstimateTransferSpeed puts it back to -1 for
        /// each new request. Despite its name, HandleEstimateTransferSpeedInfoPacket stores a speed
        /// in bytes per second here.
        /// </summary>
        public static long EstimatedTransferTime = -1;
        /// <summary>The common application data folder in its Windows form ("C:\ProgramData"); off Windows the setting ProgramDataFolder gives it (its drive letter as in DriveLetterFolders).</summary>
        private static readonly string ProgramDataFolder = ConfigReader.GetValue(SettingScope.Application, "ProgramDataFolder", false) ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// The paths below are built with backslashes and are passed through
        /// DriveLetterMap.ToLocalPath before any file system call. For example, "C:\ProgramData"
        /// gives "C:\ProgramData\DDA\MigrationInfo".
        /// </summary>
        public static readonly string MigrationInfoDirectory = ProgramDataFolder + @"\DDA\MigrationInfo";
        public static readonly string SupportAssistMigrationInfoPath = ProgramDataFolder + @"\SupportAssist\Client\CDM\MigrationInfo";

        /// <summary>
        /// The TestFile folders are where the test file is written locally (TestFileDirectory) and
        /// where the copied file lands and is watched (SupportAssistTestFileDirectory).
        /// </summary>
        public static readonly string TestFileDirectory = MigrationInfoDirectory + @"\TestFile";
        public static readonly string SupportAssistTestFileDirectory = SupportAssistMigrationInfoPath + @"\TestFile";

        public static readonly string TestFilePath = TestFileDirectory + @"\TestFile.txt";
        public static readonly string SupportAssistTestFilePath = SupportAssistTestFileDirectory + @"\TestFile.txt";

        /// <summary>
        /// GetLatestHistoricalTransferSpeed reads speed lines from this log. It is emptied at the
        /// start of each measurement so that lines from an earlier run are not read as samples.
        /// </summary>
        private static readonly string SpeedStatisticsLogFileName = Path.Combine(Constants.DDA.ProgramDataFolder.LogsDirectory, "MetaDataTransferResult.txt");

        /// <summary>
        /// A log line counts as a speed sample only when it contains both this tag and
        /// InformationTag.
        /// </summary>
        private static readonly string TransferFilesTag = ", <|ETA|> ";
        private static readonly string InformationTag = "INFO";

        /// <summary>
        /// The watcher handler sets this event and GetFileTransferSpeedEstimate waits on it. It is
        /// reset before the copy starts and after the measurement ends, so that a file event left
        /// over from an earlier run cannot end the wait.
        /// </summary>
        public static AutoResetEvent FileCreatedSignal = new AutoResetEvent(false);

        public static void CreateTestFile()
        {
            Logger.Debug(logSourceType, "Start Implementation: CreateTestFile");
            try
            {
                // Both folders are made before the file is opened, because File.OpenWrite fails
                // when its folder is missing.
                if (!Directory.Exists(DriveLetterMap.ToLocalPath(MigrationInfoDirectory)))
                {
                    Logger.Debug(logSourceType, "Creating MigrationInfo Directory");
                    DirectoryInfo createTestFileDir = Directory.CreateDirectory(DriveLetterMap.ToLocalPath(MigrationInfoDirectory));
                }
                if (!Directory.Exists(DriveLetterMap.ToLocalPath(TestFileDirectory)))
                {
                    Logger.Debug(logSourceType, "Creating TestFile Directory");
                    DirectoryInfo createTestFileDir = Directory.CreateDirectory(DriveLetterMap.ToLocalPath(TestFileDirectory));
                }

                // regardless of whether the file already exists, we will want to first make sure delete it so it can try again
                if (File.Exists(DriveLetterMap.ToLocalPath(TestFilePath)))
                {
                    Logger.Debug(logSourceType, "Deleting testfile.txt");
                    File.Delete(DriveLetterMap.ToLocalPath(TestFilePath));
                }

                // The test file is written as 500 * 128 = 64,000 blocks of 8,192 bytes, which is
                // 524,288,000 bytes (500 MiB) of random data.
                const int blockSize = 8192;
                var data = new byte[blockSize];
                using (var rng = new RNGCryptoServiceProvider())
                using (var file = File.OpenWrite(DriveLetterMap.ToLocalPath(TestFilePath)))
                {
                    const int sizeInMb = 500;
                    // The old file was deleted above, so this write starts from an empty file.
                    // File.OpenWrite alone would keep any tail that was longer than the new data.
                    for (var i = 0; i < sizeInMb * 128; i++)
                    {
                        rng.GetBytes(data);
                        file.Write(data, 0, data.Length);
                    }
                }

                Logger.Debug(logSourceType, "End Implementation: CreateTestFile");
            }
            catch (Exception exception)
            {
                // Errors are logged and not rethrown, so the caller goes on whether or not a full
                // file was written.
                Logger.ErrorFormat(logSourceType, "Could not create test file. Exception: {0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(exception), exception);
            }
        }

        public static void DeleteTestFile()
        {
            Logger.Debug(logSourceType, "Start Implementation: DeleteTestFile");
            try
            {
                // Both test files are removed: the local source file and the copy that a
                // measurement leaves in the watched folder. Both deletes share one try block, so
                // an error in the first skips the second.
                if (File.Exists(DriveLetterMap.ToLocalPath(TestFilePath)))
                {
                    Logger.Debug(logSourceType, "Deleting testfile.txt");
                    File.Delete(DriveLetterMap.ToLocalPath(TestFilePath));
                }

                if (File.Exists(DriveLetterMap.ToLocalPath(SupportAssistTestFilePath)))
                {
                    Logger.Debug(logSourceType, "Deleting testfile.txt");
                    File.Delete(DriveLetterMap.ToLocalPath(SupportAssistTestFilePath));
                }
            }
            catch (Exception exception)
            {
                Logger.ErrorFormat(logSourceType, "Could not delete test file. Exception: {0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(exception), exception);
            }

            Logger.Debug(logSourceType, "End Implementation: DeleteTestFile");
        }

        /// <summary>
        ///  Estimates the file transfer speed in bytes per second between two drives
        /// </summary>
        public static long GetFileTransferSpeedEstimate(string drivePath, string fileWatcherDirectoryPath)
        {
            Logger.Debug(logSourceType, "Start Implementation: GetFileTransferSpeedEstimate");
            try
            {
                // Old test files are removed first, so the watcher only reports the file that this
                // run's copy creates.
                DeleteTestFile();
                if (File.Exists(SpeedStatisticsLogFileName))
                {
                    Logger.Debug(logSourceType, "Clearing speed statistics log file");
                    File.WriteAllText(SpeedStatisticsLogFileName, "");
                }

                // Sets the upper limit, in seconds, on the sampling loop below. A value that
                // cannot be converted to an integer throws, and the catch below reports it as
                // CdmException.
                var maximumTimeInSecond = Convert.ToInt32(SettingsReader.GetSetting(SettingScope.Application, "TestFileTransferTime", true));

                if (!Directory.Exists(DriveLetterMap.ToLocalPath(SupportAssistMigrationInfoPath)))
                {
                    Logger.Debug(logSourceType, "Creating MigrationInfo Directory");
                    Directory.CreateDirectory(DriveLetterMap.ToLocalPath(SupportAssistMigrationInfoPath));
                }

                if (!Directory.Exists(DriveLetterMap.ToLocalPath(SupportAssistMigrationInfoPath + @"\TestFile")))
                {
                    Logger.Debug(logSourceType, "Creating TestFile Directory");
                    Directory.CreateDirectory(DriveLetterMap.ToLocalPath(SupportAssistMigrationInfoPath + @"\TestFile"));
                }

                // The watcher covers the folder the copy writes into, and both Created and Changed
                // go to the same handler, which sets FileCreatedSignal.
                var watcher = new FileSystemWatcher(DriveLetterMap.ToLocalPath(SupportAssistMigrationInfoPath + @"\TestFile"));

                watcher.EnableRaisingEvents = true;
                watcher.Created += FileSystemWatcher_Created;
                watcher.Changed += FileSystemWatcher_Created;

                // Watch for the creation and renaming of files.
                watcher.NotifyFilter = NotifyFilters.FileName;

                // Only watch the test file.
                watcher.Filter = "TestFile.txt";
                // Clears any earlier Set before the copy starts, so that only this run's file
                // event can satisfy the wait.
                FileCreatedSignal.Reset();

                Logger.Debug(logSourceType, "Calling Rclone file copy over");
                Logger.Debug(logSourceType, $"OldPCDrive: <{drivePath}> and File Watcher : <{SupportAssistMigrationInfoPath}\\TestFile.txt>");

                var transferSpeedInBytesPerSecond = 0L;
                var lastCheckedTransferSpeedInBytesPerSecond = 0L;

                // If shutdown has begun, no copy runs, the speed stays 0, and the method returns
                // DefaultSpeedBytes.
                if (!Environment.HasShutdownStarted)
                {
                    using (var rCloneMoveFileProcess = FileChannelClient.Instance.StartFolderCopyProcess(drivePath, SupportAssistTestFileDirectory, false, fileWatcherDirectoryPath))
                    {
                        if (rCloneMoveFileProcess != null)
                        {
                            Logger.Debug(logSourceType, "Waiting for file created event to be raised");
                            // If the file does not appear within FileCreatedEventTimeout, no
                            // samples are taken and the result falls back to DefaultSpeedBytes.
                            if (FileCreatedSignal.WaitOne(Constants.DDA.CdmRetryConstants.FileCreatedEventTimeout))
                            {
                                const long MinimumTransferSpeedInBytes = DefaultSpeedBytes;    // Minimum transfer speed in bytes for the speed to be considered stable
                                var totalWaitingTimeInSecond = 0;
                                var realTransferSpeedInBytesPerSecond = 0L;
                                var numberOfStableChecking = 0;

                                // One sample is taken per pass, with a sleep of DelayTime seconds
                                // between passes. For example, a 30-second limit and a DelayTime
                                // of 5 allow samples at 0, 5, 10, ..., 30 seconds, which is seven
                                // samples unless the loop stops early.
                                while (totalWaitingTimeInSecond <= maximumTimeInSecond && !Environment.HasShutdownStarted)
                                {
                                    // Passing in the current value means a poll that finds no new
                                    // line keeps the previous sample instead of dropping to 0.
                                    transferSpeedInBytesPerSecond = GetLatestHistoricalTransferSpeed(++numberOfStableChecking, transferSpeedInBytesPerSecond);

                                    // Only the highest sample is kept, and it becomes the result
                                    // rather than the last sample.
                                    if (transferSpeedInBytesPerSecond > realTransferSpeedInBytesPerSecond)
                                    {
                                        realTransferSpeedInBytesPerSecond = transferSpeedInBytesPerSecond;
                                    }

                                    // We will kill Rclone if the speed did not change too much.
                                    var transferSpeedDelta = transferSpeedInBytesPerSecond - lastCheckedTransferSpeedInBytesPerSecond;
                                    Logger.DebugFormat(logSourceType, "Last transfer speeds delta: {0}", transferSpeedDelta);

                                    // The loop stops early when four things hold: the number of
                                    // checks, not seconds, is past
                                    // NumberOfSecondsRCloneIsAllowedToRun; a previous sample
                                    // exists; the current sample is above 1,048,576 bytes per
                                    // second; and the change is under 1,048,576 / 100 = 10,485
                                    // bytes per second. For example, a previous sample of
                                    // 2,000,000 and a current one of 2,005,000 give a delta of
                                    // 5,000, which ends the loop.
                                    if (numberOfStableChecking > Constants.DDA.CdmRetryConstants.NumberOfSecondsRCloneIsAllowedToRun && lastCheckedTransferSpeedInBytesPerSecond > 0 &&
                                        transferSpeedInBytesPerSecond > (MinimumTransferSpeedInBytes) &&
                                        Math.Abs(transferSpeedDelta) < (MinimumTransferSpeedInBytes / 100))
                                    {
                                        // If NumberOfSecondsRCloneIsAllowedToRun did pass and the current transfer speed is bigger the minimum speed
                                        // and transfer speed delta between latest speed and current speed is lower than about 10KB/s, we can assume that the speed is stable
                                        break;
                                    }

                                    lastCheckedTransferSpeedInBytesPerSecond = transferSpeedInBytesPerSecond;

                                    Thread.Sleep(TimeSpan.FromSeconds(Constants.DDA.CdmRetryConstants.DelayTime));
                                    totalWaitingTimeInSecond += Constants.DDA.CdmRetryConstants.DelayTime;
                                }

                                transferSpeedInBytesPerSecond = realTransferSpeedInBytesPerSecond;
                                LastTransferSpeed = transferSpeedInBytesPerSecond;

                                Logger.Debug(logSourceType, "Killing FileTransferUtil process");
                                try
                                {
                                    // The copy is stopped once enough samples exist. An error
                                    // here, for example when the process has already exited, is
                                    // only logged at debug level so the estimate is still
                                    // returned.
                                    rCloneMoveFileProcess.Kill();
                                    rCloneMoveFileProcess.Dispose();
                                }
                                catch (Exception killingRcloneException)
                                {
                                    Logger.DebugFormat(logSourceType, "Could not kill FileTransferUtil. Exception: {0}", MigrationEvents.GetFullExceptionMessage(killingRcloneException), killingRcloneException);
                                }
                            }
                        }
                    }
                }

                // The result is clamped: 0 becomes 1,048,576, and any value from 1 to 524,287
                // becomes 524,288. For example, a measured 300,000 is returned as 524,288, while
                // 3,000,000 is returned as it stands.
                if (transferSpeedInBytesPerSecond == 0)
                {
                    transferSpeedInBytesPerSecond = DefaultSpeedBytes;       // Default transfer speed
                }
                else if (transferSpeedInBytesPerSecond < 512 * 1024)  // If the file transfer speed is falt out, we set the speed to default minimal transfer time which is 0.5 MB/s.
                {
                    transferSpeedInBytesPerSecond = 512 * 1024;
                }

                Logger.Debug(logSourceType, "Transfer speed: " + transferSpeedInBytesPerSecond.ToString(CultureInfo.InvariantCulture));

                Logger.Debug(logSourceType, "End Implementation: GetFileTransferSpeedEstimate");

                watcher.Created -= FileSystemWatcher_Created;
                watcher.Dispose();

                FileCreatedSignal.Reset();

                return transferSpeedInBytesPerSecond;
            }
            catch (Exception exception)
            {
                Logger.ErrorFormat(
                    logSourceType,
                    "Unable to calculate estimated transfer time. Exception: {0}. StackTrace: {1}",
                    MigrationEvents.GetFullExceptionMessage(exception),
                    exception);
                // Any failure while measuring surfaces to callers as CdmException 2609, not
                // as the original exception type.
                throw new CdmException((int)ErrorTypes.EstimateTransferTimeFailed, false, new string[0]);
            }
        }

        // Extracting latest speed information from console info
        private static long GetLatestHistoricalTransferSpeed(int transferNumber, long latestTransferSpeed)
        {
            // Returns the speed parsed from the last matching line in the log, or returns
            // latestTransferSpeed unchanged when the log is missing, holds no matching line, or
            // cannot be read.
            if (File.Exists(SpeedStatisticsLogFileName))
            {
                var numberOfHistoricalLogsFound = 0;
                Logger.DebugFormat(logSourceType, "Log file found: <!{0}!>", SpeedStatisticsLogFileName);
                var bakLogFile = $"{SpeedStatisticsLogFileName}.bak";
                try
                {
                    // The log is read through a copy instead of being read directly. File.Copy
                    // throws IOException if the .bak file already exists; that is caught below,
                    // and the finally block removes the .bak file so the next poll can copy again.
                    File.Copy(SpeedStatisticsLogFileName, bakLogFile);

                    var metaDataLines = File.ReadAllLines(bakLogFile);

                    if (metaDataLines.Length != 0)
                    {
                        Logger.Debug(logSourceType, "Found log lines. Processing logs");
                        // The whole log is scanned on every poll, and each matching line replaces
                        // the value, so only the newest sample survives.
                        foreach (var line in metaDataLines)
                        {
                            if (line.Contains(InformationTag))
                            {
                                if (line.Contains(TransferFilesTag))
                                {
                                    numberOfHistoricalLogsFound++;

                                    var transferSpeedInLastSeconds = FileStatusReporter.ParseBytesPerSecond(line);
                                    Logger.InfoFormat(logSourceType, "Transfer speed sample {0} = {1}", numberOfHistoricalLogsFound, transferSpeedInLastSeconds);
                                    latestTransferSpeed = transferSpeedInLastSeconds;
                                }
                            }
                        }

                        // transferNumber is used only in this log line.
                        Logger.DebugFormat(logSourceType, "Test no = {0} Transfer speed = {1}", transferNumber, latestTransferSpeed);
                    }
                }
                catch (IOException exp)
                {
                    Logger.Error(logSourceType, "Unable to access speed statistics logs. " + exp);
                }
                finally
                {
                    try
                    {
                        Logger.DebugFormat(logSourceType, "Deleting bak Log file found: <!{0}!>", bakLogFile);
                        File.Delete(bakLogFile);
                    }
                    catch (IOException exp)
                    {
                        Logger.Error(logSourceType, "Unable to access speed statistics logs. " + exp);
                    }
                }
            }

            return latestTransferSpeed;
        }

        private static void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            Logger.Debug(logSourceType, "Start Implementation: FileSystemWatcher_Created");
            // This runs on the watcher's thread and releases the WaitOne in
            // GetFileTransferSpeedEstimate. AutoResetEvent lets a single waiter through for each
            // Set.
            FileCreatedSignal.Set();
            Logger.Debug(logSourceType, "End Implementation: FileSystemWatcher_Created");
        }

        public static void StartEstimateTransferSpeed()
        {
            Logger.Debug(logSourceType, "Start Implementation: StartEstimateTransferSpeed");
            // Sets the estimate back to the unset value, so readers can tell that a new result has
            // not arrived yet. If there is no connection, nothing is sent and the value stays at
            // -1.
            EstimatedTransferTime = -1;
            Logger.Debug(logSourceType, "Sending request for test file details");
            RoutePolicy.GetConnection()?.ShutDown(new EstimateTransferSpeedRequestPacket(), false);

            Logger.Debug(logSourceType, "End Implementation: StartEstimateTransferSpeed");
        }

        public static EstimateTransferSpeedInfoPacket HandleEstimateTransferSpeedRequestPacket()
        {
            Logger.Debug(logSourceType, "Start Implementation: HandleEstimateTransferSpeedRequestPacket");
            // A test file is reused when it already exists. It is built only when it is missing,
            // and building it writes 500 MiB before the reply is sent.
            if (!File.Exists(DriveLetterMap.ToLocalPath(TestFilePath)))
            {
                CreateTestFile();
            }

            // Takes the part before the first backslash. For example,
            // "C:\ProgramData\DDA\MigrationInfo\TestFile" gives "C:".
            string oldPcDriveLetter = TestFileDirectory.Split(new[] { '\\' })[0];
            var response = new EstimateTransferSpeedInfoPacket();
            response.OldPCDrive = oldPcDriveLetter;

            // The receiver builds the test file's folder on the old PC's drive from this folder's path below its root.
            response.AppDataPath = ProgramDataFolder;

            var result = response;
            // The reply is both handed to the connection, when there is one, and returned to the
            // caller.
            RoutePolicy.GetConnection()?.ShutDown(result, false);
            Logger.Debug(logSourceType, "End Implementation: HandleEstimateTransferSpeedRequestPacket");
            return result;
        }

        public static void HandleEstimateTransferSpeedInfoPacket(EstimateTransferSpeedInfoPacket estimateTransferSpeedInfo)
        {
            if (estimateTransferSpeedInfo == null)
            {
                throw new ArgumentNullException(nameof(estimateTransferSpeedInfo));
            }

            Logger.Debug(logSourceType, "Start Implementation: HandleEstimateTransferSpeedInfoPacket");
            // Without a rooted path, no measurement runs and EstimatedTransferTime keeps its
            // current value, which is -1 after StartEstimateTransferSpeed.
            if (Path.IsPathRooted(DriveLetterMap.ToLocalPath(estimateTransferSpeedInfo.AppDataPath)))
            {
                if (!Environment.HasShutdownStarted)
                {
                    Logger.DebugFormat(logSourceType, "Path is rooted");
                    // Substring(3) drops a three-character root such as "C:\". For example,
                    // "C:\ProgramData" gives "ProgramData\DDA\MigrationInfo\TestFile" as the
                    // source folder below the drive. A CdmException from the estimate propagates
                    // and skips the DeleteTestFile call below.
                    EstimatedTransferTime = GetFileTransferSpeedEstimate(
                        estimateTransferSpeedInfo.OldPCDrive,
                        estimateTransferSpeedInfo.AppDataPath.Substring(3) + @"\DDA\MigrationInfo\TestFile");
                }
            }

            // Removes both the local test file and the copied one that the measurement left in the
            // watched folder.
            DeleteTestFile();
            Logger.Debug(logSourceType, "End Implementation: HandleEstimateTransferSpeedInfoPacket");
        }
    }
}
