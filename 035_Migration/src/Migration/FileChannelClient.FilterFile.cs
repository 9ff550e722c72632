using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {

        #region Private methods

        private static string BuildExclusionLine(string path, bool shouldExclude)
        {
            LogDebug("Getting line for " + path + ". Should exclude?" + shouldExclude);
            StringBuilder csb = new StringBuilder();
            // "-" marks an exclusion and "+" marks an inclusion. Both are followed by the root
            // "/".
            csb.Append(shouldExclude ? "- /" : "+ /");
            LogDebug("Constructed line 1 - " + csb);

            // A relative path keeps the separator left after the parent is removed. That separator
            // is stripped here so the rule does not start with "/\".
            if (path.StartsWith(@"\", StringComparison.InvariantCultureIgnoreCase))
            {
                LogDebug("Stripping off starting \\ in the path:" + path);
                path = path.TrimStart(@"\".ToCharArray());
                // A path that still holds a drive colon after stripping is treated as a full path
                // and gets the recursive "**" wildcard here.
                if (path.Contains(":"))
                {
                    LogDebug(path + "is a full path");
                    csb.Append(path + "**");
                }
            }

            // A trailing backslash marks a folder. The "**" wildcard matches everything beneath
            // it, so "Docs\" yields "+ /Docs\**".
            if (path.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase))
            {
                LogDebug(path + "is a sublevel directory. Appending **");
                csb.Append(path + "**");
            }
            else
            {
                LogDebug(path + "is a full file.");
                // A file without a drive colon is appended as it stands, with no wildcard, so only
                // that one file matches.
                if (!path.Contains(":"))
                {
                    LogDebug(path + "is a sublevel file. Not appending *");
                    csb.Append(path);
                }
            }
            
            LogDebug("Constructed line 2 - " + csb);
            return csb.ToString();
        }

        private static List<string> BuildLinesForPaths(string parentFolder, List<string> paths, bool shouldExclude)
        {
            List<string>lines = new List<string>();

            
            foreach (string includePath in paths)
            {
                logger.DebugFormat(logType,
                                                          "Processing path <!{0}!> from selected or unselected paths under the parent folder <!{1}!> ",
                                                          includePath, parentFolder);
                // Replace removes every occurrence of parentFolder, not only the leading one. For
                // example, "C:\Users\A\Docs\" with parent "C:\Users\A" gives "\Docs\".
                string relativePath = includePath.Replace(parentFolder, "");
                logger.DebugFormat(logType, "Got relative path <!{0}!>",
                                                          relativePath);
                lines.Add(BuildExclusionLine(relativePath,shouldExclude));
            }
            return lines;
        }

        private static List<string> SortFilterLines(List<string> filterLines)
        {
            logger.Debug(logType,
                                                              "Sorting filter file lines");
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat(logType,
                                                              "Filter file line before sort <!{0}!>",
                                                              string.Join(", ",filterLines));
            }
            filterLines = filterLines.OrderByDescending(i => i.Length).ToList();


            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat(logType,
                                                              "Filter file line after sort <!{0}!>",
                                                              string.Join(", ", filterLines));
            }

            logger.Debug(logType,
                                                              "Sorting filter file lines complete");
            return filterLines;
        }

        #endregion

        #region Filter file methods
        private static string BuildFilterFile(string parentFolder, List<string> selectedPaths, List<string> unselectedPaths)
        {
            List<string> lines = new List<string>();
            if (selectedPaths != null)
            {
                if (selectedPaths.Count > 0)
                {
                    logger.DebugFormat(logType,
                                                              "Constructing filter file for parent <!{0}!>. Getting lines for selected paths",
                                                              parentFolder);
                    lines = BuildLinesForPaths(parentFolder, selectedPaths, false);
                }
            }
           
            if (unselectedPaths != null)
            {
                if (unselectedPaths.Count > 0)
                {
                    logger.DebugFormat(logType,
                                                              "Constructing filter file for parent <!{0}!>. Getting lines for unselected paths",
                                                              parentFolder);
                
                    lines.AddRange(BuildLinesForPaths(parentFolder, unselectedPaths, true));
                }
            }

            return string.Join("\n", lines).Replace("\\", "/");
        }

        /// <summary>
        /// Adds to denyRules in place, keyed by drive letter. Any exception is logged and
        /// swallowed, so a failed antivirus lookup never stops the caller.
        /// </summary>
        private void AddQuarantineExclusions(ref Dictionary<char,List<string>>denyRules)
        {
            try
            {
                HashSet<string>antivirusQuarantineLocations =  AntivirusUnifier.GetQuarantineLocations();
                // A null or empty set falls through to the log below, and nothing is added.
                if (antivirusQuarantineLocations != null && antivirusQuarantineLocations.Count() > 0)
                {
                    foreach (string antivirusQuarantineLocation in antivirusQuarantineLocations)
                    {
                        // The trailing backslash makes every location a folder form. This keeps
                        // the duplicate check consistent. For example, "C:\Q" and "C:\Q\" both
                        // become "C:\Q\".
                        string cleanedUpLocation = antivirusQuarantineLocation.EndsWith(@"\", StringComparison.InvariantCulture)
                                                       ? antivirusQuarantineLocation
                                                       : antivirusQuarantineLocation + @"\";
                        logger.Debug(logType,
                                                                      string.Format("Adding McAfee antivirus quarantine folder location <!{0}!> as an exclusion for the drive <{1}>",
                                                                      cleanedUpLocation, cleanedUpLocation[0]));

                        // The first character of the location is the dictionary key, so "C:\Q\" is
                        // filed under 'C'. A new drive gets its own list.
                        if (denyRules.ContainsKey(cleanedUpLocation[0]))
                        {
                            // List.Contains compares strings case-sensitively, so locations that
                            // differ only in letter case are both added.
                            if (!denyRules[cleanedUpLocation[0]].Contains(cleanedUpLocation))
                            {
                                denyRules[cleanedUpLocation[0]].Add(cleanedUpLocation);
                            }
                        }
                        else
                        {
                            denyRules.Add(cleanedUpLocation[0], new List<string>() { cleanedUpLocation });
                        }
                    }

                }
                else
                {
                    logger.Debug(logType,
                                                              "Antivirus quarantine location not found / Antivirus not installed");
                }
            }
            catch (Exception ex)
            {
                logger.Error(logType,
                                                                    "Unknown exception occurred while adding quarantine folder to the path exclusions",
                                                                    ex);
            }
        }
        #endregion
    }
}
