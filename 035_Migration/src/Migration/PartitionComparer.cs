/*
 * Tests two migration drives for equality on old-PC letter, drive type and total size. It returns
 * 0 when all three match and -1 otherwise, so it cannot order drives.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Compares two migration drives for equality, returns 0 when equal and -1 otherwise
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PartitionComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            MigrationDrive first = (MigrationDrive)x;
            MigrationDrive second = (MigrationDrive)y;

            // A letter that differs only in case, such as "C:" against "c:", makes the drives
            // unequal.
            if (string.Equals(first.DriveLetterOnOldPC, second.DriveLetterOnOldPC, StringComparison.InvariantCulture)
                && first.DriveType.Equals(second.DriveType)
                && first.TotalSize == second.TotalSize)
            {
                return 0;
            }

            return -1;
        }
    }
}
