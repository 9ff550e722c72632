namespace Installer
{
    /// <summary>
    /// The download/upload choices of this run, kept apart from App so that the post-actions that
    /// read them load where the UI framework does not (Mono).
    /// </summary>
    internal static class InstallOptions
    {
        internal static bool DownloadsAllowed { get; set; } = true;
        internal static bool UploadsAllowed { get; set; } = true;
    }
}
