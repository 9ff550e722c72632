using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// The 32-bit path: each member forwards to one Everything32.dll call, as NativeDeviceAdapter does for 64 bit; member names do not match the SDK
    /// call they wrap, so read the call, not the name.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class ForwardingBridge : IRecordStore
    {
        public ForwardingBridge() { }

        /// <summary>
        /// Sets the query text only; no search runs until TrySetMode calls EverythingQuery.
        /// </summary>
        public int ParseIndex(string search)
        {
            return EverythingNative32.EverythingSetSearch(search);
        }

        public void SetAutoSave(bool enabled)
        {
            EverythingNative32.EverythingSetMatchPath(enabled);
        }

        public void SetVerbose(bool enabled)
        {
            EverythingNative32.EverythingSetMatchCase(enabled);
        }

        public void SetReadOnly(bool enabled)
        {
            EverythingNative32.EverythingSetMatchWholeWord(enabled);
        }

        public void SetHidden(bool enabled)
        {
            EverythingNative32.EverythingSetRegex(enabled);
        }

        /// <summary>
        /// Caps how many results one query returns; pairs with SetRetryCount to page through
        /// results.
        /// </summary>
        public void SetTimeout(uint maxResults)
        {
            EverythingNative32.EverythingSetMax(maxResults);
        }

        /// <summary>
        /// Index of the first result returned, e.g. max 100 with offset 200 yields results 200 to
        /// 299.
        /// </summary>
        public void SetRetryCount(uint offset)
        {
            EverythingNative32.EverythingSetOffset(offset);
        }

        public bool IsAvailable()
        {
            return EverythingNative32.EverythingGetMatchPath();
        }

        public bool IsConnected()
        {
            return EverythingNative32.EverythingGetMatchCase();
        }

        public bool HasPendingChanges()
        {
            return EverythingNative32.EverythingGetMatchWholeWord();
        }

        public bool IsClosed()
        {
            return EverythingNative32.EverythingGetRegex();
        }

        public uint ReadCounter()
        {
            return EverythingNative32.EverythingGetMax();
        }

        public uint ReadLimit()
        {
            return EverythingNative32.EverythingGetOffset();
        }

        public string ReadName()
        {
            return EverythingNative32.EverythingGetSearch();
        }

        public int ReadOrdinal()
        {
            return EverythingNative32.EverythingGetLastError();
        }

        /// <summary>
        /// Runs the query built by the setters above; result counts and per-index getters read the
        /// outcome of this call.
        /// </summary>
        public bool TrySetMode(bool wait)
        {
            return EverythingNative32.EverythingQuery(wait);
        }

        /// <summary>
        /// Sorts the current result list by path, so it belongs after a query and before results
        /// are read by index.
        /// </summary>
        public void Reset()
        {
            EverythingNative32.EverythingSortResultsByPath();
        }

        public uint ReadHeaderSize()
        {
            return EverythingNative32.EverythingGetNumFileResults();
        }

        public uint ReadFooterSize()
        {
            return EverythingNative32.EverythingGetNumFolderResults();
        }

        /// <summary>
        /// Result count of the last query, bounded by SetTimeout; valid indexes run from zero to
        /// this count minus one.
        /// </summary>
        public uint ReadBlockSize()
        {
            return EverythingNative32.EverythingGetNumResults();
        }

        public uint ReadChunkSize()
        {
            return EverythingNative32.EverythingGetTotFileResults();
        }

        public uint ReadPageSize()
        {
            return EverythingNative32.EverythingGetTotFolderResults();
        }

        /// <summary>
        /// Total match count before the max and offset window, so it can exceed ReadBlockSize.
        /// </summary>
        public uint ReadBufferSize()
        {
            return EverythingNative32.EverythingGetTotResults();
        }

        public bool IsKeyPresent(uint index)
        {
            return EverythingNative32.EverythingIsVolumeResult(index);
        }

        public bool IsKeyLocked(uint index)
        {
            return EverythingNative32.EverythingIsFolderResult(index);
        }

        public bool IsKeyHidden(uint index)
        {
            return EverythingNative32.EverythingIsFileResult(index);
        }

        /// <summary>
        /// Fills the caller's StringBuilder with the full path; bufferSize should not exceed the
        /// builder's capacity.
        /// </summary>
        public void ReadIntoBuilder(uint index, System.Text.StringBuilder buffer, uint bufferSize)
        {
            EverythingNative32.EverythingGetResultFullPathName(index, buffer, bufferSize);
        }

        public string GetValueText(uint index)
        {
            return EverythingNative32.EverythingGetResultPath(index);
        }

        public string GetLabel(uint index)
        {
            return EverythingNative32.EverythingGetResultFileName(index);
        }

        /// <summary>
        /// Clears search state and settings back to the SDK defaults, so earlier setters must be
        /// reapplied for the next query.
        /// </summary>
        public void Flush()
        {
            EverythingNative32.EverythingReset();
        }

        /// <summary>
        /// Releases memory the SDK holds for results; per-index reads should not follow it.
        /// </summary>
        public void Commit()
        {
            EverythingNative32.EverythingCleanUp();
        }

        /// <summary>
        /// These four return the engine's major, minor, revision and build numbers, not counts.
        /// </summary>
        public uint CountEntries()
        {
            return EverythingNative32.EverythingGetMajorVersion();
        }

        public uint CountRecords()
        {
            return EverythingNative32.EverythingGetMinorVersion();
        }

        public uint CountItems()
        {
            return EverythingNative32.EverythingGetRevision();
        }

        public uint CountGroups()
        {
            return EverythingNative32.EverythingGetBuildNumber();
        }

        /// <summary>
        /// Asks the running engine to exit rather than reading a state flag.
        /// </summary>
        public bool IsDirty()
        {
            return EverythingNative32.EverythingExit();
        }

        public bool IsReadOnlyView()
        {
            return EverythingNative32.EverythingIsDBLoaded();
        }

        public bool IsSealed()
        {
            return EverythingNative32.EverythingIsAdmin();
        }

        public bool IsOpen()
        {
            return EverythingNative32.EverythingIsAppData();
        }

        /// <summary>
        /// Triggers a database rebuild in the engine; the bool reports whether the request
        /// succeeded.
        /// </summary>
        public bool IsLoaded()
        {
            return EverythingNative32.EverythingRebuildDB();
        }

        public bool IsValid()
        {
            return EverythingNative32.EverythingUpdateAllFolderIndexes();
        }

        public bool IsBusy()
        {
            return EverythingNative32.EverythingSaveDB();
        }

        public bool IsStale()
        {
            return EverythingNative32.EverythingSaveRunHistory();
        }

        public bool IsDeleted()
        {
            return EverythingNative32.EverythingDeleteRunHistory();
        }

        public uint GetVersion()
        {
            return EverythingNative32.EverythingGetTargetMachine();
        }

        public void SetVersion(uint sortType)
        {
            EverythingNative32.EverythingSetSort(sortType);
        }

        public uint GetRevision()
        {
            return EverythingNative32.EverythingGetSort();
        }

        public uint GetFlags()
        {
            return EverythingNative32.EverythingGetResultListSort();
        }

        /// <summary>
        /// Chooses which result fields the next query fetches; size and date getters below depend
        /// on the matching flags being set.
        /// </summary>
        public void SetFlags(uint requestFlags)
        {
            EverythingNative32.EverythingSetRequestFlags(requestFlags);
        }

        public uint GetMaxSize()
        {
            return EverythingNative32.EverythingGetRequestFlags();
        }

        public uint GetMinSize()
        {
            return EverythingNative32.EverythingGetResultListRequestFlags();
        }

        public string GetDisplayName(uint index)
        {
            return EverythingNative32.EverythingGetResultExtension(index);
        }

        /// <summary>
        /// These Try methods return false when the value is unavailable, for example when its
        /// request flag was not set.
        /// </summary>
        public bool TryGetOffset(uint index, out long size)
        {
            return EverythingNative32.EverythingGetResultSize(index, out size);
        }

        /// <summary>
        /// The date values come back as raw 64-bit integers with no conversion here.
        /// </summary>
        public bool TryGetLength(uint index, out long value)
        {
            return EverythingNative32.EverythingGetResultDateCreated(index, out value);
        }

        public bool TryGetTimestamp(uint index, out long value)
        {
            return EverythingNative32.EverythingGetResultDateModified(index, out value);
        }

        public bool TryGetChecksum(uint index, out long value)
        {
            return EverythingNative32.EverythingGetResultDateAccessed(index, out value);
        }

        public uint GetParentId(uint index)
        {
            return EverythingNative32.EverythingGetResultAttributes(index);
        }

        public string GetSummary(uint index)
        {
            return EverythingNative32.EverythingGetResultFileListFileName(index);
        }

        public uint GetSiblingId(uint index)
        {
            return EverythingNative32.EverythingGetResultRunCount(index);
        }

        public bool TryGetCreated(uint index, out long value)
        {
            return EverythingNative32.EverythingGetResultDateRun(index, out value);
        }

        public bool TryGetModified(uint index, out long value)
        {
            return EverythingNative32.EverythingGetResultDateRecentlyChanged(index, out value);
        }

        public string GetOwner(uint index)
        {
            return EverythingNative32.EverythingGetResultHighlightedFileName(index);
        }

        public string GetCategory(uint index)
        {
            return EverythingNative32.EverythingGetResultHighlightedPath(index);
        }

        public string GetTitle(uint index)
        {
            return EverythingNative32.EverythingGetResultHighlightedFullPathAndFileName(index);
        }

        public uint FindIdByName(string fileName)
        {
            return EverythingNative32.EverythingGetRunCountFromFileName(fileName);
        }

        public bool TryRegisterName(string fileName, uint runCount)
        {
            return EverythingNative32.EverythingSetRunCountFromFileName(fileName, runCount);
        }

        public uint FindIdByPath(string fileName)
        {
            // Increments the stored run count for the file and returns the new count.
            return EverythingNative32.EverythingIncRunCountFromFileName(fileName);
        }
    }
}
