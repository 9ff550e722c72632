/*
 * Small holder classes for FileChannelClient. Each carries values in public fields that are set
 * after construction, plus one method that either tests a string against those values or runs a
 * copy step with them. The string matchers differ in direction: some test whether the argument
 * starts with the stored text, others whether the stored text starts with the argument. The two
 * copy contexts call back into their Owner to run the copy, then delete the temporary filter file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
        private sealed class RcloneCopyContext
        {
            public FileChannelClient Owner;
            public string Filter;
            public string Destination;
            public int Flags;
        }

        private sealed class RcloneOutputForwarder
        {
            public string OutputPrefix;
            public RcloneCopyContext Context;

            /// <summary>
            /// Adds this forwarder's own OutputPrefix to the values held in Context, so several
            /// forwarders can share one context and differ only in prefix.
            /// </summary>
            internal void OnDataReceived(string data)
            {
                Context.Owner.OnRcloneOutputReceived(data, Context.Filter, Context.Destination, OutputPrefix, Context.Flags);
            }
        }

        private sealed class DriveContext
        {
            public string ExpectedName;

            internal bool MatchesName(string name)
            {
                // A whole-string match that ignores case: Data matches an ExpectedName of DATA,
                // but Data2 does not.
                return string.Equals(name, ExpectedName, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        private sealed class FolderEntry
        {
            public string FolderPath;

            internal bool IsInFolder(string path)
            {
                // Case-sensitive equality with FolderPath plus one backslash: for FolderPath C:\A
                // only C:\A\ matches, not C:\A or C:\A\b.
                return string.Equals(path, FolderPath + "\\", StringComparison.InvariantCulture);
            }
        }

        private sealed class CopyCandidate
        {
            public string FolderPath;

            internal bool IsSamePath(string path)
            {
                // True when FolderPath begins with the argument, so C:\A matches a FolderPath of
                // C:\A\B. An empty argument always matches, and StartsWith without a comparison
                // type uses the current culture.
                return FolderPath.StartsWith(path);
            }
        }

        private sealed class FileEntryContext
        {
            public FileRecord Target;

            internal bool MatchesTarget(string path)
            {
                return string.Equals(path, Target.Path, StringComparison.InvariantCulture);
            }
        }

        private sealed class FolderPathContext
        {
            public string Pattern;
            public Func<string, bool> NameFilter;
            public Func<string, bool> FolderFilter;
            public Func<string, bool> ExtensionFilter;

            /// <summary>
            /// Pattern must start with name, so ab matches a Pattern of abc; unlike MatchesName
            /// below, the shorter string here is the argument.
            /// </summary>
            internal bool MatchesNameExactly(string name)
            {
                return Pattern.StartsWith(name);
            }

            internal bool MatchesNameIgnoringCase(string name)
            {
                return string.Equals(name, Pattern, StringComparison.InvariantCultureIgnoreCase);
            }

            internal bool MatchesName(string name)
            {
                // The argument must start with Pattern: abc matches a Pattern of ab.
                return name.StartsWith(Pattern);
            }
        }

        private sealed class ExcludeNameFilter
        {
            public string ExcludedName;

            internal bool IsDifferentFromName(string name)
            {
                // True only for a strictly longer name that begins with ExcludedName: with
                // ExcludedName log, log1 passes while log and alog fail.
                if (name.StartsWith(ExcludedName))
                {
                    return !string.Equals(name, ExcludedName, StringComparison.InvariantCulture);
                }
                return false;
            }
        }

        private sealed class CopyFolderContext
        {
            public string SourceRoot;
            public string RelativePath;
            public string DestinationRoot;
            public string DestinationSubfolder;
            public FileChannelClient Owner;
            public string Filter;
            public string FilterFilePath;

            internal void CopyFolder()
            {
                // Slashes become backslashes only in this log text; RelativePath reaches
                // CopyFolderWithRetry unchanged.
                logger.Info(logType, "Copying the folder <!" + SourceRoot + RelativePath.Replace("/", "\\") + "!> to the folder <!" + DestinationRoot + "\\" + DestinationSubfolder + "!>");
                Owner.CopyFolderWithRetry(SourceRoot, Filter, RelativePath, DestinationRoot + "\\" + DestinationSubfolder, 0, FilterFilePath, DestinationRoot);
                // The filter file is removed only after CopyFolderWithRetry returns normally; if
                // it throws, the file stays on disk.
                if (!string.IsNullOrEmpty(FilterFilePath))
                {
                    if (File.Exists(FilterFilePath))
                    {
                        logger.Info(logType, "Folder copy done. Deleting the filter file <" + FilterFilePath + ">");
                        File.Delete(FilterFilePath);
                    }
                }
            }
        }

        private sealed class CopyFileContext
        {
            public string SourceRoot;
            public string RelativePath;
            public string DestinationRoot;
            public string DestinationSubfolder;
            public FileChannelClient Owner;
            public string Filter;
            public App.DataTransfer.DriveMapping CopyOptions;
            public string FilterFilePath;

            internal void CopyFile()
            {
                logger.Info(logType, "Copying the file <!" + SourceRoot + RelativePath + "!> to the file <!" + DestinationRoot + "\\" + DestinationSubfolder + "!>");
                // The destination comes from CopyOptions.NewPCDrive, not from DestinationRoot and
                // DestinationSubfolder, which are only logged.
                Owner.RunRcloneCopyFile(SourceRoot, Filter, RelativePath, CopyOptions.NewPCDrive, FilterFilePath, DestinationRoot, 0);
                // As in CopyFolder, the filter file is deleted only when RunRcloneCopyFile returns
                // normally.
                if (!string.IsNullOrEmpty(FilterFilePath))
                {
                    if (File.Exists(FilterFilePath))
                    {
                        logger.Info(logType, "File copy done. Deleting the filter file <" + FilterFilePath + ">");
                        File.Delete(FilterFilePath);
                    }
                }
            }
        }

        private sealed class FolderPathFilter
        {
            public string FolderPath;

            internal bool MatchesFolderPath(string path)
            {
                // A plain prefix test with no separator check: with FolderPath C:\A, both C:\A\x
                // and C:\AB pass.
                return path.StartsWith(FolderPath);
            }
        }

        private sealed class PrefixNameFilter
        {
            public string Prefix;

            internal bool IsNamed(string name)
            {
                // Reversed prefix test: with Prefix report, rep passes but reports fails.
                return Prefix.StartsWith(name);
            }
        }
    }
}
