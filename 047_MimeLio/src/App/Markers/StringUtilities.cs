using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace App.Markers
{
    /// <summary>
    /// Text helpers the message summaries (ToString) are written with.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class StringUtilities
    {
        public static StringBuilder GetStringBuilder()
        {
            return new StringBuilder();
        }

        public static void Add(StringBuilder builder, string text)
        {
            builder.Append(text);
        }

        public static string GetString(StringBuilder builder)
        {
            return builder.ToString();
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }

    [ExcludeFromCodeCoverage]
    internal static class JsonUtilities
    {
        /// <summary>
        /// Null for a null value, so callers can print their own placeholder.
        /// </summary>
        public static string Serialize(object value)
        {
            return value == null ? null : JsonConvert.SerializeObject(value);
        }

        public static string ConvertToJson<T>(this List<T> list)
        {
            return Serialize(list);
        }
    }
}
