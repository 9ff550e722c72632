/*
 * Receives two packets from the old PC and starts drive mapping once both have been processed. The
 * drive-info packet stores the old PC's drives and exclusions. When its purpose is
 * "MigrationInfo", it also reads this PC's drives, computes space and sets DrivesCached. The
 * drive-name packet stores the old drives, runs the duplicate check and sets
 * isDuplicateCheckComplete. Each completion path sets its flag under fetchLock and calls
 * StartMapDrives, which maps only when both flags are set and removableFetched is false, so
 * mapping starts from whichever packet completes second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using CalvaDex.Packets.MigrationInfo;

namespace Migration
{
    public static partial class DriveChecks
    {
        [ExcludeFromCodeCoverage]
        public static void HandleDriveInfoPacket(DriveInfoPacket oldPCDrivesInfo)
        {
            if (oldPCDrivesInfo == null)
            {
                throw new ArgumentNullException("oldPCDrivesInfo");
            }
            logger.Info(logSource, "Start Implementation: HandleDriveInfoPacket. Purpose: {0}", (object)oldPCDrivesInfo.Purpose);
            try
            {
                logger.Debug(logSource, "Setting user home location system exclusions");
                MigrationSettings.UserHomeLocationSystemExclusions = oldPCDrivesInfo.UserHomeLocationSystemExclusions;
                logger.Debug(logSource, "Setting user home location system exclusions completed");
                // pendingDrives is shared with HandleDriveNamePacket, and whichever packet is
                // handled last leaves its list here.
                pendingDrives = oldPCDrivesInfo.DrivesInformation;
                // Level-1 contents are replaced only when the packet flags them as set, so
                // otherwise any earlier value is kept.
                if (oldPCDrivesInfo.IsSetDriveLevel1Contents)
                {
                    logger.Debug(logSource, "Set drive level 1 contents");
                    DrivesLevel1Contents = oldPCDrivesInfo.DrivesLevel1Contents;
                }
                // The comparison is ordinal and case-sensitive. Any other purpose stores only the
                // values above and never sets DrivesCached, so mapping cannot start from that
                // packet.
                if (string.Equals(oldPCDrivesInfo.Purpose, "MigrationInfo", StringComparison.Ordinal))
                {
                    currentDrives = FetchDriveInfoList(true);
                    MigrationSettings.NewPCDriveRoot = MigrationEvents.GetOSDrive();
                    List<DriveData> oldDrives;
                    // bool.Parse accepts only "True" or "False" in any letter case. Any other text
                    // throws FormatException, which the catch below logs and rethrows. Only the
                    // old PC's list depends on this setting, while this PC's list always goes
                    // through FetchFixedAndRemovablePCDrives.
                    if (!bool.Parse(ConfigReader.GetValue(SettingScope.Default, "MigrateRemovableDrives", true)))
                    {
                        oldDrives = FetchOldPCDrives(pendingDrives);
                    }
                    else
                    {
                        oldDrives = FetchFixedAndRemovablePCDrives(pendingDrives);
                    }
                    DriveRefreshCount += 13;
                    // Space is calculated from the unfiltered lists, not from the oldDrives chosen
                    // above.
                    CalculateDriveSpaceInfo(pendingDrives, currentDrives);
                    DriveRefreshCount += 17;
                    DriveInfoComplete(FetchFixedAndRemovablePCDrives(currentDrives), oldDrives);
                }
            }
            catch (Exception ex)
            {
                logger.Error(logSource, "Processing drive information packet failed due to Exception={0}. StackTrace: {1}", (object)MigrationEvents.GetFullExceptionMessage(ex), (object)ex.StackTrace);
                // A bare throw rethrows the same exception with its original stack trace after it
                // has been logged.
                throw;
            }
            logger.Debug(logSource, "End Implementation: HandleDriveInfoPacket");
        }

        private static void DriveInfoComplete(List<DriveData> newPCDrives, List<DriveData> oldPCDrives)
        {
            logger.Debug(logSource, "Start Implementation: DriveInfoComplete");
            // Setting DrivesCached and checking both flags inside one lock means a duplicate check
            // finishing on another thread cannot interleave between the write and the test.
            lock (fetchLock)
            {
                DrivesCached = true;
                StartMapDrives(newPCDrives, oldPCDrives);
            }
            logger.Debug(logSource, "End Implementation: DriveInfoComplete");
        }

        private static void DuplicateCheckComplete()
        {
            logger.Debug(logSource, "Start Implementation: DuplicateCheckComplete");
            lock (fetchLock)
            {
                // The old list is rebuilt from pendingDrives with the same setting-based choice as
                // in HandleDriveInfoPacket.
                isDuplicateCheckComplete = true;
                List<DriveData> oldDrives;
                if (!bool.Parse(ConfigReader.GetValue(SettingScope.Default, "MigrateRemovableDrives", true)))
                {
                    oldDrives = FetchOldPCDrives(pendingDrives);
                }
                else
                {
                    oldDrives = FetchFixedAndRemovablePCDrives(pendingDrives);
                }
                StartMapDrives(FetchFixedAndRemovablePCDrives(currentDrives), oldDrives);
            }
            logger.Debug(logSource, "End Implementation: DuplicateCheckComplete");
        }

        private static void StartMapDrives(List<DriveData> newPCDrives, List<DriveData> oldPCDrives)
        {
            logger.Debug(logSource, "Start Implementation: StartMapDrives");
            // For example, if the drive-name packet completes first, isDuplicateCheckComplete is
            // true but DrivesCached is false, so nothing maps. A later "MigrationInfo" drive-info
            // packet then sets DrivesCached and maps.
            if (DrivesCached)
            {
                if (isDuplicateCheckComplete && !removableFetched)
                {
                    logger.Debug(logSource, "Duplicate check complete and Drive info packet received");
                    string osDrive = MigrationEvents.GetOSDrive();
                    MapDrives(newPCDrives, oldPCDrives, osDrive, null);
                    DriveRefreshCount += 25;
                }
            }
            logger.Debug(logSource, "End Implementation: StartMapDrives");
        }

        [ExcludeFromCodeCoverage]
        public static void HandleDriveNamePacket(DriveNamePacket oldPCDrivesInfo)
        {
            if (oldPCDrivesInfo == null)
            {
                throw new ArgumentNullException("oldPCDrivesInfo");
            }
            logger.Debug(logSource, "Start Implementation: HandleDriveNamePacket.");
            try
            {
                // If no drive has IsOsDrive set, First throws InvalidOperationException, and the
                // outer catch logs and rethrows it.
                pendingDrives = oldPCDrivesInfo.DrivesInformation;
                // The duplicate check below compares paths with the old PC's OS drive root, which
                // was set only later, with the file transfer.
                MigrationSettings.OldPCDriveRoot = pendingDrives.First(drive => drive.IsOsDrive).Name;
                currentDrives = FetchDriveInfoList(true);
                MigrationSettings.NewPCDriveRoot = MigrationEvents.GetOSDrive();
                List<DriveData> oldDrives;
                if (!bool.Parse(ConfigReader.GetValue(SettingScope.Default, "MigrateRemovableDrives", true)))
                {
                    oldDrives = FetchOldPCDrives(pendingDrives);
                }
                else
                {
                    oldDrives = FetchFixedAndRemovablePCDrives(pendingDrives);
                }
                List<DriveData> newDrives = FetchFixedAndRemovablePCDrives(currentDrives);
                // The flag is cleared before the check starts, so StartMapDrives does not map
                // while this check is still running.
                isDuplicateCheckComplete = false;
                try
                {
                    DuplicateCheckCoordinator.Start(oldDrives, newDrives, oldPCDrivesInfo.OldPCLoggedInUserLocation);
                }
                catch (Exception duplicateCheckError)
                {
                    logger.Info(logSource, "Duplicate check failed due to {0}. Proceeding with drive mapping", (object)duplicateCheckError);
                }
                DriveRefreshCount += 25;
                // This sets isDuplicateCheckComplete and attempts mapping, which runs only if a
                // "MigrationInfo" drive-info packet has already set DrivesCached.
                DuplicateCheckComplete();
            }
            catch (Exception ex)
            {
                logger.Error(logSource, "Processing drive name packet failed due to Exception={0}. StackTrace: {1}", (object)MigrationEvents.GetFullExceptionMessage(ex), (object)ex.StackTrace);
                throw;
            }
            logger.Debug(logSource, "End Implementation: HandleDriveNamePacket");
        }
    }
}
