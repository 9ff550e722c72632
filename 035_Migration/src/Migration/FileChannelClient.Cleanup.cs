/*
 * Resets a file channel client so it can serve a new migration session, and starts or switches the
 * server for a source drive. CleanUpFileChannelResource disposes and recreates the cancellation
 * source, semaphore and events, clears the path, rule and task collections, stops any tracked
 * child processes and resets shared migration settings. CancelFileTransfer signals the static
 * cancellation source that the reset installs, so it reaches only work holding the current token.
 * StartServerIfRequired keeps at most one drive server in use here: it stops the current drive's
 * server before starting another one.
 */
using Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using App.DataTransfer;
using System.Data;
using Newtonsoft.Json;
using System.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CdmMessaging;
using MimeLio;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
        
        /// <summary>
        /// Resets state in place instead of building a new client. Each disposable is disposed
        /// before its field is replaced, so the old handle is released. If any step throws, the
        /// remaining steps are skipped and the caller gets a CdmException.
        /// </summary>
        public void CleanUpFileChannelResource()
        {
            logger.Info(logType, "Start Implementation : CleanUpFileChannelResource");
            try
            {
                if (cancellationSource != null)
                {
                    cancellationSource.Dispose();
                }
  
                // The new source starts uncancelled, so a CancelFileTransfer from the previous
                // session does not carry over to new work.
                cancellationSource = new CancellationTokenSource();
                cancellationToken = cancellationSource.Token;
 
                ipAddress = "";
                hostName = "";
                addressType = "";
                rcloneHttpUrl = "";
                // With the null-conditional check, a null collection gives null > 0, which is
                // false, so it is skipped rather than cleared.
                if (migratedPaths?.Count > 0)
                    migratedPaths.Clear();
                if (copiedPaths?.Count > 0)
                    copiedPaths.Clear();
                if (filesCreated?.Count > 0)
                    filesCreated.Clear();
                if (unProcessedFiles?.Count > 0)
                    unProcessedFiles.Clear();
                if (exclusionPaths?.Count > 0)
                    exclusionPaths.Clear();
                isCleanedUp = false;
                isAccepting = true;
                BackupDirectory = "Migration_Backup";
                currentDriveLetter = null;
                backupToken = new object();
                fileLock = new object();
                if (copySemaphore != null)
                {
                    copySemaphore.Dispose();
                }
                
                // An initial and maximum count of one lets only one holder at a time into the copy
                // section.
                copySemaphore = new SemaphoreSlim(1, 1);
                
                if (shutdownEvent != null)
                {
                    shutdownEvent.Dispose();
                }
  
                // The new event starts unsignaled, so anything waiting on shutdown blocks until it
                // is set again.
                shutdownEvent = new ManualResetEvent(false);
                if (allowRules?.Count > 0)
                    allowRules.Clear();
                if (denyRules?.Count > 0)
                    denyRules.Clear();
                // The queues, the task lists and the host, database-update and cleanup processes
                // are reset only when this setting is on. The copy, file-copy, restore and backup
                // processes below are stopped either way.
                if (RcloneSettings.IsSkippedListProcessingEnabled)
                {
                    if (FileTransferListCommandTask?.Count > 0)
                        FileTransferListCommandTask.Clear();
                    
                    // Each queue is disposed and then replaced with a new instance, so the field
                    // never refers to the disposed queue afterward.
                    folderQueue.Dispose();
                    folderQueue = new BlockingCollection<string>();
                    
                    fileQueue.Dispose();
                    fileQueue = new BlockingCollection<string>();
                    
                    if (runningTasks.Count > 0)
                    {
                        runningTasks.Clear();
                    }
                    
                    if (completedTasks.Count > 0)
                    {
                        completedTasks.Clear();
                    }
                    
                    if (hostProcess != null)
                    {
                        KillProcess(hostProcess);
                    }
                    
                    if (dbUpdateProcess != null)
                    {
                        KillProcess(dbUpdateProcess);
                    }
                    
                    if (cleanupProcess != null)
                    {
                        KillProcess(cleanupProcess);
                    } 
   
                }
                if (copyProcess != null)
                {
                    KillProcess(copyProcess);
                }
                
                if (fileCopyProcess != null)
                {
                    KillProcess(fileCopyProcess);
                }
                
                if (restoreProcess != null)
                {
                    KillProcess(restoreProcess);
                }
                
                if (backupProcess != null)
                {
                    KillProcess(backupProcess);
                }
                
                // Reset makes the event unsignaled, so code waiting for the new-PC channel blocks
                // until it is signaled again.
                if (FileMigrationController.FileChannelReadyOnNewPCEvent != null)
                {
                    FileMigrationController.FileChannelReadyOnNewPCEvent.Reset();
                }
                
                MigrationSettings.OldPCDriveRoot = "";
                
                MigrationSettings.OldPCOSDriveLetter = "";
                
                reportQueue.ResetQueue();
                
                disposeLock = new object();
                
                isInitialized = false;
                
                // This event is replaced with a new instance, while IsDbUpdateCompleted below only
                // has Reset called on it, so existing references to the database event keep
                // working.
                if (IsSettingsZipTransferCompleted != null)
                {
                    IsSettingsZipTransferCompleted.Dispose();
                }
                
                IsSettingsZipTransferCompleted = new ManualResetEvent(false);
                
                if (IsDbUpdateCompleted != null)
                {
                    IsDbUpdateCompleted.Reset();
                }
                
                copyProgress = 0;
                
                forceRetry = false;
                
                if (retryingPaths.Count > 0)
                {
                    retryingPaths.Clear();
                }
                
                if (MigrationSettings.OldPCAntivirusQuarantineLocation?.Count > 0)
                    MigrationSettings.OldPCAntivirusQuarantineLocation.Clear();
                if (processedFilePaths.Count > 0)
                    processedFilePaths.Clear();
                
                if (activeDrives.Count > 0)
                {
                    activeDrives.Clear();
                }
                
                logBuilder.Clear();
                
                // After the reset the client reports Connecting and is unpaused, ready for a new
                // connection.
                SetFileMigrationState(ConnectionState.Connecting);
                
                SetPaused(false);
                
                folderCount = 0;
                
                errorCount = 0; 
            }
            catch (Exception x)
            {
                // The original exception is logged in full here. Only its message goes into the
                // CdmException.
                logger.Info(logType, $"Error caught in CleanUpFileChannelResource. Error Message: {x.Message} Exception: {x.ToString()}");
                throw new CdmException((int)ErrorTypes.FileTransferUnknownError, $"Error Details: {x.Message}", false, new string[0]);
            }
            finally
            {
                // Runs on success and on failure, so the end marker is always logged.
                logger.Info(logType, "End Implementation : CleanUpFileChannelResource");
            }

        }

        /// <summary>
        /// Stops a process if it is still running. An InvalidOperationException is swallowed, but
        /// other exceptions from Kill reach the caller.
        /// </summary>
        private static void KillProcess(Process process)
        {
            try
            {
                // Skipping exited processes avoids calling Kill on a process that is already gone.
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // The process was never started or has been disposed.
            }
        }

        /// <summary>
        /// Static, so any caller can cancel the source that CleanUpFileChannelResource last
        /// installed. Before the first reset the field may be null, and then nothing is cancelled.
        /// </summary>
        public static void CancelFileTransfer()
        {
            logger.Info(logType, "Cancelling File Transfer");
            if (cancellationSource != null)
            {
                logger.Info(logType, "File Transfer cancelled");
                cancellationSource.Cancel();
            }
        }

        /// <summary>
        /// For example, with no current drive and 'D', the server for D is started. With current
        /// 'C' and 'D', C's server is stopped and D's is started. With current 'D' and 'D', true is
        /// returned without a restart. A non-letter such as '1' returns false.
        /// </summary>
        public bool StartServerIfRequired(char driveLetter, string sourcePath, string serverArguments = null)
        {
            if (!char.IsLetter(driveLetter))
            {
                logger.LogError(logType, "Cannot start server for drive: <{0}>", driveLetter);

                return false;
            }
            logger.LogDebug(logType, "StartServerIfRequired called for: <{0}>", driveLetter);
            
            // No drive is active yet, so there is nothing to stop before starting.
            if (!currentDriveLetter.HasValue)
            {
                if (RcloneSettings.IsSkippedListProcessingEnabled)
                {
                    // When the status check holds, a migration planner for this drive and source
                    // path is added to driveServers before the server starts.
                    driveServers.TryAdd(driveLetter, new FileMigrationPlanner(driveLetter, sourcePath[0])); 
                }
                return StartServer(driveLetter, serverArguments);
            }

            if (currentDriveLetter != driveLetter)
            {
                // The previous drive's server is stopped first, so two drive servers are never
                // started from here at once.
                StopServer(currentDriveLetter);
                
                if (RcloneSettings.IsSkippedListProcessingEnabled)
                {
                    driveServers.TryAdd(driveLetter, new FileMigrationPlanner(driveLetter, sourcePath[0])); 
                }
                return StartServer(driveLetter, serverArguments);
            }

            // The requested drive is already current, so the running server is reused and reported
            // as success.
            logger.LogDebug(logType, "StartServerIfRequired skipping StartServer for: <{0}>", driveLetter);

            return true;
        }
    }
}
