using log4net;
using System;
using System.IO;
using System.Security.AccessControl;

namespace Shared
{
    /// <summary>
    /// Wraps ACL functionality used in CDM
    /// </summary>
    public static class DirectoryAclSetup
    {
        /// <summary>
        /// Constant for admin string used with ACL
        /// </summary>
        private const string ADMINISTRATOR_STRING = @"BUILTIN\Administrators";

        /// <summary>
        /// Logger for the class
        /// </summary>
        private static readonly ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Adds a full control ACL to a directory, inherited by its subdirectories and files
        /// </summary>
        /// <param name="path">Path to directory to add ACL to</param>
        /// <returns>True if ACL added to all directories</returns>
        public static bool AddDirectoryAcl(string path)
        {
            _logger.Info("ACL for directories started");

            try
            {
                if (!Directory.Exists(path))
                {
                    // Create the folder so GetAccessControl has a directory to read.
                    Directory.CreateDirectory(path);
                }
                var directorySecurity = Directory.GetAccessControl(path);

                // Protecting the ACL drops every inherited rule without copying it, so after the
                // save only the two rules below grant access.
                directorySecurity.SetAccessRuleProtection(true, false);
                // Rules are added to the security object in memory; nothing touches the disk until
                // SetAccessControl runs.
                directorySecurity.AddAccessRule(new FileSystemAccessRule(
                    Environment.UserDomainName + "\\" + Environment.UserName,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                // ObjectInherit with ContainerInherit lets this rule flow to all files and
                // subfolders below the path.
                directorySecurity.AddAccessRule(new FileSystemAccessRule(
                    ADMINISTRATOR_STRING,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.None, AccessControlType.Allow));

                //Put folders ACL at top of the folder hierachy
                Directory.SetAccessControl(path, directorySecurity);

                _logger.Info("ACL for directories completed");
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing folder or denied access, is logged and turned
                // into false rather than thrown.
                _logger.ErrorFormat("Error Occured while adding ACL to directories:{0}", ex);
                return false;
            }

        }//End Function - AddDirectoryAcl

    }
}
