/*
 * Holds a root directory path, its total size in bytes and a list of FolderInfo entries, all
 * exposed through plain get/set properties with no checks. DirectoryDetailsComparer matches two
 * instances by size and root path, and ToString gives a one-line summary.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class DirectoryDetails
    {
        #region Properties
        private string _rootDirectory;
        public string RootDirectory
        {
            get
            {
                return this._rootDirectory;
            }
            set
            {
                this._rootDirectory = value;
            }
        }

        private long _sizeInBytes;
        public long SizeInBytes
        {
            get
            {
                return this._sizeInBytes;
            }
            set
            {
                this._sizeInBytes = value;
            }
        }

        /// <summary>
        /// Null until a caller assigns a list, because nothing here creates one.
        /// </summary>
        private List<FolderInfo> _folderDetails;
        public List<FolderInfo> FolderDetails
        {
            get
            {
                return this._folderDetails;
            }
            set
            {
                this._folderDetails = value;
            }
        }
        #endregion

        /// <summary>
        /// Used in the debugger ouput
        /// </summary>
        public override string ToString()
        {
            // Only the root path and the size are printed, not FolderDetails; a null root shows as
            // nothing between the <! !> markers.
            StringBuilder sb = new StringBuilder();
            sb.Append("RootDirectory: <!" + this.RootDirectory + "!>, ");
            sb.Append(string.Format("SizeInBytes: {0}, ", this.SizeInBytes));

            return sb.ToString();
        }
    }
}
