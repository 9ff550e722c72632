namespace Shared
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Newtonsoft.Json;

    /// <summary>
    /// String and dictionary helpers used as extension methods across the CDM code.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullAndNotEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static string Concat(this string[] values)
        {
            return string.Concat(values);
        }

        public static string FormatString(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string FormatWith(this IFormatProvider provider, string format, params object[] args)
        {
            return string.Format(provider, format, args);
        }

        /// <summary>
        /// A nested level of a path dictionary; a value that is no dictionary gives an empty one.
        /// </summary>
        public static Dictionary<object, object> ToDictionary(this object value)
        {
            return value as Dictionary<object, object> ?? new Dictionary<object, object>();
        }

        public static string ToJson(this Dictionary<object, object> dictionary)
        {
            return JsonConvert.SerializeObject(dictionary);
        }
    }
}
