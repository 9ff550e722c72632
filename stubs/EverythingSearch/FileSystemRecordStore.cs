// Stand-in for the native file search engine (Everything64.dll/Everything32.dll and its service
// process), which is a Windows program. It answers the IRecordStore members EverythingSearchService
// calls from this machine's file system: a query "parent:\"X:\\folder\"" (or several, for inclusions)
// lists the entries directly under each folder with their sizes (folders: everything beneath) and
// Windows attributes. Drive letters resolve through the setting DriveLetterFolders (DriveLetterMap).
// Selected with the setting SearchRecordStore = "Migration.FileSystemRecordStore, CalvaDex"; no process is started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Migration
{
    public sealed class FileSystemRecordStore : IRecordStore
    {
        private const uint DirectoryAttribute = 16;
        private const uint HiddenAttribute = 2;
        private static readonly Regex ParentFilter = new Regex("parent:\"([^\"]*)\"", RegexOptions.IgnoreCase);
        private string searchText = string.Empty;
        private List<Entry> results = new List<Entry>();
        private int lastError;

        public int ParseIndex(string text)
        {
            this.searchText = text ?? string.Empty;
            return 0;
        }

        public void SetAutoSave(bool enabled)
        {
            throw new NotSupportedException("SetAutoSave is not used by the search service.");
        }

        public void SetVerbose(bool enabled)
        {
            throw new NotSupportedException("SetVerbose is not used by the search service.");
        }

        public void SetReadOnly(bool enabled)
        {
            throw new NotSupportedException("SetReadOnly is not used by the search service.");
        }

        public void SetHidden(bool enabled)
        {
            throw new NotSupportedException("SetHidden is not used by the search service.");
        }

        public void SetTimeout(uint value)
        {
            throw new NotSupportedException("SetTimeout is not used by the search service.");
        }

        public void SetRetryCount(uint value)
        {
            throw new NotSupportedException("SetRetryCount is not used by the search service.");
        }

        public bool IsAvailable()
        {
            throw new NotSupportedException("IsAvailable is not used by the search service.");
        }

        public bool IsConnected()
        {
            throw new NotSupportedException("IsConnected is not used by the search service.");
        }

        public bool HasPendingChanges()
        {
            throw new NotSupportedException("HasPendingChanges is not used by the search service.");
        }

        public bool IsClosed()
        {
            throw new NotSupportedException("IsClosed is not used by the search service.");
        }

        public uint ReadCounter()
        {
            throw new NotSupportedException("ReadCounter is not used by the search service.");
        }

        public uint ReadLimit()
        {
            throw new NotSupportedException("ReadLimit is not used by the search service.");
        }

        public string ReadName()
        {
            throw new NotSupportedException("ReadName is not used by the search service.");
        }

        public int ReadOrdinal()
        {
            return this.lastError;
        }

        public bool TrySetMode(bool mode)
        {
            var found = new List<Entry>();
            foreach (Match parent in ParentFilter.Matches(this.searchText))
            {
                string windowsParent = parent.Groups[1].Value.TrimEnd('\\');
                string folder = DriveLetterMap.ToLocalPath(windowsParent);
                if (!Directory.Exists(folder))
                {
                    continue;
                }

                foreach (string child in Directory.GetFileSystemEntries(folder).OrderBy(name => name, StringComparer.OrdinalIgnoreCase))
                {
                    found.Add(Describe(windowsParent + "\\" + Path.GetFileName(child), child));
                }
            }

            this.results = found;
            this.lastError = 0;
            return true;
        }

        public void Reset()
        {
            throw new NotSupportedException("Reset is not used by the search service.");
        }

        public uint ReadHeaderSize()
        {
            throw new NotSupportedException("ReadHeaderSize is not used by the search service.");
        }

        public uint ReadFooterSize()
        {
            throw new NotSupportedException("ReadFooterSize is not used by the search service.");
        }

        public uint ReadBlockSize()
        {
            return (uint)this.results.Count;
        }

        public uint ReadChunkSize()
        {
            throw new NotSupportedException("ReadChunkSize is not used by the search service.");
        }

        public uint ReadPageSize()
        {
            throw new NotSupportedException("ReadPageSize is not used by the search service.");
        }

        public uint ReadBufferSize()
        {
            throw new NotSupportedException("ReadBufferSize is not used by the search service.");
        }

        public bool IsKeyPresent(uint key)
        {
            throw new NotSupportedException("IsKeyPresent is not used by the search service.");
        }

        public bool IsKeyLocked(uint key)
        {
            throw new NotSupportedException("IsKeyLocked is not used by the search service.");
        }

        public bool IsKeyHidden(uint key)
        {
            throw new NotSupportedException("IsKeyHidden is not used by the search service.");
        }

        public void ReadIntoBuilder(uint key, System.Text.StringBuilder buffer, uint capacity)
        {
            string fullPath = this.results[(int)key].FullPath;
            buffer.Append(fullPath.Length < capacity ? fullPath : fullPath.Substring(0, (int)capacity - 1));
        }

        public string GetValueText(uint key)
        {
            throw new NotSupportedException("GetValueText is not used by the search service.");
        }

        public string GetLabel(uint key)
        {
            throw new NotSupportedException("GetLabel is not used by the search service.");
        }

        public void Flush()
        {
            throw new NotSupportedException("Flush is not used by the search service.");
        }

        public void Commit()
        {
            throw new NotSupportedException("Commit is not used by the search service.");
        }

        public uint CountEntries()
        {
            throw new NotSupportedException("CountEntries is not used by the search service.");
        }

        public uint CountRecords()
        {
            throw new NotSupportedException("CountRecords is not used by the search service.");
        }

        public uint CountItems()
        {
            throw new NotSupportedException("CountItems is not used by the search service.");
        }

        public uint CountGroups()
        {
            return 1;
        }

        public bool IsDirty()
        {
            throw new NotSupportedException("IsDirty is not used by the search service.");
        }

        public bool IsReadOnlyView()
        {
            throw new NotSupportedException("IsReadOnlyView is not used by the search service.");
        }

        public bool IsSealed()
        {
            throw new NotSupportedException("IsSealed is not used by the search service.");
        }

        public bool IsOpen()
        {
            throw new NotSupportedException("IsOpen is not used by the search service.");
        }

        public bool IsLoaded()
        {
            throw new NotSupportedException("IsLoaded is not used by the search service.");
        }

        public bool IsValid()
        {
            throw new NotSupportedException("IsValid is not used by the search service.");
        }

        public bool IsBusy()
        {
            throw new NotSupportedException("IsBusy is not used by the search service.");
        }

        public bool IsStale()
        {
            throw new NotSupportedException("IsStale is not used by the search service.");
        }

        public bool IsDeleted()
        {
            throw new NotSupportedException("IsDeleted is not used by the search service.");
        }

        public uint GetVersion()
        {
            throw new NotSupportedException("GetVersion is not used by the search service.");
        }

        public void SetVersion(uint row)
        {
        }

        public uint GetRevision()
        {
            throw new NotSupportedException("GetRevision is not used by the search service.");
        }

        public uint GetFlags()
        {
            throw new NotSupportedException("GetFlags is not used by the search service.");
        }

        public void SetFlags(uint row)
        {
        }

        public uint GetMaxSize()
        {
            throw new NotSupportedException("GetMaxSize is not used by the search service.");
        }

        public uint GetMinSize()
        {
            throw new NotSupportedException("GetMinSize is not used by the search service.");
        }

        public string GetDisplayName(uint key)
        {
            throw new NotSupportedException("GetDisplayName is not used by the search service.");
        }

        public bool TryGetOffset(uint key, out long offset)
        {
            offset = this.results[(int)key].Size;
            return true;
        }

        public bool TryGetLength(uint key, out long value)
        {
            throw new NotSupportedException("TryGetLength is not used by the search service.");
        }

        public bool TryGetTimestamp(uint key, out long value)
        {
            throw new NotSupportedException("TryGetTimestamp is not used by the search service.");
        }

        public bool TryGetChecksum(uint key, out long value)
        {
            throw new NotSupportedException("TryGetChecksum is not used by the search service.");
        }

        public uint GetParentId(uint key)
        {
            return this.results[(int)key].Attributes;
        }

        public string GetSummary(uint key)
        {
            throw new NotSupportedException("GetSummary is not used by the search service.");
        }

        public uint GetSiblingId(uint key)
        {
            throw new NotSupportedException("GetSiblingId is not used by the search service.");
        }

        public bool TryGetCreated(uint key, out long value)
        {
            throw new NotSupportedException("TryGetCreated is not used by the search service.");
        }

        public bool TryGetModified(uint key, out long value)
        {
            throw new NotSupportedException("TryGetModified is not used by the search service.");
        }

        public string GetOwner(uint key)
        {
            throw new NotSupportedException("GetOwner is not used by the search service.");
        }

        public string GetCategory(uint key)
        {
            throw new NotSupportedException("GetCategory is not used by the search service.");
        }

        public string GetTitle(uint key)
        {
            throw new NotSupportedException("GetTitle is not used by the search service.");
        }

        public uint FindIdByName(string text)
        {
            throw new NotSupportedException("FindIdByName is not used by the search service.");
        }

        public bool TryRegisterName(string text, uint id)
        {
            throw new NotSupportedException("TryRegisterName is not used by the search service.");
        }

        public uint FindIdByPath(string text)
        {
            throw new NotSupportedException("FindIdByPath is not used by the search service.");
        }

        private static Entry Describe(string windowsPath, string localPath)
        {
            bool isDirectory = Directory.Exists(localPath);
            uint attributes = (isDirectory ? DirectoryAttribute : 0) | (Path.GetFileName(localPath).StartsWith(".", StringComparison.Ordinal) ? HiddenAttribute : 0);
            return new Entry { FullPath = windowsPath, Size = isDirectory ? FolderSize(localPath) : new FileInfo(localPath).Length, Attributes = attributes };
        }

        private static long FolderSize(string folder)
        {
            try
            {
                return Directory.GetFiles(folder).Sum(file => new FileInfo(file).Length) + Directory.GetDirectories(folder).Sum(sub => FolderSize(sub));
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
        }

        private sealed class Entry
        {
            public string FullPath;
            public long Size;
            public uint Attributes;
        }
    }
}
