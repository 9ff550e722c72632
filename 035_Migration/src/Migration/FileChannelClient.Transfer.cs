using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace Migration
{
    /// <summary>
    /// Drives the transfer of the user's files during the migration
    /// </summary>
    public sealed partial class FileChannelClient : IDisposable
    {
        /// <summary>
        /// Function to initiate the file transfer process
        /// </summary>
        /// <param name="selectedPaths">Selected paths for migration</param>
        /// <param name="unselectedPath">Paths that has been unselected for migration</param>
        /// <param name="fileMigrationStart">FileMigrationStart Messages from Event Distributor</param>
        public void InitiateFileTransfer(List<string> selectedPaths, List<string> unselectedPath, List<App.DataTransfer.DriveMapping> fileMigrationStart)
        {
            Nullable<char> driveLetter = null;
            try
            {
                // Check if cancellation is requested
                if (cancellationToken.IsCancellationRequested)
                {
                    // Log this event
                    logger.Info(logType, "Cancellation requested. Skipping InitiateFileTransfer");

                    // Get out of here
                    return;
                }


                // 0th step : Validation
                // Check if the mandatory parameters are supplied
                if (selectedPaths == null)
                {
                    throw new ArgumentNullException("selectedPaths");
                }

                // Check if the mandatory parameters are supplied
                if (unselectedPath == null)
                {
                    throw new ArgumentNullException("unselectedPath");
                }

                // Check if the mandatory parameters are supplied
                if (fileMigrationStart == null)
                {
                    throw new ArgumentNullException("fileMigrationStart");
                }

                // The transfer runs only when there is at least one drive mapping and at least one
                // selected path. An empty exclusion list is allowed. Otherwise the state goes to
                // Idle and FileMigrationNotSelected is reported instead.
                if (fileMigrationStart.Count > 0 && selectedPaths.Count > 0)
                {
                    // Set all file migration commands in the local variable
                    activeDrives = fileMigrationStart;

                    // Add timestamp to the log name
                    LogFileName = LogFileName + "_" + DateTime.Now.ToString("MM_dd_yyyy_HH_mm_ss", CultureInfo.InvariantCulture);
                    // Local time, taken after the log name is stamped, so both values come from
                    // nearly the same moment.
                    FileMigrationStartTime = DateTime.Now;

                    // Get all the allowed folder paths that are not empty
                    allowRules = GroupFilesByDrive(selectedPaths);

                    // Get all the exclusion folder paths that are not empty
                    denyRules = GroupFilesByDrive(unselectedPath);

                    // Add the antivirus quarantine directory to the exclusion list
                    logger.Info(logType, "Adding exclusion for antivirus quarantine folder");
                    // Passed by ref, so denyRules may point to a different object after this call.
                    AddQuarantineExclusions(ref denyRules);
                    logger.Info(logType, "Adding exclusion for antivirus quarantine folder complete");

                    // Pre-processed exclusion list
                    var subPaths = BuildFolderMap();

                    // Every exclusion path is stored with exactly one trailing backslash, so all
                    // entries share one form.
                    foreach (var path in subPaths.Keys.ToList())
                    {
                        if (path.EndsWith("\\", StringComparison.InvariantCulture))
                        {
                            exclusionPaths.Add(path);
                        }
                        else
                        {
                            exclusionPaths.Add(path + "\\");
                        }
                    }

                    // A fresh reporter is created for each run. It is disposed in the finally
                    // block.
                    migrationState = new FileStatusReporter();
                    migrationState.Flush();

                    logger.Info(logType, "Waiting for settings migration to complete in InitiateFileTransfer");

                    // Blocks until user-based settings migration is done, so file transfer never
                    // starts while settings are still migrating.
                    AreUserBasedSettingsMigrated();
                    logger.Info(logType, "Settings migration is complete. Starting filemigration");

                    StopServer(driveLetter);
                    logger.Info(logType, "Setting status to filemigration started");

                    // Set file migration status as started on the migration center
                    StatusReporter.UpdateStatus(MigrationStatusCodes.NewPCMigrationStatus.FileMigrationStarted.ToString());

                    SetFileMigrationState(ConnectionState.Connected);

                    logger.Info(logType, "Setting file migration state to FileMigrationStarted");

                    // Prioritized folders are copied before the per-drive copy loop starts.
                    TransferPrioritizedFolders(fileMigrationStart, denyRules, subPaths);

                    foreach (App.DataTransfer.DriveMapping f in fileMigrationStart)
                    {
                        // Checked between drives. A break skips the remaining drives, but
                        // execution still reaches the completion block below.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // Log this event 
                            logger.Info(logType, "Cancellation requested. Skipping InitiateFileTransfer Drive Copy");

                            // Get out of here
                            break;
                        }

                        // Initiate copy for each drive
                        ProcessFileMigrationStart(allowRules, denyRules, f);
                    }

                    // An InvalidOperationException from the completion steps below is logged as
                    // the reporting queue already being completed for addition, and is not
                    // rethrown.
                    try
                    {
                        // On cancellation the terminated flag is set before CompleteFileMigration.
                        // Both paths still run CompleteFileMigration, so partial files are removed
                        // either way.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // Mark the reporting queue as complete for addition
                            reportQueue.CompleteAdding();

                            // Inform the thread that it is cancellation is requested
                            migrationState.SetMigrationTerminated2(true);

                            // Mark filemigration as complete
                            CompleteFileMigration();

                            reportQueue.ResetQueue();
                        }
                        else
                        {
                            logger.Info(logType, "Waiting for skipped file processing tasks to be finished for the selected drives");

                            // Wait for skipped file processing tasks
                            if (RcloneSettings.IsSkippedListProcessingEnabled)
                            {
                                // This wait comes before CompleteAdding so skipped-file processing
                                // tasks can still add entries to the reporting queue while they
                                // finish.
                                WaitForListTasks();

                                logger.Info(logType, "All skipped file processing tasks finished");
                            }


                            // Mark the reporting queue as complete for addition
                            reportQueue.CompleteAdding();

                            // Mark filemigration as complete
                            CompleteFileMigration();

                            reportQueue.ResetQueue();
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        // Log this event 
                        logger.Debug(logType, "The reporting queue is completed for addition for all drives", ex);
                    }
                }
                else
                {
                    logger.Info(logType, "All the available drives excluded in the drive mapping");

                    SetFileMigrationState(ConnectionState.Idle);

                    logger.Info(logType, "Setting audit status to file migration not selected");

                    // Set file migration status(Skipped because the user has selected the option not to migrate data) on the migration center
                    StatusReporter.UpdateStatus(MigrationStatusCodes.NewPCMigrationStatus.FileMigrationNotSelected.ToString());

                    logger.Info(logType, "Setting file migration state to FileMigrationNotSelected");
                }
            }
            catch (Exception ex)
            {
                // Every failure, validation errors included, ends up here. The state is set to
                // Faulted and the error is rethrown as CdmException 2969, which carries only
                // ex.Message. The full exception text is kept only in this log line.
                logger.Info(logType, "Exception: " + ex.ToString());
                SetFileMigrationState(ConnectionState.Faulted);
                logger.Info(logType, "Setting file migration state to FileMigrationErrorOccured");


                // Throw a custom error message with error details
                throw new CdmException((int)ErrorTypes.FileTransferUnknownError, "Error Details: " + ex.Message, false, new string[0]);
            }
            finally
            {
                // This block runs on every exit, including the early return on cancellation and
                // the ArgumentNullException paths. migrationState can still be null there, which
                // is why the calls below use ?. on it.
                IsMigrationCenterPage1Complete();
                logger.Info(logType, "Waiting for settings migration to complete");
                AreUserBasedSettingsMigrated();
                logger.Info(logType, "Settings migration completed");

                logger.Info(logType, "Calling cleanup of migration stats");

                // Reset migration counter and rates
                DriveMigrationStatistics.Instance.CleanupStatistics();

                // The terminated flag is reset before dispose so the reporter does not carry a
                // cancelled state past this run.
                migrationState?.SetMigrationTerminated2(false);

                migrationState?.Dispose();

                logger.Info(logType, "Calling complete for cleanup of migration stats");

                // Clear the failed files
                logger.Info(logType, "Clearing the failed files map");
                // This failure map is static and outlives the instance, so it must be emptied or
                // the next run would inherit stale entries.
                if (FileStatusReporter.logFailureAttempts?.Count > 0) { FileStatusReporter.logFailureAttempts.Clear(); }
                logger.Info(logType, "Clearing the failed files map complete");

                // The run's records are in the database: the report (025 RunReport) waits for this.
                IsDbUpdateCompleted.Set();

            }
        }

        /// <summary>
        /// Completes the file migration and removes the partially transferred files
        /// </summary>
        public void CompleteFileMigration()
        {
            logger.Info(logType, "Start Implementation : CompleteFileMigration");

            FlushLogIfDue();

            // Set file migration status as complete on the migration center
            StatusReporter.UpdateStatus(MigrationStatusCodes.NewPCMigrationStatus.FileMigrationCompleted.ToString());

            // Wait for remaining tasks to finish

            List<Task> logProcessingTasks = migrationState.LogProcessingTasks;
            logger.InfoFormat(logType, "Waiting to finish all LogProcessingTasks.");
            // Null entries are filtered out because Task.WaitAll throws on a null element. If any
            // task faulted, WaitAll throws an AggregateException.
            Task.WaitAll(logProcessingTasks.Where(task => task != null).ToArray());
            logger.InfoFormat(logType, "All LogProcessingTasks finished.");

            // Transfer stats are refreshed only after all log processing has finished, so the
            // counts include every processed entry.
            DriveMigrationStatistics.Instance.UpdateFileTransferStats();

            // A separate short-lived reporter writes the final file count and real-time stats
            // records.
            using (FileStatusReporter statusReporter = new FileStatusReporter())
            {
                statusReporter.UpdateFileCountRecord2();
                statusReporter.UpdateRealTimeStatsRecord2();
            }

            // Statuses go out in a fixed order: Completed, then Cleanup, then Ended. Ended is
            // reported only after partial-file removal returns.
            StatusReporter.UpdateStatus(MigrationStatusCodes.NewPCMigrationStatus.FileMigrationCleanup.ToString());

            logger.Info(logType, "Removing the partially transferred files");
            RemovePartialFiles();
            logger.Info(logType, "Removing partially transferred files complete");

            StatusReporter.UpdateStatus(MigrationStatusCodes.NewPCMigrationStatus.FileMigrationEnded.ToString());
            // Draining is set last, after cleanup and the Ended status.
            SetFileMigrationState(ConnectionState.Draining);
            logger.Info(logType, "Setting file migration state to FileMigrationEnded");

            logger.InfoFormat(logType, "FileMigration ended. Adding Audit to DB and setting the state to FileMigration ended");
            logger.Info(logType, "End Implementation : CompleteFileMigration");
        }

        /// <summary>
        /// Internal function used during the file operation complete method
        /// </summary>
        private void RemovePartialFiles()
        {
            try
            {
                // Copied files are reported in parallel, so ReportEntry may run on several threads
                // at once.
                if (unProcessedFiles.Count > 0)
                {
                    logger.Info(logType, "Removing copied file paths from the list");

                    // Remove the copies files
                    unProcessedFiles.AsParallel().ForAll(ReportEntry);
                }

                // Remove the partially transfered file
                if (filesCreated.Count > 0)
                {
                    // Each delete failure is logged and skipped, so one locked file does not stop
                    // removal of the rest.
                    foreach (KeyValuePair<string, int> pair in filesCreated)
                    {
                        // Delete only if the file still exists
                        string partialFile = DriveLetterMap.ToLocalPath(pair.Key);
                        if (File.Exists(partialFile) == true)
                        {
                            try
                            {
                                // Delete the file
                                logger.Info(logType, "Deleting the partially transferred file: <!" + pair.Key + "!>");
                                File.Delete(partialFile);

                                logger.Debug(logType, "Removing empty directories in the filepath: <!" + pair.Key + "!>");
                                // After a delete, the directories emptied by it are removed as
                                // well.
                                RemoveEmptyDirectories(partialFile);
                                logger.Debug(logType, "Removing empty directories in the filepath: <!" + pair.Key + "!> complete");
                            }
                            catch (Exception ex)
                            {
                                logger.Warn(logType, "Unable to delete the partially transferred file. Exception: " + ex.Message);
                            }
                        }
                    }

                    // Clear all the files in the map. Thisll get cleaned anyways when the objecct is dispoeed, but at this level, its good to remove the files
                    filesCreated.Clear();
                }
                else
                {
                    // Log this event 
                    logger.Info(logType, "No partially transferred files found");
                }

                // All the necessary operations are complete at this stage. So its safe to clear this list.
                if (unProcessedFiles.Count > 0)
                {
                    // Cleared only after both the reporting and deletion steps have used the list.
                    unProcessedFiles.Clear();
                }
            }
            catch (Exception ex)
            {
                // Any error here is logged and swallowed, so CompleteFileMigration always goes on
                // to report Ended and set Draining.
                logger.Error(logType, "UnKnown Exception, Message: " + ex.Message + ", Details: " + ex.ToString());
            }
        }    
    }
}
