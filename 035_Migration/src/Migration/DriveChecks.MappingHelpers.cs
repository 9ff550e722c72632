/*
 * Picks old-PC drives by type, records one old-to-new drive mapping while taking its size from the
 * target's free space, lowers an old drive's migration size, and turns a finished mapping into
 * DriveMap entries. FetchOldPCDrives returns new DriveData objects, but
 * FetchFixedAndRemovablePCDrives returns the caller's own objects, so edits to its results show up
 * in the input list. SetIndividualDriveMap changes the mapping, the space table, the pending drive
 * list and the backup mapping passed to it. ReduceTransferSize changes the entry in
 * DriveSettingsInstance.IndividualDriveInfoOldPC, not its DriveData argument.
 * PopulateDriveMappingInfo reads a mapping built earlier and adds entries to DriveList.
 */
using System;
using System.Collections.Generic;
using MimeLio.Common;
using System.Linq;


namespace Migration
{ 
    public static partial class DriveChecks
   {
        #region Migration Helper Functions
        /// <summary>
        /// This method fetches physical drives on the computer
        /// </summary>
        /// <param name="allDrivesLocal">All drives of the computer</param>
        /// <returns>Copies of the fixed drives</returns>
        public static List<DriveData> FetchOldPCDrives(List<DriveData> allDrivesLocal)
        {
            logger.Info(logSource, "Start Implementation: FetchOldPCDrives");
            var oldPCDrives = new List<DriveData>();
            logger.Info(logSource, "Finding fixed drives and calculating transfer size of drive");
            // A null list throws ArgumentNullException after the start message is logged. An empty
            // list, or one with no fixed drives, returns an empty list.
            if (allDrivesLocal != null)
            {
                foreach (var currentDrive in allDrivesLocal)
                {
                    if (currentDrive.DriveType == PCDriveType.Fixed)
                    {
                        logger.Info(logSource, "Found fixed drive: " + currentDrive.Name);
                        // Each match is rebuilt from these six fields, so the result does not
                        // share instances with the input, and any other DriveData members keep
                        // their defaults.
                        oldPCDrives.Add(new DriveData()
                        {
                            Name = currentDrive.Name,
                            AvailableFreeSpace = currentDrive.AvailableFreeSpace,
                            TotalSize = currentDrive.TotalSize,
                            TransferSize = currentDrive.TransferSize,
                            VolumeName = currentDrive.VolumeName,
                            DriveType = currentDrive.DriveType
                        });
                    }
                }
            }
            else { throw new ArgumentNullException("allDrivesLocal"); }
            logger.Info(logSource, "End Implementation: FetchOldPCDrives");
            return oldPCDrives;
        }

        /// <summary>
        /// This method fetches physical drives on the computer
        /// </summary>
        /// <param name="allDrivesLocal">All drives of the computer</param>
        /// <returns>The fixed and removable drives</returns>
        public static List<DriveData> FetchFixedAndRemovablePCDrives(List<DriveData> allDrivesLocal)
        {
            logger.Info(logSource, "Start Implementation: FetchFixedAndRemovablePCDrives");
            var oldPCDrives = new List<DriveData>();
            logger.Info(logSource, "Finding fixed drives and calculating transfer size of drive");
            // Unlike FetchOldPCDrives, a null list is not rejected here; it returns an empty list.
            if (allDrivesLocal != null)
            {
                foreach (var currentDrive in allDrivesLocal)
                {
                    if (currentDrive.DriveType == PCDriveType.Fixed || currentDrive.DriveType == PCDriveType.Removable)
                    {
                        logger.Info(logSource, "Found fixed drive: " + currentDrive.Name);
                        // The input instance itself is added, not a copy.
                        oldPCDrives.Add(currentDrive);
                    }
                }
            }
            logger.Info(logSource, "End Implementation: FetchFixedAndRemovablePCDrives");
            return oldPCDrives;
        }


