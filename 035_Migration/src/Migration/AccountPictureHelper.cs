/*
 * Finds the logged-on user's account picture in their roaming AccountPictures folder and saves it
 * as a BMP named after the user, either under a ProgramData report folder or under a legacy
 * folder. It also copies any given image file into new-PC or old-PC picture folders, and resolves
 * the user's home folder, logon name, SID and display name through environment variables and WMI.
 * Those identity values and the WMI query results are cached in MigrationSettings.
 * GetCurrentUserName is what fills CurrentLoggedinUserSID, which the WMI fallback in
 * GetUserHomeFolder reads, so GetCurrentUserName needs to have run first for that fallback to find
 * a profile.
 */
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Security.Principal;


    /// <summary>
    /// General Utililty class for CDM flow
    /// </summary>
    public static class AccountPictureHelper
    {
        /// <summary>
        /// Logger of the Migration app
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(AccountPictureHelper));

        /// <summary>
        /// Folder for the saved profile pictures
        /// </summary>
        public static readonly string ProfilePhotosPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\SupportAssist\\Client\\CDM\\ProfilePhotos\\";

        /// <summary>
        /// Legacy folder for the saved profile pictures
        /// </summary>
        public static readonly string LegacyProfilePhotosPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\DDA\\ProfilePhotos\\";

        /// <summary>
        /// Folder for the pictures of the new PC
        /// </summary>
        public static readonly string NewPcPicturesPath = ProfilePhotosPath + "NewPCPictures\\";

        /// <summary>
        /// Folder for the pictures of the old PC
        /// </summary>
        public static readonly string OldPcPicturesPath = ProfilePhotosPath + "OldPCPictures\\";

        /// <summary>
        /// Path of the old PC pictures relative to the system drive
        /// </summary>
        public static readonly string OldPcPicturesRelativePath = "ProgramData\\SupportAssist\\Client\\CDM\\ProfilePhotos\\OldPCPictures";

        /// <summary>
        /// Gets the user image object
        /// </summary>
        /// <returns>Bitmap</returns>
        public static Bitmap GetAccountPicture()
        {
            // Stays null when the folder holds no files, and the method then returns null.
            Bitmap imageObject = null;
            var tilePath = GetUserHomeFolder() + @"\AppData\Roaming\Microsoft\Windows\AccountPictures";
            try
            {
                // A missing folder makes GetFiles throw DirectoryNotFoundException, which derives
                // from IOException, so the first handler logs it and returns null.
                var files = new DirectoryInfo(tilePath).GetFiles();
                // Newest first by last write time, so the most recently set picture is picked.
                var filterfiles = files.OrderByDescending(f => f.LastWriteTime).ToList();
                if (filterfiles.Count != 0)
                {
                    string profilePicFile = filterfiles.FirstOrDefault()?.Name;

                    // desktop.ini is the folder's shell settings file, not an image. If it is the
                    // newest entry, the second-newest file is used instead. For example,
                    // [desktop.ini, b.png, a.png] picks b.png, and a folder holding only
                    // desktop.ini returns null.
                    if (profilePicFile.Equals("desktop.ini", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (filterfiles.Count == 1)
                        {
                            return null;
                        }
                        else
                        {
                            profilePicFile = filterfiles.ElementAt(1)?.Name;
                        }
                    }

                    // The returned Bitmap belongs to the caller, who must dispose it.
                    // Image.FromFile keeps the source file open until then. An image that is not a
                    // Bitmap, such as a metafile, gives null through the "as" cast.
                    imageObject = Image.FromFile(tilePath + "\\" + profilePicFile) as Bitmap;
                }

                return imageObject;
            }
            catch (IOException ioException)
            {
                Logger.Error("IO Exception occured while fetching user image object", ioException);
                return null;
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Logger.Error("User does not have admin access, Access to folder is denied", unauthorizedAccessException);
                return null;
            }
        }

        /// <summary>
        /// Get profilepicture path
        /// </summary>
        /// <param name="forReport">flag to select the folder the picture is saved to</param>
        /// <returns>returns image path</returns>
        public static string SaveCurrentUserPicture(bool forReport)
        {
            string userSid = MigrationSettings.CurrentLoggedinUserName;

            if (!String.IsNullOrEmpty(userSid))
            {
                if (userSid.Contains("\\"))
                {
                    int index = userSid.LastIndexOf("\\", StringComparison.InvariantCulture);
                    userSid = userSid.Substring(index + 1);
                }
            }

            // Stays empty when no picture is found or the save fails, so callers should test for
            // an empty string rather than null.
            var userPicturePath = "";

            try
            {
                var imageObject = GetAccountPicture();

                try
                {
                    if (imageObject != null)
                    {
                        // True writes to ProfilePhotosPath and false writes to
                        // LegacyProfilePhotosPath. In each branch the folder is created first if
                        // it is absent.
                        if (forReport)
                        {
                            if (!Directory.Exists(ProfilePhotosPath))
                            {
                                var directoryInfo = Directory.CreateDirectory(ProfilePhotosPath);
                                userPicturePath = ProfilePhotosPath + userSid + ".bmp";
                                imageObject.Save(userPicturePath, System.Drawing.Imaging.ImageFormat.Bmp);
                            }
                            else
                            {
                                userPicturePath = ProfilePhotosPath + userSid + ".bmp";
                                imageObject.Save(userPicturePath, System.Drawing.Imaging.ImageFormat.Bmp);
                            }
                        }
                        else
                        {
                            if (!Directory.Exists(LegacyProfilePhotosPath))
                            {
                                var directoryInfo = Directory.CreateDirectory(LegacyProfilePhotosPath);
                                userPicturePath = LegacyProfilePhotosPath + userSid + ".bmp";
                                imageObject.Save(userPicturePath, System.Drawing.Imaging.ImageFormat.Bmp);
                            }
                            else
                            {
                                userPicturePath = LegacyProfilePhotosPath + userSid + ".bmp";
                                imageObject.Save(userPicturePath, System.Drawing.Imaging.ImageFormat.Bmp);
                            }
                        }
                        return userPicturePath;
                    }
                }
                finally
                {
                    // Disposing here releases the lock that Image.FromFile holds on the source
                    // picture, on both the success path and the failure path.
                    if (imageObject != null)
                        imageObject.Dispose();
                }
            }
            catch (System.Runtime.InteropServices.ExternalException externalException)
            {
                // GDI+ save failures surface as ExternalException. They are logged and the method
                // falls through to return an empty string. Other exceptions, such as a denied
                // CreateDirectory, are not caught and propagate to the caller.
                Logger.Error("Error occured while getting profile image", externalException);
            }

            return userPicturePath;
        }

        /// <summary>
        /// Gets User Home Directory
        /// </summary>
        /// <returns>User Home name</returns>
        public static string GetUserHomeFolder()
        {
            // If both variables are unset, concatenating two nulls yields an empty string, not
            // null.
            string userHome = Environment.GetEnvironmentVariable("HOMEDRIVE") + Environment.GetEnvironmentVariable("HOMEPATH");
            Logger.DebugFormat("User Home from environment variables: <{0}>", userHome);

            // HOMEDRIVE and HOMEPATH are not set for all users.
            if (string.IsNullOrEmpty(userHome) || !Directory.Exists(DriveLetterMap.ToLocalPath(userHome)))
            {
                // Backslashes and single quotes are escaped so the SID can sit inside a quoted WQL
                // string literal. If GetCurrentUserName has not set the SID, the query matches no
                // profile and userHome becomes null.
                var loggedOnUserSid = MigrationSettings.CurrentLoggedinUserSID?.Replace("\\", "\\\\").Replace("'", "\\'");
                // LocalPath of the first matching Win32_UserProfile row, or null when no row
                // matches.
                userHome = new ManagementObjectSearcher($"SELECT * FROM Win32_UserProfile where SID = '{loggedOnUserSid}'").Get().Cast<ManagementObject>().Select(mgmtObj => mgmtObj["LocalPath"]).FirstOrDefault()?.ToString();
            }

            return userHome;
        }

        /// <summary>
        /// Gets the name of the user in the context
        /// </summary>
        /// <returns>Returns user name string value</returns>
        public static string GetCurrentUserName()
        {
            // Once a name is cached, the method returns immediately. The SID and display name
            // below are therefore computed only on the first call, or after the name is reset to
            // null.
            if (MigrationSettings.CurrentLoggedinUserName != null)
            {
                return MigrationSettings.CurrentLoggedinUserName;
            }

            string loggedOnUser = string.Empty;
            try
            {
                loggedOnUser = (string)new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem").Get().Cast<ManagementBaseObject>().First()["UserName"];
            }
            catch (Exception fetchUserNameWmiException)
            {
                Logger.ErrorFormat("Failed to fetch Username from WMI{0}", fetchUserNameWmiException);
                loggedOnUser = Environment.UserName;
            }

            try
            {
                // WMI can return a null UserName, for example when nobody is logged on
                // interactively. Environment.UserName is the account running this process.
                if (string.IsNullOrEmpty(loggedOnUser))
                {
                    Logger.DebugFormat("Failed to fetch Username from WMI. Falling back to Environment.UserName.");
                    loggedOnUser = Environment.UserName;
                }

                Logger.Debug($@"Fetching from Win32_UserAccount & Win32_UserProfile into userAccountObjectResult");
                // The WMI queries run only when no cached list exists. ClearPictureFolders sets
                // both lists back to null so that they can be reloaded.
                if (MigrationSettings.UserAccountObjectResult == null)
                    MigrationSettings.UserAccountObjectResult = new ManagementObjectSearcher($"Select * from Win32_UserAccount where LocalAccount=True AND Disabled=false").Get()?.Cast<ManagementObject>().ToList();
                if (MigrationSettings.UserProfileObjectResult == null)
                    MigrationSettings.UserProfileObjectResult = new ManagementObjectSearcher($"Select * from Win32_UserProfile").Get()?.Cast<ManagementObject>().ToList();
                Logger.Debug($@"Fetched  from Win32_UserAccount & Win32_UserProfile into userAccountObjectResult");

                // The name is cached before the SID lookup, so a later exception still leaves
                // later calls taking the early return above.
                MigrationSettings.CurrentLoggedinUserName = loggedOnUser;

                //Fetch current user SID from security identifier
                string userSid = string.Empty;

                if (WindowsIdentity.GetCurrent() != null)
                {
                    // The SID is taken from the current process token, not from the WMI user name,
                    // so the two can belong to different accounts.
                    userSid = (new SecurityIdentifier(WindowsIdentity.GetCurrent().User.Value)).ToString();
                }

                Logger.Debug($@"Fetched current user sid from security identifier");


                Logger.Debug($@"Fetching displayname from userAccountObjectResult");
                //Fetch the displayName based on the userSID
                var accountResultsCollection = MigrationSettings.UserAccountObjectResult?.AsEnumerable().Where(o => (o["SID"].ToString()).ToString() == userSid);

                Logger.Debug($@"Fetched displayname into accountResultsCollection");
                var loggedOnUserSid = loggedOnUser;
                var displayName = string.Empty;
                if (accountResultsCollection.Any())
                {
                    displayName = accountResultsCollection.Cast<ManagementBaseObject>().First()["Name"].ToString();
                    // FullName is preferred when it is not blank, otherwise Name is used. For
                    // example, Name "user1" with an empty FullName gives the display name "user1".
                    loggedOnUserSid = string.IsNullOrWhiteSpace(accountResultsCollection.Cast<ManagementBaseObject>().First()["FullName"].ToString())
                        ? displayName
                        : accountResultsCollection.Cast<ManagementBaseObject>().First()["FullName"].ToString();
                    Logger.Info("Display name fetched");
                }

                // Despite the variable name, this is the display name: the account's FullName or
                // Name, or else the logon name.
                MigrationSettings.CurrentLoggedinUserDisplayName = loggedOnUserSid;

                Logger.Debug($@"Setting current user sid to migration context");
                //storing current user Sid to context
                MigrationSettings.CurrentLoggedinUserSID = userSid;
                Logger.Debug($@"Setting current user sid to migration context completed");
            }
            catch (ArgumentNullException nullException)
            {
                Logger.Error($@"Argument exception", nullException);
            }
            catch (SystemException aException)
            {
                Logger.Error($@"System exception", aException);
            }

            // Returns the name as fetched, which may still include the "DOMAIN\" prefix.
            return loggedOnUser;
        }

        /// <summary>
        /// Copies the image at filepath to NewPcPictures (when forReport is true) or OldPcPictures
        /// as "&lt;last segment of filename&gt;.bmp". It returns the new path; null on access or
        /// missing-folder errors; an empty string when the file is not a Bitmap or the GDI+ save
        /// fails.
        /// </summary>
        public static string SaveProfilePictureFromFile(String filename, String filepath, bool forReport)
        {
            Bitmap aBitmap = null;
            string userImagePath;

            if (!String.IsNullOrEmpty(filename))
            {
                if (filename.Contains(@"\"))
                {
                    int index = filename.LastIndexOf(@"\", StringComparison.InvariantCulture);
                    filename = filename.Substring(index + 1);
                }
            }

            // A null or empty filename gives the file name ".bmp".
            string imageName = filename + ".bmp";
            if (forReport)
            {
                userImagePath = NewPcPicturesPath + imageName;
                if (!Directory.Exists(NewPcPicturesPath))
                {
                    var directoryInfo = Directory.CreateDirectory(NewPcPicturesPath);
                }
            }
            else
            {
                userImagePath = OldPcPicturesPath + imageName;

                if (!Directory.Exists(OldPcPicturesPath))
                {
                    var directoryInfo = Directory.CreateDirectory(OldPcPicturesPath);
                }
            }
            try
            {
                // Load failures other than the three exception types caught below propagate to the
                // caller. The finally block still disposes any loaded bitmap.
                aBitmap = Image.FromFile(filepath) as Bitmap;
                if (aBitmap != null)
                {
                    aBitmap.Save(userImagePath, System.Drawing.Imaging.ImageFormat.Bmp);
                    return userImagePath;
                }
            }
            catch (System.Runtime.InteropServices.ExternalException externalException)
            {
                Logger.Error($@"Error saving profile picture:", externalException);
            }
            catch (System.UnauthorizedAccessException unauthorizedAccessException)
            {
                Logger.Error("UnauthorizedAccessException:{0}", unauthorizedAccessException);
                return null;
            }
            catch (DirectoryNotFoundException directoryNotFoundCode)
            {
                Logger.Error("DirectoryNotFoundException:{0}", directoryNotFoundCode);
                return null;
            }
            finally
            {
                if (aBitmap != null)
                    aBitmap.Dispose();
            }

            // Reached when the loaded image is not a Bitmap or the save raised ExternalException.
            return string.Empty;
        }

        /// <summary>
        /// This API is invokes to clear logged on user information
        /// </summary>
        public static void ClearPictureFolders()
        {
            // Only the two cached WMI lists are cleared; no folder on disk is touched.
            // GetCurrentUserName reloads them only on a call that gets past its cached-name check.
            MigrationSettings.UserAccountObjectResult = null;
            MigrationSettings.UserProfileObjectResult = null;
        }

        /// <summary>
        /// Delete the profile picture folder
        /// </summary>
        /// <param name="forReport">flag to delete files from specified folder</param>
        public static void RemoveProfilePictureFolder(bool forReport)
        {
            // True deletes ProfilePhotosPath recursively, which also removes its NewPCPictures and
            // OldPCPictures subfolders. False deletes only the legacy folder.
            if (forReport)
            {
                if (Directory.Exists(ProfilePhotosPath))
                {
                    Directory.Delete(ProfilePhotosPath, true);
                }
            }
            else
            {
                if (Directory.Exists(LegacyProfilePhotosPath))
                {
                    // The delete is recursive.
                    Directory.Delete(LegacyProfilePhotosPath, true);
                }
            }
        }

        /// <summary>
        /// Get Nt User file names in user home folder which are excluded for migration
        /// </summary>
        /// <returns>Nt User file names</returns>
        public static List<string> ListNtUserFiles()
        {
            Logger.Debug("Start Implementation: GetNtUserExclusionsInUserHomeFolder");
            // Directory.GetFiles lists only files, and only at the top level of the home folder,
            // after the path is passed through DriveLetterMap.ToLocalPath.
            var listOfFilesAndFolders = System.IO.Directory.GetFiles(DriveLetterMap.ToLocalPath(GetUserHomeFolder()));
            // The bare file name is lowercased only for the prefix test; the names returned keep
            // their original casing. For example, NTUSER.DAT and ntuser.dat.LOG1 match, while a
            // file named NTUSER with no dot does not.
            var ntUserFiles = listOfFilesAndFolders
                .Where(x => x.Substring(x.LastIndexOf(@"\", StringComparison.InvariantCulture) + 1).ToLowerInvariant().StartsWith("ntuser.", StringComparison.InvariantCulture))
                .Select(x => x.Substring(x.LastIndexOf(@"\", StringComparison.InvariantCulture) + 1)).ToList();
            Logger.Debug("End Implementation: GetNtUserExclusionsInUserHomeFolder");
            return ntUserFiles;
        }
    }
}
