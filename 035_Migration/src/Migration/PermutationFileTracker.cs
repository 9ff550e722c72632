/*
 * Tracks the files reported for an old PC and a new PC, keyed by bare file name. Each Add call
 * stores the first size seen for a name, adds every file's size to the processed counter for its
 * side, and sends repeated names to duplicate handling. A repeat either adds an equal size to the
 * duplicate-file counter or, when isWinDir is false, adds the smaller size to the current
 * duplicate-folder counter and puts the name in both inclusion lists. ResetProcessedSize zeroes
 * one side's processed counter between passes but keeps the name dictionary, so later passes still
 * treat earlier names as repeats.
 */
using System;
using System.Collections.Concurrent;

namespace Migration
{
    public sealed class PermutationFileTracker
    {
        public PermutationFileTracker(
            InclusionList newPcInclusion,
            InclusionList oldPcInclusion,
            Counter duplicateFileSizeAggregator,
            Counter newPcProcessedFileSizeAggregator,
            Counter oldPcProcessedFileSizeAggregator,
            Counter folderSizeAggregatorCurrent,
            Counter folderSizeAggregatorPrevious
            )
        {
            newPCInclusionList = newPcInclusion;
            oldPCInclusionList = oldPcInclusion;
            // PermutationId already holds its initialized Guid here, because property initializers
            // run before the constructor body. Both lists get that value, and this class does not
            // pass later assignments to PermutationId on to them.
            newPCInclusionList.PermutationId = PermutationId;
            oldPCInclusionList.PermutationId = PermutationId;
            this.duplicateFileSizeAggregator = duplicateFileSizeAggregator;
            newPCProcessedFileSizeAggregatorCurrent = newPcProcessedFileSizeAggregator;
            oldPCProcessedFileSizeAggregatorCurrent = oldPcProcessedFileSizeAggregator;
            DuplicateFolderSizeAggregatorCurrent = folderSizeAggregatorCurrent;
            DuplicateFolderSizeAggregatorPrevious = folderSizeAggregatorPrevious;
            // Each tracker starts with an empty name-to-size map of its own.
            this.fileSizeDictionary = new ConcurrentDictionary<string, long>();
        }
        private const long DefaultSize = 0;
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(PermutationFileTracker);
        public InclusionList newPCInclusionList { get; }
        public InclusionList oldPCInclusionList { get; }
        public Counter duplicateFileSizeAggregator { get; }
        public Counter newPCProcessedFileSizeAggregatorCurrent { get; }
        public Counter oldPCProcessedFileSizeAggregatorCurrent { get; }
        public Counter DuplicateFolderSizeAggregatorCurrent { get; }
        public Counter DuplicateFolderSizeAggregatorPrevious { get; }

        /// <summary>
        /// Holds the highest depth passed to Add so far and is never lowered.
        /// </summary>
        public int Depth { get; private set; }
        public Guid PermutationId { get; set; } = Guid.NewGuid();


        /// <summary>
        /// Add the file details to the inclusion lists and size aggregators
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="fileSize">file size</param>
        /// <param name="isNewPC">true for the new PC, false for the old PC</param>
        public void Add(string fileName, long fileSize, int depth, bool isNewPC, bool IsPathMatch, bool isWinDir = true)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            // Depth only grows: a deeper call raises it, and a shallower one is logged and
            // ignored. For example, calls with depths 2, 5 and 3 leave Depth at 5.
            if (depth > this.Depth)
            {
                this.Depth = depth;
            }
            else if (depth < this.Depth)
            {
                TraceLog.InfoFormat(logSourceType,
                    "Attempting to Reduce depth for <{0}>:{1}. depth:{2}, ExistingDepth:{3} PermutationId: {4}", fileName, fileSize, depth, this.Depth, this.PermutationId);
            }
            fileName = System.IO.Path.GetFileName(fileName);
            TraceLog.Debug(logSourceType, "Attempting to add <!{0}!>:{1}. depth:{2} PermutationId: {3}", fileName, fileSize, depth, this.PermutationId);

            // TryAdd keeps the first size for a name. A repeat leaves the stored size unchanged
            // and goes to duplicate handling.
            if (!this.fileSizeDictionary.TryAdd(fileName, fileSize))
            {
                this.AggregateDuplicates(fileName, fileSize, IsPathMatch, isWinDir);
            }
            // This runs for new and repeated names alike, so the processed totals include
            // duplicates.
            this.AggregateSize(fileName, fileSize, isNewPC);
        }

