using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Migration
{
    /// <summary>
    /// Functionality to get size of all directories on the drive recursively
    /// </summary>
    public sealed class FolderSizeCalculator : IRemoteClient
    {
        /// <summary>
        /// Access to the file system and the settings of the logged in user
        /// </summary>
        private readonly IWorkspace workspace;

        /// <summary>
        /// Quarantined paths that are excluded by default
        /// </summary>
        private readonly HashSet<string> unrestrictedDataPathsExcludedByDefault;

        /// <summary>
        /// Default exclusions for the OS drive and for all other drives, one path per line
        /// </summary>
        private readonly string unrestrictedOverrideForAllFiles = PatternExclusions.GetExclusions("Everything", Choice.First, PropertyStore.Properties);
        private readonly string unrestrictedOverrideForFiles = PatternExclusions.GetExclusions("Everything", Choice.Second, PropertyStore.Properties);

        private static readonly ILogger Logger = LogManager.Instance.GetLogger(null);

        private static readonly Type logSourceType = typeof(FolderSizeCalculator);

        /// <summary>
        /// Size of the user folders included on the OS drive
        /// </summary>
        private static long usersInclusionSize = 0L;

        /// <summary>
        /// True while the user folders are being measured, so their listed sizes stay measured
        /// </summary>
        private bool isComputingUsersInclusionSize;

        /// <summary>
        /// Initializes a new instance of the FolderSizeCalculator class
        /// </summary>
        /// <param name="workspace">Access to the file system and settings</param>
        public FolderSizeCalculator(IWorkspace workspace)
        {
            this.workspace = workspace;
            List<UserProfile> fileBank = UserProfileReader.GetUserProfiles();
            // The quarantined set is read once here, so later changes are not seen by this
            // instance.
            this.unrestrictedDataPathsExcludedByDefault = AntivirusUnifier.GetQuarantineLocations();
        }

        /// <summary>
        /// Get the immediate file and folder node that apepars with in the provided path
        /// </summary>
        /// <param name="pathToParentDirectory">Parent path, or empty to list the drives</param>
        /// <param name="captureSystemExclusions">Capture all system defined default exclusions</param>
        /// <param name="includeSystemFileAndFolder">Include system files and folders</param>
        /// <returns>List of next level files and folder within this path</returns>
        public async Task<List<FileRecord>> GetNextLevelFileSystemEntriesAsync(string pathToParentDirectory, bool captureSystemExclusions = false, bool includeSystemFileAndFolder = false)
        {
            try
            {
                Logger.Info(logSourceType, "Start Implementation: GetNextLevelFileSystemEntries(pathToParentDirectory=<{0}>, captureSystemExclusions={1} includeSystemFileAndFolder={2})", pathToParentDirectory, captureSystemExclusions, includeSystemFileAndFolder);

                // A null or empty path lists the drives with their inclusion sizes, not a folder.
                if (string.IsNullOrEmpty(pathToParentDirectory))
                {
                    return await this.GetDriveInformationAsync().ConfigureAwait(false);
                }

                // The browsing view always removes quarantined entries. The size calculations pass
                // false here instead and subtract quarantined sizes separately.
                return await this.GetFolderInformationAsync(TrimTrailingSlashInPath(pathToParentDirectory), captureSystemExclusions, includeSystemFileAndFolder, true).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Logger.Error(logSourceType, "GetNextLevelFileSystemEntries failed due to Exception={0})", exception);
                throw;
            }
        }

        /// <summary>
        /// Get the immediate file and folder node that appears within the provided path
        /// </summary>
        /// <param name="pathToParentDirectory">Parent path</param>
        /// <param name="captureSystemExclusions">Capture all system defined default exclusions</param>
        /// <param name="includeSystemFileAndFolder">Include system files and folders</param>
        /// <returns>List of next level files and folder within this path</returns>
        Task<List<FileRecord>> IRemoteClient.FetchItemsAsync(string pathToParentDirectory, bool captureSystemExclusions, bool includeSystemFileAndFolder)
        {
            return this.GetNextLevelFileSystemEntriesAsync(pathToParentDirectory, captureSystemExclusions, includeSystemFileAndFolder);
        }

        /// <summary>
        /// Get the size of the included paths on a drive
        /// </summary>
        /// <param name="driveName">Drive name, e.g. C:</param>
        /// <param name="isOSDrive">True if the drive is the OS drive</param>
        /// <returns>Total inclusion size</returns>
        public async Task<long> GetIncludedPathsSizeAsync(string driveName, bool isOSDrive = false)
        {
            Logger.Info(logSourceType, "Start Implementation: GetIncludedPathsSize(driveName=<{0}>, isOSDrive={1})", driveName, isOSDrive);

            List<string> exclusions = new List<string>();
            long totalSize = 0L;

            if (isOSDrive)
            {
                // The OS drive uses the all-files exclusion list, and other drives use the files
                // list. Each list holds one path per line, relative to the drive root.
                if (!string.IsNullOrEmpty(this.unrestrictedOverrideForAllFiles))
                {
                    exclusions = this.unrestrictedOverrideForAllFiles.Split('\n').ToList();
                }

                // This must run before the drive is sized, so the Users folder there already gets
                // the user-data size.
                await this.SetUsersInclusionSizeAsync2(driveName).ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(this.unrestrictedOverrideForFiles))
            {
                exclusions = this.unrestrictedOverrideForFiles.Split('\n').ToList();
            }

            // The exclusion list decides only the folder that is listed, from its first line. An
            // empty list gives a size of 0.
            totalSize += await this.RemoveDefaultExcludedPathsForSizeAsync(driveName, isOSDrive, exclusions, false).ConfigureAwait(false);

            Logger.Info(logSourceType, "Total inclusion size={0} for path=<{1}>", totalSize, driveName);
            Logger.Info(logSourceType, "End Implementation: GetIncludedPathsSize(driveName=<{0}>, isOSDrive={1})", driveName, isOSDrive);
            return totalSize;
        }

        /// <summary>
        /// Compute and remember the size of the user folders on a drive
        /// </summary>
        /// <param name="driveName">Drive name, e.g. C:</param>
        /// <returns>Size of the user folders</returns>
        public async Task<long> SetUsersInclusionSizeAsync2(string driveName)
        {
            Logger.Info(logSourceType, "Start Implementation: SetUsersInclusionSizeAsync(driveName=<{0}>)", driveName);

            long usersSize = 0L;
            // ReadSetting gives one user path per line. Empty lines are dropped, so an empty
            // setting yields an empty list.
            List<string> userPaths = this.workspace.ReadSetting(driveName, false).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (userPaths != null && userPaths.Count > 0)
            {
                this.isComputingUsersInclusionSize = true;
                try
                {
                    usersSize += await this.RemoveDefaultExcludedPathsForSizeAsync(driveName, true, userPaths, true).ConfigureAwait(false);
                }
                finally
                {
                    this.isComputingUsersInclusionSize = false;
                }
            }

            // This field is static, so every instance shares it, and the last call wins.
            // GetIncludedPathsSizeAsync sets it for the OS drive before sizing that drive.
            // GetFolderInformationAsync then uses it for the Users and home folders, so changing
            // the order would put a stale or zero size there.
            usersInclusionSize = usersSize;
            Logger.Info(logSourceType, "Users Inclusion size={0})", usersInclusionSize);
            Logger.Info(logSourceType, "End Implementation: SetUsersInclusionSizeAsync(driveName=<{0}>)", driveName);
            return usersSize;
        }

        /// <summary>
        /// Get the size of the folder that holds the given paths
        /// </summary>
        /// <param name="driveName">Drive name, e.g. C:</param>
        /// <param name="isOSDrive">True if the drive is the OS drive</param>
        /// <param name="paths">Paths relative to the drive</param>
        /// <param name="captureSystemExclusions">Capture all system defined default exclusions</param>
        /// <returns>Summed size of the entries</returns>
        public async Task<long> RemoveDefaultExcludedPathsForSizeAsync(string driveName, bool isOSDrive, List<string> paths, bool captureSystemExclusions)
        {
            Logger.Info(logSourceType, "Start Implementation: RemoveDefaultExcludedPathsForSize(driveName=<{0}>, isOSDrive={1})", driveName, isOSDrive);

            long size = 0L;
            if (paths != null && paths.Count > 0)
            {
                // Only the first path picks the folder to list, and every entry of that folder is
                // summed, not just the listed paths. For example, "Users\Alice" on "C:" lists
                // "C:\Users", while "Windows" lists the drive root "C:".
                string parentPath = !paths[0].Contains("\\") ? driveName : driveName + "\\" + paths[0].Substring(0, paths[0].IndexOf('\\'));
                List<FileRecord> entries = await this.GetFolderInformationAsync(parentPath, captureSystemExclusions, false, false).ConfigureAwait(false);
                // A missing folder gives an empty list, so the size is 0.
                size = entries.Sum(entry => entry.Size);
            }

            Logger.Info(logSourceType, "Final size after removal of default paths={0}", size);
            Logger.Info(logSourceType, "End Implementation: RemoveDefaultExcludedPathsForSize(driveName=<{0}>, isOSDrive={1})", driveName, isOSDrive);
            return size;
        }

        /// <summary>
        /// Remove the trailing backslash of a path
        /// </summary>
        /// <param name="pathToParentDirectory">Path to trim</param>
        /// <returns>Trimmed path</returns>
        private static string TrimTrailingSlashInPath(string pathToParentDirectory)
        {
            Logger.Debug(logSourceType, "Start Implementation: TrimTrailingSlashInPath(pathToParentDirectory=<{0}>)", pathToParentDirectory);

            if (pathToParentDirectory != null && pathToParentDirectory.EndsWith("\\", StringComparison.InvariantCulture))
            {
                // Only one trailing backslash is removed. For example, "C:\" becomes "C:", which
                // is the drive form that the OS-drive checks compare against.
                pathToParentDirectory = pathToParentDirectory.Substring(0, pathToParentDirectory.LastIndexOf("\\", StringComparison.InvariantCulture));
            }

            Logger.Debug(logSourceType, "End Implementation: TrimTrailingSlashInPath(pathToParentDirectory=<{0}>)", pathToParentDirectory);
            return pathToParentDirectory;
        }

        /// <summary>
        /// List all drives with their inclusion size
        /// </summary>
        /// <returns>One entry per drive</returns>
        private async Task<List<FileRecord>> GetDriveInformationAsync()
        {
            Logger.Info(logSourceType, "Start Implementation: GetDriveInformation");

            List<FileRecord> drives = new List<FileRecord>();
            Dictionary<string, long> driveSizes = await this.FindInclusionSizeForEntireDriveAsync(this.workspace.GetRootPath()).ConfigureAwait(false);
            foreach (KeyValuePair<string, long> driveSize in driveSizes)
            {
                FileRecord drive = new FileRecord
                {
                    FileSystemObjectType = EntryKind.Directory,
                    Name = driveSize.Key,
                    Size = driveSize.Value,
                    Path = driveSize.Key
                };
                drives.Add(drive);
            }

            Logger.Info(logSourceType, "End Implementation: GetDriveInformation");
            return drives;
        }

        /// <summary>
        /// Find the inclusion size of every drive
        /// </summary>
        /// <param name="osDrive">OS drive, e.g. C:</param>
        /// <returns>Inclusion size by drive name</returns>
        private async Task<Dictionary<string, long>> FindInclusionSizeForEntireDriveAsync(string osDrive)
        {
            Logger.Info(logSourceType, "Start Implementation: FindInclusionSizeForEntireDrive(OSDrive=<{0}>)", osDrive);

            Dictionary<string, long> driveSizes = new Dictionary<string, long>();
            MappedDrive[] drives = DriveLetterMap.GetDrives();
            foreach (MappedDrive drive in drives)
            {
                // DriveInfo.Name has the form "C:\", so the first two characters give the key "C:"
                // used throughout this class.
                string driveName = drive.Name.Substring(0, 2);
                long size;
                // The OS drive is matched by exact, case-sensitive text, so GetRootPath must
                // return the same "C:" form.
                if (string.Equals(driveName, osDrive, StringComparison.InvariantCulture))
                {
                    Logger.Info(logSourceType, "Going to process inclusions for OS Drive=<{0}>", driveName);
                    size = await this.GetIncludedPathsSizeAsync(driveName, true).ConfigureAwait(false);
                }
                else
                {
                    Logger.Info(logSourceType, "Going to process inclusions for non OS Drive=<{0}>", driveName);
                    size = await this.GetIncludedPathsSizeAsync(driveName, false).ConfigureAwait(false);
                }

                // Quarantined paths are subtracted only after every drive has its base size,
                // because UpdateDriveInclusionSizeAsync changes these entries in place.
                driveSizes[driveName] = size;
            }

            await this.UpdateDriveInclusionSizeAsync(osDrive, driveSizes, drives).ConfigureAwait(false);

            Logger.Info(logSourceType, "End Implementation: FindInclusionSizeForEntireDrive(OSDrive=<{0}>)", osDrive);
            return driveSizes;
        }

        /// <summary>
        /// Subtract the size of quarantined paths that are not already part of the default exclusions
        /// </summary>
        /// <param name="osDrive">OS drive, e.g. C:</param>
        /// <param name="driveSizes">Inclusion size by drive name</param>
        /// <param name="drives">All drives</param>
        private async Task UpdateDriveInclusionSizeAsync(string osDrive, Dictionary<string, long> driveSizes, MappedDrive[] drives)
        {
            Logger.Info(logSourceType, "Start Implementation: UpdateDriveInclusionSize(OSDrive=<{0}>)", osDrive);

            try
            {
                List<string> exclusions = new List<string>();
                List<string> defaultExcludedPaths = new List<string>();
                foreach (MappedDrive drive in drives)
                {
                    string driveLetter = drive.Name.Substring(0, 2);
                    // On the OS drive, the "Users" entry is dropped from the default exclusions
                    // and the per-user paths are appended in its place. This way, quarantined
                    // paths under excluded user data are still treated as already excluded.
                    if (!string.IsNullOrEmpty(this.unrestrictedOverrideForAllFiles) && string.Equals(driveLetter, osDrive, StringComparison.InvariantCulture))
                    {
                        exclusions = this.unrestrictedOverrideForAllFiles.Split('\n').ToList();
                        if (exclusions.Any(path => string.Equals(path, "Users", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            exclusions.Remove("Users");
                        }

                        exclusions.AddRange(this.workspace.ReadSetting(driveLetter, false).Split('\n').ToList());
                    }
                    else if (!string.IsNullOrEmpty(this.unrestrictedOverrideForFiles))
                    {
                        exclusions = this.unrestrictedOverrideForFiles.Split('\n').ToList();
                    }

                    // Each exclusion is made absolute with its drive letter. For example,
                    // "Windows" on "D:" becomes "D:\Windows".
                    defaultExcludedPaths.AddRange(exclusions.Select(path => driveLetter + "\\" + path).ToList());
                }

                long driveSize = 0L;
                foreach (string quarantinedPath in this.unrestrictedDataPathsExcludedByDefault)
                {
                    // The trailing backslash stops "C:\Data" from matching "C:\Database\x". A
                    // quarantined path equal to an exclusion itself does not match, so it is still
                    // subtracted.
                    if (defaultExcludedPaths.Any(path => quarantinedPath.StartsWith(path + "\\", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        Logger.Info(logSourceType, "Skipping quarantined path={0} as it is already excluded as a part of default exclusions", quarantinedPath);
                        continue;
                    }

                    // The quarantined path must contain a backslash. For example, "D:\Data\Q"
                    // gives the parent "D:\Data" and the folder name "Q".
                    string parentDirectory = quarantinedPath.Substring(0, quarantinedPath.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase));
                    Logger.Info(logSourceType, "Quarantined path={0} has parent directory={1}", quarantinedPath, parentDirectory);

                    // removeDefaultExclusions is false here, so the quarantined folder itself
                    // stays in the listing and can be measured.
                    List<FileRecord> entries = await this.GetFolderInformationAsync(parentDirectory, false, false, false).ConfigureAwait(false);
                    string folderName = quarantinedPath.Substring(quarantinedPath.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase) + 1);
                    // When the folder is not among the parent's entries, FirstOrDefault yields 0
                    // and nothing is subtracted.
                    long quarantinedSize = Convert.ToInt64(entries.Where(entry => string.Equals(entry.Name, folderName, StringComparison.InvariantCultureIgnoreCase)).Select(entry => entry.Size).FirstOrDefault(), CultureInfo.InvariantCulture);
                    Logger.Info(logSourceType, "Quarantined path={0} size={1}", quarantinedPath, quarantinedSize);

                    // The first two characters are taken as the drive key, the same form as the
                    // one built from DriveInfo.Name ("C:").
                    string driveName = quarantinedPath.Substring(0, 2);
                    // Only drives already in the dictionary are adjusted. For a quarantined path
                    // on an unlisted drive, the log below shows the last value of driveSize.
                    if (driveSizes.TryGetValue(driveName, out driveSize))
                    {
                        driveSize -= quarantinedSize;
                        driveSizes[driveName] = driveSize;
                    }

                    Logger.Info(logSourceType, "Final size={0} after removal of Quarantined path={1}", driveSize, quarantinedPath);
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(logSourceType, "Error while updating drive inclusion size.", exception);
            }

            Logger.Info(logSourceType, "End Implementation: UpdateDriveInclusionSize(OSDrive=<{0}>)", osDrive);
        }

        /// <summary>
        /// Get the files and folders within a path
        /// </summary>
        /// <param name="pathToParentDirectory">Parent path</param>
        /// <param name="captureSystemExclusions">Capture all system defined default exclusions</param>
        /// <param name="includeSystemFileAndFolder">Include system files and folders</param>
        /// <param name="removeDefaultExclusions">Remove entries that are excluded by default</param>
        /// <returns>List of next level files and folder within this path</returns>
        private async Task<List<FileRecord>> GetFolderInformationAsync(string pathToParentDirectory, bool captureSystemExclusions, bool includeSystemFileAndFolder, bool removeDefaultExclusions = true)
        {
            Logger.Info(logSourceType, "Start Implementation: GetFolderInformationAsync(pathToParentDirectory=<{0}>, captureSystemExclusions={1}, includeSystemFileAndFolder={2})", pathToParentDirectory, captureSystemExclusions, includeSystemFileAndFolder);

            bool isPathAccessible;

            // The check returns false in two cases, told apart by isPathAccessible: true there
            // means an UnauthorizedAccessException, which is reported as error 2952; false means
            // an IOException, which falls through to the empty result below. Keep both conditions,
            // because either one alone would mix up the two cases.
            if (!this.TryPrivilegedAccessExceptionPath(pathToParentDirectory, out isPathAccessible) && isPathAccessible)
            {
                Logger.Info(logSourceType, "Do not have access permissions for pathToParentDirectory=<{0}>)", pathToParentDirectory);
                throw new CdmException((int)ErrorTypes.FolderAccessDenied, false, new string[0]);
            }

            if (!isPathAccessible)
            {
                List<FileRecord> result = new List<FileRecord>();
                Logger.Info(logSourceType, "The path=<{0}> could not be found", pathToParentDirectory);

                return result;
            }

            List<FileRecord> nextLevelFileSystemEntries = await this.workspace.SearchFilesAsync(pathToParentDirectory, captureSystemExclusions, includeSystemFileAndFolder, null).ConfigureAwait(false);

            bool isOSDrive = IsOSDrivePath(pathToParentDirectory, this.workspace.GetRootPath());
            string loggedInUserHomeLocation = this.workspace.GetCurrentUser();
            Logger.Info(logSourceType, "LoggedInUserHomeLocation <{0}>", loggedInUserHomeLocation);

            // The home folder name is the last segment of the current user's path. For example,
            // "C:\Users\alice" gives "alice". A path with no backslash is used whole.
            string userHomeLocation = loggedInUserHomeLocation.Substring(loggedInUserHomeLocation.LastIndexOf("\\", StringComparison.InvariantCulture) + 1);
            // The path must have at least two characters, or Substring throws.
            string driveName = pathToParentDirectory.Substring(0, 2);
            // The Users folder and the logged-in user's home folder are shown with the separately
            // computed user-data size instead of their measured size. This happens when listing
            // the OS drive root or its Users folder, or whenever system exclusions are captured.
            if (!this.isComputingUsersInclusionSize && (captureSystemExclusions || (isOSDrive && (String.Equals(pathToParentDirectory, driveName, StringComparison.InvariantCultureIgnoreCase) || String.Equals(pathToParentDirectory, driveName + @"\Users", StringComparison.InvariantCultureIgnoreCase)))))
            {
                foreach (FileRecord folderInformation in nextLevelFileSystemEntries.Where(folder => String.Equals("Users", folder.Name, StringComparison.InvariantCultureIgnoreCase) || String.Equals(userHomeLocation, folder.Name, StringComparison.InvariantCulture)))
                {
                    Logger.Info(logSourceType, "Updating <{0}> size from {1} to {2}. ", folderInformation.Name, folderInformation.Size, usersInclusionSize);
                    folderInformation.Size = usersInclusionSize;
                }
            }

            if (removeDefaultExclusions && this.unrestrictedDataPathsExcludedByDefault != null)
            {
                // Entries are removed only when the listed folder is the parent of some
                // quarantined path. The removal then goes by name alone, so any entry whose name
                // matches the last segment of any quarantined path is dropped.
                if (this.unrestrictedDataPathsExcludedByDefault.Any(excludedPath =>
                                                                    String.Equals(excludedPath.Substring(0, excludedPath.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase)), pathToParentDirectory, StringComparison.InvariantCultureIgnoreCase)))
                {
                    int removed = nextLevelFileSystemEntries.RemoveAll(nextLevelFolder => this.unrestrictedDataPathsExcludedByDefault.Any(unrestrictedPath => String.Equals(unrestrictedPath.Substring(unrestrictedPath.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase) + 1), nextLevelFolder.Name, StringComparison.InvariantCultureIgnoreCase)));
                }
            }

            Logger.Info(logSourceType, "End Implementation: GetFolderInformationAsync(pathToParentDirectory=<{0}>, captureSystemExclusions={1}, includeSystemFileAndFolder={2})", pathToParentDirectory, captureSystemExclusions, includeSystemFileAndFolder);
            return nextLevelFileSystemEntries;
        }

        /// <summary>
        /// First try an operation that would normally fail for a normal user
        /// If it fails, it implies the user is non privileged and hence basic 
        /// </summary>
        /// <param name="pathToParentDirectory">Path to stat</param>
        /// <param name="isPathAccessible">False if the path could not be found</param>
        /// <returns>True if no exception was encountered</returns>
        private bool TryPrivilegedAccessExceptionPath(string pathToParentDirectory, out bool isPathAccessible)
        {
            try
            {
                // This listing is only a probe. Its result is discarded, and only the type of
                // exception matters.
                string[] answers = Directory.GetFiles(DriveLetterMap.ToLocalPath(pathToParentDirectory));
            }
            catch (UnauthorizedAccessException ae)
            {
                Logger.Warn(logSourceType, "For path=<{0}>, encountered exception={1})", pathToParentDirectory, ae.ToString());
                isPathAccessible = true;
                return false;
            }
            catch (IOException ie)
            {
                Logger.Warn(logSourceType, "For path=<{0}>, encountered exception={1})", pathToParentDirectory, ie.ToString());
                isPathAccessible = false;
                return false;
            }
            catch (Exception exception)
            {
                Logger.Error(logSourceType, "Failed to process path=<{0}> due to exception={1})", pathToParentDirectory, exception);
                // Any other failure is reported as error 2604, not passed through.
                throw new CdmException((int)ErrorTypes.GatherOldPCDriveInformationFailed, false, new string[0]);
            }

            isPathAccessible = true;
            return true;
        }

        /// <summary>
        /// Check whether a path lies on the OS drive
        /// </summary>
        /// <param name="pathToParentDirectory">Path to check</param>
        /// <param name="osDrive">OS drive root</param>
        /// <returns>True if both start with the same drive letter</returns>
        private static bool IsOSDrivePath(string pathToParentDirectory, string osDrive)
        {
            if (pathToParentDirectory != null && pathToParentDirectory.Length > 0)
            {
                // Only the first character is compared, and it is case-sensitive. osDrive must be
                // non-empty.
                return pathToParentDirectory[0] == osDrive[0];
            }

            return false;
        }
    }
}
