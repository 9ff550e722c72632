/*
 * Copies one folder from the old computer by running an external copy tool as a child process,
 * then records the result in DriveMigrationStatistics and queues a completion record on
 * reportQueue. The copySemaphore lets only one copy run at a time, and the process is stored in
 * the shared backupProcess field. The tool's exit code picks the folder's status, and the shared
 * forceRetry flag is cleared after each run. The finally block releases the semaphore and may then
 * call the method again with a higher retryCount, so retries nest inside one another until
 * MaxCopyRetries is passed.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using CdmMessaging;
using App.DataTransfer;
using MimeLio;
using IxviDex;
using System.Security.Permissions;
using System.Linq;

namespace Migration
{
public sealed partial class FileChannelClient : IDisposable
	{
		/// <summary>
		/// Copies one top-level folder from the old computer with the external transfer tool and
		/// records its copy status. remoteDriveName, driveName and newPCDriveMap must not be null.
		/// An empty folderPath or localPath skips the copy and marks the folder Option3. retryCount
		/// counts the attempts already made and is compared with RcloneSettings.MaxCopyRetries
		/// after each run.
		/// </summary>
		public void CopyFolderWithRetry(
            string remoteDriveName,
            string driveName,
            string folderPath,
            string localPath,
            int retryCount,
            string filterFilePath = null,
            string newPCDriveMap = "")
        {
            
            // These null checks come before the cancellation test, so a null argument throws even
            // when cancellation is already requested. folderPath and localPath are not checked
            // here; null or empty values go to the fall-through at the end.
            if (remoteDriveName == null)
            {
                throw new ArgumentNullException("remoteDriveName");
            }

            if (driveName == null)
            {
                throw new ArgumentNullException("driveName");
            }

            if (newPCDriveMap == null)
            {
                throw new ArgumentNullException("newPCDriveMap");
            }

            // A cancellation seen here returns before the semaphore is taken, without any status
            // update and without the retry logic in the finally block.
            if (cancellationToken.IsCancellationRequested == true)
            {
                logger.Info(logType, "Cancellation requested. Skipping RunRcloneCopyFolder");
                return;
            }

            // Every path inside this block returns or throws, so the status update after it runs
            // only when folderPath or localPath is null or empty.
            if (false == string.IsNullOrEmpty(folderPath))
            {
                if (false == string.IsNullOrEmpty(localPath))
                {
                    // The matching Release is in the finally block, so each Wait is paired with
                    // one Release even when the body returns early or throws.
                    copySemaphore.Wait();
					try
					{
                        // The wait happens only when the feature is on, the file connection is
                        // Connected and a current drive is known. For example, currentDriveLetter
                        // 'C' and remoteDriveName "D:" differ, so the method waits for the list
                        // tasks. The char comparison is case-sensitive, so 'c' and 'C' also count
                        // as different.
                        if (RcloneSettings.IsSkippedListProcessingEnabled)
                        {
                            if (MigrationSettings.fileMigrationState == ConnectionState.Connected)
                            {
                                if (currentDriveLetter.HasValue)
                                {
                                    if (currentDriveLetter != remoteDriveName[0])
                                    {
                                        logger.Info(logType, string.Format("Waiting for skipped list processing task to be finished for the drive <{0}>", currentDriveLetter));
                                        WaitForListTasks();
                                    }
                                }
                            }
                        }

                        // Only the first character of remoteDriveName is passed. An empty
                        // remoteDriveName makes this index throw, and the catch below turns that
                        // into a CdmException.
                        StartServerIfRequired(remoteDriveName[0], localPath, string.Empty);

                        if (cancellationToken.IsCancellationRequested == false)
                        {
                            // Cancellation is checked again after the reset. If it is requested in
                            // between, the run is skipped and the method reaches the final return
                            // without changing the status or forceRetry.
                            shutdownEvent.Reset();
                            if (cancellationToken.IsCancellationRequested == false)
                            {
                                logger.InfoFormat(logType, "Starting RunRcloneCopyFolder. BackupDirOverride: <{0}>", RcloneSettings.BackupDirOverride);
                                // This clears any pause set by the ConnectionLost handler of an
                                // earlier run before the new process starts.
                                SetPaused(false);
                                // All characters that are not letters are removed. For example,
                                // "C:\" becomes "C", which gives the remote "OldPCHttps_C:".
                                string drive_letter = Regex.Replace(remoteDriveName, "[^A-Za-z]+", "");
                                string rclone_command = "";
                                string backupDirectory = "";
                                string destination_str = FormatPathArgument(DriveLetterMap.ToLocalPath(localPath));
                                // backupDirectory is filled through ref for the output handler.
                                // The returned argument string goes directly before "--bwlimit"
                                // with no space between them, so it must be empty or end in a
                                // space.
                                string backup_dir_str = GetBackupDirectoryCommand(localPath, newPCDriveMap, ref backupDirectory);
                                // The converted path is used from here on: in the command, the
                                // output handler, every status update inside the try block and the
                                // retry key.
                                folderPath = folderPath.Replace("\\", "/");

                                if (string.IsNullOrEmpty(filterFilePath))
                                {
                                    rclone_command = " --config \"" + RcloneSettings.ConfigPath + "\" --size-only copy OldPCHttps_" + drive_letter + @":""" + folderPath + @""" " +
                                   destination_str + " --client-cert \"" + RcloneSettings.ClientCertPath + "\" --client-key \"" + RcloneSettings.ClientKeyPath + "\" --ca-cert \"" + RcloneSettings.CaCertPath + "\" " + backup_dir_str +
                                   "--bwlimit " + RcloneSettings.BandwidthLimit + " --transfers " + RcloneSettings.TransferCount + " --multi-thread-streams " + RcloneSettings.MultiThreadStreams +
                                   " --multi-thread-cutoff " + RcloneSettings.MultiThreadCutoff
                                   + " --create-empty-src-dirs --stats " + RcloneSettings.StatsInterval + " --stats-one-line --retries " + RcloneSettings.Retries + " --copy-links --no-traverse --timeout " + RcloneSettings.Timeout
                                   + " --contimeout " + RcloneSettings.ConnectTimeout + " --max-backlog " + RcloneSettings.MaxBacklog + " --low-level-retries " + RcloneSettings.LowLevelRetries + " " + RcloneSettings.ExtraArgsOne + " " + RcloneSettings.ExtraArgsTwo + " " + RcloneSettings.ExtraArgsThree;
                                }
                                else
                                {
                                    // This is the same command as above with "--filter-from"
                                    // added. filterFilePath is quoted like folderPath, so a path
                                    // that contains spaces stays one argument.
                                    rclone_command = " --config \"" + RcloneSettings.ConfigPath + "\" --size-only copy OldPCHttps_" + drive_letter + @":""" + folderPath + @""" " +
                                   destination_str + " --client-cert \"" + RcloneSettings.ClientCertPath + "\" --client-key \"" + RcloneSettings.ClientKeyPath + "\" --ca-cert \"" + RcloneSettings.CaCertPath + "\" " + backup_dir_str +
                                   "--bwlimit " + RcloneSettings.BandwidthLimit + " --transfers " + RcloneSettings.TransferCount + " --multi-thread-streams " + RcloneSettings.MultiThreadStreams +
                                   " --multi-thread-cutoff " + RcloneSettings.MultiThreadCutoff
                                   + " --create-empty-src-dirs " + @"--filter-from """ + filterFilePath + @""" --stats " + RcloneSettings.StatsInterval + " --stats-one-line --retries " + RcloneSettings.Retries + " --copy-links --no-traverse --timeout " + RcloneSettings.Timeout
                                   + " --contimeout " + RcloneSettings.ConnectTimeout + " --max-backlog " + RcloneSettings.MaxBacklog + " --low-level-retries " + RcloneSettings.LowLevelRetries + " " + RcloneSettings.ExtraArgsOne + " " + RcloneSettings.ExtraArgsTwo + " " + RcloneSettings.ExtraArgsThree;
                                }

                                logger.Info(logType, "RunCopyFolder command:" + rclone_command);
                                // The server URL goes to the child process through an environment
                                // variable, not through the command line.
                                using (backupProcess = RcloneLauncher.Create(rclone_command, rcloneHttpUrl))
                                {
                                    // Each line of the tool's output goes to the handler with the
                                    // converted folderPath and the current retryCount.
                                    Action<string> handler = line => ProcessOutputDataReceived(line, driveName, folderPath, localPath, newPCDriveMap, backupDirectory, retryCount);
                                    // The same handler is passed for both output callbacks, so
                                    // each line from either stream goes to
                                    // ProcessOutputDataReceived.
                                    RcloneLauncher.Start(backupProcess, handler, handler, DriveLetterMap.ToLocalPath(localPath));
                                    // Monitoring is started only when retries are configured.
                                    Process copy = backupProcess;
                                    if (RcloneSettings.CopyRetryCount > 0)
                                    {
                                        cancellationToken.Register(() => KillProcess(copy));
                                    }
                                    if (RcloneSettings.IsProgressTrackingEnabled)
                                    {
                                        // Each run adds one more handler. The handler pauses
                                        // copying and kills that run's process, which ends the
                                        // WaitForExit below.
                                        FileStatusReporter.ConnectionLost += () => { SetPaused(true); KillProcess(copy); };
                                    }

                                    try
                                    {
                                        // Option2 is recorded before the wait and stays in place
                                        // while the tool runs. If the update fails, it is only
                                        // logged and the copy continues.
                                        DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(
                                            remoteDriveName,
                                            folderPath,
                                            OptionKind.Option2,
                                            false);
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(logType, "UpdateLevel1ContentsCopyStatus failed due to " + e.Message);
                                    }

                                    // This blocks the calling thread until the tool exits on its
                                    // own or is killed by the cancellation or connection-loss
                                    // handlers.
                                    backupProcess.WaitForExit();
                                    AppendLog(FolderCopyCompletedMessage);

                                    // The completion message is logged and queued whatever the
                                    // exit code was. The record leaves every field empty except
                                    // LogLine.
                                    WorkQueue errorReportQueue = reportQueue;
                                    PathRewriteRecord dbErrorReportData = new PathRewriteRecord();
                                    dbErrorReportData.OldPCDriveName = "";
                                    dbErrorReportData.OldPCSubdirectoryPath = "";
                                    dbErrorReportData.NewPCSubdirectoryPath = "";
                                    dbErrorReportData.LogLine = FolderCopyCompletedMessage;
                                    dbErrorReportData.BackupDirectory = "";
                                    dbErrorReportData.NewPCDriveName = "";
                                    errorReportQueue.Add(dbErrorReportData);

                                    // After WaitForExit, HasExited is true, so this test and the
                                    // one below depend only on the exit code.
                                    if (backupProcess.HasExited)
                                    {
                                        // Exit code 0 marks the folder Option4. The finally block
                                        // can still start a retry if IsRetryAllowed
                                        // is true.
                                        if (backupProcess.ExitCode == 0)
                                        {
                                            try
                                            {
                                                DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(
                                                    remoteDriveName,
                                                    folderPath,
                                                    OptionKind.Option4,
                                                    false);
                                            }
                                            catch (Exception e)
                                            {
                                                logger.Error(logType, "UpdateLevel1ContentsCopyStatus failed due to " + e.Message);
                                            }

                                            // forceRetry is cleared on every exit path after a run.
                                            // After a run, only IsRetryAllowed can
                                            // trigger a retry.
                                            forceRetry = false;
                                            logger.Info(logType, "Folder copy completed for <!" + remoteDriveName + folderPath + "!>");
                                            return;
                                        }
                                    }

                                    if (backupProcess.HasExited)
                                    {
                                        // Exit code 5 marks the folder Option3 and returns. As
                                        // with exit code 0, the return still passes through the
                                        // finally block, where IsRetryAllowed can start a retry.
                                        if (backupProcess.ExitCode == 5)
                                        {
                                            try
                                            {
                                                DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(
                                                    remoteDriveName,
                                                    folderPath,
                                                    OptionKind.Option3,
                                                    false);
                                            }
                                            catch (Exception e)
                                            {
                                                logger.Error(logType, "UpdateLevel1ContentsCopyStatus failed due to " + e.Message);
                                            }

                                            forceRetry = false;
                                            logger.Error(logType, string.Format("Failed to copy the folder <{0}>. Exit code: {1}", remoteDriveName + folderPath, backupProcess.ExitCode));
                                            return;
                                        }
                                    }

                                    try
                                    {
                                        // Any other exit code ends up here. For example, 4 gives
                                        // Option5, and -1 gives Option6 only when retries are
                                        // configured, cancellation is not requested and
                                        // IsRetryAllowed is true. In every other case, including
                                        // -1 without those conditions or exit code 1, the result
                                        // is Option3.
                                        logger.Info(logType, "FileTransferUtil exited with exit code: " + backupProcess.ExitCode);
                                        if (backupProcess.HasExited &&
                                            (backupProcess.ExitCode == 7 ||
                                             backupProcess.ExitCode == 3 ||
                                             backupProcess.ExitCode == 4))
                                        {
                                            DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(
                                                remoteDriveName,
                                                folderPath,
                                                OptionKind.Option5,
                                                false);
                                        }
                                        else if (RcloneSettings.CopyRetryCount > 0 &&
                                                 cancellationToken.IsCancellationRequested == false &&
                                                 IsRetryAllowed &&
                                                 backupProcess.HasExited &&
                                                 backupProcess.ExitCode == -1)
                                        {
                                            logger.Info(logType, "Copy restart for folder <" + remoteDriveName + folderPath + "> needed. FileTransferUtil exited with exit code -1");
                                            DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(
                                                remoteDriveName,
                                                folderPath,
                                                OptionKind.Option6,
                                                false);
                                        }
                                        else
                                        {
                                            DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(
                                                remoteDriveName,
                                                folderPath,
                                                OptionKind.Option3,
                                                false);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(logType, "UpdateLevel1ContentsCopyStatus failed due to " + e.Message);
                                    }

                                    // Every exit code that reaches this point is logged as a
                                    // failure, including the ones marked Option5 and Option6.
                                    forceRetry = false;
                                    logger.Error(logType, string.Format("Failed to copy the folder <{0}>. Exit code: {1}", remoteDriveName + folderPath, backupProcess.ExitCode));
                                }
                            }
                        }
                        else
                        {
                            logger.Info(logType, "Not copying the folder as cancellation is requested!");
                        }

                        // This return is reached after a failed run, or when cancellation skipped
                        // the run. The finally block still runs after it.
                        return;
					}
					catch (Exception e)
					{
						logger.Error(logType, "Unknown exception", e);
						// The original exception is kept only as message text. The finally block
						// runs before this exception reaches the caller, so a retry can run while
						// the exception is pending. forceRetry is not cleared on this path, so it
						// can trigger that retry.
						throw new CdmException((int)ErrorTypes.FileTransferUnknownError, "Error Details: " + e.Message, false);
					}
					finally
					{
                        // The semaphore is released before the retry call below. Without that, the
                        // nested call would block on its own Wait.
                        copySemaphore.Release();
						logger.Info(logType, "End RunRcloneCopyFolder");
						try
						{
							// A retry needs retries to be configured, no cancellation request, and
							// either forceRetry or IsRetryAllowed. The nested call's own finally
							// block decides whether to retry again.
							if (RcloneSettings.CopyRetryCount > 0)
							{
								if (cancellationToken.IsCancellationRequested == false)
								{
									if (forceRetry || IsRetryAllowed)
									{
                                        // For example, remoteDriveName "C:" and folderPath
                                        // "/Users" give the key "C:/Users".
                                        string key = remoteDriveName.Replace("\\", "/") + folderPath;
										retryingPaths.Add(key);
										// The count is raised before the limit test. With
										// MaxCopyRetries 2, calls made with 0 and 1 retry with 1
										// and 2. The call made with 2 reaches 3 and stops, so
										// there are at most three runs.
										retryCount++;
										if (retryingPaths.Contains(key))
										{
											if (retryCount <= RcloneSettings.MaxCopyRetries)
											{
                                                logger.Info(logType, "Retrying the copy of folder <" + remoteDriveName.Replace("\\", "/") + folderPath + ">");
												// The arguments are the same as this call's, except
												// that folderPath is already converted and
												// retryCount is increased. Each retry nests one
												// level deeper inside this finally block.
												CopyFolderWithRetry(remoteDriveName, driveName, folderPath, localPath, retryCount, filterFilePath, newPCDriveMap);
												logger.Info(logType, "Copy retry of the folder <" + remoteDriveName.Replace("\\", "/") + folderPath + "> complete.");
											}
											else
											{
												// Passing the limit marks the folder Option3, which
												// replaces whatever status the last run set, even
												// Option4.
												logger.Info(logType, "Not attempting copy retry for the folder <" + remoteDriveName.Replace("\\", "/") + folderPath + "> as it has exceeded max retry limit!");
												DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(
													remoteDriveName,
                                                    folderPath,
													OptionKind.Option3,
													false);
											}
										}
									}
								}
							}
						}
						catch (Exception e)
						{
							// Exceptions from the nested retry, including its CdmException, are
							// logged as a warning and not rethrown. An exception already thrown
							// from the catch block above still reaches the caller.
							logger.Warn(logType, "Exception while retyring the folder copy", e);
						}
					}
                }
            }

            // This runs only when folderPath or localPath is null or empty. The status is recorded
            // with folderPath as given, without converting backslashes, and a failed update is
            // logged only as a warning.
            logger.Error(logType, "Not copying the folder as remote path/local path is in incorrect format!");
            try
            {
                DriveMigrationStatistics.Instance.UpdateLevel1ContentsCopyStatus(
                    remoteDriveName,
                    folderPath,
                    OptionKind.Option3,
                    false);
            }
            catch (Exception e)
            {
                logger.Warn(logType, "UpdateLevel1Contents failed due to " + e.Message);
            }

            return;
        }
    }
}
