/*
 * Tests two new-PC drive space entries for equality on letter, type, total space and available
 * bytes. Any difference yields -1, never a positive value, so the result tells equal from unequal
 * but gives no order.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Compares two new PC drive space entries for equality, returns 0 when equal and -1 otherwise
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DriveEntryComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Arguments of any other type fail this cast and throw.
            NewPCDriveSpace first = (NewPCDriveSpace)x;
            NewPCDriveSpace second = (NewPCDriveSpace)y;

            // The letter check is case-sensitive under the invariant culture, so "D:" and "d:"
            // count as different.
            if (string.Equals(first.DriveLetterOnNewPC, second.DriveLetterOnNewPC, StringComparison.InvariantCulture)
                && first.DriveType.Equals(second.DriveType)
                && first.TotalSpace == second.TotalSpace
                && first.TotalSpaceAvailableInBytesNewPC == second.TotalSpaceAvailableInBytesNewPC)
            {
                return 0;
            }

            return -1;
        }
    }
}
