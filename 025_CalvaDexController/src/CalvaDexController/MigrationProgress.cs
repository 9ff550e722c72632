using System.Collections.Generic;
using System.Linq;
using System.Threading;
using App.Markers;
using MessageRouting;
using Migration;

namespace CalvaDexController
{
    /// <summary>The size of the running migration as the migration worker's estimate reads it.</summary>
    public static class MigrationProgress
    {
        /// <summary>Set when the estimate of the running migration is available; a stop resets it.</summary>
        public static readonly ManualResetEvent EstimatedTimeAvailableEvent = new ManualResetEvent(false);

        /// <summary>
        /// Bytes to migrate from the selected old PC drives, as the migration-info step measured them
        /// (its DriveSpaceInfo); -1 while it has not.
        /// </summary>
        public static long TotalSizeForMigration
        {
            get
            {
                List<OldPCDriveInfo> drives = DriveChecks.DriveSettingsInstance?.IndividualDriveInfoOldPC;
                if (drives == null)
                {
                    return -1;
                }
                return drives.Where(drive => MigrationContext.Instance.SelectedDrives.Contains(drive.DriveLetterOnOldPC)).Sum(drive => drive.SpaceNeededForMigrationInBytes);
            }
        }
    }

    /// <summary>The file transfer tool's server: the new PC asks the old PC to stop it, the old PC stops its own.</summary>
    public static class ServerProcessIntegration
    {
        public static void Stop()
        {
            if (MessageRouting.MigrationState.Instance.IsNewPC)
            {
                FileChannelClient.Instance.StopServer();
            }
            else
            {
                FileChannelServer.Instance.StopHttpServers();
            }
        }
    }

    /// <summary>The user profiles the migration read of both PCs.</summary>
    public static class UserProfileManager
    {
        /// <summary>Drops the profiles read for the ended migration; the next one reads them again.</summary>
        public static void ReleaseObject()
        {
            MigrationSettings.OldPCUserAccounts = null;
            MigrationSettings.NewPCUserAccounts = null;
        }
    }
}
