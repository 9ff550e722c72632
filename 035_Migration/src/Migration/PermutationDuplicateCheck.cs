using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalvaDex.Common;
using CalvaDex.Packets.DuplicateCheck;

namespace Migration
{
    /// <summary>
    /// PermutationDuplicateCheck
    /// </summary>
    public sealed class PermutationDuplicateCheck : IDisposable
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);

        /// <summary>
        /// The log source type.
        /// </summary>
        private static readonly Type logSourceType = typeof(PermutationDuplicateCheck);

        /// <summary>
        /// permutationId.
        /// </summary>
        private readonly Guid permutationId;

        /// <summary>
        /// The file search
        /// </summary>
        private readonly PermutationRunner fileSearch;

        /// <summary>
        /// The source and destination
        /// </summary>
        private Tuple<string, string> sourceAndDestination;

        /// <summary>
        /// The current inclusion list
        /// </summary>
        private InclusionList currentInclusionListOnNewPC;

        /// <summary>
        /// The current inclusion list on old pc
        /// </summary>
        private InclusionList currentInclusionListOnOldPC;

        /// <summary>
        /// The current new PC level
        /// </summary>
        private int currentNewPCLevel;

        /// <summary>
        /// The current old pc level
        /// </summary>
        private int currentOldPCLevel;

        /// <summary>
        /// The stop processing file search packets
        /// </summary>
        private bool stopProcessingFileSearchPackets;

        /// <summary>
        /// The iterate inclusion list
        /// </summary>
        private bool iterateInclusionList;

        /// <summary>
        /// The is inclusion list zero
        /// </summary>
        private bool isInclusionListZero;

        /// <summary>
        /// The file registry
        /// </summary>
        private PermutationFileTracker fileRegistryInstace;

        /// <summary>
        /// The dispose completed
        /// </summary>
        private bool disposeCompleted;

        /// <summary>
        /// The duplicate check completed
        /// </summary>
        private readonly AutoResetEvent duplicateCheckCompleted = new AutoResetEvent(false);

        /// <summary>
        /// The old PC finished event
        /// </summary>
        public readonly ManualResetEvent oldPcFinished = new ManualResetEvent(false);

        /// <summary>
        /// The new PC finished event
        /// </summary>
        public readonly ManualResetEvent newPcFinished = new ManualResetEvent(false);

        /// <summary>
        /// Guards the two levels and the stop. A side that waits for the other reads the other's level
        /// under it, so a level finished between the check and the wait (its event set and reset again
        /// at once) is not missed.
        /// </summary>
        private readonly object levelLock = new object();

        /// <summary>
        /// Set by Stop: no side waits for the other any more.
        /// </summary>
        private bool stopped;

        /// <summary>
        /// The file search batch size. File search batch size, file search timeout are set by
        /// external application, explicitly set as readonly.
        /// </summary>
        private readonly int fileSearchBatchSize =
            Convert.ToInt32(ConfigReader.GetValue(SettingScope.Default, "FileSearchLineProcessBatchSize", true), CultureInfo.InvariantCulture);

        /// <summary>
        /// The file search timeout in msecs
        /// </summary>
        private readonly int fileSearchTimeoutInMsecs =
            Convert.ToInt32(
                ConfigReader.GetValue(SettingScope.Default, "FileSearchTimeoutInMilliSeconds", true), CultureInfo.InvariantCulture);

        /// <summary>
        /// The migration combined drive string
        /// </summary>
        private readonly string migrationCombinedDriveString = ConfigReader.GetValue(SettingScope.Default, "MigrationCombinedDriveString", true);

        /// <summary>
        /// Initializes a new instance of the <see cref="PermutationDuplicateCheck"/> class.
        /// </summary>
        /// <param name="permutationIdParam">The permutation identifier parameter.</param>
        /// <param name="fileSearchInstance">The file search instance.</param>
        /// <param name="currentSourceAndDestination">The current source and destination.</param>
        /// <param name="currentFileRegistryInstance">The current file registry instance.</param>
        /// <exception cref="System.ArgumentNullException">fileSearchInstance</exception>
        public PermutationDuplicateCheck(Guid permutationIdParam, PermutationRunner fileSearchInstance, Tuple<string, string> currentSourceAndDestination, PermutationFileTracker currentFileRegistryInstance)
        {
            this.permutationId = permutationIdParam;

            if (fileSearchInstance == null)
            {
                throw new ArgumentNullException("fileSearchInstance");
            }

            this.fileSearch = fileSearchInstance;
            this.sourceAndDestination = currentSourceAndDestination;
            this.fileRegistryInstace = currentFileRegistryInstance;
            // FileRegistry returns the tracker assigned on the line above, so it must not be null
            // here.
            this.currentInclusionListOnNewPC = this.FileRegistry.newPCInclusionList;
            this.currentInclusionListOnOldPC = this.FileRegistry.oldPCInclusionList;
            this.iterateInclusionList = false;

            // Subscribing for a migration stopped event
            MigrationEvents.PowerStateChanged += new PcChangedHandler(this.MigrationInfo_MigrationStopped);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PermutationDuplicateCheck"/> class.
        /// </summary>
        /// <param name="permutationIdParam">The permutation identifier parameter.</param>
        /// <param name="fileSearchInstance">The file search instance.</param>
        /// <exception cref="System.ArgumentNullException">fileSearchInstance</exception>
        public PermutationDuplicateCheck(Guid permutationIdParam, PermutationRunner fileSearchInstance)
        {
            this.permutationId = permutationIdParam;

            if (fileSearchInstance == null)
            {
                throw new ArgumentNullException("fileSearchInstance");
            }

            // This overload leaves sourceAndDestination and the registry null. Methods that read
            // them will fail until they are set some other way, such as by
            // StartDuplicateCheckTask.
            this.fileSearch = fileSearchInstance;
        }

        /// <summary>
        /// Gets the file registry.
        /// </summary>
        /// <value>
        /// The file registry.
        /// </value>
        public PermutationFileTracker FileRegistry
        {
            get
            {
                return this.fileRegistryInstace;
            }
        }

        /// <summary>
        /// Migrations the info_ migration stopped.
        /// </summary>
        /// <param name="fromDestination">if set to <c>true</c> [from destination].</param>
        [ExcludeFromCodeCoverage]
        private void MigrationInfo_MigrationStopped(bool fromDestination)
        {
            TraceLog.Info(logSourceType, "Start Implementation: MigrationInfo_MigrationStopped. PermutationId: " + this.FileRegistry.PermutationId);
            PermutationDuplicateCheck task;
            if (DuplicateCheckCoordinator.TryGetFileSearchHelper(this.FileRegistry.PermutationId, out task))
            {
                task.DuplicateCheckTimeoutEventImpl(fromDestination);
                // Sends an abort packet to the other machine after stopping locally, so both sides
                // end the check.
                RoutePolicy.GetConnection().ShutDown(new StopDuplicateCheckPacket(this.FileRegistry.PermutationId), false);
            }

            TraceLog.Info(logSourceType, "End Implementation: MigrationInfo_MigrationStopped. PermutationId: " + this.FileRegistry.PermutationId);
        }

        /// <summary>
        /// Determines whether [is inclusion list zero].
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public bool IsInclusionListZero()
        {
            TraceLog.Info(logSourceType, "IsInclusionListZero: " + this.isInclusionListZero + "Permutation ID:" + this.permutationId);
            return this.isInclusionListZero;
        }

        /// <summary>
        /// Takes from inclusion list.
        /// </summary>
        /// <param name="inclusionList">The inclusion list.</param>
        /// <param name="fromDestination">if set to <c>true</c> [from destination].</param>
        /// <returns></returns>
        public List<string> TakeFromInclusionList(InclusionList inclusionList, bool fromDestination)
        {
            TraceLog.Info(logSourceType, "Start Implementation: TakeFromInclusionList. PermutationId: " + this.permutationId);
            var currentList = new List<string>();
            if (inclusionList != null)
            {
                string currentPath;
                do
                {
                    // Take returns null once the list is empty. The loop drains the whole list in
                    // one call.
                    currentPath = inclusionList.Take();

                    // inclusion path should be unc path
                    // so we need to concat with source directory or destination directory
                    if (fromDestination)
                    {
                        if (currentPath != null)
                        {
                            try
                            {
                                // For the new PC side, entries are combined with Item1. If an
                                // entry is itself rooted, Path.Combine returns the entry
                                // unchanged.
                                string inclusionPath = Path.Combine(this.sourceAndDestination.Item1, currentPath);

                                // Path.IsPathRooted wont really return false for arguments like \\temp, since its already unc by default
                                // so we are relying on Path.Combine. Path.Combine will throw exception if inclusion path has invalid characters
                                // forbidden in windows
                                // So ensure that this method must be called in try { } catch { } block
                                currentList.Add(inclusionPath);
                                TraceLog.Info(logSourceType, "GOT INCLUSION FOLDER NEW PC <!" + inclusionPath + "!> PermutationId: " + this.permutationId);
                            }
                            catch (ArgumentException)
                            {
                                TraceLog.Error(logSourceType, "Inclusion Path had invalid characters. Not adding to inclusion list");
                            }
                        }
                    }
                    else
                    {
                        if (currentPath != null)
                        {
                            try
                            {
                                // For the old PC side, entries are combined with Item2, the old PC
                                // path.
                                string inclusionPath = Path.Combine(this.sourceAndDestination.Item2, currentPath);
                                currentList.Add(inclusionPath);
                                TraceLog.Info(logSourceType, "GOT INCLUSION FOLDER OLD PC <!" + inclusionPath + "!> PermutationId: " + this.permutationId);
                            }
                            catch (ArgumentException)
                            {
                                TraceLog.Error(logSourceType, "Inclusion Path had invalid characters. Not adding to inclusion list");
                            }
                        }
                    }
                }
                while (currentPath != null);
            }

            TraceLog.Info(logSourceType, "End Implementation: TakeFromInclusionList");
            return currentList;
        }

        /// <summary>
        /// Starts the duplicate check task.
        /// </summary>
        /// <param name="currentSourceAndDestination">The current source and destination.</param>
        /// <param name="currentFileRegistryInstance">The current file registry instance.</param>
        /// <param name="newPCInclusionList">The inclusion list of the new PC.</param>
        /// <param name="oldPCInclusionList">The inclusion list of the old PC.</param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public int StartDuplicateCheckTask(Tuple<string, string> currentSourceAndDestination, PermutationFileTracker currentFileRegistryInstance, InclusionList newPCInclusionList, InclusionList oldPCInclusionList)
        {
            TraceLog.Info(logSourceType, "Start Implementation: StartDuplicateCheckTask. PermutationId: " + this.permutationId);

            if (currentSourceAndDestination != null)
            {
                if (currentFileRegistryInstance != null && newPCInclusionList != null && oldPCInclusionList != null)
                {
                    this.sourceAndDestination = currentSourceAndDestination;
                    this.fileRegistryInstace = currentFileRegistryInstance;
                    this.currentInclusionListOnOldPC = oldPCInclusionList;
                    this.currentInclusionListOnNewPC = newPCInclusionList;

                    // The old PC is requested first so its search runs remotely while the new PC
                    // searches locally; each side advances one level at a time and waits for the
                    // other before going deeper.
                    this.RequestForFileSearch(currentSourceAndDestination.Item2, false);
                    this.RequestForFileSearch(currentSourceAndDestination.Item1, true);

                    // Wait for Duplication check to complete.
                    this.duplicateCheckCompleted.WaitOne();
                    TraceLog.InfoFormat(logSourceType, "Completed duplicate for permuted pair <{0}>, <{1}>.", currentSourceAndDestination.Item2, currentSourceAndDestination.Item1);
                }
            }

            TraceLog.Info(logSourceType, "End Implementation: StartDuplicateCheckTask");
            // Returns the deepest level reached by either side. For example, old PC at level 3 and
            // new PC at level 4 gives 4.
            return Math.Max(this.currentOldPCLevel, this.currentNewPCLevel);
        }

        /// <summary>
        /// Duplicate Check Task instance must be disposed if timeout has occured.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Stop()
        {
            TraceLog.Info(logSourceType, "Start Implementation: Stop. PermutationId: " + this.permutationId);
            this.duplicateCheckCompleted.Set();
            this.oldPcFinished.Set();
            this.newPcFinished.Set();
            lock (this.levelLock)
            {
                this.stopped = true;
                Monitor.PulseAll(this.levelLock);
            }

            // Unsubscribes using a new delegate instance. Removal matches on target and method, so
            // this detaches the handler added in the first constructor.
            MigrationEvents.PowerStateChanged -= new PcChangedHandler(this.MigrationInfo_MigrationStopped);
            TraceLog.Info(logSourceType, "End Implementation: Stop. PermutationId: " + this.permutationId);
        }

        /// <summary>
        /// Moves one side to its next level and wakes the other side if it waits for that.
        /// </summary>
        /// <param name="level">The side's level.</param>
        private void NextLevel(ref int level)
        {
            lock (this.levelLock)
            {
                level++;
                Monitor.PulseAll(this.levelLock);
            }
        }

        /// <summary>
        /// Waits while the other side is behind (it has not moved past the level this side just
        /// finished) until the check stops.
        /// </summary>
        /// <param name="behind">Whether the other side is behind.</param>
        private void WaitWhile(Func<bool> behind)
        {
            lock (this.levelLock)
            {
                while (behind() && !this.stopped)
                {
                    Monitor.Wait(this.levelLock);
                }
            }
        }

        /// <summary>
        /// Requests for file search.
        /// </summary>
        /// <param name="path">The drive directory.</param>
        /// <param name="fromDestination">if set to <c>true</c> [from destination].</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Ref TFS : 474392")]
        public void RequestForFileSearch(string path, bool fromDestination)
        {
            TraceLog.Info(logSourceType, "Start Implementation: RequestForFileSearch. Batch Size: " + this.fileSearchBatchSize + ". File search timeout = " + this.fileSearchTimeoutInMsecs + ". PermutationId: " + this.permutationId);

            try
            {
                if (fromDestination == false)
                {
                    // The level is incremented before any wait or request, so it already names the
                    // depth about to be searched. The first call moves it from 0 to 1 and takes
                    // the depth 1 branch below.
                    this.NextLevel(ref this.currentOldPCLevel);
                    // The event stays reset until this level's results arrive and
                    // HandleResponseFileSearchPacket sets it again; the new PC side waits for this
                    // side's level, which moves only after those results are recorded.
                    this.oldPcFinished.Reset();
                    TraceLog.Info(logSourceType, "Requesting for filesearch for depth: " + this.currentOldPCLevel + " on old PC. PermutationId: " + this.permutationId);

                    if (this.currentOldPCLevel > 1)
                    {
                        // The old PC side waits only when it is ahead of the new PC. This keeps
                        // the two sides at most one level apart, so both inclusion lists for a
                        // level are filled before either side takes from them.
                        if (this.currentNewPCLevel < this.currentOldPCLevel)
                        {
                            TraceLog.InfoFormat(logSourceType, "Waiting for New PC to finish. New PC Level: {0}; Old PC Level: {1}; PermutationId: {2} ", this.currentNewPCLevel, this.currentOldPCLevel, this.permutationId);
                            this.WaitWhile(() => this.currentNewPCLevel < this.currentOldPCLevel);
                        }
                        else
                        {
                            TraceLog.InfoFormat(logSourceType, "Not Waiting for New PC to finish. New PC Level: {0}; Old PC Level: {1}; PermutationId: {2} ", this.currentNewPCLevel, this.currentOldPCLevel, this.permutationId);
                        }

                        // Once a timeout or stop has set iterateInclusionList, no further level is
                        // requested, although the level counter has already been incremented.
                        if (!this.iterateInclusionList)
                        {
                            // The count parameter is set before the inclusion list is drained, so
                            // it reflects the level that has just finished.
                            this.FileRegistry.ResetProcessedSize(fromDestination);
                            var currentList = this.TakeFromInclusionList(this.currentInclusionListOnOldPC, fromDestination);
                            TraceLog.InfoFormat(logSourceType, "Old PC: Starting to process depth {0} with inclusion list count {1} PermutationId: {2}", this.currentOldPCLevel, currentList.Count, this.permutationId);
                            // An empty list means no folders remain to descend into on this side.
                            // Stop then releases every waiting event, including the one
                            // StartDuplicateCheckTask is blocked on, which ends the whole check.
                            if (currentList.Count != 0)
                            {
                                TraceLog.Debug(logSourceType, "Sending RequestFileSearchPacket. oldPCLevel >1. Depth = " + this.currentOldPCLevel + ". PermutationId: " + this.permutationId);
                                var requestFileSearchPacket = new RequestFileSearchPacket();
                                requestFileSearchPacket.Level = this.currentOldPCLevel;
                                requestFileSearchPacket.Path = path;
                                requestFileSearchPacket.Timeout = this.fileSearchTimeoutInMsecs;
                                requestFileSearchPacket.InclusionList = currentList;
                                requestFileSearchPacket.BatchSize = this.fileSearchBatchSize;
                                requestFileSearchPacket.PermutationId = this.permutationId;
                                // The request goes to the old PC as a packet. Its results come
                                // back through HandleResponseFileSearchPacket, which records them
                                // and calls this method again for the next level.
                                RoutePolicy.GetConnection().ShutDown(requestFileSearchPacket, false);
                            }
                            else
                            {
                                TraceLog.Info(logSourceType, "***************Calling stop file search event Inclusion list 0. Old PC ********************* PermutationId: " + this.permutationId);
                                this.isInclusionListZero = true;
                                this.Stop();
                            }
                        }
                    }
                    else if (this.currentOldPCLevel == 1)
                    {
                        // User's directory is a special case for depth 1
                        if (this.sourceAndDestination.Item2.Split(new[] { '\\' }).Length == 3)
                        {
                            TraceLog.Debug(logSourceType, "Sending RequestFileSearchPacket for users directory. Depth = " + this.currentOldPCLevel + ". PermutationId: " + this.permutationId);

                            // For this case, considering the whole user's directory In future, the same base directory can be provided at the following
                            // line for more finer control.
                            var requestFileSearchPacket = new RequestFileSearchPacket();
                            requestFileSearchPacket.Level = this.currentOldPCLevel;
                            requestFileSearchPacket.Path = path;
                            requestFileSearchPacket.Timeout = this.fileSearchTimeoutInMsecs;
                            // TakeFromInclusionList drains the list. Whatever it returns here is
                            // consumed and will not be offered again at a later level.
                            requestFileSearchPacket.InclusionList = this.TakeFromInclusionList(this.currentInclusionListOnOldPC, fromDestination);
                            requestFileSearchPacket.BatchSize = this.fileSearchBatchSize;
                            requestFileSearchPacket.PermutationId = this.permutationId;
                            RoutePolicy.GetConnection().ShutDown(requestFileSearchPacket, false);
                        }
                        else
                        {
                            TraceLog.Info(logSourceType, "Sending RequestFileSearchPacket. Depth = " + this.currentOldPCLevel + ". PermutationId: " + this.permutationId);
                            var requestFileSearchPacket = new RequestFileSearchPacket();
                            requestFileSearchPacket.Level = this.currentOldPCLevel;
                            requestFileSearchPacket.Path = path;
                            requestFileSearchPacket.Timeout = this.fileSearchTimeoutInMsecs;
                            requestFileSearchPacket.InclusionList = this.TakeFromInclusionList(this.currentInclusionListOnOldPC, fromDestination);
                            requestFileSearchPacket.BatchSize = this.fileSearchBatchSize;
                            requestFileSearchPacket.PermutationId = this.permutationId;
                            RoutePolicy.GetConnection().ShutDown(requestFileSearchPacket, false);
                        }
                    }
                }
                else
                {
                    TraceLog.Info(logSourceType, "BEFORE: Requesting for filesearch for depth: " + this.currentNewPCLevel + " on new PC. PermutationId: " + this.permutationId);
                    // Unlike the old PC branch, this logs the level before incrementing it, so the
                    // BEFORE message shows the previous depth.
                    this.NextLevel(ref this.currentNewPCLevel);

                    // Reset as on the old PC side. FilesFoundImpl sets this event again once the
                    // local results for the level have been recorded.
                    this.newPcFinished.Reset();
                    TraceLog.Info(logSourceType, "AFTER: Requesting for filesearch for depth: " + this.currentNewPCLevel + " on new PC. PermutationId: " + this.permutationId);
                    if (this.currentNewPCLevel > 1)
                    {
                        if (this.currentOldPCLevel < this.currentNewPCLevel)
                        {
                            TraceLog.InfoFormat(logSourceType, "Waiting for old PC to finish. New PC Level: {0}; Old PC Level: {1}; PermutationId: {2} ", this.currentNewPCLevel, this.currentOldPCLevel, this.permutationId);
                            this.WaitWhile(() => this.currentOldPCLevel < this.currentNewPCLevel);
                        }
                        else
                        {
                            TraceLog.InfoFormat(logSourceType, "Not Waiting for old PC to finish. New PC Level: {0}; Old PC Level: {1}; PermutationId: {2} ", this.currentNewPCLevel, this.currentOldPCLevel, this.permutationId);
                        }

                        if (!this.iterateInclusionList)
                        {
                            this.FileRegistry.ResetProcessedSize(fromDestination);
                            var currentInclusionList = this.TakeFromInclusionList(this.currentInclusionListOnNewPC, fromDestination);
                            TraceLog.InfoFormat(logSourceType, "New PC: Starting to process depth {0} with inclusion list count {1}. Permutation ID: {2}", this.currentNewPCLevel, currentInclusionList.Count, this.permutationId);
                            if (currentInclusionList.Count != 0)
                            {
                                // The lambda reads currentNewPCLevel when the task runs, not when
                                // it is queued. If another call increments the field first, the
                                // search can start with a later depth.
                                Task.Run(() => this.fileSearch.StartAsync(this.currentNewPCLevel, path, currentInclusionList, this.fileSearchTimeoutInMsecs, this.fileSearchBatchSize));
                                TraceLog.Debug(logSourceType, "Finished. Calling file search. Depth = " + this.currentNewPCLevel);
                            }
                            else
                            {
                                TraceLog.Info(logSourceType, "***************Calling stop file search event. Inclusion list 0. New PC********************* PermutationId: " + this.permutationId);
                                this.isInclusionListZero = true;
                                this.Stop();
                            }
                        }
                    }
                    else if (this.currentNewPCLevel == 1)
                    {
                        // Check if user's directory on new pc is the Migration_X_Drive folder or not and then proceed accordingly.
                        if (this.sourceAndDestination != null)
                        {
                            // The combined drive string is a format pattern that receives the
                            // first character of Item2, which is the drive letter of the old PC
                            // path. An exact match means the new PC root is that per-drive folder,
                            // and it is searched as a single inclusion entry.
                            if (string.Equals(this.sourceAndDestination.Item1, string.Format(this.migrationCombinedDriveString, this.sourceAndDestination.Item2[0])))
                            {
                                TraceLog.DebugFormat(logSourceType, "New PC contains Migration_X_Drive folder PermutationId: {0}", this.permutationId);
                                var inclusionList = new List<string>();
                                inclusionList.Add(this.sourceAndDestination.Item1);
                                TraceLog.InfoFormat(logSourceType, "Calling file search for Migration_X_Drive combination. Depth = {0} PermutationId: {1}", this.currentNewPCLevel, this.permutationId);
                                Task.Run(() => this.fileSearch.StartAsync(this.currentNewPCLevel, path, inclusionList, this.fileSearchTimeoutInMsecs, this.fileSearchBatchSize));
                                // Each return here and below skips the generic drive-level
                                // request, so exactly one search starts for depth 1.
                                return;
                            }
                        }

                        if (this.sourceAndDestination != null)
                        {
                            string rootPath = this.sourceAndDestination.Item1;
                            if (rootPath.Split(new[] { '\\' }).Length == 3)
                            {
                                TraceLog.InfoFormat(logSourceType, "Calling file search for users home location combination. Depth = {0} PermutationId: {1}", this.currentNewPCLevel, this.permutationId);
                                // A null inclusion list is passed for a user's home location.
                                // Whatever meaning null has for the search is left to StartAsync.
                                Task.Run(() => this.fileSearch.StartAsync(this.currentNewPCLevel, path, null, this.fileSearchTimeoutInMsecs, this.fileSearchBatchSize));
                                return;
                            }
                        }

                        // This fallback covers a plain drive root: neither the combined drive
                        // folder nor a user directory.
                        List<string> driveLevelInclusionList = new List<string>();
                        TraceLog.InfoFormat(logSourceType, "Calling file search for drive. Depth = {0} PermutationId: {1}", this.currentNewPCLevel, this.permutationId);
                        Task.Run(() => this.fileSearch.StartAsync(this.currentNewPCLevel, path, driveLevelInclusionList, this.fileSearchTimeoutInMsecs, this.fileSearchBatchSize));
                    }
                }
            }
            finally
            {
                TraceLog.Info(logSourceType, "End Implementation: RequestForFileSearch. PermutationId: " + this.permutationId);
            }
        }

        /// <summary>
        /// Files the name of the registry add.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="fromDestination">if set to <c>true</c> [from destination].</param>
        /// <param name="depth">The depth.</param>
        public void FileRegistryAdd(List<FileRecord> files, bool fromDestination, int depth)
        {
            // Null files are allowed. The count is logged as null and nothing is added to the
            // registry.
            TraceLog.InfoFormat(logSourceType, "Start Implementation: FileRegistryAdd. PermutationId: {0}, files count: {1}, newPC: {2}, depth: {3}", this.permutationId, (files == null) ? null : ((int?)(files.Count)), fromDestination, depth);
            if (files != null)
            {
                foreach (FileRecord file in files)
                {
                    bool isFile = file.FileSystemObjectType == EntryKind.File;

                    if (fromDestination)
                    {
                        // GetUserHomeLocation is called twice per file. Both checks compare
                        // against Item2, the old PC path, even when the files come from the new
                        // PC.
                        if (MigrationSettings.OldPCLoggedInUserHomeLocation != null)
                        {
                            if (string.Equals(this.sourceAndDestination.Item2, MigrationSettings.OldPCLoggedInUserHomeLocation))
                            {
                                // split it with backslash as deliminter and take the second last element (4th from right in the given array)
                                var userDir = file.Path.Split(new[] { '\\' }, 4)[3];
                                TraceLog.DebugFormat(logSourceType, "Processing File for user home location: <!{0}!>; New PC: {1}. PermutationId: {2}", file.Path, fromDestination, this.permutationId);
                                this.FileRegistry.Add(userDir, file.Size, depth, fromDestination, false, isFile);
                                continue;
                            }
                        }

                        // InvariantCulture is used here, while the matching check in
                        // RequestForFileSearch uses the current culture. With a plain drive-letter
                        // argument both give the same string.
                        if (string.Equals(this.sourceAndDestination.Item1, string.Format(CultureInfo.InvariantCulture, this.migrationCombinedDriveString, this.sourceAndDestination.Item2[0])))
                        {
                            // A limit of 3 keeps everything after the second backslash. For
                            // example, "X:\Folder\Sub\f" gives "Sub\f".
                            var driveDir = file.Path.Split(new[] { '\\' }, 3)[2];
                            TraceLog.DebugFormat(logSourceType, "Processing File for mapped drive: <!{0}!>; New PC: {1}. PermutationId: {2}", file.Path, fromDestination, this.permutationId);
                            this.FileRegistry.Add(driveDir, file.Size, depth, fromDestination, false, isFile);
                        }
                        else
                        {
                            TraceLog.DebugFormat(logSourceType, "Processing File: <!{0}!>; New PC: {1}. PermutationId: {2}", file.Path, fromDestination, this.permutationId);
                            // A limit of 2 removes only the drive part. For example, "C:\Users\x"
                            // gives "Users\x". This throws if the path contains no backslash.
                            string fullDriveLetter = file.Path.Split(new[] { '\\' }, 2)[1];

                            // Entries under Users are skipped when the new PC root is on the OS
                            // drive, so user profiles are compared only through the home location
                            // branch.
                            if (!(this.sourceAndDestination.Item1.StartsWith(MigrationEvents.GetOSDrive(), StringComparison.InvariantCulture) && fullDriveLetter.StartsWith("Users", StringComparison.InvariantCultureIgnoreCase)))
                            {
                                TraceLog.DebugFormat(logSourceType, "Processing File: <!{0}!>; New PC: {1}. PermutationId: {2}", file.Path, fromDestination, this.permutationId);
                                this.FileRegistry.Add(fullDriveLetter, file.Size, depth, fromDestination, false, isFile);
                            }
                        }
                    }
                    else
                    {
                        if (MigrationSettings.OldPCLoggedInUserHomeLocation != null)
                        {
                            if (string.Equals(this.sourceAndDestination.Item2, MigrationSettings.OldPCLoggedInUserHomeLocation))
                            {
                                // split it with backslash as deliminter and take the second last element (4th from right in the given array)
                                var userDir = file.Path.Split(new[] { '\\' }, 4)[3];
                                TraceLog.DebugFormat(logSourceType, "Processing File for user home location: <!{0}!>; New PC: {1}. PermutationId: {2}", file.Path, fromDestination, this.permutationId);
                                this.FileRegistry.Add(userDir, file.Size, depth, fromDestination, false, isFile);
                                continue;
                            }
                        }

                        TraceLog.DebugFormat(logSourceType, "Processing File: <!{0}!>; New PC: {1}. PermutationId: {2}", file.Path, fromDestination, this.permutationId);
                        string fullDriveLetter = file.Path.Split(new[] { '\\' }, 2)[1];

                        // Ignore users dir as a special case in case of duplicate check if its from different root
                        if (!(this.sourceAndDestination.Item1.StartsWith(MigrationSettings.OldPCDriveRoot, StringComparison.InvariantCulture) && fullDriveLetter.StartsWith("Users", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            TraceLog.DebugFormat(logSourceType, "Processing File: <!{0}!>; New PC: {1}. PermutationId: {2}", file.Path, fromDestination, this.permutationId);
                            this.FileRegistry.Add(fullDriveLetter, file.Size, depth, fromDestination, false, isFile);
                        }
                    }
                }
            }

            TraceLog.InfoFormat(logSourceType, "End Implementation: FileRegistryAdd. PermutationId: {0}", this.permutationId);
        }

        #region Event Handlers

        /// <summary>
        /// Duplicates the check timeout event.
        /// </summary>
        /// <param name="permutationId">The permutation identifier.</param>
        /// <param name="fromDestination">if set to <c>true</c> [from destination].</param>
        [ExcludeFromCodeCoverage]
        public static void DuplicateCheckTimeoutEvent(Guid permutationId, bool fromDestination)
        {
            TraceLog.Info(logSourceType, "Start Implementation: DuplicateCheckTimeoutEvent. PermutationId: " + permutationId);
            PermutationDuplicateCheck task;
            if (DuplicateCheckCoordinator.TryGetFileSearchHelper(permutationId, out task))
            {
                task.DuplicateCheckTimeoutEventImpl(fromDestination);
            }

            TraceLog.Info(logSourceType, "End Implementation: DuplicateCheckTimeoutEvent. PermutationId: " + permutationId);
        }

        /// <summary>
        /// Duplicates the check timeout event implementation.
        /// </summary>
        /// <param name="fromDestination">if set to <c>true</c> [from destination].</param>
        [ExcludeFromCodeCoverage]
        private void DuplicateCheckTimeoutEventImpl(bool fromDestination)
        {
            TraceLog.Info(logSourceType, "Start Implementation: DuplicateCheckTimeoutEventImpl. PermutationId: " + this.permutationId);
            // This flag makes both packet handlers drop any later requests and responses. Stop
            // then releases every waiting thread.
            this.stopProcessingFileSearchPackets = true;

            // Setting iterateInclusionList before Stop ensures that a RequestForFileSearch call
            // woken by Stop does not request another level.
            this.iterateInclusionList = true;
            this.Stop();

            TraceLog.Info(logSourceType, "End Implementation: DuplicateCheckTimeoutEventImpl. PermutationId: " + this.permutationId);
        }

        /// <summary>
        /// Files the found.
        /// </summary>
        /// <param name="permutationId">The permutation identifier.</param>
        /// <param name="files">The files.</param>
        /// <param name="fromDestination">if set to <c>true</c> [from destination].</param>
        /// <param name="depth">The depth.</param>
        [ExcludeFromCodeCoverage]
        public static void FilesFound(Guid permutationId, List<FileRecord> files, bool fromDestination, int depth)
        {
            TraceLog.DebugFormat(logSourceType, "Start Implementation: FilesFound: {0}, depth: {1}, PermutationId: {2}", (files?.Count ?? 0), depth, permutationId);
            PermutationDuplicateCheck task;
            if (DuplicateCheckCoordinator.TryGetFileSearchHelper(permutationId, out task))
            {
                task.FilesFoundImpl(files, fromDestination, depth);
            }

            TraceLog.DebugFormat(logSourceType, "End Implementation: FilesFound. PermutationId: {0}", permutationId);
        }

        /// <summary>
        /// Files the found.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="fromDestination">if set to <c>true</c> [from destination].</param>
        /// <param name="depth">The depth.</param>
        private void FilesFoundImpl(List<FileRecord> files, bool fromDestination, int depth)
        {
            TraceLog.DebugFormat(logSourceType, "Start Implementation: FilesFoundImpl. PermutationId: {0}", this.permutationId);

            // Results that arrive after a timeout or stop are discarded without being recorded.
            if (!this.iterateInclusionList)
            {
                if (fromDestination == true)
                {
                    // Process files on new pc.
                    TraceLog.InfoFormat(logSourceType, "Entering new PC block. files.Count: {0}, depth: {1}, PermutationId: {2}", (files?.Count ?? 0), depth, this.permutationId);
                    this.FileRegistryAdd(files, fromDestination, depth);
                    // The event is set after the files are added to the registry, and the level a
                    // waiting old PC side waits for moves after that too, so it sees this level's
                    // entries before it goes on.
                    this.newPcFinished.Set();
                    // This starts the next new PC level on the same thread. It may block there
                    // until the old PC catches up.
                    this.RequestForFileSearch(this.sourceAndDestination.Item1, fromDestination);
                }
                else
                {
                    // Process files on old pc.
                    TraceLog.InfoFormat(logSourceType, "Entering old PC block. Sending ResponseFileSearchPacket. files.Count: {0}, PermutationId: {1}", (files?.Count ?? 0), this.permutationId);
                    // When this process is serving as the old PC, it records nothing locally and
                    // only sends its results back to the requesting side.
                    var responseFileSearchPacket = new ResponseFileSearchPacket();
                    responseFileSearchPacket.FilesInfo = files;
                    responseFileSearchPacket.PermutationId = this.permutationId;
                    responseFileSearchPacket.Level = depth;
                    RoutePolicy.GetConnection().ShutDown(responseFileSearchPacket, false);
                }
            }

            TraceLog.DebugFormat(logSourceType, "End Implementation: FilesFoundImpl. PermutationId: {0}", this.permutationId);
        }

        /// <summary>
        /// Handles the response file search packet.
        /// </summary>
        /// <param name="responseFileSearchPacket">The response file search packet.</param>
        [ExcludeFromCodeCoverage]
        public void HandleResponseFileSearchPacket(ResponseFileSearchPacket responseFileSearchPacket)
        {
            TraceLog.Info(logSourceType, "Start Implementation: HandleResponseFileSearchPacket. PermutationId: " + this.permutationId);
            if (!this.stopProcessingFileSearchPackets)
            {
                TraceLog.InfoFormat(logSourceType, "HandleResponseFileSearchPacket: !stopProcessingFileSearchPackets, PermutationId: {0}", this.permutationId);
                if (responseFileSearchPacket != null)
                {
                    TraceLog.Info(logSourceType, "Found response file search packet. PermutationId: " + this.permutationId);
                    // Results from the response packet are recorded as old PC entries, with
                    // fromDestination set to false.
                    this.FileRegistryAdd(responseFileSearchPacket.FilesInfo, false, responseFileSearchPacket.Level);

                    // Set before requesting the next level, which moves this side's level so a new
                    // PC side waiting for it can continue.
                    this.oldPcFinished.Set();
                    this.RequestForFileSearch(this.sourceAndDestination.Item2, false);
                }
            }
            else
            {
                TraceLog.Info(logSourceType, "Discarding HandleResponseFileSearchPacket as timeout event raised. PermutationId: " + this.permutationId);
            }

            TraceLog.Info(logSourceType, "End Implementation: HandleResponseFileSearchPacket. PermutationId: " + this.permutationId);
        }

        /// <summary>
        /// Handles the file search request.
        /// </summary>
        /// <param name="requestFileSearchPacket">The file search packet.</param>
        [ExcludeFromCodeCoverage]
        public void HandleRequestFileSearchPacket(RequestFileSearchPacket requestFileSearchPacket)
        {
            TraceLog.Info(logSourceType, "Start Implementation: HandleRequestFileSearchPacket. PermutationId: " + this.permutationId);
            if (!this.stopProcessingFileSearchPackets)
            {
                if (requestFileSearchPacket != null)
                {
                    TraceLog.Info(logSourceType, "Calling File Search to fetch files information. PermutationId: " + this.permutationId);
                    // The search runs on a pool thread so the packet handler returns at once. Its
                    // results come back through FilesFound.
                    Task.Run(() => this.fileSearch.StartAsync(requestFileSearchPacket.Level, requestFileSearchPacket.Path, requestFileSearchPacket.InclusionList, requestFileSearchPacket.Timeout, requestFileSearchPacket.BatchSize));
                }
            }
            else
            {
                TraceLog.Info(logSourceType, "Discarding HandleRequestFileSearchPacket as timeout event raised");
            }

            TraceLog.Info(logSourceType, "End Implementation: HandleRequestFileSearchPacket");
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">Whether managed resources are released.</param>
        protected void Release(bool disposing)
        {
            // This guard makes repeated Dispose calls harmless. The events and the search runner
            // are disposed only once.
            if (!this.disposeCompleted)
            {
                if (disposing)
                {
                    // Dispose resources
                    if (this.newPcFinished != null)
                    {
                        this.newPcFinished.Dispose();
                    }

                    if (this.oldPcFinished != null)
                    {
                        this.oldPcFinished.Dispose();
                    }

                    if (this.duplicateCheckCompleted != null)
                    {
                        this.duplicateCheckCompleted.Dispose();
                    }

                    if (this.fileSearch != null)
                    {
                        // The runner passed to the constructor is owned by this instance and is
                        // disposed along with it.
                        this.fileSearch.Dispose();
                    }
                }

                this.disposeCompleted = true;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Release(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
