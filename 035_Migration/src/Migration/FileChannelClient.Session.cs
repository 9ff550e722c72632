/*
 * Sets up and tears down the file channel that copies data from the other PC. Initialize writes a
 * fresh config folder and reads the peer's address, hostname and connection method from
 * RoutePolicy. CreateConfiguration then runs a launched process that creates an http remote named
 * after the drive letter, and throws CdmException when the process's error text matches known
 * failure words. TerminateFileChannel does its teardown once under disposeLock: it cancels the
 * transfer, wakes the waiters, signals shutdownEvent, deregisters, kills the transfer processes,
 * waits until none remain and deletes the client folder. The static Send methods each look up the
 * current connection and hand it one packet, doing nothing when there is no connection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalvaDex.Packets.FileMigration;
using CalvaDex.Packets.Terminate;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
        /// <summary>Terminate the Rclone Filechannel cleanly</summary>
        public void TerminateFileChannel()
        {
            // Every failure in the body is logged here and rethrown, and the finally block writes
            // the end log line whether or not cleanup succeeded.
            logger.Info(logType, "Start Implementation : TerminateFileChannel");
            try
            {
                // disposeLock serializes concurrent callers. Here isInitialized works as a
                // "cleanup already ran" flag and is set before any work, so a second call takes
                // the else branch even if the first call threw partway through.
                lock (disposeLock)
                {
                    if (!isInitialized)
                    {
                        isInitialized = true;

                        // The steps run in this order: cancel, then pulse, then set the event. A
                        // pulse is not remembered, so PulseAll releases only threads that are
                        // already in Monitor.Wait on fileLock or backupToken at that moment.
                        CancelFileTransfer();

                        lock (fileLock)
                        {
                            // PulseAll must be called while holding the monitor, which is why each
                            // pulse sits inside a lock on the same object; without it the call
                            // throws SynchronizationLockException.
                            Monitor.PulseAll(fileLock);
                        }
                        lock (backupToken)
                        {
                            Monitor.PulseAll(backupToken);
                        }

                        // This is the same event that Initialize sets after a successful setup, so
                        // anything waiting on it is released here as well.
                        bool isSet = shutdownEvent.Set();

                        FileMigrationController.DeregisterControlChannel();

                        // KILL UNWANTED PROCESS
                        logger.Info(logType, "Trying to kill all the <#FileTransferUtil#> processes if it has not exited already.");
                        // Process.Kill returns without waiting for the process to end, so the
                        // following check blocks until no process with the configured name is
                        // left.
                        KillRcloneProcess();
                        //Check if the process is running even after the KILL command
                        logger.Info(logType, "Trying to check if the <#FileTransferUtil#> process is still running");
                        CheckRunningRcloneProcess();
                        // Delete the config directory.
                        if (Directory.Exists(RcloneSettings.ClientFolder))
                        {
                            try
                            {
                                logger.Info(logType, "Deleting the configuration folder as a part of filechannel cleanup");
                                // The delete is recursive. A failure is logged, rethrown and
                                // logged again by the outer catch. Because the flag is already
                                // set, calling again will not retry this deletion.
                                Directory.Delete(RcloneSettings.ClientFolder, true);
                            }
                            catch (Exception e)
                            {
                                logger.Error(logType, "Exception while deleting the FileTransferUtil config dir: " + e.Message);
                                throw;
                            }
                        }
                    }
                    else
                    {
                        logger.Info(logType, "CleanUp logic for FileMigration already called");
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(logType, "Exception while killing the rclone process: " + e.Message);
                throw;
            }
            finally
            {
                logger.Info(logType, "End Implementation : TerminateFileChannel");
            }
        }

        /// <summary>Sends an empty packet over the control connection.</summary>
        public static void SendEmptyPacket()
        {
            // With no connection the method returns silently, without logging.
            IPeerConnection connection = RoutePolicy.GetConnection();

            if (connection == null)
            {
                return;
            }

            connection.ShutDown(new CalvaDex.Packets.Transport.AckPacket(), false);
        }

        /// <summary>Waits until no transfer process is running any more.</summary>
        private static void CheckRunningRcloneProcess()
        {
            logger.Debug(logType, "Start Implementation: CheckRunningRcloneProcess");
            // The list is re-read once a second by recursion, with one stack frame per second
            // waited. The method returns only when no process with this name exists at all,
            // including processes this client did not start.
            var processes = Process.GetProcessesByName(RcloneSettings.ProcessName);
            if (processes != null && processes.Length > 0)
            {
                // Wait for some time and check Rclone process status
                logger.Info(logType, "Rclone process still hasn't exited. Waiting for 1 second!");
                // This blocks the calling thread. When called from TerminateFileChannel, that
                // thread still holds disposeLock for the whole wait.
                Task.Delay(1000).Wait();
                CheckRunningRcloneProcess();
            }
            else
            {
                logger.Info(logType, "No Rclone process running.");
            }
            logger.Debug(logType, "End Implementation: CheckRunningRcloneProcess");
        }

        /// <summary>Kills all transfer processes that are still running.</summary>
        private void KillRcloneProcess()
        {
            try
            {
                logger.Info(logType, "Start Implementation: KillRcloneProcess");
                // Each process is handled on its own: an error on one is logged and the loop moves
                // on to the next.
                var processes = Process.GetProcessesByName(RcloneSettings.ProcessName);
                if (processes != null)
                {
                    if (processes.Length != 0)
                    {
                        foreach (var process in processes)
                        {
                            // Kill the process if it is still running.
                            try
                            {
                                // A process can exit between the HasExited check and Kill; the
                                // exception that Kill then raises is caught by the inner catch.
                                if (!process.HasExited)
                                    process.Kill();
                            }
                            catch (Exception e)
                            {
                                logger.Error(logType, "Error while killing the rclone process: " + e.Message);
                            }
                        }
                    }
                }
                logger.Info(logType, "End Implementation: KillRcloneProcess");
            }
            catch (Exception e)
            {
                // This catch swallows the exception, so TerminateFileChannel continues with the
                // running-process check even if enumeration failed.
                logger.Error(logType, "Error while killing the rclone process: " + e.Message);
            }
        }

        /// <summary>Migrationstatus message function.</summary>
        /// <param name="status">The status to send.</param>
        /// <param name="details">The details to send.</param>
        public static void SendMigrationStatus(string status, string details)
        {
            logger.Info(logType, "Sending Migration Status Message to the oldPC");
            IPeerConnection connection = RoutePolicy.GetConnection();

            if (connection == null)
            {
                return;
            }

            // The status text goes to MigrationStatus and the details text goes to
            // MigrationProgress.
            MigrationStatusPacket packet = new MigrationStatusPacket();
            packet.MigrationStatus = status;
            packet.MigrationProgress = details;
            connection.ShutDown(packet, false);
        }

        /// <summary>Send the migration completed message to the oldpc.</summary>
        /// <param name="isSuccessful">true if the migration succeeded.</param>
        /// <param name="isCancelled">true if the migration was cancelled.</param>
        public static void SendMigrationCompleted(bool isSuccessful, bool isCancelled)
        {
            logger.Info(logType, "Start Implementation : Sending Migration Completed Message to the oldPC");

            // The send runs on the thread pool and the task is never awaited. The method returns,
            // and may log its end line, before the packet is sent, and exceptions inside the task
            // do not reach the caller. The connection is looked up when the task runs, not when
            // the method is called.
            Task task = Task.Run(() =>
            {
                logger.Info(logType, "Sending Migration Completed Message");
                IPeerConnection connection = RoutePolicy.GetConnection();
                if (connection == null)
                {
                    return;
                }
                MigrationCompletedPacket packet = new MigrationCompletedPacket();
                packet.MigrationCompleted = isSuccessful;
                // The cancellation flag travels in the packet's StopSent field.
                packet.StopSent = isCancelled;
                connection.ShutDown(packet, false);
            });
            logger.Info(logType, "End Implementation : Sending Migration Completed Message to the oldPC");
        }

        /// <summary>Clean up completed on old pc.</summary>
        /// <param name="isCleanUpSuccessful">true if the clean up succeeded.</param>
        public static void SendCleanUpCompleted(bool isCleanUpSuccessful)
        {
            logger.Info(logType, "Sending Clean up Completed Message to the NewPC");
            IPeerConnection connection = RoutePolicy.GetConnection();

            if (connection == null)
            {
                return;
            }

            CleanUpCompletedOnOldPCPacket packet = new CleanUpCompletedOnOldPCPacket();
            // The success flag is carried in StopSent; this packet type has no separate field set
            // for it here.
            packet.StopSent = isCleanUpSuccessful;
            connection.ShutDown(packet, false);
        }

        /// <summary>Send the termination message to the new pc.</summary>
        public static void SendTerminatedOnOldPc()
        {
            logger.Info(logType, "Sending TerminatedOnOldPc Message to the NewPC");
            IPeerConnection connection = RoutePolicy.GetConnection();

            if (connection == null)
            {
                return;
            }

            // Unlike the other senders this passes a fresh packet with no fields set, so only the
            // packet type carries meaning.
            connection.ShutDown(new TerminatedOnOldPCPacket(), false);
        }

        /// <summary>Send ack for termination message.</summary>
        public static void SendAckForTerminatedOnOldPc()
        {
            logger.Info(logType, "Sending Ack to Old PC for the packet TerminatedOnOldPc");
            IPeerConnection connection = RoutePolicy.GetConnection();

            if (connection == null)
            {
                return;
            }

            connection.ShutDown(new AckTerminatedOnOldPCPacket(), false);
        }

        /// <summary>Initializes the file channel client.</summary>
        /// <param name="driveLetter">The drive letter to configure.</param>
        /// <param name="password">The password of the remote endpoint.</param>
        /// <param name="port">The port of the remote endpoint.</param>
        public void Initialize(char driveLetter, string password, int port)
        {
            // When cancellation was requested, nothing is created and shutdownEvent is not set by
            // this method.
            if (!cancellationToken.IsCancellationRequested)
            {
                logger.Info(logType, "Start implementation : FileChannelClient Init");
                try
                {
                    // The old config file is removed so the create command writes a new one.
                    // Creating the parent directory does nothing if it already exists.
                    if (File.Exists(RcloneSettings.ConfigPath))
                    {
                        File.Delete(RcloneSettings.ConfigPath);
                    }
                    Directory.GetParent(RcloneSettings.ConfigPath).Create();
                    // Each value is read from a separate GetConnection call and falls back to an
                    // empty string when there is none. With no connection, addressType is empty,
                    // so CreateConfiguration takes the IP branch with an empty address.
                    IPeerConnection connection = RoutePolicy.GetConnection();
                    ipAddress = connection == null ? string.Empty : connection.AddressOfOtherPc;
                    connection = RoutePolicy.GetConnection();
                    hostName = connection == null ? string.Empty : connection.HostnameOfOtherPc;
                    connection = RoutePolicy.GetConnection();
                    addressType = connection == null ? string.Empty : connection.ConnectionMethod.ToString();
                    CreateConfiguration(driveLetter, password, port);
                }
                catch (ArgumentException ex)
                {
                    // All three catches log by exception type and rethrow, so shutdownEvent is set
                    // only when configuration finished without throwing.
                    logger.Error(logType, "Incorrect Arguments: ", ex);
                    throw;
                }
                catch (CdmException cdmEx)
                {
                    logger.Error(logType, "CDM Exception: ", cdmEx);
                    throw;
                }
                catch (Exception ex)
                {
                    logger.Error(logType, "Unknown Exception: ", ex);
                    throw;
                }
                bool isSet = shutdownEvent.Set();

                logger.Info(logType, "End implementation : FileChannelClient Init");
            }
            else
            {
                logger.Info(logType, "Cancellation requested. Skipping Init!");
            }
        }


        /// <summary>
        /// Creates the configuration.
        /// </summary>
        /// <param name="driveLetter">The drive letter to configure.</param>
        /// <param name="password">The password of the remote endpoint.</param>
        /// <param name="port">The port of the remote endpoint.</param>
        private void CreateConfiguration(char driveLetter, string password, int port)
        {
            // Cancellation is checked again here because this method also skips all work once the
            // token is cancelled.
            if (!cancellationToken.IsCancellationRequested)
            {
                string output = "";
                //Creating the Config File

                if (addressType.Equals("Hostname", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    logger.Info(logType, "Constructing configuration file using hostname");
                    rcloneHttpUrl = string.Format("https://{0}:{1}@{2}.LOCAL:{3}",
                                                                                userName,
                                                                                password,
                                                                                hostName,
                                                                                port);

                    // Both branches build the same argument string. The remote is named
                    // OldPCHttps_ followed by the drive letter, so drive D gives OldPCHttps_D. The
                    // config path is quoted so that paths with spaces stay one argument.
                    output = string.Format(
                                                      " config create OldPCHttps_{0} http --config \"{1}\"",
                                                      driveLetter,
                                                      RcloneSettings.ConfigPath);

                }
                else
                {
                    logger.Info(logType, "Constructing configuration file using ipaddress");
                    rcloneHttpUrl = string.Format("https://{0}:{1}@{2}:{3}",
                                                                               userName,
                                                                               password,
                                                                               ipAddress,
                                                                               port);
                    output = string.Format(
                                                      " config create OldPCHttps_{0} http --config \"{1}\"",
                                                      driveLetter,
                                                      RcloneSettings.ConfigPath);
                }
                // The same process object is stored in copyProcess and in the local variable, and
                // the finally block below disposes it.
                System.Diagnostics.Process process = copyProcess = RcloneLauncher.Create(output, rcloneHttpUrl);

                try
                {
                    // The URL goes to the child only through the RCLONE_HTTP_URL environment
                    // variable and not on the command line.
                    RcloneLauncher.Start(process);

                    // The error stream is read to the end before WaitForExit, so the child cannot
                    // block on a full stderr pipe while this thread waits for it to exit. Standard
                    // output is not read here.
                    var reason = process.StandardError.ReadToEnd().Trim();
                    process.WaitForExit();
                    int exitCode = process.ExitCode;
                    // Only exit code 0 counts as success.
                    if (exitCode.Equals(0))
                    {
                        logger.Info(logType, string.Format(
                                                                      "Configuration created successfully for drive :<{0}>",
                                                                      driveLetter));
                    }
                    else
                    {
                        logger.Error(logType, string.Format(
                                                                      "Failed to create configuration for drive :<{0}>. Reason:{1}",
                                                                      driveLetter,
                                                                      reason));
                        // The checks are case-sensitive substring matches. A non-zero exit whose
                        // trimmed error text contains none of the three words is only logged, and
                        // the method returns normally.
                        if (reason.Contains("Failed") ||
                            reason.Contains("Error") ||
                            reason.Contains("Usage"))
                        {
                            // Throw an end-user facing error when "USAGE" "Error" or "Failed" occurs while creating the configuration file.
                            throw new CdmException(
                                        (int)ErrorTypes.FileTransferRunFileTransferRemoteConfigurationFailed,
                                        string.Format(
                                            "Failed to create configuration for the drive :{0}. Reason:{1}",
                                            driveLetter,
                                            reason),
                                        false,
                                        new string[0]);
                        }
                    }
                }
                finally
                {
                    // The process is disposed in the finally block, so it is released even when
                    // the CdmException above is thrown.
                    if (process != null)
                        process.Dispose();
                }
            }
            else
            {
                // When cancellation is requested, no launcher process is created and copyProcess
                // keeps whatever value it had before.
                logger.Info(logType, "Cancellation requested. Skipping config creation!");
            }
        }

    }
}
