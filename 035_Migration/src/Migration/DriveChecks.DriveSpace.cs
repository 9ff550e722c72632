/*
 * Writes drive data for the current migration to repositories and builds the in-memory drive space
 * lists in the shared static DriveSettingsInstance. EditDriveMapping stores old-to-new drive
 * mappings, and SaveDriveSpaceInfo stores how much of each new-PC drive is occupied. Both insert
 * every entry when no rows are stored yet, and otherwise update the stored rows.
 * CalculateDriveSpaceInfo replaces DriveSettingsInstance with fresh new-PC and old-PC lists.
 * UpdateOldPCDriveSpaceInfo writes one entry back into that old-PC list, so
 * CalculateDriveSpaceInfo must run first.
 */
namespace Migration {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public static partial class DriveChecks {
        /// <summary>
        /// Reports DriveMappingCompleted whenever it returns normally, even when the input is null
        /// and nothing was written; repository or parsing failures propagate without being
        /// reported.
        /// </summary>
        public static void EditDriveMapping(List<DriveMap> driveMapping) {
            logger.Info(logSource, "Start Implementation: EditDriveMapping");
            if (driveMapping != null) {
                using (App.DataTransfer.MigrationHistoryRepository repository = new App.DataTransfer.MigrationHistoryRepository())
                {
                    // With no stored rows of the current migration every entry is inserted, otherwise its rows are
                    // only updated; an incoming mapping whose old drive has no stored row is never
                    // inserted in this path.
                    List<App.DataTransfer.DriveMapping> existingMappings = repository.GetHistoryByContext();
                    if (existingMappings.Count == 0) {
                        logger.Info(logSource, "No existing drive mapping found. Inserting the entries to database");
                        foreach (var mapping in driveMapping) {
                            var record = new App.DataTransfer.DriveMapping();
                            // Convert.ToInt32 throws if the current migration id cannot be
                            // converted, and that happens before anything is inserted for this
                            // entry.
                            record.MigrationId = Convert.ToInt32(App.DataTransfer.MigrationInfo.Current.MigrationId);
                            record.OldPCDrive = mapping.OldPCDriveLetter;
                            record.NewPCDrive = mapping.NewPCDrivePath;
                            record.OldPCDriveType = mapping.OldPCDriveType.ToString();
                            record.NewPCDriveType = mapping.NewPCDriveType.ToString();
                            record.OldPCDriveSize = mapping.OldPCDriveSize.ToString();
                            record.NewPCDriveSize = mapping.NewPCDriveSize.ToString();
                            // Inserted rows are always marked selected, whatever mapping.Selected
                            // holds; only the update branch copies Selected.
                            record.Selected = true;
                            repository.Insert(record);
                        }
                    } else {
                        // DriveList is replaced only in the update branch, so a first save by
                        // insert leaves it unchanged.
                        DriveList = driveMapping;
                        foreach (var existing in existingMappings) {
                            // Stored rows are matched only by the first character after trimming,
                            // so "c:\" matches an incoming letter "C" (case is ignored). An empty
                            // or whitespace OldPCDrive makes Substring throw.
                            logger.Info(logSource, "Existing Drive Map for old PC drive:" + existing.OldPCDrive.Trim().Substring(0, 1));
                            foreach (var mapping in driveMapping) {
                                if (existing.OldPCDrive.Trim().Substring(0, 1).Equals(mapping.OldPCDriveLetter, StringComparison.OrdinalIgnoreCase)) {
                                    logger.Info(logSource,
                                        string.Concat(
                                            "Editing Drive Map for old PC drive:",
                                            existing.OldPCDrive.Trim().Substring(0, 1),
                                                " Drive Mapped to:",
                                                mapping.NewPCDrivePath, 
                                                " Drive Selected: ", 
                                                mapping.Selected.ToString(CultureInfo.InvariantCulture)
                                        )
                                    );
                                    // The stored old drive is overwritten with the bare incoming
                                    // letter, e.g. "C:\" becomes "C". The drive type columns are
                                    // never updated here.
                                    existing.OldPCDrive = mapping.OldPCDriveLetter;
                                    existing.NewPCDrive = mapping.NewPCDrivePath;
                                    existing.NewPCDriveSize = mapping.NewPCDriveSize.ToString();
                                    existing.OldPCDriveSize = mapping.OldPCDriveSize.ToString();
                                    existing.Selected = mapping.Selected;

                                    repository.Update(existing);
                                    // Only the first incoming mapping with a matching letter is
                                    // applied to each stored row; later duplicates for the same
                                    // letter are ignored.
                                    break;
                                }
                            }
                        }
                    }
                }
            } else {
                logger.Warn(logSource, "driveMapping is null. Set DriveMapping Failed");
            }
            StatusReporter.Report(MigrationStatusCodes.NewPCMigrationStatus.DriveMappingCompleted.ToString());
            logger.Info(logSource, "End Implementation: EditDriveMapping");
        }
        /// <summary>
        /// Unlike EditDriveMapping, a null list throws instead of being logged and skipped.
        /// </summary>
        public static void SaveDriveSpaceInfo(List<DriveData> drivesInformation) {
            logger.Info(logSource, "Start Implementation: SaveDriveSpaceInfo");
            if (drivesInformation == null)
                throw new ArgumentNullException("drivesInformation");
            using (App.DataTransfer.MigrationQueryRepository repository = new App.DataTransfer.MigrationQueryRepository()) {
                List<App.DataTransfer.DriveSpaceInfo> existingDrives = repository.GetList();
                if (existingDrives.Count == 0) {
                    logger.Info(logSource, "No existing drive space found. Inserting the entries to database");
                    foreach (var drive in drivesInformation) {
                        var record = new App.DataTransfer.DriveSpaceInfo();
                        record.MigrationId = Convert.ToInt32(App.DataTransfer.MigrationInfo.Current.MigrationId);
                        record.NewPCDrive = drive.Name;
                        // Occupied size is total minus free, e.g. TotalSize 500 and
                        // AvailableFreeSpace 120 give 380, in the units DriveData uses.
                        record.NewPCDriveOccupiedSize = drive.TotalSize - drive.AvailableFreeSpace;
                        record.NewPCDriveTotalSize = drive.TotalSize;
                        repository.Insert(record);
                    }
                } else {
                    foreach (var drive in drivesInformation) {
                        // The name match is exact and case-sensitive, so "C:\" and "c:\" would
                        // become separate rows. Stored rows whose drive is absent from the input
                        // are left as they are.
                        var existingRecord = existingDrives.FirstOrDefault(record => record.NewPCDrive == drive.Name);
                        if (existingRecord != null) {
                            logger.Info(logSource, "Updating existing drive space info");
                            existingRecord.NewPCDrive = drive.Name;
                            existingRecord.NewPCDriveOccupiedSize = drive.TotalSize - drive.AvailableFreeSpace;
                            existingRecord.NewPCDriveTotalSize = drive.TotalSize;

                            repository.Update(existingRecord);
                        } else {
                            logger.Info(logSource, "Drive space info details not found. Adding new entry");
                            var newRecord = new App.DataTransfer.DriveSpaceInfo();
                            newRecord.MigrationId = Convert.ToInt32(App.DataTransfer.MigrationInfo.Current.MigrationId);
                            newRecord.NewPCDrive = drive.Name;
                            newRecord.NewPCDriveOccupiedSize = drive.TotalSize - drive.AvailableFreeSpace;
                            newRecord.NewPCDriveTotalSize = drive.TotalSize;

                            repository.Insert(newRecord);
                        }
                    }
                }
            }
            logger.Info(logSource, "End Implementation: SaveDriveSpaceInfo");
        }
        /// <summary>
        /// DriveSettingsInstance is replaced before any checks, so a failure leaves a fresh, partly
        /// filled instance in place. Every exception, including the null checks, is logged and
        /// rethrown as CdmException with FetchMigrationInformationFailed.
        /// </summary>
        public static void CalculateDriveSpaceInfo(List<DriveData> existingDrives, List<DriveData> newDrives) {
            DriveSettingsInstance = new DriveSettings();
            logger.Info(logSource, "Start Implementation: CalculateDriveSpaceInfo");
            try {
                logger.Info(logSource, "Generating drive space info for new PC drives");
                DriveSettingsInstance.IndividualDriveInfoNewPC = new List<NewPCDriveSpace>();
                // The parameter name in the exception differs from the argument name; it is caught
                // below and rethrown as CdmException with code 2601.
                if (newDrives == null) throw new ArgumentNullException("NewPCDriveInfo");
                foreach (var drive in newDrives)
                {
                    var newPCDrives = DriveSettingsInstance.IndividualDriveInfoNewPC;
                    var driveSpace = new NewPCDriveSpace();
                    // A name that is empty after trimming makes Substring throw, and that
                    // exception is wrapped by the catch below.
                    driveSpace.DriveLetterOnNewPC = drive.Name.Trim().Substring(0, 1);
                    // The "available" field holds free space, not total size, while used space is
                    // total minus free, e.g. TotalSize 500 and AvailableFreeSpace 120 give 120
                    // available and 380 used.
                    driveSpace.TotalSpaceAvailableInBytesNewPC = drive.AvailableFreeSpace;
                    driveSpace.SpaceUsedInBytesNewPC = drive.TotalSize - drive.AvailableFreeSpace;
                    driveSpace.DriveType = drive.DriveType;
                    newPCDrives.Add(driveSpace);
                }

                logger.Info(logSource, "Generating drive space info for old PC drives");
                DriveSettingsInstance.IndividualDriveInfoOldPC = new List<MigrationDrive>();
                // This check runs after the new-PC list is filled, so a null existingDrives leaves
                // that list populated and the old-PC list empty before the wrap and rethrow.
                if (existingDrives == null) throw new ArgumentNullException("OldPCDriveInfo");
                foreach (var drive in existingDrives) {
                    var oldPCDrives = DriveSettingsInstance.IndividualDriveInfoOldPC;
                    var driveSpace = new MigrationDrive();
                    driveSpace.DriveLetterOnOldPC = drive.Name.Trim().Substring(0, 1);
                    // The space needed on the new PC is the drive's transfer size, and no space is
                    // allocated yet (AllocatedSpace is zero).
                    driveSpace.SpaceNeededForMigrationInBytes = drive.TransferSize;
                    driveSpace.AllocatedSpace = 0L;
                    driveSpace.DriveType = drive.DriveType;
                    oldPCDrives.Add(driveSpace);
                }
            }
            catch (Exception exception)
            {

                logger.Error(logSource, 
                "Calculation of drive space information failed due to Exception={0}. StackTrace: {1}", 
                    MigrationEvents.GetFullExceptionMessage(exception), 
                    exception.StackTrace);
                throw new CdmException((int)ErrorTypes.FetchMigrationInformationFailed,
                    string.Concat("Exception: ", MigrationEvents.GetFullExceptionMessage(exception)),
                    false,
                    new string[0]);
            }
            logger.Info(logSource, "End Implementation: CalculateDriveSpaceInfo");
        }
        /// <summary>
        /// An index of -1 is skipped without a change, the value FindIndex-style lookups return for
        /// "not found". Any other index outside IndividualDriveInfoOldPC makes the list indexer
        /// throw.
        /// </summary>
        private static void UpdateOldPCDriveSpaceInfo(MigrationDrive drive, int index) {
            logger.Debug(logSource, "Start Implementation: UpdateOldPCDriveSpaceInfo", new object[0]);
            if (index != -1)
            {
                logger.Debug(logSource, 
                string.Concat(
                "Index not null. updating drive space info. ", 
                drive.DriveLetterOnOldPC,
                " ",
                drive.SpaceNeededForMigrationInBytes), new object[0]);

                // Negative sizes are clamped to zero on the passed object itself, e.g. a needed
                // size of -50 becomes 0, so the caller's reference sees the change too.
                if (drive.SpaceNeededForMigrationInBytes < 0L) drive.SpaceNeededForMigrationInBytes = 0L;
                if (drive.AllocatedSpace < 0L) drive.AllocatedSpace = 0L;

                // The slot is replaced by the same object that was clamped, so the list and the
                // caller share that instance.
                DriveSettingsInstance.IndividualDriveInfoOldPC[index] = drive;
            }

            logger.Debug(logSource, "End Implementation: UpdateOldPCDriveSpaceInfo", new object[0]);
        }
    }
}
