using System.Collections.Generic;
using System.Threading.Tasks;

namespace Migration
{
    /// <summary>
    /// File system access and settings of the logged in user, as the folder size calculator and
    /// the folder navigation use it (EverythingSearchService implements it).
    /// </summary>
    public interface IWorkspace
    {
        Task<List<FileRecord>> SearchFilesAsync(string path, bool matchCase, bool isFolderSearch, List<string> inclusions = null);

        string ReadSetting(string driveName, bool forFormulatingCommand = false);

        string GetRootPath();

        string GetCurrentUser();
    }

    /// <summary>
    /// A product pattern of the exclusion list JSON: its name and the text put around each path.
    /// </summary>
    public sealed class NamePattern
    {
        public string Name { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }
    }

    /// <summary>
    /// One entry of the exclusion list JSON.
    /// </summary>
    public sealed class ExclusionItem
    {
        public string Path { get; set; }

        public ExclusionType Type { get; set; }

        public Choice DriveType { get; set; }
    }

    /// <summary>
    /// Kind of an exclusion list entry.
    /// </summary>
    public enum ExclusionType
    {
        File,
        Folder
    }

    /// <summary>
    /// Folder tree of one requested root, as gathered on the new PC from a FileNavigationInfoPacket.
    /// </summary>
    public sealed class FolderTreeInfo
    {
        public string Path { get; set; }

        public List<FolderEntry> FolderDetails { get; set; }

        public long TotalFilesCount { get; set; }
    }

    /// <summary>
    /// One entry (file or folder) of a folder tree.
    /// </summary>
    public sealed class FolderEntry
    {
        public string Path { get; set; }

        public long FilesCount { get; set; }

        public long TotalFileSize { get; set; }
    }
}

namespace Migration
{
    /// <summary>Raised on the old PC when the migration information is prepared.</summary>
    public delegate void PreparedOnSourceHandler(MimeLio.MigrationInfo.Out.PreparedOnSource preparedOnSource);
}
