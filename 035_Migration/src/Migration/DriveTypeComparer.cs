/*
 * Tests two drive mappings for equality on mapping id, old-PC letter and type, and new-PC path and
 * type. It returns 0 only when all five match and -1 otherwise, never a positive value.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Compares two drive mappings for equality, returns 0 when equal and -1 otherwise
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DriveTypeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Arguments of any other type fail this cast and throw.
            DriveMap first = (DriveMap)x;
            DriveMap second = (DriveMap)y;

            // The letter and path checks are case-sensitive under the invariant culture, so
            // mappings that differ only in case compare as unequal.
            if (first.MappingId == second.MappingId
                && string.Equals(first.OldPCDriveLetter, second.OldPCDriveLetter, StringComparison.InvariantCulture)
                && first.OldPCDriveType.Equals(second.OldPCDriveType)
                && string.Equals(first.NewPCDrivePath, second.NewPCDrivePath, StringComparison.InvariantCulture)
                && first.NewPCDriveType.Equals(second.NewPCDriveType))
            {
                return 0;
            }

            return -1;
        }
    }
}
