using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Migration
{
    /// <summary>
    /// Base class for Files and Directory, Contains all , the common attributes
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FileRecord
    {
        string m_sName;
        string m_sPath;
        Int64 m_iSize;
        bool m_bIsHidden;
        EntryKind m_enumItemType;
        string m_sDetails;
        Int32 m_iFailureCode;

        /// <summary>
        /// Get or Set Name of the file or Directory
        /// </summary>
        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        /// <summary>
        /// Get or Set Path for the file or Directory
        /// </summary>
        public string Path
        {
            get { return m_sPath; }
            set { m_sPath = value; }
        }

        /// <summary>
        /// Get or Set Size of the file or Directory
        /// </summary>
        public Int64 Size
        {
            get { return m_iSize; }
            set { m_iSize = value; }
        }

        /// <summary>
        /// Get or Set Hidden attribute of the file or Directory
        /// </summary>
        public bool IsHidden
        {
            get { return m_bIsHidden; }
            set { m_bIsHidden = value; }
        }

        /// <summary>
        /// Get or Set File System Object Type of the file or Directory
        /// </summary>
        public EntryKind FileSystemObjectType
        {
            get { return m_enumItemType; }
            set { m_enumItemType = value; }
        }

        /// <summary>
        /// Get or Set additional details for the file or Directory
        /// </summary>
        public string Details
        {
            get { return m_sDetails; }
            set { m_sDetails = value; }
        }

        /// <summary>
        /// Number of files the entry holds (read into FolderEntry.FilesCount by the folder tree).
        /// </summary>
        public long FilesCount { get; set; }

        /// <summary>
        /// Get or Set Failure Code for the file or Directory
        /// </summary>
        public Int32 FailureCode
        {
            get { return m_iFailureCode; }
            set { m_iFailureCode = value; }
        }

        /// <summary>
        /// The &lt;! !&gt; and &lt;# #&gt; markers bracket the path and details text so that spaces
        /// or empty values stay visible in log output.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(String.Format("Name: <!{0}!>", Name));
            sb.AppendLine(String.Format("Path: <!{0}!>", Path));
            sb.AppendLine(String.Format("Size: {0}", Size));
            sb.AppendLine(String.Format("IsHidden: {0}", IsHidden));
            sb.AppendLine(String.Format("Details: <#{0}#>", Details));
            sb.AppendLine(String.Format("FailureCode: {0}", FailureCode));
            sb.AppendLine("FileSystemObjectType: " + FileSystemObjectType);
            return sb.ToString();
        }

        /// <summary>
        /// Every field must match for two records to be equal, comparing strings by ordinal value.
        /// GetHashCode is not overridden here, so these records do not group reliably as keys in
        /// hashed collections.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;

            FileRecord objFile;
            // An object of another type, or null, always gives false. A CopyRecord can equal a
            // plain FileRecord because CopyStatus is not compared.
            if ((objFile = obj as FileRecord) != null)
            {
                if (Name == objFile.Name)
                {
                    if (Path == objFile.Path)
                    {
                        if (Size == objFile.Size)
                        {
                            if (IsHidden == objFile.IsHidden)
                            {
                                if (FileSystemObjectType == objFile.FileSystemObjectType)
                                {
                                    if (Details == objFile.Details)
                                    {
                                        if (FailureCode == objFile.FailureCode)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Helper class for string manipulation
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class FileRecordListExtensions
    {
        /// <summary>
        /// Returns string representation of List<FileRecord>
        /// </summary>
        /// <param name="list">List of FileRecord objects</param>
        /// <returns>Returns string representation of List<FileRecord>.</returns>
        public static String ToSummaryText(this List<FileRecord> list)
        {
            // A null list gives null rather than an empty string, so callers that concatenate the
            // result must handle null.
            if (list == null)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (var item in list)
            {
                // Each item's text already ends with a newline, so the ", " separator lands on its
                // own line.
                sb.AppendLine(item.ToString() + ", ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns string representation of Dictionary<string, List<FileRecord>>.
        /// </summary>
        /// <param name="dic">Dictionary<string, List<FileRecord>></param>
        /// <returns>Returns string representation of Dictionary<string, List<FileRecord>>.</returns>
        public static String ToSummaryText(this Dictionary<string, List<FileRecord>> dic)
        {
            if (dic == null)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (var item in dic.Keys)
            {
                // A null list stored under a key becomes an empty part after the key, because the
                // list overload returns null.
                sb.AppendLine(item + ": " + dic[item].ToSummaryText() + ", ");
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Class to store Directory Entries
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class CopyRecord : FileRecord
    {
        /// <summary>
        /// Constructor for Directory
        /// </summary>        
        /// <param name="item">FileRecord object</param>
        /// <param name="copyStatus">Copy status of the entry</param>
        public CopyRecord(FileRecord item, OptionKind copyStatus)
        {
            // A null item leaves every field at its default, including a null Path and a default
            // CopyStatus.
            if (item != null)
            {
                Name = item.Name;
                // This reads item.Path directly, so a null Path throws here instead of being
                // copied.
                string sPath = new string(item.Path.ToCharArray());
                // Only directories get a trailing backslash, so "C:\Data" becomes "C:\Data\" while
                // file paths keep their form.
                if (item.FileSystemObjectType == EntryKind.Directory)
                {
                    if (!item.Path.EndsWith("\\", StringComparison.InvariantCulture))
                    {
                        sPath = sPath + "\\";
                    }
                }
                Path = sPath;
                // Size is reset to 0 instead of copied, and Details and FailureCode are also left
                // at their defaults.
                Size = 0;
                FileSystemObjectType = item.FileSystemObjectType;
                CopyStatus = copyStatus;
            }
        }

        /// <summary>
        /// Constructor for Directory. Uses the last segment of the path to populate Name
        /// </summary>  
        /// <param name="directoryPath">Directory path</param>
        /// <param name="copyStatus">Copy status of the entry</param>
        public CopyRecord(string directoryPath, OptionKind copyStatus)
        {
            // A null, empty or whitespace path leaves the record at its defaults instead of
            // throwing.
            if (!string.IsNullOrWhiteSpace(directoryPath))
            {
                // Name is whatever follows the last backslash. "C:\Data\Docs" gives "Docs", but a
                // path that already ends in a backslash gives an empty Name.
                Name = directoryPath.Substring(directoryPath.LastIndexOf("\\", StringComparison.InvariantCulture) + 1);
                // The backslash is always appended, so an input ending in "\" ends up with "\\" at
                // the end.
                Path = directoryPath + "\\";
                Size = 0;
                FileSystemObjectType = EntryKind.Directory;
                CopyStatus = copyStatus;
            }
        }

        public OptionKind CopyStatus { get; set; }
    }
}
