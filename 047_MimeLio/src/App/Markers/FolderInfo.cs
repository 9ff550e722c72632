/*
 * Describes one file or folder entry by its name, containing folder, size and hidden flag. It
 * defines value equality over all four fields for IEquatable lookups, and ToString lists the same
 * four fields for debugging.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class FolderInfo : IEquatable<FolderInfo>
    {
        public FolderInfo()
        {
        }

        #region Properties
        private string _file;
        public string File
        {
            get
            {
                return this._file;
            }
            set
            {
                this._file = value;
            }
        }

        private string _folder;
        public string Folder
        {
            get
            {
                return this._folder;
            }
            set
            {
                this._folder = value;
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

        private bool _hidden;
        public bool Hidden
        {
            get
            {
                return this._hidden;
            }
            set
            {
                this._hidden = value;
            }
        }
        #endregion

        /// <summary>
        /// Checks whether the given folder details equal these ones
        /// </summary>
        /// <param name="actualFolderDetails"></param>
        public bool Equals(FolderInfo actualFolderDetails)
        {
            // Size is checked first, then File, Folder and Hidden in turn, and the first mismatch
            // returns false. A null argument throws on this first access.
            if (this.SizeInBytes == actualFolderDetails.SizeInBytes)
            {
                // Because && binds tighter than ||, this reads as (non-empty and ordinally equal)
                // or (both null or empty). So null and "" match each other, while "A" and "a" do
                // not.
                if (!string.IsNullOrEmpty(this.File) && string.Equals(this.File, actualFolderDetails.File) || 
                    string.IsNullOrEmpty(this.File) && string.IsNullOrEmpty(actualFolderDetails.File))
                {
                    // Folder uses the same rule as File, so an unset folder equals an empty one.
                    if (!string.IsNullOrEmpty(this.Folder) && string.Equals(this.Folder, actualFolderDetails.Folder) || 
                        string.IsNullOrEmpty(this.Folder) && string.IsNullOrEmpty(actualFolderDetails.Folder))
                    {
                        // Hidden must match exactly, so two entries that agree in everything but
                        // visibility are not equal.
                        if (this.Hidden == actualFolderDetails.Hidden)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Used in the debugger ouput
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("File: <!" + this.File + "!>, ");
            sb.Append("Folder: <!" + this.Folder + "!>, ");
            sb.Append(string.Format("SizeInBytes: {0}, ", this.SizeInBytes));
            sb.Append(string.Format("Hidden: {0}", this.Hidden));

            return sb.ToString();
        }
    }
}
