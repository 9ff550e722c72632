using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Migration
{
    /// <summary>
    /// Windows drive letters of this machine. The setting DriveLetterFolders ("C=/srv/c;D=/srv/d")
    /// gives each letter a folder where the drive roots are not "X:\" (runs and tests off Windows);
    /// without it, paths are used as written.
    /// </summary>
    public static class DriveLetterMap
    {
        public static Dictionary<string, string> Folders
        {
            get
            {
                var folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string setting = ConfigReader.GetValue(SettingScope.Default, "DriveLetterFolders", false) ?? string.Empty;
                foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int separator = entry.IndexOf('=');
                    if (separator > 0)
                    {
                        folders[entry.Substring(0, separator).Trim().TrimEnd(':') + ":"] = entry.Substring(separator + 1).Trim();
                    }
                }

                return folders;
            }
        }

        /// <summary>The drives of this machine: the mapped drive letters when DriveLetterFolders is set, else <see cref="DriveInfo.GetDrives"/>.</summary>
        public static MappedDrive[] GetDrives()
        {
            Dictionary<string, string> folders = Folders;
            if (folders.Count == 0)
            {
                return DriveInfo.GetDrives().Select(d => new MappedDrive(d)).ToArray();
            }

            var capacities = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            string setting = ConfigReader.GetValue(SettingScope.Default, "DriveLetterCapacities", false) ?? string.Empty;
            foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=');
                capacities[pair[0].Trim().TrimEnd(':') + ":"] = long.Parse(pair[1].Trim());
            }

            return folders.OrderBy(f => f.Key).Select(f => new MappedDrive(f.Key, f.Value, capacities.TryGetValue(f.Key, out long size) ? size : 0)).ToArray();
        }

        /// <summary>"C:\Users\a" -> the folder of this machine it stands for.</summary>
        public static string ToLocalPath(string windowsPath)
        {
            string folder;
            if (windowsPath == null || windowsPath.Length < 2 || !Folders.TryGetValue(windowsPath.Substring(0, 2), out folder))
            {
                return windowsPath;
            }

            string rest = windowsPath.Substring(2).Trim('\\');
            return rest.Length == 0 ? folder : Path.Combine(folder, rest.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>A folder of this machine -> its "C:\..." form (unchanged when no drive letter holds it).</summary>
        public static string ToWindowsPath(string localPath)
        {
            foreach (KeyValuePair<string, string> drive in Folders.OrderByDescending(d => d.Value.Length))
            {
                string root = drive.Value.TrimEnd(Path.DirectorySeparatorChar);
                if (string.Equals(localPath, root, StringComparison.Ordinal))
                {
                    return drive.Key;
                }

                if (localPath != null && localPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    return drive.Key + "\\" + localPath.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
                }
            }

            return localPath;
        }
    }
}