        /// <summary>
        /// This method sets the drive map for old pc drive and best matching drive
        /// </summary>
        /// <param name="oldPCDrive">The old pc drive to map</param>
        /// <param name="bestMatchingDriveLetter">Key of the best matching drive in the available space</param>
        /// <param name="bestMatchingDriveForOldPCDrive">The drive the old pc drive is mapped to</param>
        /// <param name="driveMapping">The drive mapping</param>
        /// <param name="newPCAvailableSpace">Available space per new pc drive</param>
        /// <param name="OldPCDrivesInfo">The old pc drives still to map</param>
        /// <param name="backupDriveMapping">The backup drive mapping</param>
        public static void SetIndividualDriveMap(DriveData oldPCDrive, string bestMatchingDriveLetter, string bestMatchingDriveForOldPCDrive, ref Dictionary<string, string> driveMapping, ref Dictionary<string, long> newPCAvailableSpace, ref List<DriveData> OldPCDrivesInfo, ref Dictionary <string,string> backupDriveMapping)
        {
            // backupDriveMapping is the only reference argument that may be null. A null one just
            // skips the backup cleanup further down.
            if (driveMapping == null) { throw new ArgumentNullException("driveMapping"); }
            if (oldPCDrive == null) { throw new ArgumentNullException("oldPCDrive"); }
            if (newPCAvailableSpace == null) { throw new ArgumentNullException("newPCAvailableSpace"); }
            if (OldPCDrivesInfo == null) { throw new ArgumentNullException("OldPCDrivesInfo"); }
            logger.Info(logSource, "Start Implementation: SetIndividualDriveMap");
            // If the old drive is already mapped, nothing changes: the first mapping stays, no
            // space is taken and the drive stays in the pending list.
            if (!driveMapping.ContainsKey(oldPCDrive.Name))
            {
                driveMapping.Add(oldPCDrive.Name, bestMatchingDriveForOldPCDrive);
                logger.Info(logSource, "Added drive mapping for old PC drive: " + oldPCDrive.Name + "   to drive: " + bestMatchingDriveForOldPCDrive);
                // Takes the transfer size from the target's free space and stops at zero. For
                // example, 500 free and 200 to transfer leaves 300, while 600 to transfer leaves 0
                // instead of -100. Reading the indexer throws KeyNotFoundException if
                // bestMatchingDriveLetter is not already a key.
                newPCAvailableSpace[bestMatchingDriveLetter] = newPCAvailableSpace[bestMatchingDriveLetter] > oldPCDrive.TransferSize ? newPCAvailableSpace[bestMatchingDriveLetter] - oldPCDrive.TransferSize : 0;
                logger.Info(logSource, "New pc available space reduced for drive: " + bestMatchingDriveLetter + ". Updated space available = " + newPCAvailableSpace[bestMatchingDriveLetter]);
                // List.Remove finds the item with DriveData's equality. Unless that type overrides
                // Equals, the caller must pass the same instance that OldPCDrivesInfo holds, or
                // nothing is removed.
                OldPCDrivesInfo.Remove(oldPCDrive);
                logger.Info(logSource, "Removed old pc drive: " + oldPCDrive.Name + " from old pc drives info");
                if (backupDriveMapping != null)
                {
                    // A drive that now has a mapping is removed from the backup mapping, so it is
                    // not also kept there as a fallback.
                    if (backupDriveMapping.Keys.Contains(oldPCDrive.Name))
                    {
                        logger.Info(logSource, "Removed old pc drive: " + oldPCDrive.Name + " from backup drive mapping");
                        backupDriveMapping.Remove(oldPCDrive.Name);
                    }
                }
            }
            else
            { logger.Info(logSource, "drive mapping already present"); }
            logger.Info(logSource, "End Implementation: SetIndividualDriveMap");
        }

