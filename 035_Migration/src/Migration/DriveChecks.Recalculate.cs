namespace Migration
{
    using System.Collections.Generic;
    using App.Markers;

    /// <summary>
    /// Members of the drive checks that 025's migration info worker calls.
    /// </summary>
    public static partial class DriveChecks
    {
        /// <summary>
        /// Progress (0-100) of the migration info step; the worker adds to it as each part is
        /// fetched and reports it in its status messages.
        /// </summary>
        public static int Progress;

        /// <summary>
        /// A space recalculation asked by the core on the new PC: the mapping given is stored, and a
        /// rescan asks the old PC again for its drives ("RecalculateSpaceInfo" gathers them anew).
        /// The selected and deselected common files are not used by the drive checks.
        /// </summary>
        public static void Recalculate(bool reScanDrives, List<FolderInfo> selectedCommonFiles, List<FolderInfo> deselectedCommonFiles, List<DriveMap> driveMapping)
        {
            EditDriveMapping(driveMapping);
            if (reScanDrives)
            {
                MigrationEvents.SendDriveInfoRequest(true, "RecalculateSpaceInfo");
            }
        }
    }
}