        public void ResetProcessedSize(bool isNewPC)
        {
            TraceLog.Info(logSourceType,
                "Resetting processed size to 0. New PC: {0}. PermutationId: {1}", isNewPC, this.PermutationId);
            if (isNewPC)
            {
                TraceLog.Info(logSourceType, "Setting current new PC processed size to 0. PermutationId: {0}", this.PermutationId);
                this.newPCProcessedFileSizeAggregatorCurrent.SetCount(DefaultSize);
                TraceLog.Info(logSourceType,
                    "Setting DuplicateFolderSizeAggregatorPrevious to DuplicateFolderSizeAggregatorCurrent.New DuplicateFolderSizeAggregatorPrevious: {0}. PermutationId: {1}", this.DuplicateFolderSizeAggregatorCurrent.GetCount(), this.PermutationId);
                // Previous must be copied before Current is zeroed; if these lines were swapped,
                // Previous would always end up at 0. Only the new-PC branch rotates the folder
                // counters.
                this.DuplicateFolderSizeAggregatorPrevious.SetCount(this.DuplicateFolderSizeAggregatorCurrent.GetCount());
                this.DuplicateFolderSizeAggregatorCurrent.SetCount(DefaultSize);
            }
            else
            {
                TraceLog.Info(logSourceType,
                    "Setting Setting current new PC processed size to 0. Old Value: {0}. PermutationId: {1}", this.oldPCProcessedFileSizeAggregatorCurrent.GetCount(), this.PermutationId);
                // The old side only zeroes its processed counter. The dictionary and the duplicate
                // counters keep their values.
                this.oldPCProcessedFileSizeAggregatorCurrent.SetCount(DefaultSize);
            }
        }

        /// <summary>
        /// Adds the size to the processed counter of the side that isNewPC selects.
        /// </summary>
        private void AggregateSize(string fileName, long fileSize, bool isNewPC)
        {
            if (isNewPC)
            {
                TraceLog.Debug(logSourceType, "Adding <{0}> to new PC processed size aggregator. PermutationId: {1}",
                    fileName, this.PermutationId);
                this.newPCProcessedFileSizeAggregatorCurrent.Add(fileSize);
            }
            else
            {
                TraceLog.Debug(logSourceType, "Adding <{0}> to old PC processed size aggregator. PermutationId: {1}",
                    fileName, this.PermutationId);
                this.oldPCProcessedFileSizeAggregatorCurrent.Add(fileSize);
            }
        }

        private void AggregateDuplicates(string fileName, long fileSize, bool IsPathMatch, bool isWinDir = true)
        {
            TraceLog.Debug(logSourceType,
                "Unable to add <!{0}!> to dictionary. PermutationId: {1}", fileName, this.PermutationId);

            // The key is present because Add only calls this after TryAdd found it, and no entries
            // are ever removed. The value is the first size recorded for the name, not the
            // previous repeat.
            var existingFileSize = this.fileSizeDictionary[fileName];
            TraceLog.Debug(logSourceType,
                "Found file size {0} from dictionary. PermutationId: {1}", existingFileSize, this.PermutationId);
            if (!isWinDir)
            {
                if (!IsPathMatch)
                {
                    // For example, a first size of 500 and a repeat of 300 add 300 to the current
                    // duplicate-folder counter.
                    var minFileSize = Math.Min(existingFileSize, fileSize);
                    TraceLog.Info(logSourceType,
                    "Found duplicate folder <!{0}!>.Adding min size: {1} to duplicateFileSizeAggregator. PermutationId: {2}", fileName, minFileSize, this.PermutationId);

                    this.DuplicateFolderSizeAggregatorCurrent.Add(minFileSize);
                }
                else
                {
                    TraceLog.Info(logSourceType, "Skipped aggregating for <{0}> to dictionary. PermutationId: {1}", fileName, this.PermutationId);
                }
                TraceLog.Debug(logSourceType,
                    "Adding <!{0}!> to new PC inclusion list. PermutationId: {1}", fileName, this.PermutationId);
                // Both lists get the name with the repeat's size, whether or not the path matched.
                this.newPCInclusionList.Add(fileName, fileSize);
                TraceLog.Debug(logSourceType,
                    "Adding <!{0}!> to old PC inclusion list. PermutationId: {1}", fileName, this.PermutationId);
                this.oldPCInclusionList.Add(fileName, fileSize);
            }
            else
            {
                // When isWinDir is true (the default), only an exact size match counts. A first
                // size of 500 and a repeat of 500 add 500 to duplicateFileSizeAggregator, 500
                // followed by 300 adds nothing, and the inclusion lists are not touched.
                if (existingFileSize == fileSize)
                {
                    TraceLog.Info(logSourceType,
                    "Found duplicate file <!{0}!>. Adding size: {1} to duplicateFileSizeAggregator. PermutationId: {2}", fileName, existingFileSize, this.PermutationId);
                    this.duplicateFileSizeAggregator.Add(fileSize);
                }
            }
        }
        /// <summary>
        /// Maps each bare file name to the first size seen for it and lasts for the tracker's
        /// lifetime. ResetProcessedSize does not clear it.
        /// </summary>
        private readonly ConcurrentDictionary<string, long> fileSizeDictionary;
    }
}
