using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Joins the items' texts with the separator, e.g. for a log line.
        /// </summary>
        public static string ToListString<T>(this IEnumerable<T> items, string separator) =>
            items == null ? string.Empty : string.Join(separator, items.Select(i => i?.ToString()));
    }
}
