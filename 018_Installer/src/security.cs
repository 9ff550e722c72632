using Common;
using NLog;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Installer
{
    /// <summary>
    /// Installer helper that stops the built-in Users group from writing to the shared MelvaTo
    /// folder under %programdata%.
    /// </summary>
    public class Security
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every failure is logged and sent to telemetry and never thrown, so a failed lock-down
        /// does not stop the install.
        /// </summary>
        public static void SetProgramDataPermissions()
        {
            try
            {
                //Check that %programdata%\PCDr hasn't been previously locked down.
                if (IsProgramDataRestricted())
                {
                    // The check below also returns true when it throws, so this early return
                    // covers the case where the security could not be read at all.
                    Log.Info("%programdata%\\MelvaTo is already locked down; no further actions are necessary.");
                    return;
                }

                Log.Info("Loading current access security policy for %programdata%\\MelvaTo...");
                string programDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); //%programdata%
                string melvatoFolder = Path.Combine(programDataFolder, "MelvaTo"); //%programdata%\PCDr

                //Get access rules on %programdata%
                DirectorySecurity melvatoDirectorySec = Directory.GetAccessControl(programDataFolder);

                //First operation: Remove old access rule
                Log.Info("Removing the rule that allows standard users write permissions to %programdata%\\MelvaTo...");
                // BuiltinUsersSid is resolved by SID rather than by name, so it matches on any
                // display language.
                var usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                // A removal only matches a rule whose rights, inheritance and propagation flags
                // all agree, which is why each pass uses its own flag set.
                melvatoDirectorySec.RemoveAccessRule(new FileSystemAccessRule(usersSid,
                    FileSystemRights.Write,
                    InheritanceFlags.ContainerInherit,
                    PropagationFlags.InheritOnly,
                    AccessControlType.Allow));
                // The rule set read from %programdata% is written onto the MelvaTo folder, so the
                // parent's explicit rules end up replacing the folder's own.
                Directory.SetAccessControl(melvatoFolder, melvatoDirectorySec);

                //Second operation: Remove inheritance
                Log.Info("Removing the folder permissions inheritance from %programdata% to the MelvaTo subdirectory...");
                // Security is read again after the first write, so this pass starts from the state
                // that write left behind.
                DirectorySecurity melvatoFolderSec = Directory.GetAccessControl(melvatoFolder);
                melvatoFolderSec.RemoveAccessRule(new FileSystemAccessRule(usersSid,
                    FileSystemRights.Write,
                    InheritanceFlags.None,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                Directory.SetAccessControl(melvatoFolder, melvatoFolderSec);

                Log.Info("Done.  Standard user accounts no longer have write access to the %programdata%\\MelvaTo folder.");
            }
            catch (Exception ex)
            {
                var msg = "Caught exception when trying to set folder permissions on %programdata%\\MelvaTo";
                Log.Error(ex, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, optionalString.makeOptional(msg));
            }
        }

        /// <summary>
        /// This function will check if PermissionsFolder folder is readonly for standard users on the machine.
        /// </summary>
        /// <returns>
        /// True: everything is fine (Users have read-only access OR exceptions occur when looking for this info).
        /// False: Failure case -- Users group has write permissions to MelvaTo directory.
        /// </returns>
        private static bool IsProgramDataRestricted()
        {
            try
            {
                string programDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); //%programdata%
                string melvatoFolder = Path.Combine(programDataFolder, "MelvaTo"); //%programdata%\PCDr

                //For greenfield install for new projects, we need to explicitly create / verify existence of the %programdata%\PCDr directory here,
                //after the integrity check, we then construct the directory security (AccessControl), and then modify the permissions on the directory to be Read/Execute for users
                if (!Directory.Exists(melvatoFolder))
                {
                    Log.Debug("The %programdata%\\MelvaTo folder does not exist.  Creating the directory and setting permissions.");
                    Directory.CreateDirectory(melvatoFolder);
                }
                DirectorySecurity dirSecurity = Directory.GetAccessControl(melvatoFolder);
                //Create a 'Users' group SID.  This is language independent BTW.
                var usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                var filesystemRuleWriteUsersGroup = new FileSystemAccessRule(usersSid, FileSystemRights.Write, AccessControlType.Allow);

                // Both explicit and inherited rules are included, so write access that comes from
                // %programdata% also counts.
                var accessRules = dirSecurity.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule fsar in accessRules)
                {
                    // Rules come back as NTAccount names and are turned into SIDs here so they can
                    // be compared with the Users SID.
                    var translatedSid = fsar.IdentityReference.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;

                    // HasFlag returns true only when every bit of Write is set, so a rule that
                    // grants only part of Write does not count.
                    if ((translatedSid == usersSid)
                        && fsar.FileSystemRights.HasFlag(FileSystemRights.Write))
                    {
                        Log.Debug("It looks like the 'Users' group has write permissions to MelvaTo.");
                        return false;
                    }
                }

                Log.Debug("It looks like the 'Users' group does not have write permissions to MelvaTo.");

                return true;
            }
            catch (Exception ex)
            {
                var msg = "Exception caught when checking %programdata%\\MelvaTo folder security";
                Log.Error(ex, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, optionalString.makeOptional(msg));
                // An error counts as restricted, so the caller skips its changes instead of
                // working on security it could not read.
                return true;
            }
        }
    }
}
