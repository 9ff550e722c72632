using Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.DataTransfer;
using System.Data;
using Newtonsoft.Json;
using System.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management;
using CdmMessaging;
using MimeLio;
using System.Management.Automation;
using System.Data.SQLite;
using System.Diagnostics.Eventing.Reader;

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
            logger.Log(logType, "Start Implementation : CleanUpFileChannelResource");
            try
            {
                // The old source is disposed before a new one is made; tokens handed out earlier
                // stay tied to the old source and are not renewed by this reset.
                if (cancellationSource != null)
                {
                    ResourceDisposer.Invoke(cancellationSource);
                }
  
                // The token is taken from the new source, so it must be read after the source is
                // replaced, or it would still point at the disposed one.
                cancellationSource = InstanceHolder132.Invoke();
                cancellationToken = StreamBuffer.Execute(cancellationSource);
 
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
                    bi = SharedHolder22.Invoke(bg) > 0;
                }   
                if (bi)
                    TelemetryBuffer.Execute(migratedPaths);
                List<string> bj = copiedPaths;
                bool bl;
                if (bj == null)
                {
                    bl = false;
                }
                else
                {
                    bl = SharedHolder22.Invoke(bj) > 0;
                }   
                if (bl)
                    TelemetryBuffer.Execute(copiedPaths);
                ConcurrentDictionary<string, int> bm = ConnectionMapProvider.Invoke(this);
                bool bo;
                if (bm == null)
                {
                    bo = false;
                }
                else
                {
                    bo = DeviceQueue.Invoke(bm) > 0;
                }   
                if (bo)
                    DictionaryClearer.Execute(ConnectionMapProvider.Invoke(this));
                ConcurrentDictionary<string, int> bq = SharedHolder96.Invoke(this);
                bool bs;
                if (bq == null)
                {
                    bs = false;
                }
                else
                {
                    bs = DeviceQueue.Invoke(bq) > 0;
                }   
                if (bs)
                    DictionaryClearer.Execute(SharedHolder96.Invoke(this));
                List<string> bu = exclusionPaths;
                bool bw;
                if (bu == null)
                {
                    bw = false;
                }
                else
                {
                    bw = SharedHolder22.Invoke(bu) > 0;
                }   
                if (bw)
                    TelemetryBuffer.Execute(exclusionPaths);
                // Marks the client as not yet cleaned up and able to accept work again for the
                // next session.
                isCleanedUp = false;
                isAccepting = true;
                ServiceHolder129.Invoke(this, "Migration_Backup");
                // The drive letter returns to its empty default, so the next StartServerIfRequired
                // call takes the first-start path instead of comparing against the previous
                // session's drive.
                NullableCharResetHelper.ResetToDefault(ref currentDriveLetter);
                backupToken = Holder041.Invoke();
                fileLock = Holder041.Invoke();
                // The old semaphore is disposed before it is replaced with a fresh one allowing a
                // single holder (initial 1, max 1), so copies stay serialized in the new session.
                SemaphoreSlim cb = copySemaphore;
                
                if (cb != null)
                {
                    GateDisposer.Invoke(cb);
                }
                
                copySemaphore = SemaphoreFactory.Invoke(1, 1);
                
                // The old shutdown event is disposed and replaced with an unsignaled one, so
                // waiters in the new session block until shutdown is signaled again.
                ManualResetEvent ce = shutdownEvent;
                
                if (ce != null)
                {
                    ServiceHolder125.Invoke(ce);
                }
  
                shutdownEvent = WorkerFactory.Invoke(false);
                Dictionary<char, List<string>> ch = allowRules;
                bool cj;
                if (ch == null)
                {
                    cj = false;
                }
                else
                {
                    cj = SentinelHolder067.Invoke(ch) > 0;
                }   
                if (cj)
                    InstanceHolder071.Execute(allowRules);
                Dictionary<char, List<string>> ck = denyRules;
                bool cm;
                if (ck == null)
                {
                    cm = false;
                }
                else
                {
                    cm = SentinelHolder067.Invoke(ck) > 0;
                }   
                if (cm)
                    InstanceHolder071.Execute(denyRules);
                // Task lists, folder and file queues and the host, database-update and cleanup
                // processes are reset only when this status check holds; otherwise they carry
                // over.
                if (ServiceStatus.Invoke())
                {
                    List<Task> co = TaskListProvider.Invoke(this);
                    bool cq;
                    if (co == null)
                    {
                        cq = false;
                    }
                    else
                    {
                        cq = SentinelHolder031.Invoke(co) > 0;
                    }   
                    if (cq)
                        TaskListClearer.Execute(TaskListProvider.Invoke(this));
                    
                    // Each queue is passed to Holder023 and then replaced with a new instance, so
                    // the field never refers to the handled queue afterward.
                    Holder023.Execute(folderQueue);
                    folderQueue = QueueFactory.Invoke();
                    
                    Holder023.Execute(fileQueue);
                    fileQueue = QueueFactory.Invoke();
                    
                    if (BothHolder03.Execute(runningTasks) > 0)
                    {
                        SentinelHolder108.Execute(runningTasks);
                    }
                    
                    if (BothHolder03.Execute(completedTasks) > 0)
                    {
                        SentinelHolder108.Execute(completedTasks);
                    }
                    
                    Process cy = hostProcess;
                    
                    if (cy != null)
                    {
                        ProcessKiller.Invoke(cy);
                    }
                    
                    Process cz = dbUpdateProcess;
                    
                    if (cz != null)
                    {
                        ProcessKiller.Invoke(cz);
                    }
                    
                    Process da = cleanupProcess;
                    
                    if (da != null)
                    {
                        ProcessKiller.Invoke(da);
                    } 
   
                }
                // These copy, restore and backup helper processes are stopped whatever the status
                // check returned.
                Process db = copyProcess;
                
                if (db != null)
                {
                    ProcessKiller.Invoke(db);
                }
                
                Process dc = fileCopyProcess;
                
                if (dc != null)
                {
                    ProcessKiller.Invoke(dc);
                }
                
                Process dd = restoreProcess;
                
                if (dd != null)
                {
                    ProcessKiller.Invoke(dd);
                }
                
                Process de = backupProcess;
                
                if (de != null)
                {
                    ProcessKiller.Invoke(de);
                }
                
                ManualResetEvent df = ManualEventFactory.Invoke();
                
                if (df != null)
                {
                    bool dg = Holder028.Invoke(df);
                }
                
                // Clears the old PC's drive root so no path from the previous session is reused.
                MigrationSettings.OldPCDriveRoot = "";
                
                SharedInstanceHolder118.Invoke("");
                
                TokenRegistry.Invoke(WorkerPool.Invoke());
                
                InstanceHolder202.Invoke(WorkerPool.Invoke());
                
                // The dispose lock is replaced rather than reused, together with the backup token
                // and file lock above.
                disposeLock = Holder041.Invoke();
                
                isInitialized = false;
                
                ManualResetEvent dl = SentinelHolder044.Invoke(this);
                
                if (dl != null)
                {
                    ServiceHolder125.Invoke(dl);
                }
                
                // Installs a new unsignaled event in place of the one disposed just before.
                SentinelHolder119.Invoke(this, WorkerFactory.Invoke(false));
                
                ManualResetEvent @do = HandleLookup.Invoke(this);
                
                if (@do != null)
                {
                    bool dp = Holder028.Invoke(@do);
                }
                
                copyProgress = 0;
                
                disposed2 = false;
                
                if (SentinelHolder121.Execute(activeDrives2) > 0)
                {
                    ChecksumVerifier.Execute(activeDrives2);
                }
                
                HashSet<string> dr = ProxyForwarder.Invoke();
                bool dt;
                if (dr == null)
                {
                    dt = false;
                }
                else
                {
                    dt = SentinelHolder121.Invoke(dr) > 0;
                }   
                if (dt)
                    ChecksumVerifier.Execute(ProxyForwarder.Invoke());
                if (DeviceQueue.Execute(XmlConfigLoader.Invoke(this)) > 0)
                    DictionaryClearer.Execute(XmlConfigLoader.Invoke(this));
                
                if (ProtectedInstanceHolder103.Execute(activeDrives) > 0)
                {
                    InstanceHolder005.Execute(activeDrives);
                }
                
                StringBuilder dz = LicenseChecker.Execute(logBuilder);
                
                // Connection state is set back to Connecting for the next session.
                InstanceHolder273.Invoke(ConnectionState.Connecting);
                
                SubnetMap.Invoke(this, false);
                
                folderCount = 0;
                
                errorCount = 0; 
            }
            catch (Exception x)
            {
                logger.Log(logType, $"Error caught in CleanUpFileChannelResource. Error Message: {Holder017.Execute(x)} Exception: {ProxyRoute.Execute(x)}");
                throw new CdmException(2969, $"Error Details: {Holder017.Execute(x)}", false, StringArrayFactory.CreateArray(0));
            }
            finally
            {
                logger.Log(logType, "End Implementation : CleanUpFileChannelResource");
            }

        }

        /// <summary>
        /// Static, so it acts on the shared cancellation source; when that source is null, only the
        /// request is logged and nothing is cancelled.
        /// </summary>
        public static void CancelFileTransfer()
        {
            logger.Log(logType, "Cancelling File Transfer");
            if (cancellationSource != null)
            {
                logger.Log(logType, "File Transfer cancelled");
                FrameBuffer.Execute(cancellationSource);
            }
        }

        /// <summary>
        /// Returns false only when the drive is rejected up front; returns true without restarting
        /// when the server already serves this drive, otherwise returns StartServer's result.
        /// </summary>
        public bool StartServerIfRequired(char driveLetter, string sourcePath, string serverArguments = null)
        {
            if (SharedInstanceHolder70.Invoke(driveLetter))
            {
                logger.LogError(logType, "Cannot start server for drive: <{0}>", driveLetter);

                return false;
            }
            logger.LogDebug(logType, "StartServerIfRequired called for: <{0}>", driveLetter);
            
            // When no current drive is set, the server is started straight away without stopping
            // anything.
            if (!IpRangeFilter.Invoke(ref currentDriveLetter))
            {
                if (ServiceStatus.Invoke())
                {
                    // When the status check holds, a migration planner for this drive and source
                    // path is handed to InstanceHolder022 along with driveServers before the
                    // server starts.
                    bool bn = InstanceHolder022.Execute(driveServers, StreamWriterPool.Invoke(driveLetter), new FileMigrationPlanner(driveLetter, Holder1052.Execute(sourcePath, 0))); 
                }
                return StartServer(driveLetter, serverArguments);
            }

            // A different drive needs its own server, so the one for the current drive is stopped
            // first; the result of StopServer is not checked before the new start.
            if (currentDriveLetter != driveLetter)
            {
                bool bv = StopServer(currentDriveLetter);
                
                if (ServiceStatus.Invoke())
                {
                    bool cb = InstanceHolder022.Execute(driveServers, StreamWriterPool.Invoke(driveLetter), new FileMigrationPlanner(driveLetter, Holder1052.Execute(sourcePath, 0))); 
                }
                return StartServer(driveLetter, serverArguments);
            }

            // Same drive as before: the running server is kept, which avoids a needless restart.
            logger.LogDebug(logType, "StartServerIfRequired skipping StartServer for: <{0}>", driveLetter);

            return true;
        }
    }
}
