/*
 * Holds two static helpers for the migration client. One backslash-escapes selected regex
 * metacharacters in a string. The other buckets rooted drive paths by their drive letter, keeping
 * input order within each bucket.
 */
namespace Migration
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.Text;

    using MimeLio;
    using IxviDex;

    /// <summary>
    /// Migration Functions
    /// </summary>
    public sealed partial class FileChannelClient : IDisposable
    {
        /// <summary>
        /// Gets a string where the parenthesis, brackets and curly's are escaped
        /// </summary>
        /// <param name="origString">Original string</param>
        /// <returns>Processed string</returns>
        private static string EscapeRegexString(string origString)
        {
            logger.Debug(logType, "Start Implementation: GetEscapedString");
            // A null or empty input, as judged by the extension method, yields an empty string.
            // This check also guarantees that seed[0] exists below.
            if (origString.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var workingString = new StringBuilder();
            char[] seed = origString.ToCharArray();
            // The first character is copied without escaping and the loop starts at index 1, so
            // "$x" stays "$x" while "a.b(c)" becomes "a\.b\(c\)".
            workingString.Append(seed[0]);

            for (int i = 1; i < seed.Length; i++)
            {
                switch (seed[i])
                {
                    case '$':
                    case '(':
                    case ')':
                    case '+':
                    case ',':
                    case '-':
                    case '.':
                    case '[':
                    case ']':
                    case '^':
                    case '{':
                    case '}':
                        // Only the twelve listed characters get a backslash prefix; every other
                        // character, including '*', '?', '|' and '\', passes through unchanged.
                        workingString.Append("\\" + seed[i].ToString());
                        break;
                    default:
                        workingString.Append(seed[i].ToString());
                        break;
                }
            }

            logger.Debug(logType, "End Implementation: GetEscapedString");
            return workingString.ToString();
        }

        private static Dictionary<char, List<string>> GroupFilesByDrive(List<string> fileList)
        {
            // A null list throws, while an empty list reaches the return at the end and gives an
            // empty map.
            if (fileList == null)
            {
                logger.Error(logType, $"Throwing arguement null exception. File list is null or empty");
                throw new ArgumentNullException("fileList");
            }

            if (fileList.Any())
            {
                var mapInit = new Dictionary<char, List<string>>();
                foreach (var filePath in fileList)
                {
                    // The map keys and the stored paths both come from this uppercased copy, so
                    // "c:\data\a.txt" is filed under 'C' as "C:\DATA\A.TXT".
                    var loopVal = filePath.ToUpper();
                    logger.Debug(logType, "Processing file <!{0}!>", loopVal);

                    // Indexes 0 to 2 are read below, so a path of fewer than three characters is
                    // skipped first.
                    if (loopVal.Length < 3)
                    {
                        logger.Debug(logType, "File path length ({0}) too less. Skipping", loopVal.Length);
                        continue;
                    }

                    logger.Debug(logType, "File path is of length {0}", loopVal.Length);

                    // A path is kept only if it matches the form X:\. Relative paths and UNC paths
                    // fail this check or the next one.
                    if (loopVal[1] != ':')
                    {
                        logger.Debug(logType, "Non rooted drive path found. Skipping");
                        continue;
                    }

                    if (loopVal[2] != '\\')
                    {
                        logger.Debug(logType, "Non rooted drive path found. Skipping");
                        continue;
                    }

                    var driveLetter = loopVal[0];
                    logger.Debug(logType, "Rooted file path found with drive letter <!{0}!>. Processing", driveLetter);

                    // Duplicate paths are not removed; each occurrence is appended again to its
                    // drive's list.
                    if (mapInit.ContainsKey(driveLetter))
                    {
                        logger.Debug(logType, "Drive letter is present in the map. Adding to the list");
                        mapInit[driveLetter].Add(loopVal);
                        logger.Debug(logType, "Added <!{0}!> to the drive letter map", loopVal);
                        continue;
                    }

                    logger.Debug(logType, "Drive letter is not found. Added key with list");
                    // The first path seen for a drive creates that drive's list.
                    mapInit[driveLetter] = new List<string> { loopVal };
                    logger.Debug(logType, "Added drive letter <!{0}!> to the map with value <{1}>", driveLetter, loopVal);
                }

                return mapInit;
            }

            return new Dictionary<char, List<string>>();
        }
    }
}
