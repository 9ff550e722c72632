/*
 * Prepares and runs the new-PC side of an rclone-based file migration. SetUpFileChannel resets
 * local state: it frees channel resources, stops any running rclone processes, recreates the
 * rclone client folder, registers the control channel and sends the old PC its own address
 * details. CopyFolderOver then starts a server, blocks on shutdownEvent and runs one rclone copy
 * from the old PC's HTTPS remote into a local path. Failures are reported through ErrorEvent. The
 * helpers write per-call filter files into the same client folder and drain the list-processing
 * task collections before skipped files are retried.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxviDex;
using CalvaDex;
using CalvaDex.Packets.FileMigration;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
        
        #region Methods

        /// <summary>
        /// Must run before any copy, because it deletes and recreates RcloneSettings.ClientFolder,
        /// which later holds the rclone log and the filter files.
        /// </summary>
        public void SetUpFileChannel()
        {
            logger.Trace(logType, "Cleaning up all the FileChannelClientResource");
            CleanUpFileChannelResource();
            logger.Trace(logType, "Clean up of all the FileChannelClientResource complete");
            if (!Directory.Exists(RcloneSettings.ClientFolder))
            {
                Directory.CreateDirectory(RcloneSettings.ClientFolder);
            }
            else
            {
                //kill rclone process and recreate the rclone directory.
                logger.Trace(logType, "Rclone directory already exists");
                // Any existing rclone process is found only by process name, not by who started
                // it.
                var rcloneProcess = Process.GetProcessesByName(RcloneSettings.ProcessName);
                if (rcloneProcess != null && rcloneProcess.Length != 0)
                {
                    // kill rclone process if its alive
                    logger.Trace(logType, "Rclone process already running. Killing it");
                    var rcloneProc = rcloneProcess;
                    // Every process is sent Kill first and only then waited on in a second pass,
                    // so they shut down together instead of one after another. A failure on one
                    // process is logged and does not stop the others.
                    for (int i = 0; i < rcloneProc.Length; i++)
                    {
                        Process proc = rcloneProc[i];
                        {
                            try
                            {
                                if (!proc.HasExited)
                                {
                                    proc.Kill();
                                }
                            }
                            catch (Exception e)
                            {
                                logger.Error(logType, "Error while killing the rclone process: " + e.Message);
                            }
                        }
                    }
                    var rcloneProcList = rcloneProcess;
                    for (int i = 0; i < rcloneProcList.Length; i++)
                    {
                        Process proc = rcloneProcList[i];
                        {
                            try
                            {
                                if (!proc.HasExited)
                                {
                                    proc.WaitForExit();
                                }
                            }
                            catch (Exception e)
                            {
                                logger.Error(logType, "Error while killing the rclone process: " + e.Message);
                            }
                        }
                    }
                    // This runs only after the waits, so the folder below is not deleted while
                    // those processes may still be using it.
                    CheckRunningRcloneProcess();
                }

                // The recursive delete removes every leftover file, including filter files and
                // logs from an earlier run.
                Directory.Delete(RcloneSettings.ClientFolder, true);
                logger.Trace(logType, "Rclone directory deleted");
                Directory.CreateDirectory(RcloneSettings.ClientFolder);
                logger.Trace(logType, "Rclone directory created");
            }

            FileMigrationController.RegisterControlChannel();

            //send OldPCIPAddress packet to old pc
            string destinationIPAddress;
            // The address and the hostname are both read from the sender connection; each falls
            // back to an empty string when that connection is null.
            IPeerConnection destinationConnection = FileMigrationSenderProcess;
            if (destinationConnection == null)
            {
                destinationIPAddress = string.Empty;
            }
            else
            {
                destinationIPAddress = destinationConnection.AddressOfOtherPc;
            }

            string SourceIPAddress;
            IPeerConnection sourceConnection = FileMigrationSenderProcess;
            if (sourceConnection == null)
            {
                SourceIPAddress = string.Empty;
            }
            else
            {
                SourceIPAddress = sourceConnection.HostnameOfOtherPc;
            }

            // Like the two lookups above, a missing connection gives a default; no packet is sent then.
            AddressKind addressKind = FileMigrationSenderProcess?.ConnectionMethod ?? default(AddressKind);

            IPeerConnection senderConnection = FileMigrationSenderProcess;
            if (senderConnection != null)
            {
                OldPCIPAddressPacket packet = new OldPCIPAddressPacket();
                packet.IPAddress = destinationIPAddress;
                packet.Hostname = SourceIPAddress;
                packet.ConnectionMethod = addressKind;
                // The packet is handed to ShutDown with false rather than through a plain send
                // call.
                senderConnection.ShutDown(packet, false);
            }
                           
            logger.Trace(logType, "Sent the OldPCIPAddressPacket from NewPC to OldPC");
        }

        /// <summary>
        /// bIsResCopied is true only when the rclone copy process exits with code 0. On
        /// cancellation it stays false and nothing is signalled. Any exception is logged, sets
        /// ErrorEvent and is rethrown.
        /// </summary>
        public void CopyFolderOver(string remoteDriveName, string localPath, string relativeRemotePath, out bool bIsResCopied)
        {
            if (remoteDriveName == null)
            {
                throw new ArgumentNullException("remoteDriveName");
            }

            if (localPath == null)
            {
                throw new ArgumentNullException("localPath");
            }

            if (relativeRemotePath == null)
            {
                throw new ArgumentNullException("relativeRemotePath");
            }

            // Cancellation is checked three times: before the server starts, after it starts, and
            // after the wait on shutdownEvent. A copy therefore never begins once cancellation has
            // been seen.
            if (cancellationToken.IsCancellationRequested)
            {
                logger.Trace(logType, "Cancellation requested: Skipping FolderCopyOver");
                bIsResCopied = false;
                return;
            }

            try
            {
                // The out parameter is set before anything can throw, so every normal return
                // leaves a defined value.
                bIsResCopied = false;
                // Only the first character of remoteDriveName is used here. An empty name throws
                // here and ends up in the general catch below.
                StartServerIfRequired(remoteDriveName[0], localPath, "2s");
                if (!cancellationToken.IsCancellationRequested)
                {
                    // This blocks with no timeout until another part of the client signals
                    // shutdownEvent.
                    shutdownEvent.WaitOne();
                    if (!cancellationToken.IsCancellationRequested)
                    {

                        // To start rclone copy only when all the prerequisites are completed        

                        logger.Trace(logType, "Start FolderCopyOver");

                        // Removes every run of non-letters, for example "PC-01a" becomes "PCa".
                        // The result forms the remote name OldPCHttps_PCa.
                        var newPcMachineName =
                            System.Text.RegularExpressions.Regex.Replace(remoteDriveName, "[^A-Za-z]+", "");

                        // rclone remote paths use forward slashes, so "Users\Docs\" becomes
                        // "Users/Docs/" and then loses one trailing slash below.
                        relativeRemotePath = relativeRemotePath.Replace(@"\", "/");
                        // Only a single trailing separator is removed: "C:\Data\" becomes
                        // "C:\Data", but "C:\Data\\" keeps one backslash.
                        if (localPath.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase))
                        {
                            localPath = localPath.Substring(0, localPath.Length - 1);
                        }

                        if (relativeRemotePath.EndsWith("/", StringComparison.InvariantCultureIgnoreCase))
                        {
                            relativeRemotePath = relativeRemotePath.Substring(0, relativeRemotePath.Length - 1);
                        }

                        // The same file name is used on each call, so a later copy writes its log
                        // into the same file in the client folder.
                        string rcloneLogsPath = Path.Combine(RcloneSettings.ClientFolder, "MetaDataTransferResult.txt");
                        
                        string strCmd = " --config \"" + RcloneSettings.ConfigPath + "\"";

                        strCmd += " copy OldPCHttps_" + newPcMachineName + ":\"" + relativeRemotePath + "\" \"" +
                                  DriveLetterMap.ToLocalPath(localPath) +
                                  "\"" + " --client-cert \"" + RcloneSettings.ClientCertPath +
                                  "\" --client-key \"" + RcloneSettings.ClientKeyPath + "\" --ca-cert \"" + RcloneSettings.CaCertPath +
                                  "\" " + RcloneSettings.ExtraArgsOne + " --log-file=\"" + rcloneLogsPath + "\"";
                        logger.Trace(logType, "Settings Migration Folder Copy command: " +
                                                         strCmd);
                        
                        //pass the local tcp https listner host and port to rclone process as an environment variable.
                        Process copyProcess = fileCopyProcess = RcloneLauncher.Create(strCmd, rcloneHttpUrl);
                        try
                        {
                            RcloneLauncher.Start(copyProcess);
                            copyProcess.WaitForExit();

                            // Any exit code other than 0 counts as failure and signals ErrorEvent,
                            // but it does not throw.
                            if (copyProcess.HasExited && copyProcess.ExitCode == 0)
                            {
                                bIsResCopied = true;
                                logger.Trace(logType,
                                    "MetaData folder transferred successfully");
                            }
                            else
                            {
                                bIsResCopied = false;
                                logger.Error(logType,
                                    "Failed to copy MetaData folder. Exit code: " +
                                    copyProcess.ExitCode.ToString(CultureInfo.InvariantCulture));
                                ErrorEvent.Set();
                            }
                        }
                        finally
                        {
                            // The process is disposed whether it succeeded, failed or threw while
                            // starting.
                            if (copyProcess != null)
                            {
                                copyProcess.Dispose();
                            }
                        }
                    }
                    else
                    {
                        // Cancellation requested after the copy is requested
                        logger.Trace(logType, "Not copying MetaDataFolder as cancellation is requested");
                    }
                }
                else
                {
                    // Cancellation requested after the local resource of the new PC is ready
                    logger.Trace(logType, "Not copying MetaDataFolder as cancellation is requested");
                }
            }
            catch (CdmException cdmEx)
            {
                // CdmException gets its own catch only for a distinct log message. Both paths
                // signal ErrorEvent and rethrow the original exception.
                logger.Error(logType, "CDM Exception", cdmEx);
                ErrorEvent.Set();
                throw;
            }
            catch (Exception ex)
            {
                logger.Error(logType, "Unknown exception", ex);
                ErrorEvent.Set();
                throw;
            }
            finally
            {
                logger.Trace(logType, "End FolderCopyOver");
            }
        }

        [ExcludeFromCodeCoverage]
        private static void LogDebug(string message)
        {
            // The logger is called only when debug logging is on, although the caller has already
            // built the message string.
            if (logger.IsDebugEnabled)
            {
                logger.Debug(logType, message);
            }
        }

        /// <summary>
        /// Writes keyword into a new numbered file in the client folder and returns that file's
        /// path. Old-PC and new-PC filters draw numbers from separate counters, folderCount and
        /// errorCount.
        /// </summary>
        private string GetFilterFilePath(string keyword, bool isNewPC)
        {
            lock (stateLock)
            {
                if (!isNewPC)
                {
                    // The counter is incremented before use, so the first old-PC call writes
                    // FileTransfer_FilterOldPC-1.txt and the next writes -2. The enclosing lock
                    // also keeps number allocation and the file write together.
                    int executionID = Interlocked.Increment(ref folderCount);
                    var fileName = Path.Combine(RcloneSettings.ClientFolder,
                        $"{"FileTransfer_FilterOldPC-" + executionID.ToString(CultureInfo.InvariantCulture) + ".txt"}");
                    File.WriteAllText(fileName, keyword);
                    return (fileName);
                }

                // New-PC names are numbered by errorCount, for example the first new-PC call
                // returns FileTransfer_FilterNewPC-1.txt.
                int id = Interlocked.Increment(ref errorCount);
                var newFileName = Path.Combine(RcloneSettings.ClientFolder,
                    $"{"FileTransfer_FilterNewPC-" + id.ToString(CultureInfo.InvariantCulture) + ".txt"}");
                // WriteAllText replaces any existing file with the same name.
                File.WriteAllText(newFileName, keyword);
                return (newFileName);
            }
        }

        /// <summary>
        /// The list-file tasks are drained first, then the new-PC consumer tasks, then the old-PC
        /// consumer tasks. Only after all three does it retry skipped files for currentDriveLetter.
        /// </summary>
        private void WaitForListTasks()
        {
            logger.Trace(logType, "Waiting for FileTransferUtil list files command");
            WaitForTasks(fileTransferTasks);
            // The snapshot variable refers to the same list object, so Clear empties the shared
            // collection that was just waited on.
            List<Task> taskSnapShot = fileTransferTasks;
            if (taskSnapShot != null && taskSnapShot.Count > 0)
            {
                // Clearing happens only after the wait, so the next drive starts with an empty
                // collection.
                fileTransferTasks.Clear();
            }

            logger.Trace(logType, "Waiting for list processing consumer task of new PC to complete");
            // Only the dictionary keys are tasks; the bool values are not read here.
            WaitForTasks(runningTasks.Keys);
            ConcurrentDictionary<Task, bool> newPcTaskSnapShot = runningTasks;
            if (newPcTaskSnapShot != null && newPcTaskSnapShot.Count > 0)
            {
                runningTasks.Clear();
            }

            logger.Trace(logType, "Waiting for list processing consumer task of old PC to complete");
            WaitForTasks(completedTasks.Keys);
            ConcurrentDictionary<Task, bool> oldPcTaskSnapShot = completedTasks;
            if (oldPcTaskSnapShot != null && oldPcTaskSnapShot.Count > 0)
            {
                completedTasks.Clear();
            }

            logger.Trace(logType, "Restarting copy for skipped files");
            // Retrying runs last, so it cannot overlap with any listing or consumer task waited on
            // above.
            RetrySkippedFilesForDrive(currentDriveLetter);
        }
        #endregion
        
        /////////////////////////////////////////////////////////////////////
        #region Private Methods

        /// <summary>
        /// Waits for all of the provided tasks that have not completed yet
        /// </summary>
        /// <param name="tasks"></param>
        private void WaitForTasks(ICollection<Task> tasks)
        {
            // A null or empty collection returns at once without waiting.
            if (tasks != null && tasks.Count > 0)
            {
                // Tasks that have already completed, including faulted or cancelled ones, are
                // filtered out before WaitAll. Their exceptions are therefore not raised here;
                // WaitAll raises an AggregateException only for the tasks it actually waits on.
                var copyListTask =
                    tasks.Where(c => !c.IsCompleted).ToArray();
                if (copyListTask.Length > 0)
                {
                    Task.WaitAll(copyListTask);
                }
            }
        }
        #endregion
    }
}
