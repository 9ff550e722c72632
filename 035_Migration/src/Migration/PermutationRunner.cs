/*
 * Runs one search pass for a permutation. It records the batch size and checks whether the root is
 * the Users folder on the OS drive. It then asks the search service for file results under the
 * root, filtered by the inclusion list, and hands those results to the duplicate check along with
 * the scan type and depth. The instance owns a blocking work queue and two auto-reset events,
 * which StartAsync does not use and which are released through the dispose pattern.
 */
namespace Migration {
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Searches the file system below a root directory for a permutation and reports the results
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PermutationRunner : IDisposable
    {
        #region Private Members

        /// <summary>
        /// Logging object
        /// </summary>
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);

        private static readonly Type logSourceType = typeof(PermutationRunner);

        private readonly IWorkspace workspace;

        private readonly bool isFullScan;

        private readonly BlockingCollection<Tuple<String, long>> workQueue;

        private Guid permutationId;

        private Boolean isUsersRoot;

        private int batchSize;

        private bool disposed;

        /// <summary>
        /// StartAsync reads only the first character of this value, as the drive letter.
        /// </summary>
        private readonly String windowsFolder = MigrationEvents.GetOSDrive();

        private readonly AutoResetEvent firstSignal = new AutoResetEvent(false);

        private readonly AutoResetEvent secondSignal = new AutoResetEvent(false);

        /// <summary>
        /// Constructor
        /// </summary>
        public PermutationRunner(Boolean isFullScan, Guid permutationId)
        {
            this.workspace = EverythingSearchService.Instance;

            // Backed by a ConcurrentQueue, so items leave the collection in the order they were
            // added.
            this.workQueue = new BlockingCollection<Tuple<string, long>>(new ConcurrentQueue<Tuple<string, long>>());

            this.isFullScan = isFullScan;

            this.permutationId = permutationId;
        }

        #endregion

        #region Public Implementation

        /// <summary>
        /// Initiates the generation of a file list from the given directory
        /// </summary>
        public async Task StartAsync(int depth, string rootDirectory, List<string> inclusionList, int timeout, int batchSize)
        {
            TraceLog.Info(logSourceType, "Start Implementation: Start(depth={0}, rootDirectory=<{1}>, timeout={2}, batchSize={3}, PermutationID = {4})", depth, rootDirectory, timeout, batchSize, this.permutationId);

            this.batchSize = batchSize;

            // Trimming trailing backslashes lets "C:\Users\" and "C:\Users" both match the
            // comparison below, and the search always gets the root in one form.
            var rootDirName = rootDirectory.TrimEnd('\\');

            this.isUsersRoot = rootDirName == this.windowsFolder[0].ToString() + ":\\Users";
            // ConfigureAwait(false) lets the rest of the method continue on a thread-pool thread
            // instead of the captured context.
            var fileResults = await EverythingSearchService.Instance.SearchFilesAsync(rootDirName, false, false, inclusionList).ConfigureAwait(false);

            // Checking IsDebugEnabled first avoids walking every result when debug logging is off.
            if (TraceLog.IsDebugEnabled)
            {
                fileResults.ForEach(
                    fileRecord =>
                    TraceLog.Debug(logSourceType, "Printing results: {0}, rootDirName: {1}, PermutationId: {2}", fileRecord.FilesCount, rootDirName, this.permutationId)
                    );
            }

            PermutationDuplicateCheck.FilesFound(this.permutationId, fileResults, this.isFullScan, depth);

            TraceLog.Info(logSourceType, "End Implementation: Start(depth={0}, rootDirectory=<{1}>, timeout={2}, batchSize={3}, results={4} PermutationID: {5})", depth, rootDirectory, timeout, batchSize, fileResults.Count, this.permutationId);
        }

        #endregion

        #region Private Methods

        protected void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing after the first.
            if (!disposed)
            {
                if (disposing)
                {
                    this.workQueue.Dispose();
                    this.firstSignal.Dispose();
                    this.secondSignal.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
