/*
 * Gathers the local PC's drive list for migration. FetchDriveInfoList lists ready fixed and
 * removable volumes and uses a WMI walk from physical disk to partition to logical disk to mark
 * fixed volumes on external or USB disks as removable. It also appends mapped network drives read
 * from the logged-in user's registry hive, then caches the result. The cache and several flags are
 * static state shared by every caller, and ClearAllDrives resets them so the next fetch rebuilds
 * from scratch. Building and clearing both hold fetchSyncLock, so a reset waits for a build in
 * progress.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Collections.Generic;
using MimeLio.Common;
using Microsoft.Win32;

namespace Migration
{
    public static partial class DriveChecks
    {
        /// <summary>
        /// Stays null until filled; OldPCDrives then falls back to a new empty list on each read,
        /// so items added to that fallback are not kept.
        /// </summary>
        private static List<DriveData> pendingDrives;
        private static List<DriveData> currentDrives;
        /// <summary>The old PC's drives, as its drive information arrived (empty before).</summary>
        public static List<DriveData> OldPCDrives => pendingDrives ?? new List<DriveData>();
        public static List<DriveMap> DriveList;
        public static DriveSettings DriveSettingsInstance;
        /// <summary>
        /// These flags and driveLookup are returned to their initial values by ClearAllDrives.
        /// </summary>
        public static bool DrivesCached = false;
        private static bool isDuplicateCheckComplete = false;
        private static bool removableFetched = false;
        private static Dictionary<string, List<FileRecord>> driveLookup;
        /// <summary>Level 1 contents of the old PC drives, as received with its drive info.</summary>
        public static Dictionary<string, List<FileRecord>> DrivesLevel1Contents { get => MigrationSettings.DrivesLevel1Contents; set => MigrationSettings.DrivesLevel1Contents = value; }
        /// <summary>
        /// Null means not built; FetchDriveInfoList fills it once and hands out copies until
        /// ClearAllDrives sets it back to null.
        /// </summary>
        private static List<DriveData> cachedDrives;
        private static List<DriveData> cachedNetworkDrives;

        private static readonly ILogger logger = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSource = typeof(DriveChecks);
        /// <summary>
        /// Both settings are parsed once, when the class is first used, so later config changes are
        /// not seen in the running process; text other than true or false makes Boolean.Parse throw
        /// during type initialization.
        /// </summary>
        private static readonly bool fetchNetworkDrives = Boolean.Parse(ConfigReader.GetConfiguration(SettingScope.PCMigration, "FetchNetworkDrives", true));
        private static readonly bool fetchRemovableDrives = Boolean.Parse(ConfigReader.GetConfiguration(SettingScope.PCMigration, "FetchRemovableDrives", true));

        public static int DriveRefreshCount = 0;

        private static readonly object fetchLock = new object();
        /// <summary>
        /// Guards building and reading cachedDrives; ClearAllDrives also takes it, after clearLock.
        /// </summary>
        private static readonly object fetchSyncLock = new object();
        private static readonly object clearLock = new object();

        static int refreshCounter = 0;
      
        /// <summary>
        /// Checks if the drive is removable or not
        /// </summary>
        /// <param name="driveLetter">Drive Name e.g. C:\</param>
        /// <returns>True if it is removable else false</returns>
        public static bool CheckIfDriveIsRemovable(string driveLetter)
        {
            logger.Info(logSource, "Start Implementation: CheckIfDriveIsRemovable. Drive letter: " + driveLetter);
            var IsRemovable = false;
            // Backslashes are trimmed so "E:\" becomes "E:", the form of the Win32_LogicalDisk
            // DeviceID compared below.
            driveLetter = driveLetter.Trim('\\');
            // A drive letter mapped to a folder (setting DriveLetterFolders) has no disk behind it.
            if (DriveLetterMap.Folders.ContainsKey(driveLetter))
            {
                return false;
            }
            // Walks every physical disk, its partitions and their logical disks; the result is
            // true when a logical disk matches the letter and its physical disk's MediaType
            // mentions external or its InterfaceType mentions usb, e.g. a stick on E: with
            // InterfaceType "USB".
            ManagementObjectSearcher deviceCollection = new ManagementObjectSearcher("select DeviceID, MediaType,InterfaceType from Win32_DiskDrive");

            foreach (ManagementObject drive in deviceCollection.Get())
            {
                foreach (ManagementObject partition in new ManagementObjectSearcher($"associators of {{Win32_DiskDrive.DeviceID='{drive["DeviceID"]}'}} where AssocClass = Win32_DiskDriveToDiskPartition").Get())
                {
                    if (partition != null)
                    {
                        foreach (ManagementObject disk in new ManagementObjectSearcher($"associators of {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} where AssocClass= Win32_LogicalDiskToPartition").Get())
                        {
                            if (disk != null)
                            {
                                ManagementObjectCollection colLogicalDisks = new ManagementObjectSearcher($"select DeviceID from Win32_LogicalDisk where Name='{disk["Name"]}'").Get();
                                // First takes the Win32_LogicalDisk with that Name; an empty
                                // result would throw InvalidOperationException.
                                ManagementObject oLogicalDisk = colLogicalDisks.Cast<ManagementObject>().First();
                                // Both sides are lowered, so "e:" and "E:" match.
                                if (driveLetter.ToLower().Equals(oLogicalDisk["DeviceID"].ToString().ToLower()))
                                {
                                    if (drive["MediaType"].ToString().ToLower().Contains("external") || drive["InterfaceType"].ToString().ToLower().Contains("usb"))
                                    {
                                        IsRemovable = true;
                                        // The break leaves only the logical-disk loop; the outer
                                        // loops keep scanning, and IsRemovable is never set back
                                        // to false.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            logger.Info(logSource, "End Implementation: CheckIfDriveIsRemovable. Drive letter: " + driveLetter + "CheckIfDriveIsRemovable: " + IsRemovable);
            return IsRemovable;
        }

        /// <summary>
        /// Fetches network drive info. 
        /// </summary>
        public static List<DriveData> FetchNetworkDrives()
        {
            logger.Info(logSource, "Start Implementation: FetchNetworkDrives");
            var drivesInfo = new List<DriveData>();

            RegistryKey RegistryKeyDrives = null;

            try
            {
                // Mapped drives are the subkeys under the Network key of the logged-in user's
                // hive, reached through HKEY_USERS by SID rather than through HKEY_CURRENT_USER.
                RegistryKeyDrives =  Microsoft.Win32.Registry.Users.OpenSubKey(MigrationSettings.CurrentLoggedinUserSID + "\\Network");   
            }
            catch (Exception e)
            {
                // A failure to open the key only skips network drives; the method still returns,
                // with an empty list.
                logger.Error(logSource, "FetchDriveInfoList - Unable to open registry sub key. Skipping network drives", e);
            }
            
            // OpenSubKey returns null when the key is absent, e.g. for a user with no mapped
            // drives.
            if (RegistryKeyDrives != null)
            {
                foreach (string driveName in RegistryKeyDrives.GetSubKeyNames())
                {
                    logger.Debug(logSource, "Network drive name: " + driveName);
                    // Only the subkey name is recorded; format, size and free space stay unset for
                    // network entries.
                    drivesInfo.Add(new DriveData { Name = driveName, DriveType = PCDriveType.Network, IsOsDrive = false });
                }
            }
            else
            {
                logger.Info(logSource, "FetchDriveInfoList - registry key is null. Skipping network drives");
            }
            logger.Info(logSource, "End Implementation: FetchNetworkDrives");
            return drivesInfo;
        }
        
        public static List<DriveData> FetchDriveInfoList(bool filterData)
        {
            logger.Info(logSource, "Start Implementation: FetchDriveInfoList");
            lock (fetchSyncLock)
                try
                {
                        // The cache is built once per reset; later calls ignore filterData and
                        // return whatever the first build included.
                        if (cachedDrives == null)
                        {
                            string installDrive = MigrationEvents.GetOSDrive();
                            var driveInfoList = DriveLetterMap.GetDrives();
                            
                            cachedDrives = new List<DriveData>();

                            logger.Info(logSource, "Restricting drive list to drives of type Fixed, Network and Removable");
                            foreach (var driveInfo in driveInfoList)
                            {
                                // Fixed drives always pass; removable ones pass when filterData is
                                // true, or when it is false and FetchRemovableDrives is on. Other
                                // DriveInfo types such as CD-ROM or network volumes are dropped
                                // here.
                                if (driveInfo.DriveType == DriveType.Fixed ||
                                    (driveInfo.DriveType == DriveType.Removable && fetchRemovableDrives && !filterData) ||
                                    (driveInfo.DriveType == DriveType.Removable && filterData))
                                {
                                    // Reading the format or size of a drive that is not ready
                                    // would throw, so such drives are logged and skipped.
                                    if (driveInfo.IsReady)
                                    {
                                        logger.Info(logSource, "Found Drive of type " + driveInfo.DriveType.ToString() + ". Drive Name: " + driveInfo.Name);
                                        // Exact string match against the value from GetOSDrive.
                                        if (driveInfo.Name.Equals(installDrive))
                                        {
                                            logger.Info(logSource, "Fetching OS drive and creating DriveInformation object");

                                            // The type is converted by enum name, so PCDriveType
                                            // needs members named like the Fixed or Removable
                                            // DriveType that reached here.
                                            cachedDrives.Add(new DriveData
                                            {
                                                Name = driveInfo.Name,
                                                DriveFormat = driveInfo.DriveFormat,
                                                DriveType = (PCDriveType)Enum.Parse(typeof(PCDriveType), driveInfo.DriveType.ToString()),
                                                IsOsDrive = true,
                                                TotalSize = driveInfo.TotalSize,
                                                AvailableFreeSpace = driveInfo.AvailableFreeSpace
                                            });
                                        }
                                        else
                                        {
                                            PCDriveType drivetype;
                                            // A volume Windows reports as Fixed can still sit on
                                            // an external or USB disk, so WMI decides; a Removable
                                            // volume stays Removable.
                                            if ((driveInfo.DriveType.Equals(DriveType.Fixed)))
                                            {
                                                if (CheckIfDriveIsRemovable(driveInfo.Name))
                                                {
                                                    drivetype = PCDriveType.Removable;
                                                }
                                                else
                                                {
                                                    drivetype = PCDriveType.Fixed;
                                                }
                                            }
                                            else
                                            {
                                                drivetype = PCDriveType.Removable;
                                            }
                                            // Repeats the removable rule with the WMI-derived
                                            // type. With filterData false and FetchRemovableDrives
                                            // off, a USB hard disk D: reported Fixed becomes
                                            // Removable and is left out.
                                            if ((drivetype != PCDriveType.Removable) || (!filterData && fetchRemovableDrives && drivetype == PCDriveType.Removable)
                                                || ((filterData && drivetype == PCDriveType.Removable)))
                                            {
                                                logger.Info(logSource, "Fetching drive and creating DriveInformation object");

                                                cachedDrives.Add(new DriveData
                                                {
                                                    Name = driveInfo.Name,
                                                    DriveFormat = driveInfo.DriveFormat,
                                                    DriveType = drivetype,
                                                    IsOsDrive = false,
                                                    TotalSize = driveInfo.TotalSize,
                                                    AvailableFreeSpace = driveInfo.AvailableFreeSpace,
                                                });
                                            }
                                        }
                                    }

                                    else
                                        logger.Error(logSource, "Unable to add drive " + driveInfo.Name + " to drive info because the drive is not ready");
                                }
                            } 
                           
                            if (fetchNetworkDrives)
                            {
                                logger.Info(logSource, "Network drives to be fetched");
                                //Fetch network drive info. Network drive info is fetched from the registry. Hence it is to be fetched separately and added to the list.
                                var networkDrivesInfo = FetchNetworkDrives();
                                // Network entries go after all local drives.
                                cachedDrives.AddRange(networkDrivesInfo);          
                            }

                            if (filterData)
                            {
                                logger.Info(logSource, "Saving DriveSpaceInfo for new PC");
                                // Drive space is saved only on the filterData path, and only while
                                // the cache is being built.
                                SaveDriveSpaceInfo(cachedDrives);
                            }
                        }
                        else
                        {
                            logger.Info(logSource, "End Implementation: get cached drivesinfo");
                        }

                        logger.Info(logSource, "End Implementation: FetchDriveInfoList");
                        // Returns a new list so callers cannot add to or remove from the cache
                        // itself.
                        return cachedDrives.ToList();
                }
                catch (Exception ex)
                {
                    logger.Error(logSource, string.Format("Fetching drive information failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(ex), ex.StackTrace));
                    logger.Info(logSource, "End Implementation: FetchDriveInfoList");
                    // The exception is logged and rethrown unchanged to the caller.
                    throw;
                }
        }

        public static void ClearAllDrives()
        {
            logger.Info(logSource, "Start Implementation: ClearAllDrives");
            // Taking fetchSyncLock makes the reset wait for any build in FetchDriveInfoList, so
            // the cache is never cleared midway through one.
            lock(clearLock)
                lock(fetchSyncLock)
                {
                    logger.Info(logSource, "Clearing All Drives");
                    // With cachedDrives null, the next FetchDriveInfoList queries the drives
                    // again.
                    cachedDrives = null;
                    cachedNetworkDrives = null;
                    driveLookup = null;
                    DrivesCached = false;
                    isDuplicateCheckComplete = false;
                    removableFetched = false;
                }
            logger.Info(logSource, "End Implementation: ClearAllDrives");
        }
    }
}
