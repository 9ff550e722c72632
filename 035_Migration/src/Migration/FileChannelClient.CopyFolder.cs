/*
 * Copies a selected folder or file from the old PC to a drive on the new PC, and builds the filter
 * text that narrows a folder copy. CopyFolderForFileMigrationItem uses the selected path to decide
 * whether to copy and which destination root and subfolder to use, then calls CopyFolder.
 * CopyFolder and CopyFile each run their context's copy on a pool task and block until it ends.
 * Afterwards they reset the client's shared progress, retry, pause, retry-path and filter-location
 * state. The filter helpers merge unselected paths, selected paths and default exclusions into
 * sorted, escaped lines, which BuildParentFolderFilter writes to one shared file.
 */
using IxviDex;
using App.DataTransfer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
        #region private methods
        /// <summary>
        /// folderName holds the path segments below the drive root; they are joined with '/' for
        /// the source path and with '\\' for the destination subfolder. mounted_path is passed on
        /// as CopyFolder's filter file path.
        /// </summary>
        private void CopyFolderForFileMigrationItem(App.DataTransfer.DriveMapping driveMapping, string mounted_path, string selectedDrive, string[] folderName)
        {

            if (cancellationToken.IsCancellationRequested)
            {
                logger.Trace(logType, "Cancellation requested. Skipping CopyFolderForFileMigrationItem");
                return;
            }
            var sourceDirectoryName = string.Join("/", folderName);
            var parentFolder = "";

            var loggedInUserHomelocation = MigrationSettings.OldPCLoggedInUserHomeLocation;

            string normalized = driveMapping.NewPCDrive;

            // Trim trailing backslash
            if (normalized.EndsWith("\\", StringComparison.InvariantCultureIgnoreCase))
            {
                // Removes only the last backslash, so "D:\" becomes "D:"; CopyFolder adds a
                // separator back when it joins root and subfolder.
                normalized = normalized.Substring(0, normalized.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase));
            }

            // Keeps the first three characters as the source root, e.g. "C:\Data" gives "C:\", so
            // selectedDrive must be at least three characters long.
            string selectedDriveLetter = selectedDrive.Substring(0, 3);

            // For OS drive, will be users/<logged in user>
            // The root folder though should be users/<logged in user> and not users
            if(loggedInUserHomelocation != null && folderName.SequenceEqual(loggedInUserHomelocation.Split('\\').Skip(1).ToArray()))
            {
                // The selected segments equal the home location minus its drive: "C:\Users\name"
                // splits to "C:", "Users", "name" and must match ["Users", "name"]. The subfolder
                // becomes "Users\name", and the destination root is the home location's first two
                // characters, "C:", not the mapped new PC drive.
                logger.Trace(logType, "Encountered loggedInUserHomelocation path");
                var parentFolderSource = MigrationSettings.OldPCLoggedInUserHomeLocation;
                parentFolder = string.Join("\\", parentFolderSource.Split('\\').Skip(1).ToArray());
                normalized = parentFolderSource.Substring(0, 2);
                CopyFolder(driveMapping.Id, sourceDirectoryName, parentFolder, normalized, selectedDriveLetter, mounted_path);
            }
            else if(selectedDrive.Equals(MigrationSettings.OldPCDriveRoot + "Users", StringComparison.InvariantCultureIgnoreCase))
            {
                logger.Trace(logType, "Encountered Users folder path of OS Drive. Not copying");
                return;
            }
            else if(loggedInUserHomelocation != null && selectedDrive.StartsWith(loggedInUserHomelocation, StringComparison.InvariantCultureIgnoreCase))
            {
                // This is a plain case-insensitive prefix match on the path text, so any selected
                // path whose text begins with the home location string lands here.
                logger.Trace(logType, "Encountered folders inside loggedInUserHomelocation. Not copying as its parent folder is already copied");
                return;
            }
            else
            {
                // Other folders keep their segments as the destination subfolder under the mapped
                // drive, e.g. ["Data", "Reports"] under "D:" gives "Data\Reports".
                parentFolder = string.Join("\\", folderName);
                CopyFolder(driveMapping.Id, sourceDirectoryName, parentFolder, normalized, selectedDriveLetter, mounted_path);
            }
        }
        /// <summary>
        /// Runs one folder copy synchronously. The context carries the roots, paths and filter
        /// file, and its CopyFolder runs on a pool thread while this thread waits.
        /// </summary>
        private void CopyFolder(long fileMigrationItemId, string relativePath, string destinationSubfolder, string destinationRoot, string sourceRoot, string filterFilePath = null)
        {
            var ChunkMigration = new CopyFolderContext()
            {
                SourceRoot = sourceRoot,
                RelativePath = relativePath,
                DestinationRoot = destinationRoot,
                DestinationSubfolder = destinationSubfolder,
                Owner = this,
                FilterFilePath = filterFilePath
            };

            if (cancellationToken.IsCancellationRequested)
            {
                logger.Trace(logType, "Cancellation requested. Skipping DoCopyFolder");
                return;
            }

            // Filter is the source root's drive prefix, e.g. "C:\" gives "C:", and is recorded
            // with the item id below.
            ChunkMigration.Filter = ChunkMigration.SourceRoot.Substring(0, 2);

            string copyParameter = "";

            // A null filter path is turned into an empty string for File.Exists. A missing file
            // leaves copyParameter empty.
            if (File.Exists(ChunkMigration.FilterFilePath ?? ""))
            {
                if (!string.IsNullOrEmpty(ChunkMigration.FilterFilePath))
                {
                    copyParameter = File.ReadAllText(ChunkMigration.FilterFilePath);
                }
            }

            RecordTransferredFile(ChunkMigration.Filter, fileMigrationItemId);
            // Root and subfolder are joined with a backslash before ToLocalPath, e.g. "D:" and
            // "Data\Reports" give "D:\Data\Reports".
            DestinationPath = DriveLetterMap.ToLocalPath(ChunkMigration.DestinationRoot + "\\" + ChunkMigration.DestinationSubfolder);

            var task = Task.Run(new Action(ChunkMigration.CopyFolder));

            Task[] tasks = new Task[] { task };

            // If the copy throws, WaitAll raises an AggregateException here, and the resets below
            // do not run.
            Task.WaitAll(tasks);

            //Reset Values
            copyProgress = 0;
            forceRetry = false;

            // Unpausing and emptying the retry paths and filter locations keeps them from carrying
            // over into the next copy.
            SetPaused(false);
            if (retryingPaths.Count > 0)
            {
                retryingPaths.Clear();
            }

            if (FilterFileLocations.Count > 0)
            {
                FilterFileLocations.Clear();
            }

            // The copied folder's status (this PC's log) carries the copy parameter only when a
            // filter file was given.
            if (!string.IsNullOrEmpty(ChunkMigration.FilterFilePath))
            {
                logger.Info(logType, "Copied " + ChunkMigration.SourceRoot + ChunkMigration.RelativePath + " to " + ChunkMigration.DestinationRoot + "\\" + ChunkMigration.DestinationSubfolder + " " + copyParameter);
                return;
            }

            logger.Info(logType, "Copied " + ChunkMigration.SourceRoot + ChunkMigration.RelativePath + " to " + ChunkMigration.DestinationRoot + "\\" + ChunkMigration.DestinationSubfolder);
        }
        /// <summary>
        /// Follows the same flow as CopyFolder for one file, but the whole drive mapping goes into
        /// the context as CopyOptions and its Id is recorded. No destination path is set and no
        /// completion is logged.
        /// </summary>
        private void CopyFile(App.DataTransfer.DriveMapping driveMapping, string relativePath, string destinationSubfolder, string destinationRoot, string sourceRoot, string filterFilePath = null)
        {
            CopyFileContext ChunkMigration = new CopyFileContext()
            {
                SourceRoot = sourceRoot,
                RelativePath = relativePath,
                DestinationRoot = destinationRoot,
                DestinationSubfolder = destinationSubfolder,
                Owner = this,
                CopyOptions = driveMapping,
                FilterFilePath = filterFilePath
            };

            if (cancellationToken.IsCancellationRequested)
            {
                logger.Trace(logType, "Cancellation requested. Skipping DoCopyFile");
                return;
            }

            ChunkMigration.Filter = ChunkMigration.SourceRoot.Substring(0, 2);

            RecordTransferredFile(ChunkMigration.Filter, ChunkMigration.CopyOptions.Id);

            var task = Task.Run(new Action(ChunkMigration.CopyFile));

            Task[] tasks = new Task[] { task };

            Task.WaitAll(tasks);

            //Reset Values
            copyProgress = 0;
            forceRetry = false;

            SetPaused(false);
            if (retryingPaths.Count > 0)
            {
                retryingPaths.Clear();
            }

            if (FilterFileLocations.Count > 0)
            {
                FilterFileLocations.Clear();
            }
        }

        /// <summary>
        /// Returns the drive's stored unselected paths minus any entry exactly equal to folderName
        /// (ordinal, case-sensitive). An unknown drive letter gives a new empty list.
        /// </summary>
        private static List<string> GetUnselectedPaths(Dictionary<char, List<string>> notHighlightedPathsMap, char driveLetter, string folderName)
        {
            if (notHighlightedPathsMap.TryGetValue(driveLetter, out var notHighlightedPaths))
            {
                logger.Trace(logType, "Unselected path found for folder <!{0}!>", folderName);
                return notHighlightedPaths.Where(notHighlightedPath => notHighlightedPath != folderName).ToList();
            }
            else
            {
                logger.Trace(logType, "No unselected path found for folder <!{0}!>", folderName);
                return new List<string>();
            }
        }

        /// <summary>
        /// Every call writes to the same ExcludeFilterFilePath, replacing earlier content, and
        /// returns that path. TrimEnd drops only the trailing newline, so the file keeps the
        /// leading empty line that BuildFilterContents adds.
        /// </summary>
        private static string BuildParentFolderFilter(string folderName, List<string> highlightedPaths, List<string> notHighlightedPathsForFolder, bool isOsDrive = false)
        {
            string content = BuildFilterContents(folderName, highlightedPaths, notHighlightedPathsForFolder, isOsDrive);
            logger.Trace(logType, "Filter for Parent Folder <!{0}!>:\n<!{1}!>", folderName, content.TrimEnd());
            File.WriteAllText(RcloneSettings.ExcludeFilterFilePath, content.TrimEnd());
            return RcloneSettings.ExcludeFilterFilePath;
        }


        /// <summary>
        /// Unselected paths go first, then selected paths, each turned into lines by
        /// BuildFilterFile. Both need a non-null folderName, while the default exclusions are
        /// appended in every case.
        /// </summary>
        private static string BuildFilterContents(string folderName, List<string> highlightedPaths, List<string> notHighlightedPathsForFolder, bool isOsDrive = false)
        {
            string content = "";

            if (folderName != null)
            {
                if (notHighlightedPathsForFolder != null && notHighlightedPathsForFolder.Any())
                {
                    logger.Trace(logType, "Unselected paths found under folder <!{0}!>", folderName);
                    content = BuildFilterFile(folderName, new List<string>(), notHighlightedPathsForFolder);
                    logger.Trace(logType, "Got filter file contents - \n\n<!{0}!>\n\n", content);
                }
                else
                    logger.Trace(logType, "No unselected paths found inside folder <!{0}!>", folderName);

                if (highlightedPaths != null && highlightedPaths.Any())
                {
                    logger.Trace(logType, "Selected paths found under folder <!{0}!>", folderName);
                    content = content + "\n" + BuildFilterFile(folderName, highlightedPaths, new List<string>());
                    logger.Trace(logType, "Got filter file contents - \n\n<!{0}!>\n\n", content);
                }
                else
                    logger.Trace(logType, "No selected paths found inside folder <!{0}!>", folderName);
            }


            logger.Trace(logType, "Adding default exclusion list. Is OS drive {0}", isOsDrive);
            // The OS drive asks for Choice.First and other drives for Choice.Second, and
            // backslashes in the returned text become forward slashes.
            var defaultFilterPath = PatternExclusions.GetExclusions("RClone", isOsDrive ? Choice.First : Choice.Second, PropertyStore.Properties).Replace("\\", "/");

            if (!String.IsNullOrEmpty(defaultFilterPath))
            {
                content = content + "\n" + defaultFilterPath;
            }

            // Dropping empty entries removes blank lines left by the joins above, e.g. the leading
            // "\n" added when no unselected paths exist.
            var contents = content.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            content = string.Join("\n", SortFilterLines(contents));

            logger.Trace(logType, "Handling paths for exclusions");
            // Each line is escaped on its own and followed by a newline, and one newline is put in
            // front, so sorted lines "a" and "b" give "\na\nb\n".
            content = string.Concat("\n", HandleRegexPaths(content));

            logger.Trace(logType, "Handling paths for exclusions completed");

            return content;
        }
        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it splits on '\n', passes
        /// each piece through EscapeRegexString and appends a newline after every piece, including
        /// a final empty one.
        /// </summary>
        private static string HandleRegexPaths(string combinedPaths)
        {
           logger.Debug(logType, "Start Implementation: HandleRegexPaths");

          if(String.IsNullOrEmpty(combinedPaths))
                return "";

            var allPaths = combinedPaths.Split('\n');

            var final = String.Empty;

            var sb = new StringBuilder();

            foreach (var path in allPaths)
            {
                final = EscapeRegexString(path);
                sb.Append(string.Concat(final, "\n"));
            }
            
            logger.Debug(logType, "End Implementation: HandleRegexPaths");

            return sb.ToString();
        }

        #endregion

    }
}
