/*
 * Joins the ToString text of each DriveData in a list into one string for logging, with a null
 * list giving null and an empty list giving an empty string.
 */
namespace Migration
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    /// <summary>
    /// The DriveDataListExtensions class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class DriveDataListExtensions
    {
        /// <summary>
        /// Convert to string.
        /// </summary>
        /// <param name="driveInfos">The driveinfos.</param>
        /// <returns>string.</returns>
        public static string ToSummaryString(this List<DriveData> driveInfos)
        {
            if (driveInfos == null)
            {
                return null;
            }

            var stringBuilder = new StringBuilder();
            foreach (var driveInfo in driveInfos)
            {
                // Every entry, the last one included, is followed by ", ", so two drives A and B
                // give "A, B, ".
                stringBuilder.Append(driveInfo.ToString() + ", ");
            }

            return stringBuilder.ToString();
        }
    }
}
