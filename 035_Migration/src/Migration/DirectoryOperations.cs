/*
 * Thin System.IO wrappers for directory lookup, existence checks, the current working directory
 * and a file's read-only flag, exposed through IFileStore.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class DirectoryOperations : IFileStore
    {
        public DirectoryOperations() { }

        public DirectoryInfo GetDirectory(string path)
        {
            return new DirectoryInfo(path);
        }

        /// <summary>
        /// Path must name an existing file; otherwise setting the flag throws.
        /// </summary>
        public void SetReadOnly(string path, bool readOnly)
        {
            new FileInfo(path).IsReadOnly = readOnly;
        }

        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public string GetRootPath()
        {
            return Directory.GetCurrentDirectory();
        }
    }
}
