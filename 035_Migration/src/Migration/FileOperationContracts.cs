using System.IO;

namespace Migration
{
    /// <summary>Lists the files of a folder (DirectoryFileLister).</summary>
    public interface IFileLocator
    {
        FileInfo[] GetFiles(string path);
    }

    /// <summary>Removes a file (FileInfoDeleter).</summary>
    public interface FileInfoOperation
    {
        void Delete(FileInfo fileInfo);
    }

    /// <summary>Writes to and closes a file stream (FileStreamCloser).</summary>
    public interface IFileTransfer
    {
        void Finish(FileStream fileStream);

        void WriteChunk(FileStream fileStream, byte value);
    }
}
