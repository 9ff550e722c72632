/*
 * Flattens a list of UserProfile items into one string through each item's ToString, giving null
 * instead of text for a null or empty list.
 */
using System.Collections.Generic;
using System.Text;

namespace App.Markers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class ErrorListFormatter
    {
        public static string ToJoinedString(this List<UserProfile> profiles)
        {
            if (profiles != null)
            {
                if (profiles.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (UserProfile item in profiles)
                    {
                        sb.Append(item.ToString());
                        // A comma follows every item, including the last: two items give "a,b,".
                        sb.Append(",");
                    }
                    return sb.ToString();
                }
            }
            return null;
        }
    }
}
