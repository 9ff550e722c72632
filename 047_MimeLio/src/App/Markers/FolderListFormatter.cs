/*
 * Two ToJoinedString overloads, chosen by the list's element type, turn UserAccount or FolderInfo
 * lists into one string from each item's ToString, with each item followed by a comma.
 */
using System.Collections.Generic;
using System.Text;

namespace App.Markers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class FolderListFormatter
    {
        public static string ToJoinedString(this List<UserAccount> accounts)
        {
            if (accounts != null)
            {
                if (accounts.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (UserAccount item in accounts)
                    {
                        // A null element throws here, because ToString is called on it directly.
                        sb.Append(item.ToString());
                        sb.Append(",");
                    }
                    return sb.ToString();
                }
            }
            // Null and empty lists share this result, so callers cannot tell them apart from the
            // return value.
            return null;
        }

        /// <summary>
        /// The same rules for a folder list: null for a null or empty list, a "," after every item.
        /// </summary>
        public static string ToJoinedString(this List<FolderInfo> folders)
        {
            if (folders == null || folders.Count == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (FolderInfo item in folders)
            {
                sb.Append(item.ToString());
                sb.Append(",");
            }
            return sb.ToString();
        }
    }
}
