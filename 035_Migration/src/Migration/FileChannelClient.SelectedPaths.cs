/*
 * Sends the user's selected paths for one drive mapping to the copy routines.
 * ProcessFileMigrationStart reads the source drive's first-level listing and its allow and deny
 * rule lists, then passes each selected path to ProcessSelectedPathEntry. A selected drive root
 * such as "C:\" is expanded into its first-level entries: directories go to CopyUnselectedFiles
 * and files go to ProcessSingleFile. Any other selected path is copied unless the IsSamePath check
 * finds it in copiedPaths. Because copiedPaths is shared and grows as paths are processed, the
 * order of the selected paths decides what gets skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Migration
{
  public sealed partial class FileChannelClient : IDisposable
  {
    private void ProcessFileMigrationStart(Dictionary<char, List<string>> allowRules, Dictionary<char, List<string>> denyRules, App.DataTransfer.DriveMapping mapping)
    {
      FileChannelClient.DriveContext driveContext = new FileChannelClient.DriveContext();
      if (cancellationToken.IsCancellationRequested)
      {
        logger.Info(logType, (object) "Cancellation requested. Skipping ProcessFileMigrationStart");
      }
      else
      {
        string sourceDrive = mapping.OldPCDrive;
        // For example, OldPCDrive "D" gives "D:\". That string is the key for the first-level
        // listing and is also compared with OldPCDriveRoot below.
        driveContext.ExpectedName = sourceDrive + ":\\";
        List<FileRecord> entries = (List<FileRecord>) null;
        if (MigrationSettings.DrivesLevel1Contents.TryGetValue(driveContext.ExpectedName, out entries))
        {
          char driveLetter = sourceDrive[0];
          // isOsDrive decides later whether a Users folder on this drive needs the extra All Users
          // exclusion.
          bool isOsDrive = string.Equals(sourceDrive, MigrationSettings.OldPCOSDriveLetter, StringComparison.InvariantCultureIgnoreCase);
          List<string> selectedPaths = (List<string>) null;
          if (allowRules.TryGetValue(driveLetter, out selectedPaths))
          {
            // User-folder filters are added only when a selected path matches the drive root and
            // that root equals OldPCDriveRoot. Both dictionaries are passed by ref, so the
            // exclusions are read only after this call.
            if (selectedPaths.Any<string>(driveContext.MatchesName) && string.Equals(driveContext.ExpectedName, MigrationSettings.OldPCDriveRoot, StringComparison.InvariantCultureIgnoreCase))
              AddFiltersForUserFolder(ref allowRules, ref denyRules, driveLetter);
            // With no deny rules for the drive, this stays an empty list, so the Any checks later
            // never see null.
            List<string> exclusions = new List<string>();
            if (denyRules.ContainsKey(driveLetter))
              exclusions = denyRules[driveLetter];
            foreach (string selectedPath in selectedPaths)
            {
              // Cancellation is checked before each selected path, and the return drops all
              // remaining paths.
              if (cancellationToken.IsCancellationRequested)
              {
                logger.Info(logType, (object) "Cancellation requested. Skipping ProcessFileMigrationStart");
                return;
              }
              logger.InfoFormat(logType, "Processing path <!{0}!> from selected path list of drive <{1}>", (object) selectedPath, (object) driveLetter);
              ProcessSelectedPathEntry(allowRules, denyRules, mapping, sourceDrive, entries, driveLetter, isOsDrive, selectedPath, exclusions);
            }
          }
          else
            logger.InfoFormat(logType, "Drive letter <!{0}!> not found in selected list. Skipping drive", (object) mapping.OldPCDrive);
        }
        else
          logger.Warn(logType, (object) ("No entry found for drive <" + mapping.OldPCDrive + ">"));
      }
    }

    private void ProcessSelectedPathEntry(Dictionary<char, List<string>> allowRules, Dictionary<char, List<string>> denyRules, App.DataTransfer.DriveMapping mapping, string sourceDrive, List<FileRecord> entries, char driveLetter, bool isOsDrive, string selectedPath, List<string> exclusions)
    {
      if (cancellationToken.IsCancellationRequested)
      {
        logger.Info(logType, (object) "Cancellation requested. Skipping ProcessSelectedPathEntry");
      }
      else
      {
        using (FileStatusReporter statusReporter = new FileStatusReporter())
        {
          // Only the exact form "X:\" counts as a drive root. For example, "C:\" expands to its
          // first-level entries, while "C:\Data" falls through to the single-path branch.
          if (selectedPath.Length == 3)
          {
            if (selectedPath[1] == ':' && selectedPath[2] == '\\')
            {
              logger.DebugFormat(logType, "Rooted drive letter found <{0}>. Need to fetch first level folders", (object) sourceDrive[0]);
              foreach (FileRecord entry in entries)
              {
                FileChannelClient.FolderEntry folderEntry = new FileChannelClient.FolderEntry();
                if (cancellationToken.IsCancellationRequested)
                {
                  logger.Info(logType, (object) "Cancellation requested. Skipping ProcessSelectedPathEntry");
                  return;
                }
                folderEntry.FolderPath = entry.Path;
                if (entry.FileSystemObjectType == EntryKind.Directory)
                {
                  logger.DebugFormat(logType, "Processing first level directory <!{0}!>", (object) entry.Path);
                  // An excluded directory is not copied, but the status updates at the end of the
                  // loop still run for it.
                  if (exclusions.Any<string>(folderEntry.IsInFolder))
                  {
                    logger.DebugFormat(logType, "Skipping first level directory <!{0}!> as it is present in the exclusion list", (object) folderEntry.FolderPath);
                  }
                  else if (!isOsDrive && folderEntry.FolderPath.StartsWith(folderEntry.FolderPath.Substring(0, 3) + "Users", StringComparison.InvariantCulture))
                  {
                    logger.Info(logType, (object) string.Format("Found Users folder inside Non OS Drive <{0}>, Adding All Users folder shortcut to exlusion before copying the folder <{1}>", (object) folderEntry.FolderPath[0], (object) folderEntry.FolderPath));
                    // The All Users entry is added before CopyUnselectedFiles runs, so that call
                    // already sees it in denyRules.
                    if (denyRules.ContainsKey(folderEntry.FolderPath[0]))
                      denyRules[folderEntry.FolderPath[0]].Add(folderEntry.FolderPath + "\\All Users\\");
                    else
                      denyRules.Add(folderEntry.FolderPath[0], new List<string>()
                      {
                        folderEntry.FolderPath + "\\All Users\\"
                      });
                    this.CopyUnselectedFiles(allowRules, denyRules, driveLetter, folderEntry.FolderPath, mapping, entry, isOsDrive);
                    // Directories are recorded with a trailing backslash, while files below are
                    // recorded without one.
                    copiedPaths.Add(folderEntry.FolderPath + "\\");
                  }
                  else
                  {
                    this.CopyUnselectedFiles(allowRules, denyRules, driveLetter, folderEntry.FolderPath, mapping, entry, isOsDrive);
                    copiedPaths.Add(folderEntry.FolderPath + "\\");
                  }
                }
                else if (entry.FileSystemObjectType == EntryKind.File)
                {
                  logger.DebugFormat(logType, "Processing first level file <!{0}!>", (object) entry.Path);
                  ProcessSingleFile(mapping, entry, denyRules);
                  copiedPaths.Add(folderEntry.FolderPath);
                }
                else
                {
                  logger.DebugFormat(logType, "Unknown file system object <!{0}!>", (object) entry.Path);
                }
                // These updates run once per first-level entry, whether the entry was copied,
                // skipped or of unknown kind.
                statusReporter.UpdateFileCountRecord2();
                statusReporter.UpdateRealTimeStatsRecord2();
              }
              // This return keeps a drive root from also going through the single-path branch
              // below.
              return;
            }
          }
          FileChannelClient.CopyCandidate candidate = new FileChannelClient.CopyCandidate();
          logger.DebugFormat(logType, "File path is not rooted drive letter. Checking if the folder <!{0}!> has to be copied", (object) selectedPath);
          List<UserProfile> profiles = MigrationSettings.OldPCUserAccounts;
          // Takes the root path of the first account that passes IsUserDrive. The result is null
          // when there are no accounts or none match.
          string homeRoot = profiles == null ? (string) null : profiles.Where<UserProfile>(FileChannelClient.DelegateCache.Instance.IsUserDrive).Select<UserProfile, string>(FileChannelClient.DelegateCache.Instance.GetRootPath).FirstOrDefault<string>();
          // If homeRoot is null, this becomes "\". No path starting with a drive letter begins
          // with that, so the home-folder exception then never applies.
          string homeFolder = homeRoot + "\\";
          candidate.FolderPath = selectedPath;
          // When the path is already found in copiedPaths it is normally skipped. A path under the
          // logged-in user's home folder is still copied and recorded again.
          if (copiedPaths.Any<string>(candidate.IsSamePath))
          {
            if (candidate.FolderPath.StartsWith(homeFolder, StringComparison.InvariantCulture))
            {
              logger.DebugFormat(logType, "Found logged in user home folder <!{0}!>", (object) candidate.FolderPath);
              this.CopyUnselectedFiles(allowRules, denyRules, driveLetter, candidate.FolderPath, mapping, (FileRecord) null, isOsDrive);
              copiedPaths.Add(candidate.FolderPath);
              return;
            }
            else
            {
              logger.DebugFormat(logType, "Not copying the folder/file <!{0}!> as its parent folder is already copied", (object) candidate.FolderPath);
              return;
            }
          }
          else
          {
            logger.DebugFormat(logType, "Trying copy of the folder <!{0}!> as it is not yet copied", (object) candidate.FolderPath);
            // The path is added to copiedPaths after copying, so later selected paths under it hit
            // the check above.
            this.CopyUnselectedFiles(allowRules, denyRules, driveLetter, candidate.FolderPath, mapping, (FileRecord) null, isOsDrive);
            copiedPaths.Add(candidate.FolderPath);
            return;
          }
        }
      }
    }

    private void ProcessSingleFile(App.DataTransfer.DriveMapping mapping, FileRecord entry, Dictionary<char, List<string>> denyRules)
    {
      FileChannelClient.FileEntryContext fileContext = new FileChannelClient.FileEntryContext();
      fileContext.Target = entry;
      if (cancellationToken.IsCancellationRequested)
      {
        logger.Info(logType, (object) "Cancellation requested. Skipping ProcessSingleFile");
      }
      else
      {
        // For example, "C:\dir\file.txt" becomes "C:/dir/file.txt", which splits into "C:", "dir"
        // and "file.txt". Dropping the drive part leaves "dir" and "file.txt", which the next
        // lines join into "dir/file.txt" and "dir\file.txt".
        string[] array = fileContext.Target.Path.Replace("\\", "/").Split(new char[1]{ '/' }).Skip<string>(1).ToArray<string>();
        string relativeUrl = string.Join("/", array);
        string relativePath = string.Join("\\", array);
        string destinationRoot = mapping.NewPCDrive;
        // A trailing backslash is cut off at its last occurrence, so "E:\" becomes "E:".
        if (mapping.NewPCDrive.EndsWith("\\", StringComparison.InvariantCultureIgnoreCase))
          destinationRoot = destinationRoot.Substring(0, destinationRoot.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase));
        // The first three characters are the source drive root, for example "C:\".
        string sourceRoot = fileContext.Target.Path.Substring(0, 3);
        List<string> stringList = (List<string>) null;
        // Deny rules are looked up by the file path's own drive letter. A file is skipped only if
        // that drive has rules and one of them satisfies MatchesTarget.
        if (denyRules.TryGetValue(fileContext.Target.Path[0], out stringList) && stringList.Any<string>(fileContext.MatchesTarget))
        {
          logger.Info(logType, (object) ("Skipping the first level file <!" + fileContext.Target.Path + "!> as it is present in the exclusion list"));
        }
        else
        {
          CopyFile(mapping, relativeUrl, relativePath, destinationRoot, sourceRoot, StringHolder.Text);
        }
      }
    }
  }
}
