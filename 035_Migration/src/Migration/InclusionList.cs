namespace Migration {
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// An inclusion list for folder paths.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class InclusionList
    {
        #region Private Static Members
        /// <summary>
        ///     The log.
        /// </summary>
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);

        private static readonly Type logSourceType = typeof(InclusionList);

        /// <summary>
        /// Queue used for the inclusion list
        /// </summary>
        private readonly ConcurrentQueue<string> paths;

        /// <summary>
        /// Size of the inclusion list
        /// </summary>
        private readonly Counter size;

        /// <summary>
        /// Used only in log messages here, to tie each entry to its permutation.
        /// </summary>
        private Guid permutationId;
        #endregion

        #region Constructor
        public InclusionList()
        {
            this.size = new Counter();

            this.paths = new ConcurrentQueue<string>();
        }
        #endregion

        #region Properties
        /// <summary>
        ///     The permutation this list belongs to.
        /// </summary>
        public Guid PermutationId
        {
            get { return this.permutationId; }
            set { this.permutationId = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds the specified inclusion path.
        /// </summary>
        /// <param name="path">The inclusion path.</param>
        /// <param name="pathSize">The size to add to the list size.</param>
        public void Add(string path, long pathSize)
        {
            TraceLog.Debug(logSourceType, "Adding <{0}> to inclusion list. PermutationId: {1}", path, this.PermutationId);

            // The path is queued before its size is added, so for a moment a reader can see the
            // path while the total does not yet include it.
            this.paths.Enqueue(path);

            TraceLog.Debug(logSourceType, "Updating inclusion list size", new object[0]);

            // The total only grows here; Take never takes anything away from it, so it keeps the
            // sum of every path ever added.
            this.size.Add(pathSize);
        }

        /// <summary>
        /// Does not block. It returns paths in the order they were added and returns null when the
        /// queue is empty, so callers must check for null.
        /// </summary>
        public string Take()
        {
            TraceLog.Trace(logSourceType, "Trying to take from the list");
            string result;
            // TryDequeue is atomic, so each queued path goes to at most one caller even when
            // several threads call Take at once.
            if (this.paths.TryDequeue(out result))
            {
                TraceLog.Debug(logSourceType, "Got <{0}> from queue. PermutationId: {1}", result, this.PermutationId);
                return result;
            }
            else
            {
                TraceLog.Info(logSourceType, "Unable to take from the list. PermutationId: {0}", this.PermutationId);
                return null;
            }
        }
        #endregion
    }
}
