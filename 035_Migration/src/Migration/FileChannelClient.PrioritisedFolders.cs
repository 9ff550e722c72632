/*
 * Copies a source folder once for each drive mapping whose old drive matches the source. For each
 * mapping it chooses between an unfiltered copy and one driven by a filter file at
 * RcloneSettings.FilterPrioritisedFilePath. That filter's exclusion lines come from the drive's
 * deny rules plus the other exclusionPaths entries, so paths listed there are kept out of this
 * copy. CopyPrioritisedFolders and CreateFilterFile both write that same filter path, which
 * CopyFolder then receives, so each filter is written just before the copy that reads it. A
 * separate method copies a folder or a single target through a filter built from allow and deny
 * rules.
 */
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Copies files from one directory to another and prioritises certain folders
    /// </summary>
    public sealed partial class FileChannelClient : IDisposable
    {
        #region Private
        /// <summary>
        /// For each matching mapping this makes at most one CopyFolder call, and none when the
        /// source lies at or under an excluded path.
        /// </summary>
        private void CopyPrioritisedFolders(KeyValuePair<string, string> directoryDictionaryItem, Dictionary<char, List<string>> denyRules, List<App.DataTransfer.DriveMapping> prioritisedPairs)
        {
            var sourceFolder = directoryDictionaryItem.Key;

            //Fix prioritisedPair
            if (!sourceFolder.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase))
            {
                // The trailing backslash makes the prefix and Contains tests below match whole
                // folder names: without it an entry "C:\Users\Bobby\x" would count as inside
                // "C:\Users\Bob". It also makes Substring(sourceFolder.Length) start a relative
                // path.
                sourceFolder = sourceFolder + @"\";
            }

            #region Foreach prioritisedPath
            //Foreach prioritised Pair/Folder
            foreach (App.DataTransfer.DriveMapping prioritisedPair in prioritisedPairs)
            {
                #region Cancellation Condition
                //Cancellation Condition
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation is only seen here, between mappings, so a request stops the
                    // remaining mappings from starting.
                    logger.Info(logType, "Cancellation requested. Skipping CopyPrioritisedFolders");

                    //Return to break out of loop
                    return;
                } 
                #endregion

                //If the prioritised drive is the drive of the current source
                if ((directoryDictionaryItem.Key.Substring(0, directoryDictionaryItem.Key.IndexOf(':') + 2)).Contains(prioritisedPair.OldPCDrive))
                {
                    //Normalise the source and destination folders
                    var source = (directoryDictionaryItem.Key).Replace("\\", "/");
                    // Reaching here means the key's prefix up to two characters past the first
                    // colon contains OldPCDrive: "C:\Users\Bob" gives "C:\", which matches "C".
                    // Skipping the first split segment drops the drive, so "C:/Users/Bob" becomes
                    // "Users/Bob".
                    var split = (source.Split(new char[1] { '/' })).Skip(1).ToArray();
                    var newSource = string.Join("/", split);

                    var destination = (directoryDictionaryItem.Value).Replace("\\", "/");
                    var destinationSplit = (destination.Split(new char[1] { '/' })).Skip(1).ToArray();
                    // The destination loses its drive the same way but is rejoined with
                    // backslashes, e.g. "D:\Backup\Bob" gives "Backup\Bob".
                    var newDestination = string.Join("\\", destinationSplit);

                    var src = directoryDictionaryItem.Value;
                    // first holds the destination's drive segment, e.g. "D:" from "D:\Backup\Bob",
                    // which CopyFolder receives apart from the drive-less paths.
                    var first = src.Split(new char[1] { '\\' }).FirstOrDefault();

                    if (first.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase)) { first = first.Substring(0, (first.LastIndexOf(@"\", StringComparison.InvariantCultureIgnoreCase))); }

                    //Get the other prioritised folders for the current source
                    var prioritisedSubfolders = GetPrioritisedSubfolders(sourceFolder);

                    //Check if prioritisedPair exclusion key exists
                    #region If Exists
                    if (denyRules.Count > 0 && denyRules.ContainsKey(prioritisedPair.OldPCDrive[0]))
                    {
                        //Get exclusions and make it a copy
                        var inclusions = denyRules[prioritisedPair.OldPCDrive[0]].ToList();
                        #region Foreach Inclusion
                        //Add the other prioritised folders to the exclusions

                        if (prioritisedSubfolders != null && prioritisedSubfolders.Count > 0)
                        {
                            // inclusions is a new list made by ToList, so adding these entries
                            // leaves the drive's list in denyRules unchanged for later mappings.
                            foreach (var subfolderPath in prioritisedSubfolders)
                            {
                                inclusions.Add(subfolderPath);
                            }
                        }
                        #endregion

                        // This is empty only when the drive's deny list is empty and there are no
                        // other exclusionPaths entries.
                        if (inclusions.Any())
                        {
                            #region Parent Folder Is Inside Exclusion List

                            // An entry that is a prefix of the source means the source is at or
                            // under that path, so this mapping copies nothing; e.g. entry
                            // "C:\Users\" skips "C:\Users\Bob\".
                            if (inclusions.Any(p => sourceFolder.StartsWith(p)))
                            {
                                logger.Debug(logType, $@"Not copying <{sourceFolder}> as it's parent folder is already excluded");
                                continue;
                            }
                            #endregion
                            #region Given Folder exists in exclusion list
                            if (inclusions.Any(i => i.Equals(sourceFolder)))
                            {
                                logger.Debug(logType, $@"Not copying <{sourceFolder}> as it has the same folder in exclusion");
                                continue;
                            }
                            #endregion

                            //Exclude parts in exclusions
                            #region Folder contains exclusions in it
                            if (inclusions.Any(i => i.Contains(sourceFolder)))
                            {
                                // Entries containing the source folder lie beneath it, and only
                                // those are turned into filter lines.
                                logger.Debug(logType, $@"Folder <{sourceFolder}> contains exclusion in it. Adding extrapath to the filter file");
                                List<string> newIncludedFilePaths = new List<string>();

                                #region Foreach inclusion
                                //Foreach exclusion within the given folder, add it to the list
                                List<string>.Enumerator inclusionEnumerator = inclusions.GetEnumerator();
                                while (inclusionEnumerator.MoveNext())
                                {
                                    string inclusionFilePath = inclusionEnumerator.Current;

                                    //if the given folder is contained within the string
                                    if (inclusionFilePath.Contains(sourceFolder))
                                    {
                                        //Add new inclusion to the list
                                        newIncludedFilePaths.Add(inclusionFilePath);
                                    }
                                }

                                #endregion

                                #region Create Exclusion Filter File
                                StringBuilder filterStringBuilder = new StringBuilder();
                                // The old filter is deleted and its directory created, so the
                                // StreamWriter starts from an empty file even when the folder does
                                // not exist yet.
                                if (File.Exists(RcloneSettings.FilterPrioritisedFilePath)) File.Delete(RcloneSettings.FilterPrioritisedFilePath);
                                Directory.CreateDirectory(Path.GetDirectoryName(RcloneSettings.FilterPrioritisedFilePath));

                                using (StreamWriter filterWriter = new StreamWriter(RcloneSettings.FilterPrioritisedFilePath))
                                {
                                    foreach (var excludedPath in newIncludedFilePaths)
                                    {
                                        // Each line is the entry relative to the source with
                                        // forward slashes. For example, source "C:\Users\Bob\" and
                                        // entry "C:\Users\Bob\Music\" give "- /Music/" before
                                        // EscapeRegexString is applied.
                                        var filterLine = EscapeRegexString("- /" + excludedPath.Substring(sourceFolder.Length).Replace("\\", "/"));

                                        // A trailing backslash marks a folder, so "**" is appended
                                        // to exclude everything under it; other entries are
                                        // excluded as a single path.
                                        if (excludedPath.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            filterWriter.WriteLine(filterLine + "**");
                                            // The StringBuilder mirrors the file only so its
                                            // content can be logged after the writer closes.
                                            filterStringBuilder.Append(filterLine + "**\n");
                                        }
                                        else
                                        {
                                            filterWriter.WriteLine(filterLine);
                                            filterStringBuilder.Append(filterLine + "\n");
                                        }
                                    }

                                    // The catch-all "+ *" goes last: rclone filter rules are tried
                                    // in order and the first match wins, so the exclusions above
                                    // apply before everything else is included.
                                    filterWriter.WriteLine("+ *");
                                    filterStringBuilder.Append("+ *\n");
                                }

                                logger.Info(logType, string.Format("Filter for prioritised folder <{0}>: \n<{1}>", sourceFolder, filterStringBuilder));

                                //Get the drive of the prioritised pair
                                var filteredDrive = prioritisedPair.OldPCDrive + @":\";

                                //Copy with the exclusion filter
                                CopyFolder(prioritisedPair.Id, newSource, newDestination, first, filteredDrive, RcloneSettings.FilterPrioritisedFilePath);
                                continue;
                                #endregion
                            }
                            #endregion

                            //Copy without exclusions
                            var drive = prioritisedPair.OldPCDrive + @":\";
                            // Entries exist, but none is at or inside the source, so the folder is
                            // copied with an empty filter path.
                            CopyFolder(prioritisedPair.Id, newSource, newDestination, first, drive, string.Empty);
                            continue;
                        }
                        else
                        {
                            // No deny rules are listed for this drive and there are no other
                            // exclusionPaths entries.
                            logger.Debug(logType, $@"No exclusions found for the folder <{sourceFolder}>. Starting copy");

                            //Get the drive of the prioritised pair
                            var drive = prioritisedPair.OldPCDrive + @":\";
                            CopyFolder(prioritisedPair.Id, newSource, newDestination, first, drive, string.Empty);
                            continue;
                        }
                    }

                    //No corresponding drive contained in filter
                    #endregion
                    else
                    {
                        // The drive has no deny rules, so only the other exclusionPaths entries
                        // can shape the filter.
                        logger.Info(logType, $@"No exclusions found for folder <{sourceFolder}>. Trying to check if any other prioritised folder is found within <{sourceFolder}>");

                        //Get the drive of the prioritised pair
                        var drive = prioritisedPair.OldPCDrive + @":\";
                        // A null list and an empty one both fall through to the unfiltered copy
                        // below.
                        if (prioritisedSubfolders != null)
                        {
                            if (prioritisedSubfolders.Count > 0)
                            {
                                // CreateFilterFile overwrites the shared filter path that the
                                // following CopyFolder call reads.
                                logger.Info(logType, $@"Found other prioritised folders within <{sourceFolder}>. Adding exclusions before copy");

                                //Create wrapper folders
                                CreateFilterFile(prioritisedSubfolders, sourceFolder);

                                //Copy with all wrapper folders
                                CopyFolder(prioritisedPair.Id, newSource, newDestination, first, drive, RcloneSettings.FilterPrioritisedFilePath);
                                continue;
                            }
                        }
                        logger.Info(logType, $@"No prioritised folders found within <{sourceFolder}>");

                        //Copy 
                        CopyFolder(prioritisedPair.Id, newSource, newDestination, first, drive, string.Empty);
                        continue;
                    }
                }
                else
                {
                    logger.Debug(logType, "Skipping as it is not the drive to be copied");
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns every exclusionPaths entry except exact, case-sensitive matches of folderPath,
        /// whether or not the entry lies beneath that folder.
        /// </summary>
        private List<string> GetPrioritisedSubfolders(string folderPath)
        {
            return exclusionPaths.Where(p => !p.Equals(folderPath)).ToList();
        }

        /// <summary>
        /// Created extrapaths to reconstruct prioritised folders
        /// </summary>
        /// <param name="subfolderPaths"></param>
        /// <param name="destinationPath"></param>
        private void CreateFilterFile(List<string> subfolderPaths, string destinationPath)
        {
            // Builds one exclusion line per path plus a final "+ *" and overwrites the shared
            // filter file with it.
            logger.Info(logType, "Start Implementation: CreateFilterFileForPrioritisedFolder");

            var builder = new StringBuilder();

            //Foreach path, either include everything in the subfolders or include all files in the folder
            foreach (var path in subfolderPaths)
            {
                // Every occurrence of destinationPath is removed, not only a leading one, and
                // backslashes become slashes. "C:\Users\Bob\Music" under "C:\Users\Bob\" gives
                // "Music", while a path outside it keeps its drive, e.g. "D:\Data" gives
                // "D:/Data".
                var normalised = path.Replace(destinationPath, "").Replace(@"\", "/");

                if (normalised.EndsWith("/", StringComparison.InvariantCulture))
                {
                    builder.Append($@"- /{normalised}**" + "\n");
                }
                else
                {
                    builder.Append($@"- /{normalised}/**" + "\n");
                }
            }

            builder.Append("+ *\n");

            // destinationPath[0] is its first character, e.g. 'C'; an empty destinationPath throws
            // IndexOutOfRangeException here.
            logger.Info(logType, string.Format("No unselections made for drive <{0}>. Filter for <{1}>: \n<{2}>", destinationPath[0], destinationPath, builder.ToString()));
            // WriteAllText replaces any existing file, so no separate delete is needed here.
            File.WriteAllText(RcloneSettings.FilterPrioritisedFilePath, builder.ToString());

            logger.Info(logType, "End Implementation: CreateFilterFileForPrioritisedFolder");
        }

        /// <summary>
        /// Builds one filter from a drive's allow and deny rules for a folder, then copies either
        /// that folder or the given target through it.
        /// </summary>
        private void CopyUnselectedFiles(Dictionary<char, List<string>> allowRules, Dictionary<char, List<string>> denyRules, char driveLetter, string folderPath, App.DataTransfer.DriveMapping copyOptions, FileRecord target, bool strict = false)
        {
            logger.Debug(logType, "Getting unselected files");
            //Get list of excluded files for drive in respective dictionary
            List<string> destinationFilesExcluded = GetUnselectedPaths(denyRules, driveLetter, folderPath);

            //Get list of included files for drive in respective dictionary
            logger.Debug(logType, "Getting selected files");
            // Both lists come from GetUnselectedPaths, given the deny and the allow dictionaries
            // respectively, then go to BuildParentFolderFilter with the strict flag.
            List<string> destinationFilesIncluded = GetUnselectedPaths(allowRules, driveLetter, folderPath);

            //Initialise filter
            var cartographerFilter = BuildParentFolderFilter(folderPath, destinationFilesIncluded, destinationFilesExcluded, strict);

            // With no target, the folder itself is the copy source.
            if (target == null)
            {
                // Trims the final character, expected to be a trailing separator, so
                // "C:\Users\Bob\" gives "C:\Users\Bob". An empty folderPath makes Substring throw
                // ArgumentOutOfRangeException.
                var src = folderPath.Substring(0, folderPath.Length - 1);

                //Normalise the source folder
                var source = src.Replace("\\", "/");
                // Skipping the first segment drops the drive, leaving ["Users", "Bob"]. The full
                // path and these segments both go to CopyFolderForFileMigrationItem.
                var split = (source.Split(new char[1] { '/' })).Skip(1).ToArray();

                CopyFolderForFileMigrationItem(copyOptions, cartographerFilter, src, split);
                return;
            }
            else
            {
                // A target replaces the folder as source, but the filter is still the one built
                // for folderPath.
                var src = target.Path;

                //Normalise the source folder
                var source = src.Replace("\\", "/");
                // As above, the drive segment of target.Path is dropped before the copy.
                var split = (source.Split(new char[1] { '/' })).Skip(1).ToArray();

                CopyFolderForFileMigrationItem(copyOptions, cartographerFilter, src, split);
                return;
            }
        } 
        #endregion
    }
}
