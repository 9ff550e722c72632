using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
        /// <summary>
        /// Removes characters like Carriage Return and New Line. Note: New Line will not be escaped as subsequent methods will parse output over new lines. 
        /// </summary>
        private string NormalizeLines(string io)
        {
            if (string.IsNullOrEmpty(io))
            {
                // Null and empty input both yield an empty string.
                return string.Empty;
            }

            var removeCarriageReturn = new[] { '\n', '\r' };
            // Splitting on both characters with RemoveEmptyEntries also drops blank lines, so
            // "a\r\n\r\nb" becomes "a\nb" and CRLF pairs never leave an empty line behind.
            return string.Join("\n", io.Split(removeCarriageReturn, StringSplitOptions.RemoveEmptyEntries));            
        }

        /// <summary>
        /// Registers a path with the drive migration statistics, once per path.
        /// </summary>
        /// <param name="path">The transferred path.</param>
        /// <param name="replicationMode">The value registered for the path.</param>
        private void RecordTransferredFile(string path, long replicationMode)
        {
            // migratedPaths keeps each path registered only once. The registered key gets a
            // trailing "/".
            if (!migratedPaths.Contains(path))
            {
                DriveMigrationStatistics.Instance.Register(path + @"/", replicationMode);
                migratedPaths.Add(path);
            }
        }

        private void RemoveEmptyDirectories(string folderPath)
        {
            try
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(folderPath));
                
                if (!string.IsNullOrEmpty(directory))
                {
                    // A drive root is never deleted, even when it is empty.
                    if (!IsRootDirectory(directory))
                    {
                        // Only an empty directory whose immediate parent string-equals
                        // DestinationPath is removed. The comparison is exact, so case or trailing
                        // separator differences keep the folder.
                        if (Directory.Exists(directory)
                            && Directory.GetParent(directory).ToString().Equals(DestinationPath)
                            && CountEntries(directory) <= 0)
                        {
                            //Remove empty directories
                            logger.Debug(logType, "Deleting the parent path <" + directory + ">");
                            // Recursive delete is used although the directory was just counted as
                            // empty.
                            Directory.Delete(directory, true);
                            RemoveEmptyDirectories(directory);
                        }
                        else
                        {
                            logger.Debug(logType, "Directory <" + directory + "> contains files other than the partially transferred file or the directory existed before migration. Hence not deleting it.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so cleanup never aborts the caller.
                logger.Error(logType, "RemoveEmptyDirectories: Unknown Exception, Message: " + ex.Message + ", Details: " + ex.ToString() + " "); 
            }
        }

        /// <summary>
        /// Counts the entries of a directory.
        /// </summary>
        /// <param name="directory"> directory whose entries would be counted</param>
        private int CountEntries(string directory)
        {
            return new DirectoryInfo(Path.GetFullPath(directory)).GetFileSystemInfos().AsParallel().Count();
        }

        /// <summary>
        /// Checks if the string is a Unix root or string starts with drive letter.
        /// </summary>
        /// <param name="directory"> To be checked with Drive letter or Unix root</param>
        private bool IsRootDirectory(string directory)
        {
            // Separators are unified so "C:/" and "C:\" compare equal. The result is true only
            // when the full path is its own root, such as "C:\".
            return string.Equals(Path.GetFullPath(directory).Replace("/", "\\"), Path.GetPathRoot(Path.GetFullPath(directory)).Replace("/", "\\"));
        }

        //Cleanup old processes in case they are still in memory.
        private void Release(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                if (this.copyProcess != null) 
                    KillProcess(copyProcess);
                if (this.fileCopyProcess != null)
                    KillProcess(fileCopyProcess);
                if (this.restoreProcess != null)
                    KillProcess(restoreProcess);
                if (this.backupProcess != null)
                    KillProcess(backupProcess);
                if (this.shutdownEvent != null)
                    shutdownEvent.Dispose();
                if (this.copySemaphore != null)
                    copySemaphore.Dispose();    
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Cleanup old processes to avoid access violation.
        /// </summary>
        public void Dispose()
        {
            Release(true);
            // Managed cleanup has already run, so finalization is skipped.
            GC.SuppressFinalize(this);
        }
        
        private void ReportEntry(KeyValuePair<string, int> entry)
        {
            int processCount;
            // The removed count is discarded. A missing key leaves the map unchanged.
            filesCreated.TryRemove(entry.Key, out processCount);
        }
    }
}
