/*
 * Wraps System.IO directory listing behind IFileLocator.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class DirectoryFileLister : IFileLocator
    {
        public DirectoryFileLister() { }

        /// <summary>
        /// Returns only top-level files; a missing directory throws DirectoryNotFoundException.
        /// </summary>
        public FileInfo[] GetFiles(string path)
        {
            return new DirectoryInfo(path).GetFiles();
        }
    }
}
