/*
 * Compares two drive records for an exact match of name, type, format, total size and free space,
 * returning 0 on a match and -1 otherwise.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using MimeLio.Common;

namespace Migration {

    [ExcludeFromCodeCoverage]
    public sealed class MigrationRecordComparer : IComparer
    {
        public MigrationRecordComparer()
        {
        }

        public int Compare(object x, object y)
        {
            // Both arguments must be DriveData, or the cast throws. The result is never positive,
            // so two records that differ give -1 in either argument order.
            var rhs = (DriveData)x;
            var lhs = (DriveData)y;
            if (string.Equals(rhs.Name, lhs.Name, StringComparison.InvariantCulture))
            {
                var source1 = rhs.DriveType;
                if (source1.Equals((object)lhs.DriveType)
                    && (string.Equals(rhs.DriveFormat, lhs.DriveFormat, StringComparison.InvariantCulture)
                        && rhs.TotalSize == lhs.TotalSize)
                    && rhs.AvailableFreeSpace == lhs.AvailableFreeSpace)
                {
                    return 0;
                }
            }
            return -1;
        }
    }
}
