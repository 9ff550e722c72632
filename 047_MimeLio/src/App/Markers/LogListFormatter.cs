/*
 * Extension method that joins a list of ProfileStatus values into one string through each value's
 * ToString, with a comma after each.
 */
using System.Collections.Generic;
using System.Text;

namespace App.Markers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class LogListFormatter
    {
        public static string ToJoinedString(this List<ProfileStatus> statuses)
        {
            if (statuses != null)
            {
                if (statuses.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (ProfileStatus item in statuses)
                    {
                        sb.Append(item.ToString());
                        sb.Append(",");
                    }
                    return sb.ToString();
                }
            }
            // A null or empty list yields null rather than an empty string.
            return null;
        }
    }
}
