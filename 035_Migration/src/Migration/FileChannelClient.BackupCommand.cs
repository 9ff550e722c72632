/*
 * Builds backup-directory and path arguments for rclone command lines, and turns each line of
 * rclone output into report records. The two backup-directory methods pick a location from
 * GetSharePointBackupType, return a "--backup-dir" fragment and pass the chosen path back through
 * targetPath. ProcessOutputDataReceived takes each output line, extracts a relative file path with
 * FetchRelativeFilePathFromLogLine, appends the line to the log and adds PathRewriteRecord entries
 * to reportQueue. The processedFilePaths dictionary links the two run modes, so mode 0 output must
 * be handled before other modes for their duplicate check to have any effect.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
		/// <summary>
		/// Returns a fragment ending in a space so it can be joined directly to the next argument.
		/// In the empty-type case, targetPath keeps whatever value the caller passed in.
		/// </summary>
		private string GetBackupDirectoryCommand(string localPath, string newPcDriveRoot, ref string targetPath)
		{
            string backupDirectoryCommand = @"";

            // Removing newPcDriveRoot from the local path leaves the part below it, which
            // becomes the subfolder under the backup directory.
            string relatedFileDirectory = localPath.Replace(newPcDriveRoot, "");
			// "NA" places backups under newPcDriveRoot; an empty value adds no backup argument;
			// any other value is used as the backup directory itself.
			if ("NA" == GetSharePointBackupType())
			{
                // Dropping the trailing separator lets a local path equal to the root plus a
                // backslash reduce to empty. For example, localPath "D:\Root\" with root "D:\Root"
                // leaves "\", which trims to "" and takes the first branch below.
                if (relatedFileDirectory.EndsWith(@"\", StringComparison.InvariantCulture))
                {
                    relatedFileDirectory = relatedFileDirectory.TrimEnd(new[] { '\\' });
                }

                if (string.IsNullOrEmpty(relatedFileDirectory))
				{
					// GetType().Name is the runtime class name, so backups for the root go into a
					// folder named after this class directly under newPcDriveRoot.
					targetPath = newPcDriveRoot + "\\" + this.GetType().Name;
					// The mapped path is wrapped in double quotes so a path containing spaces
					// stays a single argument.
					backupDirectoryCommand = @"--backup-dir """ + DriveLetterMap.ToLocalPath(targetPath) + @""" ";
				}
				else
				{
					targetPath = @newPcDriveRoot + "\\" + this.GetType().Name + "\\" + relatedFileDirectory;
					backupDirectoryCommand = @"--backup-dir """ + DriveLetterMap.ToLocalPath(targetPath) + @""" ";
				}
			}
            else if (string.IsNullOrEmpty(GetSharePointBackupType()))
            {
                // No backup argument is emitted, so the command has no backup directory at all.
                backupDirectoryCommand = string.Empty;
            }
            else
			{
				// The configured value serves both as the reported target and as the backup
				// directory passed in the argument.
				targetPath = GetSharePointBackupType();
				backupDirectoryCommand = @"--backup-dir """ + DriveLetterMap.ToLocalPath(targetPath) + @""" ";
			}

			// In the empty-type case this logs the caller's original targetPath, not a newly
			// chosen one.
			LogDebug("Backup Directory Command:" + targetPath);
            return backupDirectoryCommand;
		}

		/// <summary>
		/// Makes the same three-way choice as GetBackupDirectoryCommand but adds no per-path
		/// subfolder, so "NA" always resolves to the root plus the class-name folder.
		/// </summary>
		private string GetBackupDirectoryCommandForPath(string newPcDriveRoot, ref string targetPath)
		{
			string backupDirectoryCommand = @"";
			if ("NA" == GetSharePointBackupType())
			{
				targetPath = @newPcDriveRoot + "\\" + this.GetType().Name;
				backupDirectoryCommand = @"--backup-dir """ + DriveLetterMap.ToLocalPath(targetPath) + @""" ";
			}
            else if (string.IsNullOrEmpty(GetSharePointBackupType()))
            {
                backupDirectoryCommand = string.Empty;
            }
            else
			{
				targetPath = GetSharePointBackupType();
				backupDirectoryCommand = @"--backup-dir """ + DriveLetterMap.ToLocalPath(targetPath) + @""" ";
			}

			LogDebug("Backup Directory Command:" + targetPath);
			return backupDirectoryCommand;
		}

		/// <summary>
		/// Returns an empty string for null or empty input after logging an error. A
		/// three-character drive root such as "C:\" stays unquoted, because quoting it would put a
		/// backslash directly before the closing quote, and standard Windows argument parsing reads
		/// that as an escaped quote. Any other path is quoted, so "C:\My Data" becomes "\"C:\My
		/// Data\"".
		/// </summary>
		private string FormatPathArgument(string localPath)
        {
            var doubleSlashLocalPath = @"";

            if (string.IsNullOrEmpty(localPath))
            {
                logger.Error(logType, "LocalPath cannot be null or empty!!!");
            }
            else if (localPath.Length == 3)
            {
                doubleSlashLocalPath = localPath;
            }
            else
            {
                doubleSlashLocalPath = "\"" + localPath + "\"";
            }

            return doubleSlashLocalPath;
        }
        
        /// <summary>
        /// Splits the line on ": " and expects field 0 to hold the level, field 1 the path and
        /// field 3 the status text. For example, "L: p: x: s" gives ["L","p","x","s"], which yields
        /// "p" when L contains InfoLevel and s contains CopiedStatus.
        /// </summary>
        private string FetchRelativeFilePathFromLogLine(string rcloneLogLine)
        {
            try
            {
                var splitterString = ": ";
                var lines = rcloneLogLine.Split(new string[] { splitterString }, StringSplitOptions.None);
                // Lines with fewer than four fields carry no file result and yield "".
                if(lines.Length >= 4)
                {
                    if (lines[0].Contains(FileStatusReporter.InfoLevel))
                    {
                        if (lines[3].Contains(FileStatusReporter.CopiedStatus)
                            || lines[3].Contains(FileStatusReporter.MovedStatus)
                            || lines[3].Contains(FileStatusReporter.SizesIdenticalStatus))
                        {
                            return lines[1].Trim();
                        }
                    }
                    if (lines[0].Contains(FileStatusReporter.ErrorLevel))
                    {
                        if (lines[3].Contains(FileStatusReporter.RemovingFailedStatus)
                            || lines[3].Contains(FileStatusReporter.FailedStatus))
                        {
                            return lines[1].Trim();
                        }
                    }
                    // Any other level or status combination yields "", which the caller treats as
                    // a line with no path.
                    return "";
                }
                return "";
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into "", so one malformed line does not stop
                // output processing.
                logger.Info(logType, "Exception in FetchRelativeFilePathFromLogLine", ex);
                return "";
            }
        }

        /// <summary>
        /// Handles one line of process output for the given mode and adds at most one record to
        /// reportQueue; null data is ignored.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void ProcessOutputDataReceived(
                        string data,
                        string oldPcDriveName,
                        string oldPcSubdirectoryPath,
                        string localPath,
                        string remotePath,
                        string backupDirectory,
                        int mode
        ) {
            try
            {
                if (data != null)
                {
                    // Round-tripping through UTF-8 returns the same text for well-formed strings;
                    // lone surrogates come back as replacement characters.
                    var logContent = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(data));

                    var relativeFilePath = FetchRelativeFilePathFromLogLine(logContent);
                    // Mode 0 records every reported path in processedFilePaths; any other mode
                    // queues a path only if mode 0 has not already recorded it, so each
                    // transferred file is reported once.
                    if (mode == 0)
                    {
                        AppendLog(data);

                        // Paths are recorded only when RcloneSettings.CopyRetryCount is positive;
                        // otherwise the later mode finds nothing recorded and queues every line.
                        if (RcloneSettings.CopyRetryCount > 0)
                        {
                            if (!string.IsNullOrEmpty(relativeFilePath))
                            {
                                // TryAdd leaves an existing entry in place, so a path reported
                                // twice is recorded only once.
                                processedFilePaths.TryAdd(relativeFilePath, 1);
                            }
                        }

                        // Mode 0 queues every non-null line, including lines without a path. A
                        // drive root "C:\" becomes "C:/"; other local paths only gain a trailing
                        // "/", so "C:\Data" becomes "C:\Data/".
                        reportQueue.Add(
                            new PathRewriteRecord
                            {
                                OldPCDriveName = oldPcDriveName + "/",
                                OldPCSubdirectoryPath = oldPcSubdirectoryPath + "/",
                                NewPCSubdirectoryPath = localPath.Length == 3
                                    ? localPath.Replace(@"\", "/")
                                    : localPath + @"/",
                                LogLine = logContent,
                                BackupDirectory = backupDirectory.Replace(@"\", "/") + "/",
                                NewPCDriveName = remotePath.Replace(@"\", "/") + "/"
                            }
                        );
                    }
                    else
                    {
                        // The "R " prefix marks lines from modes other than 0 in the log.
                        AppendLog("R " + data);

                        if (!string.IsNullOrEmpty(relativeFilePath))
                        {
                            // Skips files that mode 0 already reported, so each file has only one
                            // record.
                            if (!processedFilePaths.ContainsKey(relativeFilePath))
                            {
                                reportQueue.Add(
                                    new PathRewriteRecord
                                    {
                                        OldPCDriveName = oldPcDriveName + "/",
                                        OldPCSubdirectoryPath = oldPcSubdirectoryPath + "/",
                                        NewPCSubdirectoryPath = localPath.Length == 3
                                            ? localPath.Replace(@"\", "/")
                                            : localPath + @"/",
                                        LogLine = logContent,
                                        BackupDirectory = backupDirectory.Replace(@"\", "/") + "/",
                                        NewPCDriveName = remotePath.Replace(@"\", "/") + "/"
                                    }
                                );
                            }
                        }
                        else
                        {
                            // Lines with no file path, such as summaries, are always queued
                            // because there is nothing to check for duplicates.
                            reportQueue.Add(
                                new PathRewriteRecord
                                {
                                    OldPCDriveName = oldPcDriveName + "/",
                                    OldPCSubdirectoryPath = oldPcSubdirectoryPath + "/",
                                    NewPCSubdirectoryPath = localPath.Length == 3
                                        ? localPath.Replace(@"\", "/")
                                        : localPath + @"/",
                                    LogLine = logContent,
                                    BackupDirectory = backupDirectory.Replace(@"\", "/") + "/",
                                    NewPCDriveName = remotePath.Replace(@"\", "/") + "/"
                                }
                            );
                        }
                    }
                }
            }
            catch (InvalidOperationException ioe)
            {
                // Only InvalidOperationException from adding to the queue is caught; the line is
                // then dropped, and any other exception propagates to the caller.
                logger.Info(logType, "Exception while adding to reportingQueue", ioe);
            }
        }
    }
}
