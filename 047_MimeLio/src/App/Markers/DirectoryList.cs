/*
 * Wraps a list of root directory paths and renders them as one comma-joined line for debugging.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class DirectoryList
    {
        public DirectoryList()
        {
        }

        /// <summary>
        /// Null until set, because the constructor leaves it unassigned.
        /// </summary>
        private List<string> _rootDirectory;
        public List<string> RootDirectory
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

        /// <summary>
        /// Used in the debugger ouput
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // A null list prints as empty markers. A list of "a" and "b" prints as RootDirectory:
            // <!a,b!>.
            string result = this.RootDirectory == null ? string.Empty : string.Join(",", this.RootDirectory);
            sb.Append("RootDirectory: <!" + (result == null ? "null" : result) + "!>");

            return sb.ToString();
        }
    }
}
