using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Migration
{
    /// <summary>Whether the migration was told to stop (the search and copy loops end early then).</summary>
    public static class MigrationManager
    {
        private static volatile bool namedPipeServerStopReceived;

        public static bool GetNamedPipeServerStopReceived()
        {
            return namedPipeServerStopReceived;
        }

        public static void SetNamedPipeServerStopReceived(bool received)
        {
            namedPipeServerStopReceived = received;
        }
    }

    /// <summary>A user profile folder of this PC; IsFolder marks the logged-in user's own.</summary>
    public sealed class ProfileFolder
    {
        public string Path { get; set; }

        public bool IsFolder { get; set; }
    }

    /// <summary>The profile folders of this PC (the folders beside the logged-in user's profile).</summary>
    public static class UserProfileProvider
    {
        public static List<ProfileFolder> GetUserProfiles()
        {
            // The user's home as Windows gives it (HOMEDRIVE + HOMEPATH, on a drive letter of DriveLetterFolders), else the profile folder.
            string home = Environment.GetEnvironmentVariable("HOMEDRIVE") + Environment.GetEnvironmentVariable("HOMEPATH");
            string own = home.Length > 0 ? DriveLetterMap.ToLocalPath(home) : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string parent = Path.GetDirectoryName(own);
            var folders = new List<string> { own };
            if (!string.IsNullOrEmpty(parent) && Directory.Exists(parent))
            {
                folders = Directory.GetDirectories(parent).ToList();
                if (!folders.Contains(own))
                {
                    folders.Add(own);
                }
            }

            return folders.Select(folder => new ProfileFolder { Path = DriveLetterMap.ToWindowsPath(folder), IsFolder = folder == own }).ToList();
        }
    }

    /// <summary>Paths of the program's package and of the tools it starts (settings, default: next to the program).</summary>
    public static partial class PathProvider
    {
        public static string GetPackageDirectory()
        {
            return ConfigReader.GetValue(SettingScope.Default, "PackageDirectory", false) ?? AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetSearchServicePath()
        {
            return Path.Combine(GetPackageDirectory(), ConfigReader.GetValue(SettingScope.Default, "SearchServiceFileName", false) ?? "TorritixSearchService.exe");
        }

        public static string GetHiddenSearchServicePath()
        {
            return Path.Combine(GetPackageDirectory(), ConfigReader.GetValue(SettingScope.Default, "HiddenSearchServiceFileName", false) ?? "TorritixSearchServiceHidden.exe");
        }

        public static string GetIniFilePath()
        {
            return Path.Combine(GetPackageDirectory(), "Everything.ini");
        }
    }

    public enum PriorityLevel
    {
        Normal,
        High,
    }

    /// <summary>Checks a tool before the program starts it: it must be there (its signature check is Windows-only).</summary>
    public static class ConsoleEncodingSetter
    {
        public static void Apply(string path, PriorityLevel level = PriorityLevel.Normal)
        {
            Validate(path);
        }

        public static void Validate(string path)
        {
            if (!File.Exists(path))
            {
                throw new CdmException((int)ErrorTypes.UnsignedInvalidUtilityExecution, path, false, new string[0]);
            }
        }
    }

    /// <summary>Ends the tools the program started when the program ends.</summary>
    public static class ProcessCloser
    {
        public static void Attach(Process process)
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                }
            };
        }
    }

    /// <summary>System files and folders found by the searches that capture them (left out of the migration).</summary>
    public static class SystemExcludedPaths
    {
        private static readonly HashSet<string> Paths = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        public static void AddExclusions(List<string> paths)
        {
            lock (Paths)
            {
                Paths.UnionWith(paths);
            }
        }

        public static List<string> GetPaths()
        {
            lock (Paths)
            {
                return Paths.ToList();
            }
        }
    }

    /// <summary>Error codes of the folder navigation (values registered in ErrorTypes).</summary>
    public static class MigrationError
    {
        public const int AccessDenied = (int)ErrorTypes.FolderAccessDenied;
        public const int FileSearchDotNetExeIsNotRunningFileNavigationRequest = (int)ErrorTypes.EverythingSearchUtilityNotStarted;
        public const int FileNavigationFailed = (int)ErrorTypes.GatherFolderContentFailed;
        public const int FileNavigationRequestFailedAtOldPC = (int)ErrorTypes.FolderTreeDetailsFetchFailed;
    }
}
