/*
 * Builds a newline-separated exclusion string for a named pattern from a JSON exclusion config.
 * The config's path is read from settings and combined with the application base directory. The
 * file's Version must equal a configured version before the pattern is looked up by name. Entries
 * are then filtered by drive type, wrapped with the pattern's prefix (and its suffix for folders),
 * joined, and have "<key>" placeholders replaced from namedParameters. Two private helper classes
 * hold the state their LINQ predicate and selector methods read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

namespace Migration
{
    /// <summary>
    /// Definition for the UtilityClass.
    /// </summary>
    public static class PatternExclusions
    {
        /// <summary>
        /// Provider for Logs
        /// </summary>
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);
        /// <summary>
        /// Var holder for the type of the class
        /// </summary>
        private static readonly Type logSourceType = typeof(PatternExclusions);
        /// <summary>
        /// Get the exclusions based on the pattern.
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="driveType"></param>
        /// <param name="namedParameters"></param>
        public static string GetExclusions(string patternName, Choice driveType, Dictionary<string, string> namedParameters = null)
        {
            // The filter carries the requested name and drive type so its methods can serve as
            // LINQ method-group arguments.
            PatternFilter filter = new PatternFilter();
            filter.patternName = patternName;
            filter.driveType = driveType;
            TraceLog.InfoFormat(logSourceType, "Getting exclusions for pattern {0} for drive type {1}", (object)filter.patternName, (object)filter.driveType);
            // The file is read and deserialized again on every call. A missing file or invalid
            // JSON surfaces as an exception from File or Json.NET.
            var config = JsonConvert.DeserializeObject<ExclusionConfig>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigReader.GetSetting(SettingScope.Default, "ExclusionListJsonPath", true))));
            // The JSON Version must match the configured version character for character.
            // Otherwise a CdmException with InvalidJson is thrown and nothing is read further.
            if (string.Equals(config.Version, ConfigReader.GetSetting(SettingScope.Default, "ExclusionListJsonVersion", true), StringComparison.InvariantCulture))
            {
                ExclusionSelector selector = new ExclusionSelector();
                TraceLog.Info(logSourceType, (object)"Fetcing pattern name in JSON");
                // Name matching is exact and case-sensitive, and only the first matching pattern
                // is used. Later patterns with the same name are ignored.
                selector.matchedPattern = config.ExclusionPattern.FirstOrDefault(filter.MatchesPattern);
                if (selector.matchedPattern != null)
                {
                    TraceLog.Info(logSourceType, (object)"Pattern found. Processing exclusions");
                    // With Prefix "A" and Suffix "B", a folder item "x" becomes "AxB" and a file
                    // item "y" becomes "Ay".
                    var exclusions = config.ExclusionList.Where(filter.MatchesDriveType).Select(selector.FormatExclusion).ToList();
                    // If no items match, the result stays an empty string, and placeholder
                    // replacement then has nothing to change.
                    var result = "";
                    if (exclusions.Count > 0)
                    {
                        result = String.Join("\n", exclusions);
                    }
                    TraceLog.Info(logSourceType, (object)"Replacing named paramters");
                    if (namedParameters != null)
                    {
                        foreach (var key in namedParameters.Keys)
                        {
                            TraceLog.InfoFormat(logSourceType, "Processing key {0}", (object)key);
                            // Every occurrence of "<key>" is replaced; for example, key "user"
                            // with value "bob" turns "<user>\docs" into "bob\docs". Keys are
                            // applied in dictionary enumeration order.
                            result = result.Replace($"<{key}>", namedParameters[key]);
                        }
                    }
                    else
                    {
                        TraceLog.Info(logSourceType, (object)"No names paramters");
                    }
                    return result;
                }
                else
                {
                    TraceLog.ErrorFormat(logSourceType, "Pattern name {0} not found.", (object)filter.patternName);
                    // An unknown pattern name throws, rather than returning an empty string.
                    throw new ArgumentException("pattern not found", "patternName");
                }
            }
            else
            {
                TraceLog.ErrorFormat(logSourceType, "Exclusion list Json versions don't match", new object[0]);
                throw new CdmException((int)ErrorTypes.InvalidJson, false, new string[] { "Exclusion list JSON version is Invalid" });
            }
        }

        private sealed class PatternFilter
        {
            public string patternName;
            public Choice driveType;

            public PatternFilter()
            {
            }

            internal bool MatchesPattern(NamePattern pattern)
            {
                return string.Equals(pattern.Name, patternName);
            }
            /// <summary>
            /// Items marked Choice.Third match every requested drive type. All other items must
            /// equal the requested type exactly.
            /// </summary>
            internal bool MatchesDriveType(ExclusionItem item)
            {
                if (item.DriveType != Choice.Third)
                {
                    return item.DriveType == driveType;
                }
                return true;
            }
        }

        private sealed class ExclusionSelector
        {
            public NamePattern matchedPattern;

            public ExclusionSelector()
            {
            }

            /// <summary>
            /// Only Folder items get the suffix appended; every other type gets the prefix alone.
            /// </summary>
            internal string FormatExclusion(ExclusionItem item)
            {
                if (item.Type == ExclusionType.Folder)
                {
                    return string.Concat(matchedPattern.Prefix, item.Path, matchedPattern.Suffix);
                }
                return string.Concat(matchedPattern.Prefix, item.Path);
            }
        }
    }
}
