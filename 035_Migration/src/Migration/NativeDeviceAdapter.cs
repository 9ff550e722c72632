using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    internal sealed class NativeDeviceAdapter : IRecordStore
    {
        public NativeDeviceAdapter() { }

        /// <summary>
        /// Passes the search text to EverythingSetSearch and returns that call's int result
        /// unchanged.
        /// </summary>
        public int ParseIndex(string search)
        {
            return EverythingNative.EverythingSetSearch(search);
        }

        /// <summary>
        /// Forwards the flag to EverythingSetMatchPath. SetVerbose, SetReadOnly and SetHidden below
        /// follow the same pattern, forwarding to EverythingSetMatchCase,
        /// EverythingSetMatchWholeWord and EverythingSetRegex.
        /// </summary>
        public void SetAutoSave(bool enabled)
        {
            EverythingNative.EverythingSetMatchPath(enabled);
        }

        public void SetVerbose(bool enabled)
        {
            EverythingNative.EverythingSetMatchCase(enabled);
        }

        public void SetReadOnly(bool enabled)
        {
            EverythingNative.EverythingSetMatchWholeWord(enabled);
        }

        public void SetHidden(bool enabled)
        {
            EverythingNative.EverythingSetRegex(enabled);
        }

        /// <summary>
        /// The maxResults value goes to EverythingSetMax. SetRetryCount likewise sends its offset
        /// to EverythingSetOffset, whatever the method names suggest.
        /// </summary>
        public void SetTimeout(uint maxResults)
        {
            EverythingNative.EverythingSetMax(maxResults);
        }

        public void SetRetryCount(uint offset)
        {
            EverythingNative.EverythingSetOffset(offset);
        }

        /// <summary>
        /// IsAvailable, IsConnected, HasPendingChanges and IsClosed call the getters paired by name
        /// with the setters used by SetAutoSave, SetVerbose, SetReadOnly and SetHidden, in that
        /// order.
        /// </summary>
        public bool IsAvailable()
        {
            return EverythingNative.EverythingGetMatchPath();
        }

        public bool IsConnected()
        {
            return EverythingNative.EverythingGetMatchCase();
        }

        public bool HasPendingChanges()
        {
            return EverythingNative.EverythingGetMatchWholeWord();
        }

        public bool IsClosed()
        {
            return EverythingNative.EverythingGetRegex();
        }

        /// <summary>
        /// ReadCounter and ReadLimit pair with SetTimeout and SetRetryCount through
        /// EverythingGetMax and EverythingGetOffset.
        /// </summary>
        public uint ReadCounter()
        {
            return EverythingNative.EverythingGetMax();
        }

        public uint ReadLimit()
        {
            return EverythingNative.EverythingGetOffset();
        }

        public string ReadName()
        {
            return EverythingNative.EverythingGetSearch();
        }

        /// <summary>
        /// Returns the code from EverythingGetLastError unchanged as an int.
        /// </summary>
        public int ReadOrdinal()
        {
            return EverythingNative.EverythingGetLastError();
        }

        /// <summary>
        /// The wait flag goes to EverythingQuery, and its bool result is returned without
        /// interpretation.
        /// </summary>
        public bool TrySetMode(bool wait)
        {
            return EverythingNative.EverythingQuery(wait);
        }

        /// <summary>
        /// Reset does not call EverythingReset; it calls EverythingSortResultsByPath. Flush below
        /// is the member that reaches EverythingReset.
        /// </summary>
        public void Reset()
        {
            EverythingNative.EverythingSortResultsByPath();
        }

        /// <summary>
        /// ReadHeaderSize, ReadFooterSize and ReadBlockSize map to EverythingGetNumFileResults,
        /// EverythingGetNumFolderResults and EverythingGetNumResults. ReadChunkSize, ReadPageSize
        /// and ReadBufferSize map to the matching Tot members.
        /// </summary>
        public uint ReadHeaderSize()
        {
            return EverythingNative.EverythingGetNumFileResults();
        }

        public uint ReadFooterSize()
        {
            return EverythingNative.EverythingGetNumFolderResults();
        }

        public uint ReadBlockSize()
        {
            return EverythingNative.EverythingGetNumResults();
        }

        public uint ReadChunkSize()
        {
            return EverythingNative.EverythingGetTotFileResults();
        }

        public uint ReadPageSize()
        {
            return EverythingNative.EverythingGetTotFolderResults();
        }

        public uint ReadBufferSize()
        {
            return EverythingNative.EverythingGetTotResults();
        }

        /// <summary>
        /// IsKeyPresent, IsKeyLocked and IsKeyHidden reach EverythingIsVolumeResult,
        /// EverythingIsFolderResult and EverythingIsFileResult for the same index.
        /// </summary>
        public bool IsKeyPresent(uint index)
        {
            return EverythingNative.EverythingIsVolumeResult(index);
        }

        public bool IsKeyLocked(uint index)
        {
            return EverythingNative.EverythingIsFolderResult(index);
        }

        public bool IsKeyHidden(uint index)
        {
            return EverythingNative.EverythingIsFileResult(index);
        }

        /// <summary>
        /// Fills the caller-supplied StringBuilder through EverythingGetResultFullPathName.
        /// bufferSize is passed through untouched, and nothing is returned.
        /// </summary>
        public void ReadIntoBuilder(uint index, System.Text.StringBuilder buffer, uint bufferSize)
        {
            EverythingNative.EverythingGetResultFullPathName(index, buffer, bufferSize);
        }

        /// <summary>
        /// GetValueText and GetLabel return the strings from EverythingGetResultPath and
        /// EverythingGetResultFileName for the index.
        /// </summary>
        public string GetValueText(uint index)
        {
            return EverythingNative.EverythingGetResultPath(index);
        }

        public string GetLabel(uint index)
        {
            return EverythingNative.EverythingGetResultFileName(index);
        }

        /// <summary>
        /// Flush forwards to EverythingReset and Commit to EverythingCleanUp; neither returns a
        /// value here.
        /// </summary>
        public void Flush()
        {
            EverythingNative.EverythingReset();
        }

        public void Commit()
        {
            EverythingNative.EverythingCleanUp();
        }

        /// <summary>
        /// CountEntries, CountRecords, CountItems and CountGroups return EverythingGetMajorVersion,
        /// EverythingGetMinorVersion, EverythingGetRevision and EverythingGetBuildNumber, in that
        /// order.
        /// </summary>
        public uint CountEntries()
        {
            return EverythingNative.EverythingGetMajorVersion();
        }

        public uint CountRecords()
        {
            return EverythingNative.EverythingGetMinorVersion();
        }

        public uint CountItems()
        {
            return EverythingNative.EverythingGetRevision();
        }

        public uint CountGroups()
        {
            return EverythingNative.EverythingGetBuildNumber();
        }

        /// <summary>
        /// IsDirty calls EverythingExit rather than a getter, so calling it has whatever effect
        /// that native call has.
        /// </summary>
        public bool IsDirty()
        {
            return EverythingNative.EverythingExit();
        }

        /// <summary>
        /// IsReadOnlyView, IsSealed and IsOpen forward to EverythingIsDBLoaded, EverythingIsAdmin
        /// and EverythingIsAppData.
        /// </summary>
        public bool IsReadOnlyView()
        {
            return EverythingNative.EverythingIsDBLoaded();
        }

        public bool IsSealed()
        {
            return EverythingNative.EverythingIsAdmin();
        }

        public bool IsOpen()
        {
            return EverythingNative.EverythingIsAppData();
        }

        /// <summary>
        /// IsLoaded, IsValid, IsBusy, IsStale and IsDeleted each invoke an action-named call
        /// (EverythingRebuildDB, EverythingUpdateAllFolderIndexes, EverythingSaveDB,
        /// EverythingSaveRunHistory, EverythingDeleteRunHistory) and return its bool.
        /// </summary>
        public bool IsLoaded()
        {
            return EverythingNative.EverythingRebuildDB();
        }

        public bool IsValid()
        {
            return EverythingNative.EverythingUpdateAllFolderIndexes();
        }

        public bool IsBusy()
        {
            return EverythingNative.EverythingSaveDB();
        }

        public bool IsStale()
        {
            return EverythingNative.EverythingSaveRunHistory();
        }

        public bool IsDeleted()
        {
            return EverythingNative.EverythingDeleteRunHistory();
        }

        /// <summary>
        /// Returns EverythingGetTargetMachine; the version members are reached through the Count*
        /// methods instead.
        /// </summary>
        public uint GetVersion()
        {
            return EverythingNative.EverythingGetTargetMachine();
        }

        /// <summary>
        /// SetVersion passes sortType to EverythingSetSort. GetRevision reads EverythingGetSort,
        /// and GetFlags reads EverythingGetResultListSort.
        /// </summary>
        public void SetVersion(uint sortType)
        {
            EverythingNative.EverythingSetSort(sortType);
        }

        public uint GetRevision()
        {
            return EverythingNative.EverythingGetSort();
        }

        public uint GetFlags()
        {
            return EverythingNative.EverythingGetResultListSort();
        }

        /// <summary>
        /// Sends requestFlags to EverythingSetRequestFlags. GetMaxSize and GetMinSize read
        /// EverythingGetRequestFlags and EverythingGetResultListRequestFlags.
        /// </summary>
        public void SetFlags(uint requestFlags)
        {
            EverythingNative.EverythingSetRequestFlags(requestFlags);
        }

        public uint GetMaxSize()
        {
            return EverythingNative.EverythingGetRequestFlags();
        }

        public uint GetMinSize()
        {
            return EverythingNative.EverythingGetResultListRequestFlags();
        }

        /// <summary>
        /// Returns the string from EverythingGetResultExtension for the index.
        /// </summary>
        public string GetDisplayName(uint index)
        {
            return EverythingNative.EverythingGetResultExtension(index);
        }

        /// <summary>
        /// The TryGet* methods pass the out long straight through, so its value on a false return
        /// is whatever the native call leaves. TryGetLength, TryGetTimestamp and TryGetChecksum use
        /// EverythingGetResultDateCreated, EverythingGetResultDateModified and
        /// EverythingGetResultDateAccessed.
        /// </summary>
        public bool TryGetOffset(uint index, out long size)
        {
            return EverythingNative.EverythingGetResultSize(index, out size);
        }

        public bool TryGetLength(uint index, out long value)
        {
            return EverythingNative.EverythingGetResultDateCreated(index, out value);
        }

        public bool TryGetTimestamp(uint index, out long value)
        {
            return EverythingNative.EverythingGetResultDateModified(index, out value);
        }

        public bool TryGetChecksum(uint index, out long value)
        {
            return EverythingNative.EverythingGetResultDateAccessed(index, out value);
        }

        /// <summary>
        /// GetParentId returns EverythingGetResultAttributes, and GetSiblingId returns
        /// EverythingGetResultRunCount, both as uint.
        /// </summary>
        public uint GetParentId(uint index)
        {
            return EverythingNative.EverythingGetResultAttributes(index);
        }

        /// <summary>
        /// Returns EverythingGetResultFileListFileName for the index.
        /// </summary>
        public string GetSummary(uint index)
        {
            return EverythingNative.EverythingGetResultFileListFileName(index);
        }

        public uint GetSiblingId(uint index)
        {
            return EverythingNative.EverythingGetResultRunCount(index);
        }

        /// <summary>
        /// TryGetCreated and TryGetModified read EverythingGetResultDateRun and
        /// EverythingGetResultDateRecentlyChanged through the same out-parameter pattern.
        /// </summary>
        public bool TryGetCreated(uint index, out long value)
        {
            return EverythingNative.EverythingGetResultDateRun(index, out value);
        }

        public bool TryGetModified(uint index, out long value)
        {
            return EverythingNative.EverythingGetResultDateRecentlyChanged(index, out value);
        }

        /// <summary>
        /// GetOwner, GetCategory and GetTitle return EverythingGetResultHighlightedFileName,
        /// EverythingGetResultHighlightedPath and
        /// EverythingGetResultHighlightedFullPathAndFileName.
        /// </summary>
        public string GetOwner(uint index)
        {
            return EverythingNative.EverythingGetResultHighlightedFileName(index);
        }

        public string GetCategory(uint index)
        {
            return EverythingNative.EverythingGetResultHighlightedPath(index);
        }

        public string GetTitle(uint index)
        {
            return EverythingNative.EverythingGetResultHighlightedFullPathAndFileName(index);
        }

        /// <summary>
        /// Returns EverythingGetRunCountFromFileName for the given file name.
        /// </summary>
        public uint FindIdByName(string fileName)
        {
            return EverythingNative.EverythingGetRunCountFromFileName(fileName);
        }

        /// <summary>
        /// Passes fileName and runCount to EverythingSetRunCountFromFileName and returns its bool.
        /// </summary>
        public bool TryRegisterName(string fileName, uint runCount)
        {
            return EverythingNative.EverythingSetRunCountFromFileName(fileName, runCount);
        }

        /// <summary>
        /// Despite the lookup-style name, this forwards to EverythingIncRunCountFromFileName and
        /// returns its uint.
        /// </summary>
        public uint FindIdByPath(string fileName)
        {
            return EverythingNative.EverythingIncRunCountFromFileName(fileName);
        }
    }
}
