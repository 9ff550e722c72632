/*
 * Opens resources embedded in the executing assembly, not files on disk.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class FileStreamOpener : IFileStreamProvider
    {
        public FileStreamOpener() { }

        public Stream OpenStream(string path)
        {
            // Returns null when no resource matches the name.
            return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(path);
        }
    }
}
