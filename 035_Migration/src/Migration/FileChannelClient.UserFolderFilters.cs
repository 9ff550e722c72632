/*
 * Builds per-drive allow and deny path lists around the old PC's user home folder. It takes the
 * first matching value of several kinds from the old PC's user profiles, then decides whether the
 * home folder joins the drive's allow list based on what that drive already denies. After that it
 * appends the drive's Users folder, fixed profile items, configured system exclusions and any
 * extra folders lying under the home folder to the drive's deny list. Both dictionaries are
 * changed in place and are keyed by drive letter.
 */
namespace Migration
{
    using System.Collections.Generic;
    using System.Linq;

    public sealed partial class FileChannelClient : System.IDisposable
    {
        /// <summary>
        /// Adds entries to both dictionaries for the given drive, creating the drive's list when it
        /// has none.
        /// </summary>
        private void AddFiltersForUserFolder(ref Dictionary<char, List<string>> allowRules, ref Dictionary<char, List<string>> denyRules, char driveLetter)
        {
            List<string> deniedPaths;
            PrefixNameFilter filter = new PrefixNameFilter();
            logger.Info(logType, "Start Implementation : AddFiltersForUserFolder");

            List<UserProfile> profiles = MigrationSettings.OldPCUserAccounts;
            // Each lookup takes the first profile passing its filter; with no match the value is
            // null, so a missing home makes the prefix a lone backslash.
            string userHome = profiles.Where(DelegateCache.Instance.IsPathValid).Select(DelegateCache.Instance.GetDisplayName).FirstOrDefault();
            string parentPath = MigrationSettings.OldPCUserAccounts.Where(DelegateCache.Instance.IsDirectoryEntry).Select(DelegateCache.Instance.GetParentPath).FirstOrDefault();
            string fileName = MigrationSettings.OldPCUserAccounts.Where(DelegateCache.Instance.IsFileEntry).Select(DelegateCache.Instance.GetFileName).FirstOrDefault();
            string remoteName = MigrationSettings.OldPCUserAccounts.Where(DelegateCache.Instance.IsSkippedEntry).Select(DelegateCache.Instance.GetRemoteName).FirstOrDefault();
            string entryPath = MigrationSettings.OldPCUserAccounts.Where(DelegateCache.Instance.IsRetryEntry).Select(DelegateCache.Instance.GetEntryPath).FirstOrDefault();
            string folderName = MigrationSettings.OldPCUserAccounts.Where(DelegateCache.Instance.IsHiddenEntry).Select(DelegateCache.Instance.GetFolderName).FirstOrDefault();
            string sourcePath = MigrationSettings.OldPCUserAccounts.Where(DelegateCache.Instance.IsRemoteEntry).Select(DelegateCache.Instance.GetSourcePath).FirstOrDefault();

            // The trailing backslash keeps a sibling folder sharing the same leading characters
            // from counting as inside the home folder.
            filter.Prefix = userHome + "\\";
            List<string> systemFiles = MigrationSettings.UserHomeLocationSystemExclusions;

            bool addToSelection = true;
            // The home folder stays out of the allow list only when the drive already has deny
            // entries and one of them is accepted by the prefix filter.
            if (denyRules.Count > 0 && denyRules.TryGetValue(driveLetter, out deniedPaths))
            {
                if (deniedPaths.Any(filter.IsNamed))
                {
                    logger.Info(logType, "Special Handling for LoggedInUserHomeLocation: No neccessity to add <" + filter.Prefix + "> to selection List for OS Drive.");
                    addToSelection = false;
                }
                else
                {
                    logger.Info(logType, "Special Handling for LoggedInUserHomeLocation: Adding <" + filter.Prefix + "> to the selected list for OS Drive");
                }
            }
            else
            {
                logger.Info(logType, "Special Handling for LoggedInUserHomeLocation: No unselected paths are found for OS Drive. Adding UserHomeLocation to selected list.");
            }

            if (addToSelection)
            {
                // The Contains check keeps the same home path from being added twice when the
                // drive already has an allow list.
                if (allowRules.ContainsKey(driveLetter))
                {
                    if (!allowRules[driveLetter].Contains(userHome + "\\"))
                    {
                        allowRules[driveLetter].Add(userHome + "\\");
                    }
                }
                else
                {
                    List<string> selectedPaths = new List<string>();
                    selectedPaths.Add(userHome + "\\");
                    allowRules.Add(driveLetter, selectedPaths);
                }
            }

            logger.Info(logType, string.Format("Adding Users, LoggedInUserHomeLocation/AppData, Prioritised folders to the unselectedPaths for drive: <{0}>", driveLetter));

            // The whole Users folder is denied; the home folder can still be in the allow list
            // from above, e.g. drive 'C' gives "C:\Users\".
            if (denyRules.ContainsKey(driveLetter))
            {
                denyRules[driveLetter].Add(driveLetter.ToString() + ":\\Users\\");
            }
            else
            {
                List<string> excludedPaths = new List<string>();
                excludedPaths.Add(driveLetter.ToString() + ":\\Users\\");
                denyRules.Add(driveLetter, excludedPaths);
            }

            // This is the dictionary's own list, so later additions change the deny rules
            // directly.
            List<string> deniedForDrive = denyRules[driveLetter];

            // Profile-specific entries are added only when a home path was found.
            if (!string.IsNullOrEmpty(userHome))
            {
                deniedForDrive.Add(userHome + "\\AppData\\");
                deniedForDrive.Add(userHome + "\\NTUSER.DAT");
                deniedForDrive.Add(userHome + "\\Favorites\\");
                if (systemFiles != null && systemFiles.Count > 0)
                {
                    logger.Info(logType, string.Format("Adding system files of loggedinuserhomefolder to exclusion list for drive <{0}>", driveLetter));
                    foreach (string systemFile in systemFiles)
                    {
                        // Configured exclusions already in the list are skipped.
                        if (!deniedForDrive.Contains(systemFile))
                        {
                            logger.Info(logType, string.Format("Adding system file <{0}> to exclusion list for drive <{1}>", systemFile, driveLetter));
                            deniedForDrive.Add(systemFile);
                        }
                    }
                }
            }

            // Null or empty values in this array are skipped below.
            string[] prioritisedFolders = { parentPath, fileName, remoteName, entryPath, folderName, sourcePath };
            foreach (string folder in prioritisedFolders)
            {
                if (!string.IsNullOrEmpty(folder) && folder.StartsWith(filter.Prefix, System.StringComparison.InvariantCultureIgnoreCase) && !deniedForDrive.Contains(folder + "\\"))
                {
                    deniedForDrive.Add(folder + "\\");
                }
            }

            logger.Info(logType, "End Implementation : AddFiltersForUserFolder");
        }
    }
}
