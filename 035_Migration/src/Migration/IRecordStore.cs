/*
 * Declares the contract for a store of records looked up by uint key. It covers mode switches
 * (auto-save, verbose, read-only, hidden), timeout and retry settings, status checks, size and
 * count reads, and per-key reads that return text, ids or numbers. The interface fixes only
 * signatures, so any order of calls or meaning of each value rests with the implementing class.
 */
namespace Migration
{
    public interface IRecordStore
    {
        /// <summary>
        /// Takes a string and returns an int index, and it is the one signed parse in the contract
        /// besides ReadOrdinal.
        /// </summary>
        int ParseIndex(string text);

        void SetAutoSave(bool enabled);

        void SetVerbose(bool enabled);

        void SetReadOnly(bool enabled);

        void SetHidden(bool enabled);

        void SetTimeout(uint value);

        void SetRetryCount(uint value);

        bool IsAvailable();

        bool IsConnected();

        bool HasPendingChanges();

        bool IsClosed();

        uint ReadCounter();

        uint ReadLimit();

        string ReadName();

        int ReadOrdinal();

        bool TrySetMode(bool mode);

        void Reset();

        uint ReadHeaderSize();

        uint ReadFooterSize();

        uint ReadBlockSize();

        uint ReadChunkSize();

        uint ReadPageSize();

        uint ReadBufferSize();

        bool IsKeyPresent(uint key);

        bool IsKeyLocked(uint key);

        bool IsKeyHidden(uint key);

        /// <summary>
        /// The caller supplies the StringBuilder along with a capacity, so this text read fills
        /// that buffer instead of returning a string as GetValueText does.
        /// </summary>
        void ReadIntoBuilder(uint key, System.Text.StringBuilder buffer, uint capacity);

        string GetValueText(uint key);

        string GetLabel(uint key);

        void Flush();

        void Commit();

        uint CountEntries();

        uint CountRecords();

        uint CountItems();

        uint CountGroups();

        bool IsDirty();

        bool IsReadOnlyView();

        bool IsSealed();

        bool IsOpen();

        bool IsLoaded();

        bool IsValid();

        bool IsBusy();

        bool IsStale();

        bool IsDeleted();

        uint GetVersion();

        void SetVersion(uint row);

        uint GetRevision();

        uint GetFlags();

        void SetFlags(uint row);

        uint GetMaxSize();

        uint GetMinSize();

        string GetDisplayName(uint key);

        /// <summary>
        /// These methods follow the .NET Try pattern. The bool result says whether the out long
        /// holds a value for the key.
        /// </summary>
        bool TryGetOffset(uint key, out long offset);

        bool TryGetLength(uint key, out long value);

        bool TryGetTimestamp(uint key, out long value);

        bool TryGetChecksum(uint key, out long value);

        uint GetParentId(uint key);

        string GetSummary(uint key);

        uint GetSiblingId(uint key);

        bool TryGetCreated(uint key, out long value);

        bool TryGetModified(uint key, out long value);

        string GetOwner(uint key);

        string GetCategory(uint key);

        string GetTitle(uint key);

        uint FindIdByName(string text);

        bool TryRegisterName(string text, uint id);

        uint FindIdByPath(string text);
    }
}
