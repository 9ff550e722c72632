/*
 * Decides, for each drive of the old PC, which drive or folder path on the new PC will receive its
 * data, then passes the resulting letter-to-path map on to be persisted. Free space per new drive
 * is tracked in one dictionary that the placement steps read and lower, so the order of the steps
 * decides which old drive gets space first. Old drives are removed from the caller's
 * pOldPCDrivesInfo list as they are placed. Duplicate-data sizes from GetDuplicateDrives are
 * subtracted from the old drives' space records in DriveSettingsInstance. A static flag makes a
 * second call return while one run is in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeLio.Common;

namespace Migration
{
    public static partial class DriveChecks
    {
        /// <summary>
        /// Callers pass the new PC's drives, the old PC's drives (entries are removed from this
        /// list), the new PC's OS drive and, optionally, a saved mapping. Without a saved mapping,
        /// the result is also passed to EditDriveMapping. Any failure inside comes out as a
        /// CdmException with code DriveMappingFailed.
        /// </summary>
        public static void MapDrives(List<DriveData> pNewPCDrives, List<DriveData> pOldPCDrivesInfo, string pNewPCOsDrive,
            List<DriveMap> pOldPCDrivesMapping = null)
        {
            logger.Info(logSource, "Start Implementation: MapDrives");

            // removableFetched is shared by the whole static class. A call that finds it set
            // returns at once without mapping anything. Because this return is outside the try, it
            // does not clear the flag that the running call still holds.
            if (removableFetched)
            {
                logger.Info(logSource, "DriveMapping is already in progress. Stopping this request");
                return;
            }

            try
            {
                // The flag is set inside the try so that the finally clears it on every exit,
                // including argument failures and exceptions.
                removableFetched = true;

                #region validate parameters

                // These ArgumentNullExceptions do not reach the caller as such; the catch below
                // wraps them into a CdmException.
                if (pNewPCDrives == null)
                    throw new ArgumentNullException("NewPCDrives");

                if (pOldPCDrivesInfo == null)
                    throw new ArgumentNullException("OldPCDrivesInfo");

                #endregion

                // Holds the position in IndividualDriveInfoOldPC of the record being updated; it
                // is set just before each UpdateOldPCDriveSpaceInfo call and put back to -1 right
                // after.
                int currentOsDriveIndex = -1;
                // DriveList is class-level state; it is replaced with an empty list on every run
                // and later passed to EditDriveMapping.
                DriveList = new List<DriveMap>();
                // The result map is keyed by old drive name, and each value is a new drive root or
                // a path under one. Assignments use the indexer, so a later step overwrites an
                // earlier value for the same old drive.
                var lDriveLetterToGuidMap = new Dictionary<string, string>();
                // Space still free on each new drive as this run sees it. It starts at
                // AvailableFreeSpace and is lowered as drives are placed, and the saved-mapping
                // step never takes it below 0.
                var lDriveSize = new Dictionary<string, long>();
                // Collects old drive names with nothing to transfer, from the saved mapping and
                // from the zero-size branch below, and hands them to PopulateDriveMappingInfo.
                var lMappedDrives = new List<string>();

                // The buffer kept free on a new drive is min(free * PercentDriveSpaceBuffer / 100,
                // MaxDriveSpaceBufferInBytes). Convert throws on a value that is not a number,
                // which ends the run in the catch below.
                var lPercentDriveSpaceBuffer = Convert.ToDouble(ConfigReader.GetValue(SettingScope.Configuration, "PercentDriveSpaceBuffer", true));
                var lMaxDriveSpaceBufferInBytes = Convert.ToInt64(ConfigReader.GetValue(SettingScope.Configuration, "MaxDriveSpaceBufferInBytes", true));
                // This setting is used as a composite format string with the old drive's letter as
                // argument 0, and the result is appended to a new drive root to give that old
                // drive its own folder path.
                var lCombinedDriveString = ConfigReader.GetValue(SettingScope.Configuration, "MigrationCombinedDriveString", true);

                logger.Info(logSource, "Creating map NewPCDrive => Available space");
                // Dictionary.Add throws if two new drives share a name, which aborts the whole run
                // through the catch.
                foreach (var lDrive in pNewPCDrives)
                    lDriveSize.Add(lDrive.Name, lDrive.AvailableFreeSpace);

                //MappingExists
                if (pOldPCDrivesMapping != null)
                {
                    // The saved mapping is applied first, so the space it claims is taken from
                    // lDriveSize before any automatic placement.
                    logger.Info(logSource, "Old drive mapping found.");

                    //Migrate drives according to old drive mapping configuration
                    foreach (var pair in pOldPCDrivesMapping)
                    {
                        logger.Info(logSource, "Setting drive map for Old PC drive: ." + pair.OldPCDriveLetter + " Mapped to drive: " + pair.NewPCDrivePath);

                        // Only entries that map a drive to its own letter are applied here. Any
                        // other saved entry is only logged, and its old drive stays in
                        // pOldPCDrivesInfo for the automatic steps below.
                        if (string.Equals(pair.NewPCDrivePath, pair.OldPCDriveLetter, StringComparison.OrdinalIgnoreCase))
                        {
                            // A saved letter that is no longer among the old drives is skipped.
                            var lOldPCDriveInfo = pOldPCDrivesInfo.FirstOrDefault(x => x.Name == pair.NewPCDrivePath);
                            if (lOldPCDriveInfo == null)
                                continue;

                            lDriveLetterToGuidMap[lOldPCDriveInfo.Name] = pair.NewPCDrivePath;

                            #region Reduce size of old PC drive transfer size

                            // A drive with nothing to transfer is still mapped, but it is also
                            // listed in lMappedDrives.
                            if (lOldPCDriveInfo.TransferSize == 0)
                                lMappedDrives.Add(lOldPCDriveInfo.Name);

                            // Removing the drive here keeps the automatic steps from placing it a
                            // second time.
                            pOldPCDrivesInfo.Remove(lOldPCDriveInfo);

                            // Reduces the path to its root: for D:\ the part before the first
                            // backslash is D:, which becomes D:\ again. The indexer below throws
                            // if that root is not the name of a new PC drive.
                            var lMappedNewPCDrive = pair.NewPCDrivePath.Split('\\')[0] + "\\";
                            // Free space is lowered by the old drive's transfer size and clamped
                            // at 0. With 50 GB left and 80 GB to move, the drive is recorded as
                            // having 0 rather than -30 GB.
                            lDriveSize[lMappedNewPCDrive] = lDriveSize[lMappedNewPCDrive] > lOldPCDriveInfo.TransferSize
                                ? lDriveSize[lMappedNewPCDrive] - lOldPCDriveInfo.TransferSize
                                : 0;

                            logger.Info(logSource, "Finding duplicate according to the drive mapping");
                            // Each value from GetDuplicateDrives holds an (old path, new path)
                            // tuple and a size. When nothing matches, FirstOrDefault returns a
                            // default pair whose Value is null, which the check below handles.
                            // Only the first match whose old path starts with this drive letter is
                            // used.
                            var lDuplicate = GetDuplicateDrives()
                                .FirstOrDefault(duplicate => duplicate.Value.Item1.Item1.StartsWith(pair.OldPCDriveLetter, StringComparison.OrdinalIgnoreCase))
                                .Value;

                            if (lDuplicate != null)
                            {
                                // A duplicate size of 0 or less changes nothing.
                                if (lDuplicate.Item2 > 0)
                                {
                                    logger.InfoFormat(logSource, "Reducing transfer size for old PC drive {0} by {1}", pair.OldPCDriveLetter, lDuplicate.Item2);
                                    // The old PC's per-drive space record is found by an exact
                                    // drive-name match. When no record exists, the duplicate is
                                    // logged but no size changes.
                                    var lDriveSpaceInfo = DriveSettingsInstance.IndividualDriveInfoOldPC.FirstOrDefault(info => info.DriveLetterOnOldPC == lOldPCDriveInfo.Name);
                                    if (lDriveSpaceInfo != null)
                                    {
                                        currentOsDriveIndex = DriveSettingsInstance.IndividualDriveInfoOldPC.IndexOf(lDriveSpaceInfo);
                                        logger.Info(logSource, "Found drive space Info");
                                        // Example: 120 GB needed and a 20 GB duplicate leave 100
                                        // GB needed, with 20 GB recorded as the duplicate size.
                                        // UpdateOldPCDriveSpaceInfo then receives the record and
                                        // its list position.
                                        lDriveSpaceInfo.SpaceNeededForMigrationInBytes = lDriveSpaceInfo.SpaceNeededForMigrationInBytes - lDuplicate.Item2;
                                        lDriveSpaceInfo.DuplicateSizeInBytes = lDuplicate.Item2;
                                        UpdateOldPCDriveSpaceInfo(lDriveSpaceInfo, currentOsDriveIndex);
                                        currentOsDriveIndex = -1;
                                    }
                                }
                            }

                            #endregion
                        }
                    }
                }

                #region Mapdrives

                // With a single new drive, no space is checked. Every remaining old drive goes to
                // that drive, and lDriveSize is not lowered in this branch.
                if (pNewPCDrives.Count == 1)
                {
                    logger.Info(logSource, "Found only one drive on new PC. Mapping all old PC drives to " + pNewPCDrives[0].Name);

                    foreach (var lrow in pOldPCDrivesInfo)
                    {
                        // Compares only the first character of the two names, case-sensitively, so
                        // an old D: matches a new D:\ root.
                        if (lrow.Name[0] == pNewPCDrives[0].Name[0])
                        {
                            logger.Info(logSource, "Mapping old pc drive: " + lrow.Name + " to new pc drive: " + pNewPCDrives[0].Name);

                            lDriveLetterToGuidMap[lrow.Name] = pNewPCDrives[0].Name;

                            // Here duplicates are matched on their old-side path, as in the
                            // saved-mapping step.
                            var lDuplicate = GetDuplicateDrives()
                                .FirstOrDefault(duplicate => duplicate.Value.Item1.Item1.StartsWith(lrow.Name, StringComparison.OrdinalIgnoreCase))
                                .Value;

                            if (lDuplicate != null)
                            {
                                if (lDuplicate.Item2 > 0)
                                {
                                    logger.InfoFormat(logSource, "Reducing transfer size for old PC drive {0} by {1}", lrow.Name[0], lDuplicate.Item2);
                                    var lDriveSpaceInfo = DriveSettingsInstance.IndividualDriveInfoOldPC.FirstOrDefault(info => info.DriveLetterOnOldPC == lrow.Name);
                                    if (lDriveSpaceInfo != null)
                                    {
                                        currentOsDriveIndex = DriveSettingsInstance.IndividualDriveInfoOldPC.IndexOf(lDriveSpaceInfo);
                                        logger.Info(logSource, "Found drive space Info");
                                        lDriveSpaceInfo.SpaceNeededForMigrationInBytes = lDriveSpaceInfo.SpaceNeededForMigrationInBytes - lDuplicate.Item2;
                                        lDriveSpaceInfo.DuplicateSizeInBytes = lDuplicate.Item2;
                                        UpdateOldPCDriveSpaceInfo(lDriveSpaceInfo, currentOsDriveIndex);
                                        currentOsDriveIndex = -1;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other old drive gets a folder under the single new drive: its
                            // root plus the combined-drive format applied to the old letter.
                            var lTargetPath = pNewPCDrives[0].Name + string.Format(lCombinedDriveString, lrow.Name[0]);

                            logger.Info(logSource, "Mapping old pc drive: " + lrow.Name + " to new pc drive: " + lTargetPath);

                            lDriveLetterToGuidMap[lrow.Name] = lTargetPath;

                            // Unlike the same-letter case, this duplicate is matched on its
                            // new-side path, which must start with the folder path just built.
                            var lDuplicate = GetDuplicateDrives()
                                .FirstOrDefault(duplicate => duplicate.Value.Item1.Item2.StartsWith(lTargetPath, StringComparison.OrdinalIgnoreCase))
                                .Value;

                            if (lDuplicate != null)
                            {
                                if (lDuplicate.Item2 > 0)
                                {
                                    logger.InfoFormat(logSource, "Reducing transfer size for old PC drive {0} by {1}", lrow.Name[0], lDuplicate.Item2);
                                    // This record lookup ignores case, while the one in the
                                    // same-letter branch does not.
                                    var lDriveSpaceInfo = DriveSettingsInstance.IndividualDriveInfoOldPC.FirstOrDefault(info => string.Equals(info.DriveLetterOnOldPC, lrow.Name, StringComparison.OrdinalIgnoreCase));
                                    if (lDriveSpaceInfo != null)
                                    {
                                        currentOsDriveIndex = DriveSettingsInstance.IndividualDriveInfoOldPC.IndexOf(lDriveSpaceInfo);
                                        logger.Info(logSource, "Found drive space Info");
                                        lDriveSpaceInfo.SpaceNeededForMigrationInBytes = lDriveSpaceInfo.SpaceNeededForMigrationInBytes - lDuplicate.Item2;
                                        lDriveSpaceInfo.DuplicateSizeInBytes = lDuplicate.Item2;
                                        UpdateOldPCDriveSpaceInfo(lDriveSpaceInfo, currentOsDriveIndex);
                                        currentOsDriveIndex = -1;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With several new drives, placement runs in stages: the OS drive first, then
                    // duplicate-guided placement, then same-name fixed drives, then a search over
                    // all drives with fallbacks.
                    logger.Info(logSource, "Found more than one drive on new PC");

                    #region Drive mapping initialization

                    // Holds fallback targets by old drive name. A target is recorded when a new
                    // drive shares the old drive's name or fits its transfer only without the
                    // buffer. The first drive recorded for a name is kept.
                    var lBackupDriveMapping = new Dictionary<string, string>();

                    logger.Info(logSource, "Find OS drive Old PC");
                    // The old OS drive is matched case-insensitively against the name that
                    // MigrationEvents.GetOSDrive returns.
                    var lOsDriveOldPCDrivesInfo = pOldPCDrivesInfo.FirstOrDefault(row => string.Equals(row.Name,
                        MigrationEvents.GetOSDrive(), StringComparison.OrdinalIgnoreCase));

                    if (lOsDriveOldPCDrivesInfo == null)
                    {
                        logger.Info(logSource, "OS drive not found on old PC");
                    }
                    else
                    {
                        logger.Info(logSource, "Found OS drive. Mapping OS drive");
                        // Any exception from the duplicate lookup or the size reduction is logged
                        // as a warning and skipped, so the OS drive is mapped either way.
                        try
                        {
                            var lOsDriveDuplicate = GetDuplicateDrives()
                                .FirstOrDefault(duplicate => duplicate.Value.Item1.Item1.StartsWith(lOsDriveOldPCDrivesInfo.Name, StringComparison.OrdinalIgnoreCase))
                                .Value;

                            if (lOsDriveDuplicate != null)
                            {
                                if (lOsDriveDuplicate.Item2 > 0)
                                {
                                    logger.InfoFormat(logSource, "Reducing transfer size for old PC drive {0} by {1}", lOsDriveOldPCDrivesInfo.Name,
                                        lOsDriveDuplicate.Item2);
                                    ReduceTransferSize(lOsDriveOldPCDrivesInfo, lOsDriveDuplicate);
                                }
                            }
                        }
                        catch
                        {
                            logger.Warn(logSource, "Unable to update sizes wrt duplicate check as drive permutation is not set");
                        }
                        // The old OS drive always goes to the new OS drive root, whatever space is
                        // left there.
                        SetIndividualDriveMap(lOsDriveOldPCDrivesInfo, pNewPCOsDrive, pNewPCOsDrive, ref lDriveLetterToGuidMap, ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                    }

                    #endregion

                    #region Map fixed drives with duplicate drives

                    // Walks pOldPCDrivesInfo by index from its last entry to its first; each pass
                    // looks at the entry at position count - 1.
                    var lMultipleDriveMappingCount = pOldPCDrivesInfo.Count;

                    while (lMultipleDriveMappingCount > 0)
                    {
                        logger.Info(logSource, "Mapping drives according to duplicates found");
                        // With no duplicates at all, the whole stage stops.
                        if (GetDuplicateDrives().Count <= 0) break;

                        try
                        {
                            var lDuplicateDrives = GetDuplicateDrives().Values.ToList();

                            // Candidates are duplicates whose old-side path starts with this
                            // drive's name, largest duplicate first. The drive therefore follows
                            // its biggest share of duplicate data when space allows.
                            foreach (var duplicatePCDriveInfo in lDuplicateDrives
                                .FindAll(duplicate => duplicate.Item1.Item1.StartsWith(pOldPCDrivesInfo[lMultipleDriveMappingCount - 1].Name, StringComparison.OrdinalIgnoreCase))
                                .OrderByDescending(duplicate => duplicate.Item2)
                                .ToList())
                            {
                                // The target drive is the first three characters of the new-side
                                // path, upper-cased: d:\Users\Shared gives D:\. A key missing from
                                // lDriveSize throws and lands in the catch below.
                                var lNewDriveLetter = duplicatePCDriveInfo.Item1.Item2.ToUpper().Substring(0, 3);

                                // This check strictly compares raw free space with the full
                                // transfer size and keeps no buffer; 100 GB free against 100 GB to
                                // move does not fit.
                                if (lDriveSize[lNewDriveLetter] > pOldPCDrivesInfo[lMultipleDriveMappingCount - 1].TransferSize)
                                {
                                    // The transfer size is reduced by the duplicate before
                                    // mapping. The drive goes to the duplicate's full new-side
                                    // path, not just its root. Only the first candidate that fits
                                    // is used.
                                    ReduceTransferSize(pOldPCDrivesInfo[lMultipleDriveMappingCount - 1], duplicatePCDriveInfo);
                                    SetIndividualDriveMap(pOldPCDrivesInfo[lMultipleDriveMappingCount - 1],
                                        lNewDriveLetter, duplicatePCDriveInfo.Item1.Item2, ref lDriveLetterToGuidMap, ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                                    break;
                                }

                                logger.Info(logSource, "Not mapping according to highest duplicate as size is not sufficient");
                            }
                        }
                        catch
                        {
                            // Errors such as a missing drive key or an index out of range are
                            // logged, and the stage goes on with the next index.
                            logger.Warn(logSource, "Unable to update sizes wrt duplicate check as drive permutation is not set");
                        }

                        lMultipleDriveMappingCount--;
                    }

                    #endregion

                    #region Map drives according to drives filter earlier

                    // A drive qualifies when a new drive with the same name has free space minus
                    // buffer of at least its transfer size. Example: 200 GB free, a 10% buffer and
                    // a 10 GB cap give a buffer of min(20, 10) = 10 GB, so up to 190 GB fits.
                    logger.Info(logSource, "Finding all fixed drives for which name matches and sizes are accomodating");
                    // Both lists are worked out from the space left in lDriveSize, so space used by
                    // the mappings above is counted here.
                    var lFixedDrives = pOldPCDrivesInfo.Where(row => pNewPCDrives.Any(newDrive => newDrive.DriveType == PCDriveType.Fixed && newDrive.Name == row.Name
                        && lDriveSize[newDrive.Name] - Math.Min((long)(lDriveSize[newDrive.Name] * (lPercentDriveSpaceBuffer / 100d)), lMaxDriveSpaceBufferInBytes) >= row.TransferSize)).ToList();

                    logger.Info(logSource, "Finding all non-fixed drives for which name matches and sizes are accomodating");
                    // Non-fixed matches are only worked out here. They are placed later, inside
                    // the search loop, when a drive cannot be placed on a fixed drive. ToList
                    // fixes both lists against the sizes as they stand now.
                    var lNonFixedDrives = pOldPCDrivesInfo.Where(row => pNewPCDrives.Any(newDrive => newDrive.DriveType != PCDriveType.Fixed && newDrive.Name == row.Name
                        && lDriveSize[newDrive.Name] - Math.Min((long)(lDriveSize[newDrive.Name] * (lPercentDriveSpaceBuffer / 100d)), lMaxDriveSpaceBufferInBytes) >= row.TransferSize)).ToList();

                    logger.Info(logSource, "Mapping drives where letters match and size is accomodating, Fixed Drives");
                    // Each qualifying old drive goes to the root of the fixed drive with the same
                    // name.
                    foreach (var drive in lFixedDrives)
                    {
                        logger.Info(logSource, "Mapping drive " + drive.Name + " on old PC to " + drive.Name + " on new PC");
                        SetIndividualDriveMap(drive, drive.Name, drive.Name, ref lDriveLetterToGuidMap, ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                    }

                    #endregion

                    #region Find unmapped drives and map to different drive if space is accommodating

                    // Each pass handles the head of pOldPCDrivesInfo, and the loop ends when the
                    // list is empty. The zero-size branch and the OS-drive fallback remove the
                    // head themselves; the other branches pass the list by ref to
                    // SetIndividualDriveMap.
                    while (pOldPCDrivesInfo.Count > 0)
                    {
                        logger.Info(logSource, "Found unmapped drive.");

                        bool sizeRequirementSatisfied = false;

                        // A zero or negative transfer size skips the search and goes to the else
                        // branch at the end.
                        if (pOldPCDrivesInfo[0].TransferSize > 0)
                        {
                            logger.Info(logSource, "Transfer size is not zero");
                            logger.Info(logSource, "Trying to find drive with sufficient size to map drive.");
                            // New drives are tried in list order, and the first fixed one with
                            // room after its buffer wins.
                            foreach (var currentNewDeviceDrive in pNewPCDrives)
                            {
                                // The buffer is recomputed from the space left now, so it shrinks
                                // as the drive fills.
                                var lNewPCBufferSpaceCurrDevice =
                                    Math.Min((long)(lDriveSize[currentNewDeviceDrive.Name] * (lPercentDriveSpaceBuffer / 100d)), lMaxDriveSpaceBufferInBytes);

                                logger.Info(logSource, "New PC Buffer size = " + lNewPCBufferSpaceCurrDevice);
                                if (currentNewDeviceDrive.DriveType == PCDriveType.Fixed)
                                {
                                    if (currentNewDeviceDrive.Name == pOldPCDrivesInfo[0].Name)
                                    {
                                        logger.Info(logSource, "Found drive where name matches. Drive Name: " + pOldPCDrivesInfo[0].Name);

                                        // A fixed drive with the same name becomes this old
                                        // drive's fallback even if it lacks the space, unless an
                                        // earlier drive was already recorded.
                                        if (!lBackupDriveMapping.ContainsKey(pOldPCDrivesInfo[0].Name))
                                        {
                                            logger.Info(logSource, "Mapping not present in backup drive mapping adding it");
                                            lBackupDriveMapping[pOldPCDrivesInfo[0].Name] = currentNewDeviceDrive.Name;
                                        }
                                    }

                                    if (lDriveSize[currentNewDeviceDrive.Name] - lNewPCBufferSpaceCurrDevice >= pOldPCDrivesInfo[0].TransferSize)
                                    {
                                        logger.Info(logSource, "Found drive which has sufficient size.");
                                        // Free space still equal to AvailableFreeSpace means
                                        // nothing has yet been taken from this drive in
                                        // lDriveSize, so the old drive gets the root. Otherwise it
                                        // gets its own folder path under the root.
                                        if (lDriveSize[currentNewDeviceDrive.Name] == currentNewDeviceDrive.AvailableFreeSpace)
                                        {
                                            logger.Info(logSource, pOldPCDrivesInfo[0].Name + " mapped to " + currentNewDeviceDrive.Name);
                                            SetIndividualDriveMap(pOldPCDrivesInfo[0], currentNewDeviceDrive.Name, currentNewDeviceDrive.Name, ref lDriveLetterToGuidMap, ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                                        }
                                        else
                                        {
                                            logger.InfoFormat(logSource, pOldPCDrivesInfo[0].Name + " mapped to " + string.Format(lCombinedDriveString, pOldPCDrivesInfo[0].Name[0]), new object[0]);
                                            SetIndividualDriveMap(pOldPCDrivesInfo[0], currentNewDeviceDrive.Name,
                                                currentNewDeviceDrive.Name + string.Format(lCombinedDriveString, pOldPCDrivesInfo[0].Name[0]),
                                                ref lDriveLetterToGuidMap, ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                                        }
                                        sizeRequirementSatisfied = true;
                                        break;
                                    }
                                    // A drive that fits the transfer only when its buffer is
                                    // ignored is kept as the fallback, again only if none is
                                    // recorded yet.
                                    if (lDriveSize[currentNewDeviceDrive.Name] >= pOldPCDrivesInfo[0].TransferSize)
                                    {
                                        logger.Info(logSource,
                                            "New PC has space to accomodate old PC transfer size but does not satisfy buffer space requirement. Saving the mapping to backup drive mapping");

                                        if (!lBackupDriveMapping.ContainsKey(pOldPCDrivesInfo[0].Name))
                                        {
                                            logger.Info(logSource, "Mapping not present in backup drive mapping adding it");
                                            logger.Info(logSource, "New PC path = " + currentNewDeviceDrive.Name + "Old PC Drive = " + pOldPCDrivesInfo[0].Name);
                                            lBackupDriveMapping[pOldPCDrivesInfo[0].Name] = currentNewDeviceDrive.Name;
                                        }
                                    }
                                }
                            }

                            if (!sizeRequirementSatisfied)
                            {
                                logger.Info(logSource, "Mapping to non-fixed drive types with matching names and accomodating sizes.");
                                // Every pending same-name non-fixed match found earlier is placed
                                // at once, not just the head drive.
                                foreach (var nonfixedOldDriveInfo in lNonFixedDrives)
                                {
                                    logger.Info(logSource, "Mapping drive " + nonfixedOldDriveInfo.Name + " to non-fixed drive " + nonfixedOldDriveInfo.Name);
                                    SetIndividualDriveMap(nonfixedOldDriveInfo, nonfixedOldDriveInfo.Name, nonfixedOldDriveInfo.Name, ref lDriveLetterToGuidMap, ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                                    sizeRequirementSatisfied = true;
                                }

                                // The list is cleared so these matches are placed at most once,
                                // however many passes the loop makes.
                                lNonFixedDrives.Clear();

                                if (!sizeRequirementSatisfied)
                                {
                                    logger.Info(logSource, "Trying to map to non-fixed drive which has sufficient free space.");
                                    // This second search covers only non-fixed new drives and uses
                                    // the same buffer rule and root-or-folder choice as the fixed
                                    // search.
                                    foreach (var currentNewDeviceDrive in pNewPCDrives)
                                    {
                                        var lNewPCBufferSpaceCurrDevice =
                                            Math.Min((long)(lDriveSize[currentNewDeviceDrive.Name] * (lPercentDriveSpaceBuffer / 100d)), lMaxDriveSpaceBufferInBytes);

                                        if (currentNewDeviceDrive.Name == pOldPCDrivesInfo[0].Name)
                                        {
                                            if (currentNewDeviceDrive.DriveType != PCDriveType.Fixed)
                                            {
                                                logger.Info(logSource, "Found drives with matching names. Drive name: " + pOldPCDrivesInfo[0].Name);
                                                if (!lBackupDriveMapping.ContainsKey(pOldPCDrivesInfo[0].Name))
                                                {
                                                    logger.Info(logSource, "Mapping not present in backup drive mapping adding it");
                                                    lBackupDriveMapping[pOldPCDrivesInfo[0].Name] = currentNewDeviceDrive.Name;
                                                }
                                            }
                                        }

                                        if (currentNewDeviceDrive.DriveType != PCDriveType.Fixed)
                                        {
                                            if (lDriveSize[currentNewDeviceDrive.Name] - lNewPCBufferSpaceCurrDevice >=
                                                pOldPCDrivesInfo[0].TransferSize)
                                            {
                                                if (lDriveSize[currentNewDeviceDrive.Name] == currentNewDeviceDrive.AvailableFreeSpace)
                                                {
                                                    logger.Info(logSource, "Mapping drive " + pOldPCDrivesInfo[0].Name + " to non-fixed drive " +
                                                         currentNewDeviceDrive.Name);
                                                    SetIndividualDriveMap(pOldPCDrivesInfo[0], currentNewDeviceDrive.Name,
                                                         currentNewDeviceDrive.Name, ref lDriveLetterToGuidMap,
                                                         ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                                                }
                                                else
                                                {
                                                    logger.InfoFormat(logSource, "Mapping drive " + pOldPCDrivesInfo[0].Name + " to non-fixed drive " +
                                                         pOldPCDrivesInfo[0].Name,
                                                         currentNewDeviceDrive.Name + string.Format(ConfigReader.GetValue(SettingScope.Configuration, "MigrationCombinedDriveString", true), pOldPCDrivesInfo[0].Name[0]));

                                                    SetIndividualDriveMap(pOldPCDrivesInfo[0], currentNewDeviceDrive.Name,
                                                         currentNewDeviceDrive.Name + string.Format(lCombinedDriveString, pOldPCDrivesInfo[0].Name[0]),
                                                         ref lDriveLetterToGuidMap, ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                                                }

                                                sizeRequirementSatisfied = true;
                                                break;
                                            }
                                        }

                                        // As with fixed drives, a non-fixed drive that fits only
                                        // without its buffer is recorded as a fallback.
                                        if (currentNewDeviceDrive.DriveType != PCDriveType.Fixed)
                                        {
                                            if (lDriveSize[currentNewDeviceDrive.Name] >= pOldPCDrivesInfo[0].TransferSize)
                                            {
                                                logger.Info(logSource, "New PC has space to accomodate old PC transfer size but does not satisfy buffer space requirement. Saving the mapping to backup drive mapping");
                                                if (!lBackupDriveMapping.ContainsKey(pOldPCDrivesInfo[0].Name))
                                                {
                                                    logger.Info(logSource, "Mapping not present in backup drive mapping adding it");
                                                    logger.Info(logSource, "New PC path = " + currentNewDeviceDrive.Name + "Old PC Drive = " + pOldPCDrivesInfo[0].Name);
                                                    lBackupDriveMapping[pOldPCDrivesInfo[0].Name] = currentNewDeviceDrive.Name;
                                                }
                                            }
                                        }
                                    }

                                    if (!sizeRequirementSatisfied)
                                    {
                                        logger.Info(logSource, "No found drive found that has sufficient free space. Map drive which have matching names");
                                        // Places the head drive on its recorded fallback root,
                                        // with no space check. The indexer throws
                                        // KeyNotFoundException if the head has no fallback entry,
                                        // and that ends the run through the outer catch.
                                        while (lBackupDriveMapping.Count > 0)
                                        {
                                            if (lBackupDriveMapping[pOldPCDrivesInfo[0].Name] != null)
                                            {
                                                logger.Info(logSource, "Mapping drive " + pOldPCDrivesInfo[0].Name + " to drive " +
                                                       lBackupDriveMapping[pOldPCDrivesInfo[0].Name]);
                                                SetIndividualDriveMap(pOldPCDrivesInfo[0],
                                                       lBackupDriveMapping[pOldPCDrivesInfo[0].Name],
                                                       lBackupDriveMapping[pOldPCDrivesInfo[0].Name],
                                                       ref lDriveLetterToGuidMap, ref lDriveSize, ref pOldPCDrivesInfo, ref lBackupDriveMapping);
                                                sizeRequirementSatisfied = true;
                                            }
                                        }

                                        if (!sizeRequirementSatisfied)
                                        {
                                            logger.Info(logSource, "No match found for drive. Mapping to OS drive.");

                                            // Last resort: a folder for the old drive's letter
                                            // under the new OS drive. lDriveSize is not lowered
                                            // and SetIndividualDriveMap is not called, so the head
                                            // is removed here directly.
                                            lDriveLetterToGuidMap[pOldPCDrivesInfo[0].Name] = pNewPCOsDrive + string.Format(lCombinedDriveString, pOldPCDrivesInfo[0].Name[0]);

                                            pOldPCDrivesInfo.Remove(pOldPCDrivesInfo[0]);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A drive with nothing to move is not searched for. It is pointed at
                            // its folder under the new OS drive, recorded in lMappedDrives and
                            // removed.
                            logger.WarnFormat(logSource, "Old PC drive: {0} unmapped as transfer size is 0.", pOldPCDrivesInfo[0].Name);
                            lDriveLetterToGuidMap[pOldPCDrivesInfo[0].Name] = pNewPCOsDrive + string.Format(lCombinedDriveString, pOldPCDrivesInfo[0].Name[0]);
                            lMappedDrives.Add(pOldPCDrivesInfo[0].Name);
                            pOldPCDrivesInfo.Remove(pOldPCDrivesInfo[0]);
                        }
                    }

                    #endregion
                }

                #endregion

                logger.Info(logSource, "Persisting drive mapping in database");

                // Hands on the new drives, the finished letter map and the list of zero-size
                // drives.
                PopulateDriveMappingInfo(pNewPCDrives, lDriveLetterToGuidMap, lMappedDrives);

                // EditDriveMapping runs only for an automatic mapping; it is skipped when a saved
                // mapping was passed in.
                if (pOldPCDrivesMapping == null)
                    EditDriveMapping(DriveList);

                logger.Info(logSource, "End Implementation: MapDrives");
            }
            catch (Exception ex)
            {
                // Every exception in the run, including those from the argument checks, is logged
                // with its full message and stack trace.
                logger.ErrorFormat(logSource, "Drive mapping failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(ex), ex.StackTrace);

                // The caught exception is rethrown as a CdmException with the DriveMappingFailed
                // code. It is not passed to the new exception; only its message text is.
                throw new CdmException((int)ErrorTypes.DriveMappingFailed, "Exception: " + MigrationEvents.GetFullExceptionMessage(ex), false, new string[0]);
            }
            finally
            {
                // The flag is cleared on every exit from the try, so a failed run does not block
                // later calls.
                removableFetched = false;
            }
        }
    }
}
