/*
 * Extension method that turns a list of FileEntry items into one comma-terminated string built
 * from each item's ToString.
 */
using System.Collections.Generic;
using System.Text;

namespace App.Markers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class FileListFormatter
    {
        public static string ToJoinedString(this List<FileEntry> files)
        {
            if (files != null)
            {
                if (files.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (FileEntry item in files)
                    {
                        sb.Append(item.ToString());
                        sb.Append(",");
                    }
                    return sb.ToString();
                }
            }
            // Reached for a null list and for an empty one, so callers get null here and never an
            // empty string.
            return null;
        }
    }
}
