using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Migration
{
    /// <summary>
    /// Reads the user profiles of this PC. Only the logged-in user's profile is known without the
    /// Windows profile list, so it is the one returned, with its known folders.
    /// </summary>
    public static class UserProfileReader
    {
        public static List<UserProfile> GetUserProfiles()
        {
            return new List<UserProfile>
            {
                new UserProfile
                {
                    Id = GetUserId(),
                    UserName = Environment.UserName,
                    DisplayName = Environment.UserName,
                    LoggedinUser = true,
                    UserHomeLocation = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    DesktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    DocumentsLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    PicturesLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                    MusicLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                    VideosLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                },
            };
        }

        /// <summary>
        /// The profile's id, its SID: Windows gives it with the process's identity; Mono has no SID
        /// there, and its identity's token is the Unix user id, named in SID form as Unix user ids
        /// are (S-1-22-1-uid).
        /// </summary>
        private static string GetUserId()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                try
                {
                    return identity.User.Value;
                }
                catch (NotImplementedException)
                {
                    return "S-1-22-1-" + identity.Token.ToInt64();
                }
            }
        }
    }
}
