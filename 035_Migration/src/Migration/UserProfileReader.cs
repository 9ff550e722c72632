using System;
using System.Collections.Generic;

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
    }
}
