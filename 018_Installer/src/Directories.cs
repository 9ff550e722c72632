using System;
using System.IO;
using System.Linq;

namespace Installer
{
    /// <summary>
    /// Stores information about the directory structures of the Torritix products.
    /// Contains static methods so it is globally available to all products throughout the
    /// installer.
    /// </summary>
    public class Directories
    {
        /// <summary>
        /// Gets the path to where to put installed product data that should not be overwritten/reset on an upgrade
        /// installation.
        /// 
        /// Returns %PROGRAMDATA%\PCDr\(current BDID)
        /// </summary>
        public static string ProgramDataFolder
        {
            get
            {
                // Keyed by the current BDID, so each build gets its own data folder, e.g.
                // "...\MelvaTo\7193".
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MelvaTo", BuildIds.Current.ToString());
            }
        }

        /// <summary>
        /// Gets the path to the prior version's program data, typically to perform upgrading.
        ///
        /// Returns the path to the program data folder for the previous product installation, or
        /// null if there isn't one.
        /// </summary>
        public static string PreviousProgramDataFolder
        {
            get
            {
                var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                // Picks the highest previous BDID that still has a folder, whatever the order of
                // the list.
                var mostRecentPath = BuildIds.Previous
                                    .OrderByDescending(bdid => bdid)
                                    .Where(bdid => Directory.Exists(Path.Combine(programData, "MelvaTo", bdid.ToString())))
                                    .FirstOrDefault();
                // 0 comes from FirstOrDefault when no folder exists, so it means none.
                if(mostRecentPath > 0)
                {
                    return Path.Combine(programData, "MelvaTo", mostRecentPath.ToString());
                }

                return null;
            }
        }
    }
}
