namespace Migration
{
    /// <summary>Names of the user's library folders, copied first and in this order.</summary>
    public static class LibConstants
    {
        public const string DesktopLibraryFolderName = "Desktop";
        public const string DocumentsLibraryFolderName = "Documents";
        public const string PicturesLibraryFolderName = "Pictures";
        public const string MusicLibraryFolderName = "Music";
        public const string VideosLibraryFolderName = "Videos";
        public const string DownloadsLibraryFolderName = "Downloads";
    }
}
