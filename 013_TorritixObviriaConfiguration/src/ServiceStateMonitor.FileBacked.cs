using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    ///     Where a named memory map cannot be opened from another process (Mono on Linux keeps named
    ///     maps and named mutexes inside one process), the map is backed by a file in the temp
    ///     folder named after the map, and a lock on that file joins the named mutex as the
    ///     cross-process lock. Windows keeps the named map and the named mutex.
    /// </summary>
    public partial class ServiceStateMonitor
    {
        private static readonly bool IsFileBacked = Environment.OSVersion.Platform == PlatformID.Unix;

        private FileStream _BackingFile;

        private static string BackingFilePath =>
            Path.Combine(Path.GetTempPath(), MAP_NAME.Substring(MAP_NAME.IndexOf('\\') + 1) + ".map");

        private bool CreateFileBackedMap()
        {
            _BackingFile = new FileStream(BackingFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite,
                FileShare.ReadWrite | FileShare.Delete);
            if (_BackingFile.Length < MAP_SIZE)
            {
                _BackingFile.SetLength(MAP_SIZE);
            }

            _MemoryMap = MemoryMappedFile.CreateFromFile(_BackingFile, null, MAP_SIZE,
                MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, true);
            return true;
        }

        private MemoryMappedFile OpenFileBackedMap()
        {
            if (!File.Exists(BackingFilePath))
            {
                return null;
            }

            // Opened for writing only so that the file can be locked; the map itself is read-only.
            var file = new FileStream(BackingFilePath, FileMode.Open, FileAccess.ReadWrite,
                FileShare.ReadWrite | FileShare.Delete);
            if (file.Length < MAP_SIZE)
            {
                file.Dispose();
                return null;
            }

            _BackingFile = file;
            return MemoryMappedFile.CreateFromFile(file, null, MAP_SIZE, MemoryMappedFileAccess.Read, null,
                HandleInheritability.None, true);
        }

        private void LockBackingFile()
        {
            if (_BackingFile == null)
            {
                return;
            }

            var deadline = DateTime.UtcNow.AddMilliseconds(MUTEX_TIMEOUT);
            while (true)
            {
                try
                {
                    _BackingFile.Lock(0, MAP_SIZE);
                    return;
                }
                catch (IOException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(1);
                }
            }
        }

        private void UnlockBackingFile()
        {
            _BackingFile?.Unlock(0, MAP_SIZE);
        }
    }
}
