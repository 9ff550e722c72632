using System.Collections.Generic;
using System.Linq;

namespace Migration
{
    /// <summary>The logged-in user's library folders (name and path) on the old PC and on the new PC.</summary>
    public static class FileSystemTreeBuilder
    {
        public static List<FileRecord> GetRootNodes()
        {
            return LibraryFolders(MigrationSettings.OldPCUserAccounts);
        }

        public static List<FileRecord> GetNewRootNodes()
        {
            return LibraryFolders(MigrationSettings.NewPCUserAccounts);
        }

        private static List<FileRecord> LibraryFolders(List<UserProfile> profiles)
        {
            UserProfile user = profiles?.FirstOrDefault(p => p.LoggedinUser);
            var folders = new List<FileRecord>();
            if (user != null)
            {
                folders.Add(new FileRecord { Name = LibConstants.DesktopLibraryFolderName, Path = user.DesktopLocation });
                folders.Add(new FileRecord { Name = LibConstants.DocumentsLibraryFolderName, Path = user.DocumentsLocation });
                folders.Add(new FileRecord { Name = LibConstants.PicturesLibraryFolderName, Path = user.PicturesLocation });
                folders.Add(new FileRecord { Name = LibConstants.MusicLibraryFolderName, Path = user.MusicLocation });
                folders.Add(new FileRecord { Name = LibConstants.VideosLibraryFolderName, Path = user.VideosLocation });
                folders.Add(new FileRecord { Name = LibConstants.DownloadsLibraryFolderName, Path = user.DownloadsLocation });
            }

            return folders;
        }
    }
}
