/*
 * Computes how many bytes of files on the old PC already exist on the new PC, one drive or folder
 * pair at a time. Start pairs old and new drives (PermuteDrives, plus the combined-drive folders
 * found by FindLogicalDrives). For each pair it runs a drive task that builds a
 * PermutationFileTracker and a PermutationDuplicateCheck, registers them under a new permutation
 * ID, starts the check and then waits to stop it. The packet handlers route file search packets
 * from the other side to the same helpers through the shared dictionary. Results are stored in
 * DuplicateSizeContainer.DuplicateSizes, keyed by permutation ID. Initialize must run before Start
 * because it loads every timeout, depth and concurrency setting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalvaDex.Packets.DuplicateCheck;

namespace Migration
{
    public static class DuplicateCheckCoordinator
    {
        public static string OldPCLoggedInUserHomeLocation { get; private set; }

        #region Variables

        /// <summary>
        /// Set by Initialize and passed to each PermutationRunner and to
        /// DuplicateCheckTimeoutEvent, so this side reports which role it has in the pair.
        /// </summary>
        private static bool _isNewPC;
        /// <summary>
        /// After Initialize this holds milliseconds despite its name, and it is passed directly to
        /// Task.Wait as the first interval a permutation's check gets.
        /// </summary>
        private static int DuplicateCheckPerPairTimeoutInSeconds; //Time interval to check in seconds per pair.
        /// <summary>
        /// Also holds milliseconds after Initialize; it bounds each permutation's wait and the
        /// final Task.WaitAll in Start.
        /// </summary>
        private static int DuplicateCheckPerPairMaxTimeoutInSeconds; //Maximum time to wait in seconds per pair.
        private static int DuplicateCheckTimeoutIterations; // Number of check intervals within the maximum wait time
        /// <summary>
        /// WaitForDuplicateCheck stops a check at once only when the tracker's depth is strictly
        /// greater than this value; an unparsable setting leaves it 0.
        /// </summary>
        private static int DuplicateCheckMinDepth; //Minimum depth to achieve for FileCheckPermutations.
        /// <summary>
        /// Set in Start before PermuteDrives reads it as the new PC side of the user home pair.
        /// </summary>
        private static string UserHomeFolder;
        /// <summary>
        /// Values below 1, including 0 from a missing or unparsable setting, make Start start each
        /// drive task directly instead of queueing it on the limited scheduler.
        /// </summary>
        private static int MaxNumberOfDriveConcurrentTasks; // Maximum number of concurrent tasks to run for drive permutations

        private static readonly ILogger Logger = LogManager.Instance.GetLogger(StringHolder.Text);

        private static readonly Type logSourceType = typeof(DuplicateCheckCoordinator);

        /// <summary>
        /// Composite format string whose {0} is replaced by an old PC drive letter; appended to a
        /// new PC drive name, it gives the folder that holds that old drive's data. PermuteDrives
        /// uses this cached copy, while FindLogicalDrives reads the setting again on each pair.
        /// </summary>
        private static readonly string MigrationCombinedDriveString =
            ConfigReader.ReadSetting(SettingScope.AppSettings, "MigrationCombinedDriveString", true);

        /// <summary>
        /// Maps permutation ID to its search helper. Start fills it and the request handler can add
        /// to it; the response handler and TryGetFileSearchHelper only read it. Start clears it at
        /// the beginning of each run.
        /// </summary>
        private static ConcurrentDictionary<Guid, PermutationDuplicateCheck>
            DrivePermutationFileSearchHelperDictionary = new ConcurrentDictionary<Guid, PermutationDuplicateCheck>();

        /// <summary>
        /// One-slot semaphore held for the whole run of Start. A CurrentCount of 0 means a run is
        /// in progress.
        /// </summary>
        private static readonly SemaphoreSlim isStarted = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Makes the CurrentCount check and the Wait on isStarted one step, so two callers cannot
        /// both see a free slot.
        /// </summary>
        private static readonly SemaphoreSlim initializeLock = new SemaphoreSlim(1, 1);
        #endregion


        /// <summary>
        /// Initialize to setup variable and callback registration
        /// </summary>
        /// <param name="isNewPC">Is this a new PC</param>
        public static void Initialize(bool isNewPC)
        {
            Logger.Trace(logSourceType, $"Start Implementation: Initialize isNewPc-{isNewPC}");

            Logger.Trace(logSourceType, "Registering callback DuplicateCheck");
            RegisterControlChannelCallback();
            Logger.Trace(logSourceType, "Setting new PC flag to be used later");
            _isNewPC = isNewPC;

            // A setting that is missing or not an integer makes TryParse set the field to 0.
            Int32.TryParse(ConfigReader.ReadSetting(SettingScope.AppSettings, "DuplicateCheckPerPairTimeoutInSeconds", true),
                out DuplicateCheckPerPairTimeoutInSeconds);
            Int32.TryParse(ConfigReader.ReadSetting(SettingScope.AppSettings, "DuplicateCheckPerPairMaxTimeoutInSeconds", true),
                out DuplicateCheckPerPairMaxTimeoutInSeconds);
            Int32.TryParse(ConfigReader.ReadSetting(SettingScope.AppSettings, "DuplicateCheckMinDepth", true),
                out DuplicateCheckMinDepth);
            Int32.TryParse(ConfigReader.ReadSetting(SettingScope.AppSettings, "MaxNumberOfDriveConcurrentTasks", true),
                out MaxNumberOfDriveConcurrentTasks);

            // convert these to milliseconds
            DuplicateCheckPerPairTimeoutInSeconds = DuplicateCheckPerPairTimeoutInSeconds * 1000;
            DuplicateCheckPerPairMaxTimeoutInSeconds = DuplicateCheckPerPairMaxTimeoutInSeconds * 1000;

            // Example: settings 5 and 60 become 5000 and 60000 ms, giving 12 iterations. The
            // per-pair interval setting must parse to a nonzero value, since it is the divisor
            // here.
            DuplicateCheckTimeoutIterations = DuplicateCheckPerPairMaxTimeoutInSeconds / DuplicateCheckPerPairTimeoutInSeconds;
            Logger.Trace(logSourceType, "End Implementation: Initialize");
        }

        /// <summary>
        /// This method is used to Register Control Channel Callback
        /// </summary>
        public static void RegisterControlChannelCallback()
        {
            Logger.Trace(logSourceType, "Start Implementation: RegisterCOntrolChannelCallback");
            DuplicateCheckHandler.RegisterCallback();
            Logger.Trace(logSourceType, "End Implementation: RegisterCOntrolChannelCallback");
        }

        #region Duplicate size computation

        /// <summary>
        /// Start:
        ///     This is the most high level task. Uses PermuteDrives, FindLogicalDrives & StartDuplicateCheckTask to
        ///     find the duplicate size for drives and folders.
        /// </summary>
        /// <param name="oldPCDrives">Drives on old PC</param>
        /// <param name="newPCDrives">Drives on new PC</param>
        /// <param name="loggedInUserProfileDirectory">Logged in User Profile Directory</param>
        public static void Start(List<DriveData> oldPCDrives, List<DriveData> newPCDrives, string loggedInUserProfileDirectory = null)
        {
            // Set when another call to Start already holds isStarted.
            bool multiThreadTimeOut = false;

            Logger.Trace(logSourceType, "Start Implementation: Start");
            //This lock is put here because this method is not supposed to do a executed again before
            //its first execution is completed.
            initializeLock.Wait();
            // A second caller sees the count at 0 and still waits on isStarted, so it blocks until
            // the running Start finishes. It then returns without doing work, and its finally
            // releases the slot it took.
            if (isStarted.CurrentCount < 1)
                multiThreadTimeOut = true;
            isStarted.Wait();

            try
            {
                // Released first inside the try so that both the skip path and the work path free
                // the lock, letting the next caller make its own check.
                initializeLock.Release();
                if (multiThreadTimeOut)
                {
                    Logger.Trace(logSourceType, "Start was already in progress. Skipping subsequent call.");
                    return;
                }
                // Start in progress.
                DrivePermutationFileSearchHelperDictionary.Clear();

                // The scheduler is disposed only after both Task.WaitAll calls below, so every
                // queued drive task has finished before disposal.
                using (LimitedConcurrencyTaskScheduler taskScheduler = new LimitedConcurrencyTaskScheduler(MaxNumberOfDriveConcurrentTasks)) // Function level scheduler for drive permutations
                {
                    Logger.Trace(logSourceType, "Processing for new PC");

                    Logger.Trace(logSourceType, "Creating Duplicate Size container");
                    Stopwatch timer = new Stopwatch();
                    timer.Start();
                    // Cleared even when a drive list is null, so such a call leaves no sizes from
                    // a previous run.
                    DuplicateSizeContainer.DuplicateSizes.Clear();

                    #region Find duplicate size for folders found on new & old PC

                    // If either list is null, nothing is computed and only the elapsed time is
                    // logged.
                    if (oldPCDrives != null && newPCDrives != null)
                    {
                        #region Find logical drives from drives

                        Logger.Trace(logSourceType, "Finding logical drives");

                        // Appends the combined-drive folders to the caller's own newPCDrives list.
                        // Their names are longer than a drive root, so PermuteDrives pairs each of
                        // them only with its matching old drive.
                        newPCDrives.AddRange(FindLogicalDrives(oldPCDrives, newPCDrives));

                        #endregion 

                        // Set the user home locations from whatever string is available
                        Logger.Trace(logSourceType, "Setting User home locations");

                        // Must be set before PermuteDrives, which reads it for the user home pair.
                        UserHomeFolder = AccountPictureHelper.GetUserHomeFolder();
                        // A null argument keeps whatever value MigrationSettings already holds;
                        // PermuteDrives adds the home pair only when that value is not null.
                        if (loggedInUserProfileDirectory != null)
                        {
                            MigrationSettings.OldPCLoggedInUserHomeLocation = loggedInUserProfileDirectory;
                        }
                        else
                        {
                            MigrationSettings.OldPCLoggedInUserHomeLocation = MigrationSettings.OldPCLoggedInUserHomeLocation;
                        }

                        #region Declare concurrent values

                        // Collects the inner duplicate check tasks so Start can wait on them after
                        // every drive task has returned.
                        ConcurrentBag<Task> duplicateCheckTaskBag = new ConcurrentBag<Task>();

                        #endregion 

                        #region Loop through permutation and send calculations to other threads

                        #region Find permutation

                        Logger.Trace(logSourceType, "Finding Drive permutation");
                        // Each tuple is (old PC path, new PC path). The user home pair comes first
                        // when it exists.
                        List<Tuple<string, string>> permutationList = PermuteDrives(oldPCDrives, newPCDrives);

                        #endregion

                        // Drive tasks are created unstarted and collected here, so all of them are
                        // built before any is started or queued.
                        ConcurrentBag<Task> duplicateFolderCheckTaskBag = new ConcurrentBag<Task>();

                        foreach (Tuple<string, string> permutation in permutationList)
                        {
                            // Paths longer than four characters, such as the user home path, are
                            // logged inside <! !> markers; short drive roots are logged bare. The
                            // same test is used for each log line on a permutation.
                            if (permutation.Item1.Length > 4)
                            {
                                Logger.Trace(logSourceType, $"Creating task for drive permutation:: Old PC Drive: <!{permutation.Item1}!>; New PC Drive: <!{permutation.Item2}!>");
                            }
                            else
                            {
                                Logger.Trace(logSourceType, $"Creating task for drive permutation:: Old PC Drive: {permutation.Item1}; New PC Drive: {permutation.Item2}");
                            }


                            // Each drive task owns one permutation. It builds that permutation's
                            // state, starts the inner check and then blocks in
                            // WaitForDuplicateCheck, so its run time includes the whole wait.
                            Task driveTask = new Task(() =>
                            {
                                if (permutation.Item1.Length > 4)
                                {
                                    Logger.Trace(logSourceType, $"Processing for drive permutation:: Old PC Drive: <!{permutation.Item1}!>; New PC Drive: <!{permutation.Item2}!>");
                                }
                                else
                                {
                                    Logger.Trace(logSourceType, $"Processing for drive permutation:: Old PC Drive: {permutation.Item1}; New PC Drive: {permutation.Item2}");
                                }

                                // New lists and counters for each permutation. The tracker holds
                                // them, and ProcessDuplicateCheck and FinalizeDuplicateAggregate
                                // later read them back from the tracker.
                                InclusionList oldPcInclusionList = new InclusionList();
                                InclusionList newPcInclusionList = new InclusionList();
                                Counter duplicateFileSize = new Counter();
                                Counter oldPcProcessedSize = new Counter();
                                Counter newPcProcessedSize = new Counter();
                                Counter previousLevelDuplicateSize = new Counter();
                                Counter currentLevelDuplicateSize = new Counter();

                                PermutationFileTracker fileRegistry = new PermutationFileTracker(oldPcInclusionList,
                                    newPcInclusionList, duplicateFileSize, previousLevelDuplicateSize,
                                    currentLevelDuplicateSize, oldPcProcessedSize, newPcProcessedSize);

                                // The tracker's ID is the single key used for this permutation in
                                // DuplicateSizes, in the helper dictionary and in stop packets.
                                Guid
                                    permutationId = fileRegistry.PermutationId;

                                // Puts in a zero-size entry for the pair before the check runs.
                                // ProcessDuplicateCheck finds it by path to add its result, and a
                                // user home permutation finds its parent drive entry the same way.
                                DuplicateSizeContainer.DuplicateSizes.TryAdd(permutationId, Tuple.Create(permutation, 0L));

                                // PermutationDuplicateCheck takes the pair as (new PC path, old PC path) here and
                                // in StartDuplicateCheckTask: it sends Item2 to the old PC's file search and
                                // searches Item1 on this PC.
                                PermutationDuplicateCheck searchHelper = new PermutationDuplicateCheck(permutationId,
                                    new PermutationRunner(_isNewPC, permutationId), Tuple.Create(permutation.Item2, permutation.Item1), fileRegistry);

                                if (permutation.Item1.Length > 4)
                                {
                                    Logger.Trace(logSourceType, $"Generated permutation ID {permutationId} for permutation: <!{permutation.Item1}!>, <!{permutation.Item2}!>");
                                }
                                else
                                {
                                    Logger.Trace(logSourceType, $"Generated permutation ID {permutationId} for permutation: {permutation.Item1}, {permutation.Item2}");
                                }
                            

                                // Registered before the inner task starts, so file search packets
                                // for this ID reach this helper instead of making the request
                                // handler create another one.
                                DrivePermutationFileSearchHelperDictionary.TryAdd(permutationId, searchHelper);
                                //Driver permutation level aggregrator

                                Task dupliateCheckPairedTask = new Task(() =>
                                {
                                    // Exceptions are logged as warnings inside the task, so the
                                    // task does not fault and Task.WaitAll in Start does not throw
                                    // an AggregateException for a single failing permutation.
                                    try
                                    {
                                        ProcessDuplicateCheck(searchHelper, permutation, fileRegistry);
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Warn(logSourceType, $"Duplicate Check for permutation ID: {permutationId}", e);
                                    }
                                });
                                //Task level aggregrator
                                duplicateCheckTaskBag.Add(dupliateCheckPairedTask);
                                dupliateCheckPairedTask.Start();

                                // Blocks this drive task until the check completes, stops, or its
                                // maximum wait runs out.
                                WaitForDuplicateCheck(dupliateCheckPairedTask, searchHelper, fileRegistry, permutationId);
                            });

                            if (permutation.Item1.Length > 4)
                            {
                                Logger.Trace(logSourceType, $"Scheduling task for drive permutation:: Old PC Drive: <!{permutation.Item1}!>; New PC Drive: <!{permutation.Item2}!>");
                            }
                            else
                            {
                                Logger.Trace(logSourceType, $"Scheduling task for drive permutation:: Old PC Drive: {permutation.Item1}; New PC Drive: {permutation.Item2}");
                            }

                            // Collected here, and started or queued only in the loop below.
                            duplicateFolderCheckTaskBag.Add(driveTask);
                        }

                        // Start all the tasks
                        foreach (Task driveTask in duplicateFolderCheckTaskBag)
                        {
                            // With no concurrency limit configured, every drive task is started at
                            // once.
                            if (MaxNumberOfDriveConcurrentTasks < 1)
                            {
                                driveTask.Start();
                            }
                            else
                            {
                                taskScheduler.Enqueue(driveTask);
                            }
                        }
                        

                        Logger.Trace(logSourceType, "Finished scheduling duplicate check. Waiting for all permutations to finish");

                        // Waits with no timeout for every drive task. Each one returns only after
                        // WaitForDuplicateCheck has decided to stop its permutation.
                        Task.WaitAll(duplicateFolderCheckTaskBag.ToArray());

                        Logger.Info(logSourceType, "Waiting for all duplicate permutations to complete");
                        // The timeout is in milliseconds. Inner checks still running when it
                        // expires are left running, and Start goes on to log the time.
                        Task.WaitAll(duplicateCheckTaskBag.ToArray(), DuplicateCheckPerPairMaxTimeoutInSeconds);

                        #endregion
                    }
                    #endregion

                    timer.Stop();
                    Logger.Info(logSourceType, "Duplicate file check took {0} seconds", timer.Elapsed.TotalSeconds);
                }    
            }
           
            finally // All transactions must end.
            {
                // Released in finally so that a later Start can run even after an exception here.
                isStarted.Release();
            }

            Logger.Trace(logSourceType, "End Implementation: Start");
        }

        /// <summary>
        /// Waits for the duplicate check of one drive permutation and stops it when the wait time is over
        /// or the minimum depth has been reached.
        /// </summary>
        /// <param name="duplicateCheckTask">Running duplicate check task</param>
        /// <param name="searchHelper">Search helper of the permutation</param>
        /// <param name="fileRegistry">Tracker of the permutation</param>
        /// <param name="permutationId">Permutation ID</param>
        private static void WaitForDuplicateCheck(Task duplicateCheckTask, PermutationDuplicateCheck searchHelper,
            PermutationFileTracker fileRegistry, Guid permutationId)
        {
            // Stays true only if the loop exits without completing or deciding a stop; the check
            // after the loop relies on this.
            bool waitingForDuplicateCheck = true;
            DateTime startTime = DateTime.Now;
            int depth = 0;

            // Every path through the body either sets the flag to false or breaks, so the body
            // runs at most once. The check gets one interval, and the stop decision follows it.
            // The body is skipped if a stop was already sent or the maximum wait is not positive.
            while (waitingForDuplicateCheck
                   && DuplicateCheckPerPairMaxTimeoutInSeconds - (DateTime.Now - startTime).TotalMilliseconds > 0
                   && !MigrationSettings.MigrationStopSent)
            {
                // Wait returns true when the task finished within the interval in milliseconds. An
                // interval of 0 only tests whether it has already finished.
                if (duplicateCheckTask.Wait(DuplicateCheckPerPairTimeoutInSeconds))
                {
                    waitingForDuplicateCheck = false;
                    Logger.Info(logSourceType, "DuplicateCheck timeout. SUCCESS - DuplicateCheck Task Complete for PermutationId: {0}", permutationId);
                    continue;
                }

                // Checked again after the interval, so a migration stop that arrives during the
                // wait ends this without a stop packet from here; the check after the loop then
                // sends one.
                if (MigrationSettings.MigrationStopSent)
                {
                    Logger.Trace(logSourceType, "Migration stop sent. Stopping duplicate check");
                    break;
                }

                // Depth is read from the shared tracker that the running check updates.
                depth = fileRegistry.Depth;
                if (depth > DuplicateCheckMinDepth)
                {
                    Logger.Info(logSourceType, "DuplicateCheck timeout. SUCCESS stopped before depth: {0}. reached minDepth: {1}. permutationId: {2}", depth, DuplicateCheckMinDepth, permutationId);
                    waitingForDuplicateCheck = false;
                    Logger.Info(logSourceType, "DuplicateCheck timeout. depth: {0} reached minDepth: {1}. Sending stop DuplicateCheck packet. permutationId: {2}", depth, DuplicateCheckMinDepth, permutationId);
                    StopDuplicateCheck(permutationId);
                }
                else
                {
                    // Example: maximum 60000 ms and 5000 ms elapsed gives 55000 ms left for both
                    // event waits together.
                    int maxWaitTime = GetRemainingWaitTime(startTime);
                    Logger.Info(logSourceType, "DuplicateCheck timeout. Initiated. Waiting for events to finish. depth: {0} reached minDepth: {1}, maxWaitTime: {2}. permutationId: {3}", depth, DuplicateCheckMinDepth, maxWaitTime, permutationId);

                    bool newPcFinished = false;
                    // When no time is left, each side is still given one second, so the total wait
                    // can exceed the maximum by up to two seconds.
                    if (!(maxWaitTime <= 0
                            ? searchHelper.newPcFinished.WaitOne(1000)
                            : searchHelper.newPcFinished.WaitOne(maxWaitTime)))
                    {
                        Logger.Info(logSourceType, "DuplicateCheck timeout. FAILURE. New PC did not finish depth: {0} before timeout. reached minDepth: {1}, maxWaitTime: {2}. permutationId: {3}", depth, DuplicateCheckMinDepth, maxWaitTime, permutationId);
                    }
                    else
                    {
                        newPcFinished = true;
                    }

                    // Recomputed so the old PC wait gets only what the new PC wait left over.
                    maxWaitTime = GetRemainingWaitTime(startTime);
                    if (!(maxWaitTime <= 0
                            ? searchHelper.oldPcFinished.WaitOne(1000)
                            : searchHelper.oldPcFinished.WaitOne(maxWaitTime)))
                    {
                        Logger.Info(logSourceType, "DuplicateCheck timeout. FAILURE. Old PC did not finish depth: {0} before timeout. reached minDepth: {1}, maxWaitTime: {2}. permutationId: {3}", depth, DuplicateCheckMinDepth, maxWaitTime, permutationId);
                    }
                    else if (newPcFinished)
                    {
                        Logger.Info(logSourceType, "DuplicateCheck timeout. SUCCESS. Stopped at depth: {0} reached minDepth: {1}. permutationId: {2}", depth, DuplicateCheckMinDepth, permutationId);
                    }

                    waitingForDuplicateCheck = false;
                    StopDuplicateCheck(permutationId);
                }
            }

            // Still true when the loop ended through the migration stop break, or never ran at
            // all. A stop is sent so neither side keeps searching.
            if (waitingForDuplicateCheck)
            {
                Logger.Info(logSourceType, "DuplicateCheck timeout. FAILURE - depth: {0} didn't reached minDepth: {1}. Sending stop DuplicateCheck packet. permutationId: {2}", depth, DuplicateCheckMinDepth, permutationId);
                StopDuplicateCheck(permutationId);
            }
        }

        /// <summary>
        /// Remaining wait time in milliseconds since the given start time.
        /// </summary>
        private static int GetRemainingWaitTime(DateTime startTime)
        {
            // Negative once more time than the maximum has passed; callers treat 0 or less as one
            // second.
            int elapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
            return DuplicateCheckPerPairMaxTimeoutInSeconds - elapsed;
        }

        /// <summary>
        /// Marks the duplicate check of the permutation as timed out and asks the other side to stop it.
        /// </summary>
        private static void StopDuplicateCheck(Guid permutationId)
        {
            // Marks the timeout locally first, then sends the stop packet to the other side. With
            // no connection, the packet is skipped and only the local event fires.
            PermutationDuplicateCheck.DuplicateCheckTimeoutEvent(permutationId, _isNewPC);
            RoutePolicy.GetConnection()?.ShutDown(new StopDuplicateCheckPacket(permutationId), false);
        }

        /// <summary>
        /// Runs the duplicate check of one permutation and updates the duplicate size of the permutation
        /// and, for user home locations, of its parent drive permutation.
        /// </summary>
        /// <param name="searchHelper">Search helper of the permutation</param>
        /// <param name="permutation">Old PC path ; New PC path</param>
        /// <param name="fileRegistry">Tracker of the permutation</param>
        private static void ProcessDuplicateCheck(PermutationDuplicateCheck searchHelper, Tuple<string, string> permutation,
            PermutationFileTracker fileRegistry)
        {
            // Reads the state that Start put into the tracker, so these are the same objects the
            // running check updates.
            Guid permutationId = fileRegistry.PermutationId;
            InclusionList oldPcInclusionList = fileRegistry.oldPCInclusionList;
            InclusionList newPcInclusionList = fileRegistry.newPCInclusionList;
            Counter duplicateFileSize = fileRegistry.duplicateFileSizeAggregator;

            // Stays 0 when a migration stop was already sent; FinalizeDuplicateAggregate then adds
            // nothing for level 0.
            int currentLevel = 0;
            if (!MigrationSettings.MigrationStopSent)
            {
                // Blocks until the check returns the level it reached, which decides how the last
                // level is folded into the total.
                currentLevel = searchHelper.StartDuplicateCheckTask(Tuple.Create(permutation.Item2, permutation.Item1), fileRegistry, oldPcInclusionList, newPcInclusionList);
                Logger.Trace(logSourceType, "Exited from StartDuplicateCheckTask");
            }

            // Finalizes only when the helper reports a non-empty inclusion list.
            if (!searchHelper.IsInclusionListZero())
            {
                Logger.Trace(logSourceType, $"Inclusion List not zero. FinalizeDuplicateSizeAggregator. PermutationId: {permutationId}");
                FinalizeDuplicateAggregate(currentLevel, fileRegistry);
            }

            Logger.Trace(logSourceType, $"Trying to update duplicate: <!{permutation.Item1}!> -|- <!{permutation.Item2}!> Duplicate Size = {duplicateFileSize.GetCount()} PermutationId: {permutationId}");

            // Finds the entry by exact, case-sensitive match on (old path, new path). Start added
            // one for this pair, and FirstOrDefault takes the first entry if several match. With
            // no match, Value is null and nothing is updated.
            KeyValuePair<Guid, Tuple<Tuple<string, string>, long>> existingPermutation =
                DuplicateSizeContainer.DuplicateSizes.FirstOrDefault(entry =>
                    entry.Value.Item1.Item1.Equals(permutation.Item1, StringComparison.InvariantCulture)
                    && string.Equals(entry.Value.Item1.Item2, permutation.Item2, StringComparison.InvariantCulture));

            long duplicateSize = 0;
            Guid existingKey = existingPermutation.Key;
            Tuple<Tuple<string, string>, long> existingValue = existingPermutation.Value;
            if (existingValue != null)
            {
                Logger.Debug(logSourceType, "Found duplicate drive permutation");
                long previousDuplicateSize = existingValue.Item2;
                Logger.Trace(logSourceType, "Index is not null. Setting Duplicate size");
                // Adds to what the entry already holds. For a drive pair, that can include a user
                // home permutation's result added earlier as its parent.
                duplicateSize = duplicateFileSize.GetCount() + previousDuplicateSize;
                Tuple<Tuple<string, string>, long> updatedValue = Tuple.Create(existingValue.Item1, duplicateSize);
                // TryUpdate replaces the entry only if it still holds existingValue. If another
                // permutation changed it meanwhile, the entry keeps that other value.
                DuplicateSizeContainer.DuplicateSizes.TryUpdate(existingKey, updatedValue, existingValue);

                // Long old paths are logged inside markers. Otherwise only the first character of
                // each path is logged, and the message names the combined-drive case when the new
                // path is longer than a root.
                if (permutation.Item1.Length > 4)
                {
                    Logger.Trace(logSourceType, $"Duplicate for permutation: <!{updatedValue.Item1.Item1}!> -|- <!{updatedValue.Item1.Item2}!> Duplicate Size = {duplicateSize}, Previous DuplicateSize: {previousDuplicateSize} PermutationId: {permutationId}");
                }
                else if (permutation.Item2.Length > 3)
                {
                    Logger.Trace(logSourceType, $"Duplicate for permutation (Migration_X_Drive): {{{updatedValue.Item1.Item1[0]} -|- {updatedValue.Item1.Item2[0]}}} Duplicate Size = {duplicateSize}, Previous DuplicateSize: {previousDuplicateSize} PermutationId: {permutationId}");
                }
                else
                {
                    Logger.Trace(logSourceType, $"Duplicate for permutation : {{{updatedValue.Item1.Item1[0]} -|- {updatedValue.Item1.Item2[0]}}} Duplicate Size = {duplicateSize}, Previous DuplicateSize: {previousDuplicateSize} PermutationId: {permutationId}");
                }
            }

            // Splitting on backslash, "C:\" gives two parts ("C:" and ""), while a home path such
            // as "C:\Users\x" gives three. Only the longer case counts as a user home pair.
            if (permutation?.Item2.Split('\\').Length > 2)
            {
                Logger.Trace(logSourceType, "user home location drive permutation found. Adding this permutations duplicate size to parent drives permutation");
                // The first three characters give each side's drive root. Example: ("C:\Users\a",
                // "D:\Users\b") looks up the ("C:\", "D:\") drive entry.
                existingPermutation = DuplicateSizeContainer.DuplicateSizes.FirstOrDefault(entry =>
                    string.Equals(entry.Value.Item1.Item1, permutation?.Item1.Substring(0, 3), StringComparison.InvariantCulture)
                    && string.Equals(entry.Value.Item1.Item2, permutation?.Item2.Substring(0, 3), StringComparison.InvariantCulture));
                existingKey = existingPermutation.Key;
                existingValue = existingPermutation.Value;
                if (existingValue != null)
                {
                    Logger.Trace(logSourceType, "Found duplicate drive permutation");
                    long parentDuplicateSize = existingValue.Item2;
                    Logger.Info(logSourceType, "Found duplicate parent drive permutation. Duplicate Size of parent permutation: {0}, Permutation ID: {1}", parentDuplicateSize, permutationId);
                    // Example: parent entry 500 and home duplicates 200 give 700. The home bytes
                    // are also kept in the home pair's own entry.
                    duplicateSize = duplicateFileSize.GetCount() + parentDuplicateSize;
                    Tuple<Tuple<string, string>, long> updatedParentValue = Tuple.Create(existingValue.Item1, duplicateSize);
                    DuplicateSizeContainer.DuplicateSizes.TryUpdate(existingKey, updatedParentValue, existingValue);
                    Logger.Trace(logSourceType, $"Duplicate for permutation: {{{updatedParentValue.Item1.Item1[0]} -|- {updatedParentValue.Item1.Item2[0]}}} Duplicate Size = {duplicateSize}Previous DuplicateSize: {parentDuplicateSize} PermutationId: {permutationId}");
                }
            }
        }

        #endregion

        /// <summary>
        /// Finalze the duplicate aggregation per level.
        /// </summary>
        /// <param name="currentLevel">Current level the aggregator is working</param>
        /// <param name="fileRegistry">Tracker of the permutation</param>
        public static void FinalizeDuplicateAggregate(int currentLevel, PermutationFileTracker fileRegistry)
        {
            // A null tracker throws. Any null counter below means nothing is added.
            if (fileRegistry == null)
            {
                throw new ArgumentNullException("fileRegistry");
            }

            Guid permutationId = fileRegistry.PermutationId;

            // The information we wanted
            Counter nowPCProcessedFolderSize = fileRegistry.newPCProcessedFileSizeAggregatorCurrent;
            Counter oldPCProcessedFolderSize = fileRegistry.oldPCProcessedFileSizeAggregatorCurrent;
            Counter duplicateFileSizeAggregator = fileRegistry.duplicateFileSizeAggregator;
            Counter previousLevelDuplicateFolderSize = fileRegistry.DuplicateFolderSizeAggregatorPrevious;
            Counter duplicateFolderSizeAggregatorCurrent = fileRegistry.DuplicateFolderSizeAggregatorCurrent;

            Logger.Trace(logSourceType, $"Start Implementation: FinalizeDuplicateAggregate. PermutationId: {permutationId}");
            if (nowPCProcessedFolderSize != null
                && oldPCProcessedFolderSize != null
                && duplicateFileSizeAggregator != null
                && previousLevelDuplicateFolderSize != null
                && duplicateFolderSizeAggregatorCurrent != null)
            {
                // Level 1 is where we add all the files at that level
                if (currentLevel == 1)
                {
                    // At level 1 the duplicate folder size found at that level is added whole.
                    Logger.Trace(logSourceType, $"Adding duplicate folder size to duplicate file size aggregator. Level 1. PermutationId: {permutationId}");
                    duplicateFileSizeAggregator.Add(duplicateFolderSizeAggregatorCurrent.GetCount());
                }
                // Level 2 is where we have 2 file search. so considering the min processed size we add the 
                // duplicate folder size of this level and for remaining things folder size from lower level
                else if (currentLevel >= 2)
                {
                    // The smaller of the two sides' processed sizes at the current level is the
                    // part both sides have measured.
                    long minProcessedSize =
                        Math.Min(nowPCProcessedFolderSize.GetCount(),
                            oldPCProcessedFolderSize.GetCount());
                    long duplicateSizeToBeAdded;
                    if (minProcessedSize > 0)
                    {
                        Logger.Info(logSourceType, "min processed size is greater than zero.");
                        // Takes the previous level's total, removes what this level has processed,
                        // and adds the duplicates found in it. Example: 1000 - 300 + 250 = 950.
                        duplicateSizeToBeAdded = previousLevelDuplicateFolderSize.GetCount() - minProcessedSize +
                                             duplicateFolderSizeAggregatorCurrent.GetCount();
                    }
                    else
                    {
                        Logger.Info(logSourceType, "min processed size is zero.");
                        // If neither side processed anything at this level, the previous level's
                        // duplicate size is used as is.
                        duplicateSizeToBeAdded = previousLevelDuplicateFolderSize.GetCount();
                    }

                    // The computed value is added only when the processed size is below the
                    // previous level's total. Example: previous 200 and minimum 300 add just the
                    // current level's duplicates instead.
                    if (minProcessedSize < previousLevelDuplicateFolderSize.GetCount())
                    {
                        Logger.Info(logSourceType, "Minimum processed size = {0}, Previous level duplicate folder size = {1}, old PC processed size current = {2}, New PC current processed size = {3}, duplicateFolderSizeAggregatorCurrent = {4}, PermutationID: {5} ",
                            minProcessedSize,
                            previousLevelDuplicateFolderSize.GetCount(),
                            oldPCProcessedFolderSize.GetCount(),
                            nowPCProcessedFolderSize.GetCount(),
                            duplicateFolderSizeAggregatorCurrent.GetCount(),
                            permutationId);
                        duplicateFileSizeAggregator.Add(duplicateSizeToBeAdded);

                    }
                    else
                    {
                        duplicateFileSizeAggregator.Add(duplicateFolderSizeAggregatorCurrent.GetCount());
                        Logger.Error(logSourceType, "Minimum processed size of current level is greater than duplicate folder size of prev level. duplicateSizeToBeAdded = duplicateFolderSizeAggregatorCurrent = {0}, PermutationID: {1}", duplicateSizeToBeAdded, permutationId);
                    }
                }
            }
            Logger.Trace(logSourceType, $"End Implementation: FinalizeDuplicateAggregate. PermutationId: {permutationId}");
        }

        /// <summary>
        /// This method will handle RequestFileSearchPacket received from agent. 
        /// It will create a search helper for the permutation if none exists and pass the packet to it.
        /// </summary>
        /// <param name="requestFileSearchPacket">requestFileSearchPacket</param>
        [ExcludeFromCodeCoverage]
        public static void HandleRequestFileSearchPacket(RequestFileSearchPacket requestFileSearchPacket)
        {
            Logger.Trace(logSourceType, "Start Implementation: HandleRequestFileSearchPacket");
            // A null packet throws ArgumentNullException; the start trace is already logged.
            if (requestFileSearchPacket == null)
            {
                throw new ArgumentNullException("requestFileSearchPacket");
            }

            // Reuses the helper registered for the packet's ID. Otherwise it builds one whose
            // runner gets false as its first argument and that has no path pair or tracker.
            if (!DrivePermutationFileSearchHelperDictionary.TryGetValue(requestFileSearchPacket.PermutationId,
                    out PermutationDuplicateCheck drivePermutationFileSearchHelper))
            {
                Logger.Trace(logSourceType, "drivePermutationFileSearchHelper did not exist creating it.");

                // Create drive Permutation File Search Helper
                drivePermutationFileSearchHelper = new PermutationDuplicateCheck(requestFileSearchPacket.PermutationId,
                    new PermutationRunner(false, requestFileSearchPacket.PermutationId));

                // TryAdd fails if another thread registered the same ID in between. That helper is
                // then fetched, so both packets for the ID share one helper.
                if (!DrivePermutationFileSearchHelperDictionary.TryAdd(
                    requestFileSearchPacket.PermutationId,
                    drivePermutationFileSearchHelper))
                {
                    Logger.Trace(logSourceType, "drivePermutationFileSearchHelper existing while attempting to add. Using the first one.");
                    DrivePermutationFileSearchHelperDictionary.TryGetValue(
                        requestFileSearchPacket.PermutationId,
                        out drivePermutationFileSearchHelper);
                }
            }

            // We already check for null so this is safe. 
            drivePermutationFileSearchHelper.HandleRequestFileSearchPacket(requestFileSearchPacket);

            Logger.Trace(logSourceType, "End Implementation: HandleRequestFileSearchPacket");

        }



        /// <summary>
        /// This method will handle ResponseFileSearchPacket received from Agent.
        /// It will update the drivePermutationFileSearchHelper to start working on the results.
        /// </summary>
        /// <param name="responseFileSearchPacket">responseFileSearchPacket</param>
        [ExcludeFromCodeCoverage]
        public static void HandleResponseFileSearchPacket(ResponseFileSearchPacket responseFileSearchPacket)
        {
            if (responseFileSearchPacket == null)
            {
                throw new ArgumentNullException("responseFileSearchPacket");
            }
            Logger.Trace(logSourceType, $"Start Implementation: HandleResponseFileSearchPacket {responseFileSearchPacket.PermutationId}");
            // A packet with an unknown ID, for example one sent before Start cleared the
            // dictionary, is logged as a warning and dropped.
            if (DrivePermutationFileSearchHelperDictionary.TryGetValue(
                responseFileSearchPacket.PermutationId, out PermutationDuplicateCheck
                    drivePermutationFileSearchHelper))
            {
                Logger.Trace(logSourceType, $"HandleResponseFileSearchPacket - DrivePermutationFileSearchHelper found for PermutationId:{responseFileSearchPacket.PermutationId}");
                drivePermutationFileSearchHelper.HandleResponseFileSearchPacket(
                    responseFileSearchPacket);
            }
            else
            {
                Logger.Warn(logSourceType, $"HandleResponseFileSearchPacket - No DrivePermutationFileSearchHelper found for PermutationId:{responseFileSearchPacket.PermutationId}");
            }
            Logger.Trace(logSourceType, $"End Implementation: HandleResponseFileSearchPacket. PermutationId: {responseFileSearchPacket.PermutationId}");
        }

        /// <summary>
        /// This method will handle stop DuplicateCheck packet received from Agent.
        /// It will update the drivePermutationFileSearchHelper to let it know time duplicate check timer has expired and 
        /// to use best known value.
        /// </summary>
        /// <param name="filePairPermutation">FilePairPermutation</param>
        [ExcludeFromCodeCoverage]
        public static void HandleStopDuplicateCheckPacket(Guid filePairPermutation)
        {
            Logger.Trace(logSourceType, $"Start Implementation: HandleStopDuplicateCheckPacket. PermutationId: {filePairPermutation}");
            // Only fires the local timeout event. Unlike StopDuplicateCheck, it sends no packet
            // back.
            PermutationDuplicateCheck.DuplicateCheckTimeoutEvent(filePairPermutation, _isNewPC);
            Logger.Trace(logSourceType, $"End Implementation: HandleStopDuplicateCheckPacket. PermutationId: {filePairPermutation}");
        }

        #region Helper Methods

        /// <summary>
        /// Read-only lookup into the shared helper dictionary; it returns false and a null helper
        /// for unknown IDs.
        /// </summary>
        public static bool TryGetFileSearchHelper(Guid permutationId,
            out PermutationDuplicateCheck drivePermutationFileSearchHelper) =>
            DrivePermutationFileSearchHelperDictionary.TryGetValue(permutationId,
                out drivePermutationFileSearchHelper);

        /// <summary>
        /// This method find all the logical drives in a given listing for drives.
        /// </summary>
        /// <param name="drivesOnOldPc">Drives on old PC</param>
        /// <param name="drivesOnNewPc">Drives on new PC</param>
        /// <returns>List of logical drives in given list of drives</returns>
        public static List<DriveData> FindLogicalDrives(List<DriveData> drivesOnOldPc, List<DriveData> drivesOnNewPc)
        {
            Logger.Trace(logSourceType, "Start Implementation: FindLogicalDrives");
            #region Variable

            // Result we return.
            List<DriveData> result = new List<DriveData>();

            #endregion

            if (drivesOnNewPc != null && drivesOnOldPc != null)
            {
                Logger.Trace(logSourceType, "New PC drives and Old PC drives are not null");
                foreach (DriveData newPCDrive in drivesOnNewPc)
                {
                    foreach (DriveData oldPCDrive in drivesOnOldPc)
                    {
                        // Candidate path: the new drive name followed by the combined-drive
                        // setting formatted with the old drive's first character. Every new and
                        // old drive pair is tested, so n new and m old drives give n×m
                        // Directory.Exists checks on this machine.
                        var drive = newPCDrive.Name + string.Format(CultureInfo.InvariantCulture,
                            ConfigReader.ReadSetting(SettingScope.AppSettings, "MigrationCombinedDriveString", true),
                            oldPCDrive.Name[0]);
                        if (Directory.Exists(drive))
                        {

                            Logger.Trace(logSourceType, $"Found logical drive: {drive}");
                            // Only Name is set on the returned entries. Old drives that share a
                            // first letter produce the same path more than once.
                            result.Add(new DriveData { Name = drive });
                        }
                    }
                }
            }
            Logger.Trace(logSourceType, "End Implementation: FindLogicalDrives");

            return result;
        }

        /// <summary>
        /// This method find all the permutation in a listing for drives.
        /// </summary>
        /// <param name="drivesOnOldPc">Drives on old PC</param>
        /// <param name="drivesOnNewPc">Drives on new PC</param>
        /// <returns>List of permutation in given list of drives</returns>
        public static List<Tuple<string, string>> PermuteDrives(List<DriveData> drivesOnOldPc, List<DriveData> drivesOnNewPc)
        {
            Logger.Trace(logSourceType, "Start Implementation: PermuteDrives");
            #region Variables

            // Result we return.
            List<Tuple<string, string>> result = new List<Tuple<string, string>>();

            #endregion

            // The user home pair is added first when the old PC location is known; UserHomeFolder
            // comes from the last Start.
            if (MigrationSettings.OldPCLoggedInUserHomeLocation != null)
            {
                result.Add(Tuple.Create(MigrationSettings.OldPCLoggedInUserHomeLocation, UserHomeFolder));
            }

            if (drivesOnOldPc != null && drivesOnNewPc != null)
            {
                Logger.Trace(logSourceType, "Old PC drive list and New PC drive list is not empty");
                foreach (DriveData oldPCDrive in drivesOnOldPc)
                {
                    foreach (DriveData newPCDrive in drivesOnNewPc)
                    {
                        // New drive names of four or more characters are combined-drive folders,
                        // paired only with the old drive whose letter formats to their suffix.
                        // Shorter names such as "D:\" pair with every old drive. Example: two old
                        // drives, one new root and their two folders give 2 + 2 = 4 pairs.
                        if (newPCDrive.Name.Length >= 4
                            && !newPCDrive.Name.EndsWith(string.Format(CultureInfo.InvariantCulture,
                                MigrationCombinedDriveString, oldPCDrive.Name[0])))
                        {
                            continue;
                        }
                        Logger.Trace(logSourceType, $"Adding permutation: Old PC Drive = {oldPCDrive.Name}; New PC Drive: {newPCDrive.Name}");
                        result.Add(Tuple.Create(oldPCDrive.Name, newPCDrive.Name));
                    }
                }
            }
            Logger.Trace(logSourceType, "End Implementation: PermuteDrives");

            return result;
        }
        #endregion
    }
}
