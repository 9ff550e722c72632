/*
 * Writes single bytes to an already-open FileStream and closes it, skipping both when the stream
 * is null.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class FileStreamCloser : IFileTransfer
    {
        public FileStreamCloser() { }

        public void Finish(FileStream fileStream)
        {
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// Buffered bytes reach the file when Finish closes the stream.
        /// </summary>
        public void WriteChunk(FileStream fileStream, byte value)
        {
            if (fileStream != null)
            {
                fileStream.WriteByte(value);
            }
        }
    }
}
