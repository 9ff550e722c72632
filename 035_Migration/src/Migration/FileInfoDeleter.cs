/*
 * Deletes a file given as a FileInfo, ignoring a null argument.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class FileInfoDeleter : FileInfoOperation
    {
        public FileInfoDeleter() { }

        public void Delete(FileInfo fileInfo)
        {
            if (fileInfo != null)
            {
                // Deleting a file that is already missing does not throw.
                fileInfo.Delete();
            }
        }
    }
}
