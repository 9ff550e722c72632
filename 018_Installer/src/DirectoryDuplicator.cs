using NLog;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Installer
{
    /// <summary>
    /// Copies a folder tree into another, keeping relative paths and overwriting files of the same
    /// name; files and folders whose name is in the exclude list are left out.
    /// </summary>
    internal class DirectoryDuplicator
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly string source;
        private readonly string destination;
        private readonly HashSet<string> excludeNames;

        public DirectoryDuplicator(string source, string destination, IEnumerable<string> excludeNames)
        {
            this.source = source;
            this.destination = destination;
            this.excludeNames = new HashSet<string>(excludeNames ?? Enumerable.Empty<string>(), System.StringComparer.OrdinalIgnoreCase);
        }

        public void CopyFiles()
        {
            CopyDirectory(source, destination);
        }

        private void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                var name = Path.GetFileName(file);
                if (excludeNames.Contains(name))
                {
                    Log.Info("Not copying excluded file '{0}'", file);
                    continue;
                }
                File.Copy(file, Path.Combine(to, name), true);
            }
            foreach (var directory in Directory.GetDirectories(from))
            {
                var name = Path.GetFileName(directory);
                if (!excludeNames.Contains(name))
                {
                    CopyDirectory(directory, Path.Combine(to, name));
                }
            }
        }
    }
}
