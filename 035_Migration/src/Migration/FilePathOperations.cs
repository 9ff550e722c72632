/*
 * Deletes files by path and reports whether a file exists.
 */
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class FilePathOperations : ITextChecker
    {
        public FilePathOperations() { }

        public void Apply(string path)
        {
            System.IO.File.Delete(path);
        }

        public bool IsValid(string path)
        {
            // Returns false, not an exception, for directories and null paths.
            return System.IO.File.Exists(path);
        }
    }
}
