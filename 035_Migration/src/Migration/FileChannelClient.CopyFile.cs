/*
 * Copies one remote path from the old machine to a local path by launching an rclone copy process,
 * records the outcome by exit code, and retries when allowed. RunRcloneCopyFile checks its
 * arguments and takes copySemaphore. It may wait for skipped-list tasks when the drive letter
 * changes, then starts the server if needed, builds the command line and waits for the process to
 * exit. After each run it updates DriveMigrationStatistics, appends a completion line to the log
 * and the report queue, and in its finally block releases the semaphore before possibly calling
 * itself again with a raised retry count. EscapeQuotedArgument prepares the remote path for
 * placement inside double quotes on that command line.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
        /// <summary>
        /// remoteDriveName, driveName and newPcDriveMap must be non-null, and an empty remotePath
        /// or localPath skips the copy with an error log. retryCount counts attempts already made
        /// for this path, and each retry passes it plus one. Failures during the copy surface as
        /// CdmException, while failures raised by a retry are only logged.
        /// </summary>
        private void RunRcloneCopyFile(string remoteDriveName, string driveName, string remotePath, string localPath, string filterFilePath, string newPcDriveMap, int retryCount)
        {
            // The context carries driveName, newPcDriveMap and the retry count so the finally
            // block can rebuild the recursive call from it. It is filled before the null checks,
            // so a thrown ArgumentNullException leaves it unused.
            RcloneCopyContext copyContext = new RcloneCopyContext();
            copyContext.Owner = this;
            copyContext.Filter = driveName;
            copyContext.Destination = newPcDriveMap;
            copyContext.Flags = retryCount;

            if (remoteDriveName == null)
            {
                throw new ArgumentNullException("remoteDriveName");
            }

            if (copyContext.Filter == null)
            {
                throw new ArgumentNullException("driveName");
            }

            if (copyContext.Destination == null)
            {
                throw new ArgumentNullException("newPCDriveMap");
            }

            // A run cancelled at this point returns before taking the semaphore, so neither the
            // copy nor the retry logic in the finally block runs.
            if (cancellationToken.IsCancellationRequested)
            {
                logger.Info(logType, "Cancellation requested. Skipping RunRcloneCopyFile");
                return;
            }

            // A null or empty remotePath or localPath falls through to the error log at the end of
            // the method without touching the semaphore.
            if (!string.IsNullOrEmpty(remotePath))
            {
                if (!string.IsNullOrEmpty(localPath))
                {
                    // Every path past this point reaches the finally block that releases the
                    // semaphore, including the early return inside the try.
                    copySemaphore.Wait();

                    try
                    {
                        // With skipped-list processing on and the connection up, switching to a
                        // drive whose first character differs from currentDriveLetter waits for
                        // pending list tasks first. For example, 'C' against "D:\" waits; a null
                        // currentDriveLetter never waits.
                        if (RcloneSettings.IsSkippedListProcessingEnabled)
                        {
                            if (MigrationSettings.fileMigrationState == ConnectionState.Connected)
                            {
                                if (currentDriveLetter.HasValue)
                                {
                                    if (currentDriveLetter != remoteDriveName[0])
                                    {
                                        logger.Info(logType, string.Format("Waiting for skipped list processing tasks to be finished for drive {0}", currentDriveLetter));
                                        WaitForListTasks();
                                    }
                                }
                            }
                        }

                        // Passes the first character of remoteDriveName as the drive letter. An
                        // empty remoteDriveName throws IndexOutOfRangeException here, which the
                        // catch turns into a CdmException.
                        StartServerIfRequired(remoteDriveName[0], localPath, StringHolder.Text);

                        // Cancellation is checked both before and after shutdownEvent is reset. If
                        // it is set at the first check, the else branch logs the skip; if it is
                        // set at the second, nothing is logged.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            shutdownEvent.Reset();
                            if (!cancellationToken.IsCancellationRequested)
                            {
                                // Receives the process output; it holds the copy context and the
                                // OutputPrefix filled in below.
                                RcloneOutputForwarder outputState = new RcloneOutputForwarder();
                                outputState.Context = copyContext;

                                logger.Info(logType, "Starting RunRcloneCopyFile. BackupDirOverride: <{0}>", RcloneSettings.BackupDirOverride);

                                SetPaused(false);

                                // Keeps only ASCII letters to build the remote section name, so
                                // "C:\" gives "C" and the remote "OldPCHttps_C".
                                string remoteName = Regex.Replace(remoteDriveName, "[^A-Za-z]+", "");

                                string command = "";

                                outputState.OutputPrefix = "";
                                // Also sets OutputPrefix through the ref argument. The returned
                                // text is concatenated directly before "--bwlimit", so it must be
                                // empty or end with its own space.
                                string backupDirCommand = GetBackupDirectoryCommandForPath(outputState.Context.Destination, ref outputState.OutputPrefix);           // New backup dir

                                // After this replacement the remote path holds no backslashes, so
                                // EscapeQuotedArgument only has to escape double quotes here.
                                remotePath = remotePath.Replace("\\", "/");
                                string quotedRemotePath = EscapeQuotedArgument(remotePath);
                                // The two commands differ only in that a non-empty filterFilePath
                                // adds --filter-from. The filter and local paths are quoted but
                                // not escaped.
                                if (string.IsNullOrEmpty(filterFilePath))
                                {
                                    command = " --config \"" + RcloneSettings.ConfigPath + "\" --size-only copy OldPCHttps_" + remoteName + ":\"" + quotedRemotePath + "\" \"" + DriveLetterMap.ToLocalPath(localPath) + "\" --client-cert \"" + RcloneSettings.ClientCertPath + "\" --client-key \"" + RcloneSettings.ClientKeyPath + "\" --ca-cert \"" + RcloneSettings.CaCertPath + "\" " + backupDirCommand + "--bwlimit " + RcloneSettings.BandwidthLimit + " --transfers " + RcloneSettings.TransferCount + " --multi-thread-streams " + RcloneSettings.MultiThreadStreams + " --multi-thread-cutoff " + RcloneSettings.MultiThreadCutoff + " --stats " + RcloneSettings.StatsInterval + " --stats-one-line --retries " + RcloneSettings.Retries + " --copy-links --no-traverse --timeout " + RcloneSettings.Timeout + " --contimeout " + RcloneSettings.ConnectTimeout + " --max-backlog " + RcloneSettings.MaxBacklog + " --low-level-retries " + RcloneSettings.LowLevelRetries + " " + RcloneSettings.ExtraArgsOne + " " + RcloneSettings.ExtraArgsTwo + " " + RcloneSettings.ExtraArgsThree;
                                }
                                else
                                {
                                    command = " --config \"" + RcloneSettings.ConfigPath + "\" --size-only copy OldPCHttps_" + remoteName + ":\"" + quotedRemotePath + "\" \"" + DriveLetterMap.ToLocalPath(localPath) + "\" --client-cert \"" + RcloneSettings.ClientCertPath + "\" --client-key \"" + RcloneSettings.ClientKeyPath + "\" --ca-cert \"" + RcloneSettings.CaCertPath + "\" " + backupDirCommand + "--bwlimit " + RcloneSettings.BandwidthLimit + " --transfers " + RcloneSettings.TransferCount + " --multi-thread-streams " + RcloneSettings.MultiThreadStreams + " --multi-thread-cutoff " + RcloneSettings.MultiThreadCutoff + " --filter-from \"" + filterFilePath + "\" --stats " + RcloneSettings.StatsInterval + " --stats-one-line --retries " + RcloneSettings.Retries + " --copy-links --no-traverse --timeout " + RcloneSettings.Timeout + " --contimeout " + RcloneSettings.ConnectTimeout + " --max-backlog " + RcloneSettings.MaxBacklog + " --low-level-retries " + RcloneSettings.LowLevelRetries + " " + RcloneSettings.ExtraArgsOne + " " + RcloneSettings.ExtraArgsTwo + " " + RcloneSettings.ExtraArgsThree;
                                }

                                logger.Info(logType, "RunRcloneCopyFile Command:" + command);

                                // Passing the writeServerUrl via environment variable since the URL is very long and rclone copy fails with long URLs in commandline
                                using (restoreProcess = RcloneLauncher.Create(command, rcloneHttpUrl))
                                {
                                    RcloneLauncher.Start(restoreProcess, outputState.OnDataReceived, outputState.OnDataReceived, DriveLetterMap.ToLocalPath(localPath));

                                    // Each lambda captures a local copy of the restoreProcess
                                    // field, so a retry that reassigns the field does not change
                                    // which process is killed. Kill on cancellation is registered
                                    // only when retries are configured.
                                    if (RcloneSettings.CopyRetryCount > 0)
                                    {
                                        Process copy = restoreProcess;
                                        cancellationToken.Register(() => KillProcess(copy));
                                    }

                                    if (RcloneSettings.IsProgressTrackingEnabled)
                                    {
                                        Process copy = restoreProcess;
                                        // On connection loss the copy is paused before the process
                                        // is killed; a paused state is cleared only by the
                                        // SetPaused(false) call at the start of the next run.
                                        FileStatusReporter.ConnectionLost += () => { SetPaused(true); KillProcess(copy); };
                                    }

                                    // Blocks until rclone ends, whether it finishes normally or is
                                    // killed by cancellation or by the connection-lost handler.
                                    restoreProcess.WaitForExit();

                                    try
                                    {
                                        // Option2 is recorded after every run, whatever the exit
                                        // code. A statistics failure is only logged, so the
                                        // outcome handling below still runs.
                                        DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(remoteDriveName, remotePath, OptionKind.Option2, true);
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(logType, "UpdateLevel1ContentsCopyStatus failed due to " + e);
                                    }

                                    AppendLog(FileCopyCompletedMessage);

                                    // The completion line is queued as a PathRewriteRecord with
                                    // every path field empty, after every run regardless of
                                    // outcome.
                                    WorkQueue queue = reportQueue;
                                    PathRewriteRecord message = new PathRewriteRecord();
                                    message.OldPCDriveName = "";
                                    message.OldPCSubdirectoryPath = "";
                                    message.NewPCSubdirectoryPath = "";
                                    message.LogLine = FileCopyCompletedMessage;
                                    message.BackupDirectory = "";
                                    message.NewPCDriveName = "";
                                    queue.Add(message);

                                    // Exit codes map to status options: 0 gives Option4 and 5
                                    // gives Option3. 7 or 4 gives Option5, and -1 gives Option6
                                    // only when retries are configured, nothing is cancelled and
                                    // IsRetryAllowed is true. Any other code gives Option3.
                                    if (restoreProcess.HasExited && restoreProcess.ExitCode == 0)
                                    {
                                        // Exit code 0 implies success
                                        try
                                        {
                                            DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(remoteDriveName, remotePath, OptionKind.Option4, true);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Error(logType, "UpdateLevel1ContentsCopyStatus failed due to " + e);
                                        }
                                        // Each outcome branch clears forceRetry, so after a normal
                                        // exit only IsRetryAllowed can trigger a retry in the
                                        // finally block.
                                        forceRetry = false;
                                        logger.Info(logType, "File copy completed for <!" + remoteDriveName + remotePath + "!>");
                                        // File copy completed
                                    }
                                    else if (restoreProcess.HasExited && restoreProcess.ExitCode == 5)
                                    {
                                        try
                                        {
                                            DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(remoteDriveName, remotePath, OptionKind.Option3, true);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Error(logType, "UpdateLevel1ContentsCopyStatus failed due to " + e);
                                        }

                                        forceRetry = false;
                                        logger.Error(logType, String.Format("Failed to copy the file <!{0}!>. Exit code: {1}", remoteDriveName + remotePath, restoreProcess.ExitCode));
                                    }
                                    else
                                    {
                                        // In case of any internal error we will mark the file as Error and continue the migration for other files.
                                        try
                                        {
                                            logger.Info(logType, "FileTransferUtil exited with exit code: " + restoreProcess.ExitCode);
                                            // This also covers the -1 case when its retry
                                            // conditions fail, which then lands in the Option3
                                            // branch.
                                            if (restoreProcess.HasExited && (restoreProcess.ExitCode == 7 || restoreProcess.ExitCode == 4))
                                            {
                                                DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(remoteDriveName, remotePath, OptionKind.Option5, true);
                                            }
                                            else if (RcloneSettings.CopyRetryCount > 0 && !cancellationToken.IsCancellationRequested && IsRetryAllowed && restoreProcess.HasExited && restoreProcess.ExitCode == -1)
                                            {
                                                logger.Info(logType, "Copy restart for the file <!" + remoteDriveName + remotePath + "!> needed. FileTransferUtil exited with exit code -1");
                                                DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(remoteDriveName, remotePath, OptionKind.Option6, true);
                                            }
                                            else
                                            {
                                                DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(remoteDriveName, remotePath, OptionKind.Option3, true);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Error(logType, "UpdateLevel1ContentsCopyStatus failed due to " + e);
                                        }

                                        forceRetry = false;
                                        logger.Error(logType, String.Format("Failed to copy the file <!{0}!>. Exit code: {1}", remoteDriveName + remotePath, restoreProcess.ExitCode));
                                    }
                                }
                            }
                        }
                        else
                        {
                            logger.Info(logType, "Not copying the file as cancellation is requested!");
                        }

                        // The return still runs the finally block, so the semaphore release and
                        // the retry logic happen on this path too.
                        return;
                    }
                    catch (Exception e)
                    {
                        // Any exception from the drive wait, server start, launch or
                        // statistics-free steps is rethrown as CdmException with
                        // FileTransferUnknownError, and the finally block runs before it
                        // propagates.
                        logger.Error(logType, "Unknown exception", e);
                        throw new CdmException((int)ErrorTypes.FileTransferUnknownError, "Error Details: " + e, false, new string[0]);
                    }
                    finally
                    {
                        // Released before any retry, so the recursive call below can acquire the
                        // semaphore again rather than waiting on the count this call still holds.
                        copySemaphore.Release();
                        logger.Info(logType, "End RunRcloneCopyFile");

                        try
                        {
                            if (RcloneSettings.CopyRetryCount > 0)
                            {
                                if (!cancellationToken.IsCancellationRequested)
                                {
                                    // A retry needs retries configured, no cancellation,
                                    // forceRetry or IsRetryAllowed set, and remoteFilePath present
                                    // in retryingPaths. Remove both tests and consumes that entry,
                                    // so each entry allows one retry.
                                    if (forceRetry || IsRetryAllowed)
                                    {
                                        // The key joins the drive name, with forward slashes,
                                        // directly to remotePath; for example "C:\" and "Users/a"
                                        // give "C:/Users/a".
                                        string remoteFilePath = remoteDriveName.Replace("\\", "/") + remotePath;
                                        // Incremented before the limit check. With retryCount 0
                                        // and MaxCopyRetries 2, attempts run with counts 0, 1 and
                                        // 2. The attempt with count 2 reaches 3 here and records
                                        // Option3 instead of retrying, assuming the path is
                                        // re-registered each time.
                                        copyContext.Flags++;
                                        if (retryingPaths.Remove(remoteFilePath))
                                        {
                                            if (copyContext.Flags <= RcloneSettings.MaxCopyRetries)
                                            {
                                                logger.Info(logType, "Retrying the copy of the file <!" + remoteDriveName.Replace("\\", "/") + remotePath + "!>.");
                                                RunRcloneCopyFile(remoteDriveName, copyContext.Filter, remotePath, localPath, filterFilePath, copyContext.Destination, copyContext.Flags);
                                                logger.Info(logType, "Copy retry of the file <!" + remoteDriveName.Replace("\\", "/") + remotePath + "!> complete.");
                                            }
                                            else
                                            {
                                                logger.Info(logType, "Not attempting copy retry for the file <!" + remoteDriveName.Replace("\\", "/") + remotePath + "!> since copy retries has exceeded max retry limit!");
                                                DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(remoteDriveName, remotePath, OptionKind.Option3, true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions from the retry, including a CdmException from the
                            // recursive call, are logged here rather than escaping the finally
                            // block and replacing this call's own outcome.
                            logger.Error(logType, "Exception while retrying the copy of the file", e);
                        }
                    }
                }
            }
            // Reached only when remotePath or localPath is null or empty; every other path returns
            // or throws inside the try.
            logger.Error(logType, "Not copying the file as remote path/local path is in incorrect format!!!");
        }

        /// <summary>
        /// Escapes text placed between double quotes under the usual Windows command-line parsing
        /// rules. Runs of backslashes are counted and doubled only when they precede a double quote
        /// or the end of the text. For example, a\"b becomes a\\\"b, dir\ becomes dir\\, and a\b is
        /// unchanged.
        /// </summary>
        private static string EscapeQuotedArgument(string value)
        {
            StringBuilder builder = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, n backslashes become 2n+1: the doubled ones stand for the n
                // literal backslashes and the last escapes the quote. Before any other character
                // the n backslashes are copied unchanged.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(c);
            }
            // Trailing backslashes are doubled so they do not escape the closing quote the caller
            // appends after the returned text.
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }
    }
}