        /// <summary>
        ///  This method reduces the transferSize of old pc drive by the given amount. 
        /// </summary>
        /// <param name="oldPCDriveInfo">The old pc drive</param>
        /// <param name="valueTuple">Item2 holds the amount</param>
        public static void ReduceTransferSize(DriveData oldPCDriveInfo, Tuple<Tuple<string, string>, long> valueTuple)
        {
            // Stays -1 unless a matching entry is found. It is only used inside the found branch.
            int driveSpaceInfoIndex = -1;
            logger.DebugFormat(logSource, "Reducing transfer size for old PC drive {0} by {1}", oldPCDriveInfo.Name, valueTuple.Item2);

            // Only the first entry whose DriveLetterOnOldPC equals the drive's Name is used, with
            // case-sensitive string equality. If no entry matches, the method changes nothing.
            MigrationDrive driveSpaceInfo = DriveSettingsInstance.IndividualDriveInfoOldPC.FirstOrDefault(p => p.DriveLetterOnOldPC == oldPCDriveInfo.Name);

            if (driveSpaceInfo != null)
            {
                driveSpaceInfoIndex = DriveSettingsInstance.IndividualDriveInfoOldPC.IndexOf(driveSpaceInfo);
                logger.Info(logSource, "Found drive space Info");
                // For example, 1000 bytes needed and Item2 of 300 gives 700. Unlike the space
                // update in SetIndividualDriveMap, there is no floor at zero, so a larger Item2
                // makes the value negative.
                driveSpaceInfo.SpaceNeededForMigrationInBytes = driveSpaceInfo.SpaceNeededForMigrationInBytes - valueTuple.Item2;
                // The reduction amount is recorded as the drive's duplicate size.
                driveSpaceInfo.DuplicateSizeInBytes = valueTuple.Item2;
                // Hands over the edited entry together with its position in
                // IndividualDriveInfoOldPC.
                UpdateOldPCDriveSpaceInfo(driveSpaceInfo, driveSpaceInfoIndex);
            }
        }
        /// <summary>
        /// This method fills the drive list from the drive mapping
        /// </summary>
        /// <param name="newPCAvailableDrives">The drives of the new pc</param>
        /// <param name="driveMapping">The drive mapping</param>
        /// <param name="OldPCDriveOSDrives">The OS drives</param>
        public static void PopulateDriveMappingInfo(List<DriveData> newPCAvailableDrives,Dictionary<string,string> driveMapping,List<string> OldPCDriveOSDrives)
        {
            logger.Info(logSource, "Start Implementation: PopulateDriveMappingInfo");
            // Each mapping entry adds exactly one DriveMap, in the dictionary's enumeration order.
            // Existing DriveList entries are kept, so calling this twice adds duplicates.
            foreach (var kvp in driveMapping)
            {
                string oldDrive = kvp.Key;
                // The mapped target must match the Name of a drive in newPCAvailableDrives.
                // Otherwise newDrive is null and reading its DriveType below throws
                // NullReferenceException.
                var newDrive = newPCAvailableDrives.FirstOrDefault(x => kvp.Value == x.Name);
                // Old drives listed as OS drives get DriveFlexibleInPercent false. All other
                // drives get true in the else branch. Contains compares strings case-sensitively.
                if (OldPCDriveOSDrives.Contains(oldDrive))
                {
                    logger.Info(logSource, "Drive size is 0. " + oldDrive);
                    // OldPCDriveLetter keeps only the first character, upper-cased, so a key of
                    // "c:\" becomes "C". An empty key makes Substring throw. OldPCDriveType is set
                    // to Fixed even for drives that FetchFixedAndRemovablePCDrives found as
                    // removable.
                    DriveList.Add(new DriveMap 
                                                {
                                                    NewPCDrivePath = kvp.Value,
                                                    OldPCDriveLetter = oldDrive.ToUpper().Substring(0, 1),
                                                    OldPCDriveType = PCDriveType.Fixed,
                                                    NewPCDriveType = newDrive.DriveType,
                                                    DriveFlexibleInPercent = false
                                                });
                } else
                {
                    // Same fields as the OS-drive branch. The only difference is that
                    // DriveFlexibleInPercent is true.
                    DriveList.Add(new DriveMap 
                                                {
                                                    NewPCDrivePath = kvp.Value,
                                                    OldPCDriveLetter = oldDrive.ToUpper().Substring(0, 1),
                                                    OldPCDriveType = PCDriveType.Fixed,
                                                    NewPCDriveType = newDrive.DriveType,
                                                    DriveFlexibleInPercent = true
                                                });
                }

            }
            // The method returns nothing; its only result is the entries it added to DriveList.
            logger.Info(logSource, "End Implementation: PopulateDriveMappingInfo");
        }
        #endregion Migration Helper Functions
    }
}
