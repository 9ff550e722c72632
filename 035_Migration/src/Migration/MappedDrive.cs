using System;
using System.IO;
using System.Linq;

namespace Migration
{
    /// <summary>
    /// One drive of this machine as the drive list sees it: a <see cref="DriveInfo"/>, or a drive
    /// letter that the setting DriveLetterFolders maps to a folder (runs and tests off Windows).
    /// A mapped drive is a fixed NTFS drive; its size is the setting DriveLetterCapacities
    /// ("E=1048576", bytes) when given, else the size of the file system holding the folder.
    /// </summary>
    public sealed class MappedDrive
    {
        private readonly DriveInfo drive;
        private readonly string folder;
        private readonly long capacity;

        public MappedDrive(DriveInfo drive)
        {
            this.drive = drive;
            Name = drive.Name;
        }

        public MappedDrive(string letter, string folder, long capacity)
        {
            Name = letter + "\\";
            this.folder = folder;
            this.capacity = capacity;
            // The file system holding the folder: the longest mount point it starts with.
            drive = DriveInfo.GetDrives()
                .Where(d => folder.StartsWith(d.Name, StringComparison.Ordinal))
                .OrderByDescending(d => d.Name.Length).FirstOrDefault();
        }

        public string Name { get; }

        public DriveType DriveType => folder == null ? drive.DriveType : DriveType.Fixed;

        public bool IsReady => folder == null ? drive.IsReady : Directory.Exists(folder);

        public string DriveFormat => folder == null ? drive.DriveFormat : "NTFS";

        public long TotalSize => folder == null || capacity <= 0 ? drive.TotalSize : capacity;

        public long AvailableFreeSpace => folder == null || capacity <= 0
            ? drive.AvailableFreeSpace
            : Math.Max(0, capacity - new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length));
    }
}
