/*
 * Holds one user's identity, a flag for whether that user is logged in, display details, and the
 * paths to the home folder and standard known folders. It is a settable data holder with no
 * validation, so every property stays null until a caller assigns it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Describes a user profile and its known folder locations
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class UserProfile
    {
        public UserProfile()
        {
        }

        public string Id { get; set; }

        public string UserName { get; set; }

        public bool LoggedinUser { get; set; }

        public string DisplayName { get; set; }

        public string UserHomeLocation { get; set; }

        public string AccountPicture { get; set; }

        public string DesktopLocation { get; set; }

        public string DocumentsLocation { get; set; }

        public string PicturesLocation { get; set; }

        public string MusicLocation { get; set; }

        public string VideosLocation { get; set; }

        public string DownloadsLocation { get; set; }
    }
}
