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
        /// Resets this client to its pre-session state so the next migration session starts with
        /// fresh queues, rules, locks and cancellation. Any failure is logged and rethrown as a
        /// CdmException with code 2969, so a partial reset is never silently ignored.
        /// </summary>
        public void CleanUpFileChannelResource()
        {
            logger.Info(logType, "Start Implementation : CleanUpFileChannelResource");
            try
            {
                // The old source is disposed before a new one is made; tokens handed out earlier
                // stay tied to the old source and are not renewed by this reset.
                if (cancellationSource != null)
                {
                    cancellationSource.Dispose();
                }
  
                // The token is taken from the new source, so it must be read after the source is
                // replaced, or it would still point at the disposed one.
                cancellationSource = new CancellationTokenSource();
                cancellationToken = cancellationSource.Token;
 
                ipAddress = "";
                hostName = "";
                addressType = "";
                rcloneHttpUrl = "";
                // Each collection below is cleared only when it is non-null and holds at least one
                // item; a null or empty collection is left as it is.
                List<string> bg = migratedPaths;
                bool bi;
                if (bg == null)
                {
                    bi = false;
                }
                else
                {
                    bi = bg.Count > 0;
                }   
                if (bi)
                    migratedPaths.Clear();
                List<string> bj = copiedPaths;
                bool bl;
                if (bj == null)
                {
                    bl = false;
                }
                else
                {
                    bl = bj.Count > 0;
                }   
                if (bl)
                    copiedPaths.Clear();
                ConcurrentDictionary<string, int> bm = filesCreated;
                bool bo;
                if (bm == null)
                {
                    bo = false;
                }
                else
                {
                    bo = bm.Count > 0;
                }   
                if (bo)
                    filesCreated.Clear();
                ConcurrentDictionary<string, int> bq = unProcessedFiles;
                bool bs;
                if (bq == null)
                {
                    bs = false;
                }
                else
                {
                    bs = bq.Count > 0;
                }   
                if (bs)
                    unProcessedFiles.Clear();
                List<string> bu = exclusionPaths;
                bool bw;
                if (bu == null)
                {
                    bw = false;
                }
                else
                {
                    bw = bu.Count > 0;
                }   
                if (bw)
                    exclusionPaths.Clear();
                // Marks the client as not yet cleaned up and able to accept work again for the
                // next session.
                isCleanedUp = false;
                isAccepting = true;
                BackupDirectory = "Migration_Backup";
                // The drive letter returns to its empty default, so the next StartServerIfRequired
                // call takes the first-start path instead of comparing against the previous
                // session's drive.
                currentDriveLetter = null;
                backupToken = new object();
                fileLock = new object();
                // The old semaphore is disposed before it is replaced with a fresh one allowing a
                // single holder (initial 1, max 1), so copies stay serialized in the new session.
                SemaphoreSlim cb = copySemaphore;
                
                if (cb != null)
                {
                    cb.Dispose();
                }
                
                copySemaphore = new SemaphoreSlim(1, 1);
                
                // The old shutdown event is disposed and replaced with an unsignaled one, so
                // waiters in the new session block until shutdown is signaled again.
                ManualResetEvent ce = shutdownEvent;
                
                if (ce != null)
                {
                    ce.Dispose();
                }
  
                shutdownEvent = new ManualResetEvent(false);
                Dictionary<char, List<string>> ch = allowRules;
                bool cj;
                if (ch == null)
                {
                    cj = false;
                }
                else
                {
                    cj = ch.Count > 0;
                }   
                if (cj)
                    allowRules.Clear();
                Dictionary<char, List<string>> ck = denyRules;
                bool cm;
                if (ck == null)
                {
                    cm = false;
                }
                else
                {
                    cm = ck.Count > 0;
                }   
                if (cm)
                    denyRules.Clear();
                // Task lists, folder and file queues and the host, database-update and cleanup
                // processes are reset only when this status check holds; otherwise they carry
                // over.
                if (RcloneSettings.IsSkippedListProcessingEnabled)
                {
                    List<Task> co = FileTransferListCommandTask;
                    bool cq;
                    if (co == null)
                    {
                        cq = false;
                    }
                    else
                    {
                        cq = co.Count > 0;
                    }   
                    if (cq)
                        FileTransferListCommandTask.Clear();
                    
                    // Each queue is passed to Holder023 and then replaced with a new instance, so
                    // the field never refers to the handled queue afterward.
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
                    
                    Process cy = hostProcess;
                    
                    if (cy != null)
                    {
                        KillProcess(cy);
                    }
                    
                    Process cz = dbUpdateProcess;
                    
                    if (cz != null)
                    {
                        KillProcess(cz);
                    }
                    
                    Process da = cleanupProcess;
                    
                    if (da != null)
                    {
                        KillProcess(da);
                    } 
   
                }
                // These copy, restore and backup helper processes are stopped whatever the status
                // check returned.
                Process db = copyProcess;
                
                if (db != null)
                {
                    KillProcess(db);
                }
                
                Process dc = fileCopyProcess;
                
                if (dc != null)
                {
                    KillProcess(dc);
                }
                
                Process dd = restoreProcess;
                
                if (dd != null)
                {
                    KillProcess(dd);
                }
                
                Process de = backupProcess;
                
                if (de != null)
                {
                    KillProcess(de);
                }
                
                ManualResetEvent df = FileMigrationController.FileChannelReadyOnNewPCEvent;
                
                if (df != null)
                {
                    bool dg = df.Reset();
                }
                
                // Clears the old PC's drive root so no path from the previous session is reused.
                MigrationSettings.OldPCDriveRoot = "";
                
                MigrationSettings.OldPCOSDriveLetter = "";
                
                reportQueue.ResetQueue();
                
                // The dispose lock is replaced rather than reused, together with the backup token
                // and file lock above.
                disposeLock = new object();
                
                isInitialized = false;
                
                ManualResetEvent dl = IsSettingsZipTransferCompleted;
                
                if (dl != null)
                {
                    dl.Dispose();
                }
                
                // Installs a new unsignaled event in place of the one disposed just before.
                IsSettingsZipTransferCompleted = new ManualResetEvent(false);
                
                ManualResetEvent @do = IsDbUpdateCompleted;
                
                if (@do != null)
                {
                    bool dp = @do.Reset();
                }
                
                copyProgress = 0;
                
                disposed2 = false;
                
                if (activeDrives2.Count > 0)
                {
                    activeDrives2.Clear();
                }
                
                HashSet<string> dr = MigrationSettings.OldPCAntivirusQuarantineLocation;
                bool dt;
                if (dr == null)
                {
                    dt = false;
                }
                else
                {
                    dt = dr.Count > 0;
                }   
                if (dt)
                    MigrationSettings.OldPCAntivirusQuarantineLocation.Clear();
                if (processedFilePaths.Count > 0)
                    processedFilePaths.Clear();
                
                if (activeDrives.Count > 0)
                {
                    activeDrives.Clear();
                }
                
                StringBuilder dz = logBuilder.Clear();
                
                // Connection state is set back to Connecting for the next session.
                SetFileMigrationState(ConnectionState.Connecting);
                
                SetPaused(false);
                
                folderCount = 0;
                
                errorCount = 0; 
            }
            catch (Exception x)
            {
                logger.Info(logType, $"Error caught in CleanUpFileChannelResource. Error Message: {x.Message} Exception: {x.ToString()}");
                throw new CdmException(2969, $"Error Details: {x.Message}", false, new string[0]);
            }
            finally
            {
                logger.Info(logType, "End Implementation : CleanUpFileChannelResource");
            }

        }

        private static void KillProcess(Process process)
        {
            try
            {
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
        /// Static, so it acts on the shared cancellation source; when that source is null, only the
        /// request is logged and nothing is cancelled.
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
        /// Returns false only when the drive is rejected up front; returns true without restarting
        /// when the server already serves this drive, otherwise returns StartServer's result.
        /// </summary>
        public bool StartServerIfRequired(char driveLetter, string sourcePath, string serverArguments = null)
        {
            if (!char.IsLetter(driveLetter))
            {
                logger.LogError(logType, "Cannot start server for drive: <{0}>", driveLetter);

                return false;
            }
            logger.LogDebug(logType, "StartServerIfRequired called for: <{0}>", driveLetter);
            
            // When no current drive is set, the server is started straight away without stopping
            // anything.
            if (!currentDriveLetter.HasValue)
            {
                if (RcloneSettings.IsSkippedListProcessingEnabled)
                {
                    // When the status check holds, a migration planner for this drive and source
                    // path is handed to InstanceHolder022 along with driveServers before the
                    // server starts.
                    bool bn = driveServers.TryAdd(driveLetter, new FileMigrationPlanner(driveLetter, sourcePath[0])); 
                }
                return StartServer(driveLetter, serverArguments);
            }

            // A different drive needs its own server, so the one for the current drive is stopped
            // first; the result of StopServer is not checked before the new start.
            if (currentDriveLetter != driveLetter)
            {
                bool bv = StopServer(currentDriveLetter);
                
                if (RcloneSettings.IsSkippedListProcessingEnabled)
                {
                    bool cb = driveServers.TryAdd(driveLetter, new FileMigrationPlanner(driveLetter, sourcePath[0])); 
                }
                return StartServer(driveLetter, serverArguments);
            }

            // Same drive as before: the running server is kept, which avoids a needless restart.
            logger.LogDebug(logType, "StartServerIfRequired skipping StartServer for: <{0}>", driveLetter);

            return true;
        }
    }
}
