using NLog;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Installer
{
    internal class DirectoryDeletor
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        [DllImport("kernel32.dll")]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// Values match the MOVEFILE_* flags of the Win32 MoveFileEx call.
        /// </summary>
        internal enum MoveFileFlags
        {
            ReplaceExisting = 0x00000001,
            CopyAllowed = 0x00000002,
            DelayUntilReboot = 0x00000004,
            WriteThrough = 0x00000008
        }

        /**
         * Method name:      DeleteDirectoryTree
         * Method utility:   Used to delete a directory tree recursively. A directory
         *                    that cannot be deleted is marked for deletion on reboot.
         * Input arguments:  path  - Directory to be deleted
         **/
        public static void DeleteDirectoryTree(string path)
        {
            // Children are deleted first, one by one, so a locked subfolder is only marked for
            // reboot deletion on its own and its siblings can still be removed now.
            string[] childFolders = Directory.GetDirectories(path);
            if (childFolders != null && childFolders.Length > 0)
            {
                foreach (string childFolderPath in childFolders)
                {
                    DeleteDirectoryTree(childFolderPath);
                }
            }

            try
            {
                DeleteDirectoryWithRetry(path);
            }
            catch (Exception)
            {
                Log.Warn($"The directory '{path}' is locked by another process or there are pending I/O operations preventing its deletion.");

                // Rename the folder and mark it for deletion on reboot.
                MarkDirectoryForDeleteOnReboot(path);
            }
        }



        /// <summary>
        /// Tries once more after an IOException or UnauthorizedAccessException. If the second
        /// attempt also throws, the exception goes to DeleteDirectoryTree, which then falls back to
        /// reboot marking.
        /// </summary>
        private static void DeleteDirectoryWithRetry(string path)
        {
            try
            {
                // Thread.Sleep(n) calls are meant to prevent a race condition on the
                // directory deletion by giving other code a chance to release their lock
                // on the directory before we attempt to delete it.
                System.Threading.Thread.Sleep(0);
                Directory.Delete(path, true);
            }
            catch (System.IO.IOException)
            {
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException)
            {
                Directory.Delete(path, true);
            }
        }



        /// <summary>
        /// The directory is moved away first and then queued for removal at reboot. If the move
        /// fails, the directory stays where it is and is not queued.
        /// </summary>
        private static void MarkDirectoryForDeleteOnReboot(string path)
        {
            string renamedPath = Path.Combine(
                Path.GetTempPath(),
                "PCDr",
                Path.GetRandomFileName()
            );
            Directory.CreateDirectory(Path.GetDirectoryName(renamedPath));

            Log.Info($"Directory '{path}' will be renamed to '{renamedPath}' and marked for deletion on reboot.");

            // Rename the directory, so the next time we can create
            // a directory with the original name.
            if (!MoveFileEx(path, renamedPath, MoveFileFlags.WriteThrough))
            {
                Log.Warn($"The directory rename operation failed.  The directory '{path}' is locked by Windows and cannot be moved.");
                return;
            }

            // The second argument would normally be a file name, but
            // isn't, because we pass the flag MOVEFILE_DELAY_UNTIL_REBOOT,
            // which tells Windows to mark the directory for deletion when it reboots.
            // In order to delete a folder, the directory must be empty and
            // cannot contain any files.
            MoveFileEx(renamedPath, null, MoveFileFlags.DelayUntilReboot);
        }
    }
}
