/*
 * Collects drive information from the old PC in two stages: it sets each drive's transfer size
 * from a root-level file listing, then stores the first-level contents of each eligible drive by
 * drive name. GatherDriveDataOldPC reuses cachedDrives or fetches a new drive list, then under
 * clearLock fills cachedNetworkDrives through ProcessDriveListAsync and, when asked, builds
 * driveLookup. These static fields keep their values between calls, so each stage is skipped on
 * later calls while its field is non-null.
 */
using Shared;
using CalvaDex.Packets.MigrationInfo;
using MimeLio.Common;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace Migration
{
    public static partial class DriveChecks
    {
        /// <summary>
        /// No await runs in the body; the work blocks on Wait() calls inside the lock, so the
        /// method finishes on the calling thread before its task is returned.
        /// </summary>
        public static async Task GatherDriveDataOldPC(bool migrateRemovable)
        {
            // Starts at zero on each call and counts the drives skipped while driveLookup is
            // built.
            refreshCounter = 0;
            logger.LogWarning(logSource, "Start Implementation: GatherDriveDataOldPC");
            try
            {
                List<DriveData> allDrives = null;
                //Make sure we have a instance of the Drive Details to use in this request
                if (cachedDrives == null)
                {
                    logger.LogWarning(logSource, "Drive Details not found. Finding now.");
                    allDrives = FetchDriveInfoList(false);
                }
                else
                {
                    logger.LogWarning(logSource, "allDrives details already set.");
                    // ToList gives a new list holding the same DriveData objects, so setting
                    // TransferSize later also changes the cached drives.
                    allDrives = cachedDrives.ToList();
                }
                // The null checks and the assignments sit in one locked block, so two callers
                // can't both see null and both fill the caches.
                lock (clearLock)
                {
                    //Make sure we have a instance of the drive size details to use in this request
                    if (cachedNetworkDrives == null)
                    {
                        if (allDrives != null)
                        {
                            logger.LogWarning(logSource, "Drive size details not set. Finding now.");
                            Task<List<DriveData>> getDriveTransferSize = ProcessDriveListAsync(allDrives);
                            // C# does not allow await inside a lock body, so the task is waited on
                            // synchronously.
                            getDriveTransferSize.Wait();
                            cachedNetworkDrives = getDriveTransferSize.Result;
                        }
                        else
                        {
                            // Reached only when FetchDriveInfoList returned null, because ToList
                            // never returns null. This exception is not a CdmException, so it
                            // leaves the method.
                            throw new ArgumentNullException("allDrives");
                        }
                    }
                    else
                    {
                        logger.LogWarning(logSource, "Drive size details already set.");
                    }

                    logger.LogWarning(logSource, "Gathering Level 1 contents of each drive");
                    // When migrateRemovable is false, or a lookup already exists, no drive
                    // contents are gathered in this call.
                    if (migrateRemovable && driveLookup == null)
                    {
                        driveLookup = new Dictionary<string, List<FileRecord>>();
                        // The setting defaults to true and picks which drive types to read. With
                        // C: fixed, E: removable and Z: network, false reads only C: and leaves
                        // refreshCounter at 2, while true reads C: and E: and leaves it at 1.
                        if (!ConfigReader.getProperty(SettingScope.Project, "MigrateRemovableDrives", true))
                        {
                            foreach (DriveData drive in cachedNetworkDrives)
                            {
                                if (drive.DriveType == PCDriveType.Fixed)
                                {
                                    logger.LogWarning(logSource, "Finding content information for drive: " + drive.Name);
                                    Task<List<FileRecord>> contentsTask = FileNavigationHandler.Instance.FindNextLevelFileInformationAsync(drive.Name);
                                    contentsTask.Wait();
                                    List<FileRecord> contents = contentsTask.Result;
                                    // Dictionary.Add throws on a repeated drive name, which leaves
                                    // driveLookup non-null and only partly filled.
                                    driveLookup.Add(drive.Name, contents);
                                }
                                else
                                {
                                    refreshCounter++;
                                    logger.LogWarning(logSource, "Can't Find content information for drive: " + drive.Name);
                                }
                            }

                        }
                        else
                        {
                            foreach (DriveData drive in cachedNetworkDrives)
                            {
                                if (drive.DriveType == PCDriveType.Fixed || drive.DriveType == PCDriveType.Removable)
                                {
                                    logger.LogWarning(logSource, "Finding content information for drive: " + drive.Name);
                                    Task<List<FileRecord>> contentsTask = FileNavigationHandler.Instance.FindNextLevelFileInformationAsync(drive.Name);
                                    contentsTask.Wait();
                                    List<FileRecord> contents = contentsTask.Result;
                                    driveLookup.Add(drive.Name, contents);
                                }
                                else
                                {
                                    refreshCounter++;
                                    logger.LogWarning(logSource, "Can't Find content information for drive: " + drive.Name);
                                }
                            }
                        }
                    }
                }

            }
            catch (CdmException cmex)
            {
                // Only code 2957 is logged and absorbed here, and the method then ends normally.
                // Any other CdmException is rethrown.
                if (cmex.ErrorCode == 2957)
                {
                    logger.LogMessage(logSource, "Trying to get file system entries without running everything search utlility in background");
                }
                else
                {
                    throw;
                }
            }
            logger.LogWarning(logSource, "End Implementation: GatherDriveDataOldPC");
        }

        /// <summary>Fetch the space used by each physical drive and the space used by each folder visible at level 1 from the root.</summary>
        ///
        /// <exception cref="CdmException">Throw a CdmException if there is a failure in getting file paths.</exception>
        ///
        /// <returns>A Task that when completes will return a List of DriveData objects, with sizes filled in.</returns>
        public static async Task<List<DriveData>> ProcessDriveListAsync(List<DriveData> oldPCdrives)
        {
            logger.LogWarning(logSource, "Start Implementation: FetchOldPCDriveSizeInformation");
            try
            {
                // This exception is caught by the general handler below and replaced with a
                // CdmException.
                if (oldPCdrives == null) throw new ArgumentNullException("oldPCdrives");

                logger.LogWarning(logSource, "Fetching file system entry for drives");
                // An empty path asks for the top-level entries. Each drive is then matched by its
                // name without the trailing backslash, so "C:\" matches an entry whose Path is
                // "C:".
                List<FileRecord> fileEntries = await FileNavigationHandler.Instance.FindNextLevelFileInformationAsync("").ConfigureAwait(true);
                foreach (DriveData drive in oldPCdrives)
                {
                    logger.LogWarning(logSource, "Setting drive details for drive: " + drive.Name);
                    FileRecord foundEntry = fileEntries?.FirstOrDefault(e => e.Path == drive.Name.TrimEnd('\\'));
                    // A drive with no matching entry, or any drive when the listing is null, keeps
                    // the TransferSize it already had.
                    if (foundEntry != null)
                    {
                        drive.TransferSize = foundEntry.Size;
                    }
                }
                logger.LogWarning(logSource, "End Implementation: FetchOldPCDriveSizeInformation");
                // The list passed in is returned after being changed in place, not copied.
                return oldPCdrives;
            }
            catch (CdmException cmex)
            {
                // Code 2957 passes through unchanged so the caller can act on it. Every other
                // failure is logged and replaced by GatherOldPCDriveInformationFailed, and the
                // original exception is not attached to the new one.
                if (cmex.ErrorCode == 2957)
                {
                    throw;
                }
                else
                {
                    logger.LogError(logSource, "Fetching Old PC drive transfer size information failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(cmex), cmex.StackTrace);
                    logger.LogWarning(logSource, "End Implementation: FetchOldPCDriveSizeInformation");
                    throw new CdmException((int)ErrorTypes.GatherOldPCDriveInformationFailed, false, new string[0]);
                }
            }
            catch (Exception e)
            {
                logger.LogError(logSource, "Fetching Old PC drive transfer size information failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(e), e.StackTrace);
                logger.LogWarning(logSource, "End Implementation: FetchOldPCDriveSizeInformation");
                throw new CdmException((int)ErrorTypes.GatherOldPCDriveInformationFailed, false, new string[0]);
            }
        }
    }
}
