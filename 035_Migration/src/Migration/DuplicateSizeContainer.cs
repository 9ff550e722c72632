using System;
using System.Collections.Concurrent;

namespace Migration
{
    /// <summary>
    /// Duplicate bytes found per (old PC drive, new PC drive) permutation, written by the duplicate check
    /// and read by the drive mapping; the values live in MigrationSettings.DuplicatePerDrivePermutations.
    /// </summary>
    public static class DuplicateSizeContainer
    {
        public static ConcurrentDictionary<Guid, Tuple<Tuple<string, string>, long>> DuplicateSizes
        {
            get { return MigrationSettings.DuplicatePerDrivePermutations; }
        }
    }

    public static partial class DriveChecks
    {
        /// <summary>The duplicate sizes per drive permutation found by the duplicate check.</summary>
        public static ConcurrentDictionary<Guid, Tuple<Tuple<string, string>, long>> GetDuplicateDrives()
        {
            return DuplicateSizeContainer.DuplicateSizes;
        }
    }
}
