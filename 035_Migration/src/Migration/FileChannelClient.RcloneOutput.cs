/*
 * Buffers rclone output lines into a static debug log, turns them into path rewrite records on a
 * report queue, and launches an rclone copy used for transfer speed estimates. Log text builds up
 * in the shared static logBuilder and is written once the flush interval has passed since the last
 * write; otherwise a delayed task is scheduled. OnRcloneOutputReceived feeds both the log and
 * reportQueue, and uses processedFilePaths, shared between migration type 0 and other types, to
 * skip file lines already reported. StartFolderCopyProcess runs under copySemaphore, calls
 * StartServerIfRequired, waits on shutdownEvent, builds a command from RcloneSettings and returns
 * the launched process.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
        /// <summary>
        /// Every line gets a newline appended before the flush check, so the buffer holds whole
        /// lines in arrival order.
        /// </summary>
        private static void AppendLog(string line)
        {
            logBuilder.Append(line).Append(Environment.NewLine);
            FlushLogIfDue();
        }

        /// <summary>
        /// Elapsed time is measured from defaultStartTime, which WriteLogBuffer resets on each
        /// write. Suppose the interval is 1000 ms and the last write was 1200 ms ago: the buffer is
        /// written now. At 300 ms it is not, and a delay is scheduled instead.
        /// </summary>
        private static void FlushLogIfDue()
        {
            DateTime now = DateTime.UtcNow;
            TimeSpan elapsed = now - defaultStartTime;
            if (elapsed.TotalMilliseconds > LogFlushIntervalMilliseconds)
            {
                WriteLogBuffer();
            }
            else if (initialTask == null || initialTask.IsCompleted)
            {
                initialTask = Task.Delay(LogFlushIntervalMilliseconds);
                // HandleFinished runs as the continuation once the delay ends. The continuation
                // task is not awaited here.
                initialTask.ContinueWith(HandleFinished).ConfigureAwait(false);
            }
        }

        private static void WriteLogBuffer()
        {
            // The start time is reset before writing, so the next interval counts from this flush.
            defaultStartTime = DateTime.UtcNow;
            // Only trailing characters found in pathSeparators are trimmed from the buffered text
            // before it is logged.
            diagnosticsLogger.Debug(logType, logBuilder.ToString().TrimEnd(pathSeparators));
            logBuilder.Clear();
        }

        [ExcludeFromCodeCoverage]
        private void OnRcloneOutputReceived(string data,
            string sourcePath, string destinationPath, string remoteDrivePath, int migrationType)
        {
            try
            {
                // A null line produces neither a log entry nor a report record.
                if (data != null)
                {
                    // Round-trips the text through UTF-8 bytes; the result goes to the report
                    // queue while the raw data goes to the debug log.
                    string logEntry = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(data));

                    // The relative path is extracted from the UTF-8 round-tripped text, and the
                    // same text is stored as LogLine in the record.
                    string relativeFilePath = FetchRelativeFilePathFromLogLine(logEntry);
                    // For type 0, files named in output are recorded in processedFilePaths (only
                    // once PayloadMarker has entries) and every line is queued; for other types,
                    // lines naming a file already recorded there are not queued again, which
                    // filters duplicates against the type 0 pass.
                    if (migrationType == 0)
                    {
                        AppendLog(data);
                        // Paths are recorded only when RcloneSettings.CopyRetryCount is positive.
                        // At zero nothing is recorded, so lines from other migration types are
                        // never filtered against this pass.
                        if (RcloneSettings.CopyRetryCount > 0)
                        {
                            if (!string.IsNullOrEmpty(relativeFilePath))
                            {
                                // TryAdd leaves an existing entry unchanged, so a file named in
                                // several lines is recorded once.
                                processedFilePaths.TryAdd(relativeFilePath, 1);
                            }
                        }

                        // Drive and subdirectory names get a trailing "/" and the backup directory
                        // has backslashes turned into forward slashes. For example, a remote path
                        // of "X\\data" becomes "X/data/".
                        reportQueue.Add(new PathRewriteRecord
                        {
                            OldPCDriveName = sourcePath + "/",
                            OldPCSubdirectoryPath = "",
                            NewPCSubdirectoryPath = destinationPath + "/",
                            LogLine = logEntry,
                            BackupDirectory = remoteDrivePath.Replace("\\", "/") + "/",
                            NewPCDriveName = destinationPath + "/"
                        });
                    }
                    else
                    {
                        // The "R " prefix sets apart, in the debug log, lines that come from a
                        // non-zero migration type.
                        AppendLog("R " + data);
                        // Lines with no extractable file path are always queued. Only lines naming
                        // a file already recorded by the type 0 pass are dropped.
                        if (!string.IsNullOrEmpty(relativeFilePath))
                        {
                            if (!processedFilePaths.ContainsKey(relativeFilePath))
                            {
                                reportQueue.Add(new PathRewriteRecord
                                {
                                    OldPCDriveName = sourcePath + "/",
                                    OldPCSubdirectoryPath = "",
                                    NewPCSubdirectoryPath = destinationPath + "/",
                                    LogLine = logEntry,
                                    BackupDirectory = remoteDrivePath.Replace("\\", "/") + "/",
                                    NewPCDriveName = destinationPath + "/"
                                });
                            }
                        }
                        else
                        {
                            reportQueue.Add(new PathRewriteRecord
                            {
                                OldPCDriveName = sourcePath + "/",
                                OldPCSubdirectoryPath = "",
                                NewPCSubdirectoryPath = destinationPath + "/",
                                LogLine = logEntry,
                                BackupDirectory = remoteDrivePath.Replace("\\", "/") + "/",
                                NewPCDriveName = destinationPath + "/"
                            });
                        }
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException from queueing is caught and logged at debug
                // level. Any other exception reaches the caller.
                logger.Debug(logType, "Exception while adding to reportingQueue", ex);
            }
        }

        public Process StartFolderCopyProcess(string remoteDriveName,
            string localPath, bool dataOverride, string relativeRemotePath = "")
        {

            // Arguments are validated before the semaphore is taken, so a null argument throws
            // without blocking.
            if (remoteDriveName == null)
            {

                throw new ArgumentNullException((nameof(remoteDriveName)));
            }

            if (localPath == null)
            {
                throw new ArgumentNullException(nameof(localPath));
            }

            if (relativeRemotePath == null)
            {
                throw new ArgumentNullException(nameof(relativeRemotePath));
            }

            // A cancellation seen here returns null without acquiring copySemaphore.
            if (cancellationToken.IsCancellationRequested)
            {
                logger.Debug(logType, "Cancellation requested: Skipping FolderCopyOver for estimated speed");
                return null;
            }

            // Wait is called before the try block, so the finally Release always pairs with a
            // completed Wait. An empty remoteDriveName makes remoteDriveName[0] throw inside the
            // try; that exception is logged as unknown, rethrown, and the semaphore is still
            // released.
            copySemaphore.Wait();
            try
            {
                StartServerIfRequired(remoteDriveName[0], localPath, "2s");
                if (!cancellationToken.IsCancellationRequested)
                {
                    // The wait on shutdownEvent can block for a while, so cancellation is checked
                    // again after it returns.
                    shutdownEvent.WaitOne();

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        logger.Debug(logType, "Starting FolderCopyOver for estimated speed");

                        // Every run of non-letter characters is removed. For example, "D:" gives
                        // "D", so the rclone remote becomes "OldPCHttps_D:".
                        string rcloneConfigName =
                            Regex.Replace(remoteDriveName, "[^A-Za-z]+", "");

                        string syncCommand = "";
                        string logFilename = "";

                        // Only one trailing separator is removed: "C:\\" becomes "C:".
                        if (localPath.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase))
                        {
                            //remove the slash
                            localPath = localPath.Substring(0, localPath.Length - 1);
                        }
                        if (relativeRemotePath.EndsWith(@"/", StringComparison.InvariantCultureIgnoreCase))
                        {
                            //remove the slash
                            relativeRemotePath = relativeRemotePath.Substring(0, relativeRemotePath.Length - 1);
                        }

                        // With no relative path, the remote root is copied. This form adds a
                        // second "--stats 5s" after the extra arguments.
                        if (string.IsNullOrEmpty(relativeRemotePath))
                        {
                            logFilename = Path.Combine(RcloneSettings.ClientFolder,
                                "MetaDataTransferResult.txt");



                            syncCommand = " --config \"" + RcloneSettings.ConfigPath + @""" copy OldPCHttps_" +
                                          rcloneConfigName + ": \"" + DriveLetterMap.ToLocalPath(localPath) + "\" --client-cert \"" +
                                          RcloneSettings.ClientCertPath + "\" --client-key \"" +
                                          RcloneSettings.ClientKeyPath + "\" --ca-cert \"" +
                                          RcloneSettings.CaCertPath + "\" --stats  " +
                                          RcloneSettings.StatsInterval + " --stats-one-line  " +
                                          RcloneSettings.ExtraArgsOne + " " +
                                          RcloneSettings.ExtraArgsThree + " --stats 5s";



                            LogDebug(@"Rclone Command for Estimated transfer speed: " +
                                                syncCommand);
                        }
                        else
                        {

                            // The conversion runs after trimming. A path ending in "\\", such as
                            // "docs\\", is not trimmed and becomes "docs/" in the command.
                            relativeRemotePath = relativeRemotePath.Replace("\\", "/");
                            logFilename = Path.Combine(RcloneSettings.ClientFolder,
                                "MetaDataTransferResult.txt");


                            // The relative path is quoted directly after the remote's colon,
                            // followed by the quoted local path.
                            syncCommand = " --config \"" + RcloneSettings.ConfigPath + @""" copy OldPCHttps_" +
                                          rcloneConfigName + @":""" + relativeRemotePath + @""" """ +
                                          DriveLetterMap.ToLocalPath(localPath) + "\" --client-cert \"" +
                                          RcloneSettings.ClientCertPath + "\" --client-key \"" +
                                          RcloneSettings.ClientKeyPath + "\" --ca-cert \"" +
                                          RcloneSettings.CaCertPath + "\" --stats " +
                                          RcloneSettings.StatsInterval + " --stats-one-line  " +
                                          RcloneSettings.ExtraArgsOne +
                                          " " + RcloneSettings.ExtraArgsThree;

                            LogDebug(@"Rclone Command for Estimated transfer speed: " +
                                                syncCommand);
                        }


                        // The remote endpoint is supplied through the environment, not the command
                        // line, so it does not appear in the logged command. The returned process has
                        // already been started; its log lines (on the error stream) go to logFilename
                        // in the tool's line form, where the speed estimate reads them.
                        Process rcloneProcess = RcloneLauncher.Create(syncCommand, rcloneHttpUrl);
                        // File.AppendAllText opens and closes the result file for every line. Both
                        // branches write to the same MetaDataTransferResult.txt.
                        RcloneLauncher.Start(rcloneProcess, null, line => File.AppendAllText(logFilename, line + Environment.NewLine));
                        // The semaphore is released when the method returns, so it serializes only
                        // the launch, not the lifetime of the rclone process.
                        return rcloneProcess;
                    }
                    else
                    {
                        logger.Debug(logType,
                            "Not copying the folder for estimated speed as cancellation is requested!");
                        return null;
                    }
                    
                }
                else
                {
                    logger.Debug(logType,
                        "Not copying the folder for estimated speed as cancellation is requested!");
                    return null;
                }
                
            }
            catch (CdmException cdmEx)
            {
                // CdmException is logged as an error and rethrown unchanged, with its original
                // stack trace.
                logger.Error(logType, "CDM Exception", cdmEx);
                throw;
            }
            catch (Exception ex)
            {
                // All other exceptions are logged and rethrown the same way. The finally block
                // still releases copySemaphore.
                logger.Error(logType, "Unknown exception", ex);
                throw;
            }
            finally
            {
                copySemaphore.Release();
            }
        }
    }
}
