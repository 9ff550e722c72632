using System.Collections.Generic;
using System.Linq;

namespace Migration
{
    public static partial class DriveChecks
    {
        /// <summary>
        /// System folders excluded from the logged-in user's home location (as last set in MigrationSettings).
        /// </summary>
        public static List<string> GetHomeLocationSystemExcludedPaths()
        {
            return MigrationSettings.UserHomeLocationSystemExclusions;
        }

        /// <summary>
        /// The OS drive's system folders of ExclusionList.json ("Everything" pattern: plain paths), one per entry.
        /// </summary>
        public static List<string> DeDuplicationSystemExcludedPaths()
        {
            return PatternExclusions.GetExclusions("Everything", Choice.First)
                .Split('\n').Where(path => path.Length > 0).ToList();
        }
    }
}
