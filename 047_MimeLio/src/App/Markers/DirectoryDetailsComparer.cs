/*
 * Matches two DirectoryDetails by size and root path, for use where a non-generic IComparer is
 * needed.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class DirectoryDetailsComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            DirectoryDetails foldersToMigrate1 = (DirectoryDetails)x;
            DirectoryDetails foldersToMigrate2 = (DirectoryDetails)y;
            if (foldersToMigrate1.SizeInBytes.CompareTo(foldersToMigrate2.SizeInBytes) == 0)
            {
                if (string.Equals(foldersToMigrate1.RootDirectory, foldersToMigrate2.RootDirectory))
                {
                    return 0;
                }
            }
            // Anything other than an exact size match plus an ordinal path match gives -1,
            // whichever argument is larger. Arguments that are not DirectoryDetails throw at the
            // casts.
            return -1;
        }
    }
}
