using System.Collections.Generic;
using System.Text;

namespace App.Markers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class FolderListFormatter
    {
        /// <summary>
        /// Joins each account's ToString with a trailing comma after every item. A null or empty
        /// list returns null rather than an empty string.
        /// </summary>
        public static string ToJoinedString(this List<UserAccount> accounts)
        {
            if (accounts != null)
            {
                if (accounts.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (UserAccount item in accounts)
                    {
                        sb.Append(item.ToString());
                        // No check for the last item, so the output always ends with ",".
                        sb.Append(",");
                    }
                    return sb.ToString();
                }
            }
            return null;
        }
    }
}
