/*
 * Declares a one-method contract that maps a path string to a Stream.
 */
using System.IO;

namespace Migration
{
    public interface IFileStreamProvider
    {
        Stream OpenStream(string path);
    }
}
