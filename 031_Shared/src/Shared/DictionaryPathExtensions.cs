/*
 * Reads and writes nested values in Dictionary<object, object> trees by dot-separated paths, and
 * serializes such a tree to JSON with placeholder array maps turned into JSON arrays. GetByPath
 * and SetByPath take one segment off the path per call and recurse into the child value after
 * converting it with ToDictionary. ToTypeNameString swaps each placeholder map's opening for a
 * control-character marker and strips the remaining placeholder keys. It then hands the text to
 * RestoreArrayBrackets, which uses HasBrackets to decide when its recursion ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Shared
{
    [ExcludeFromCodeCoverage]
    public static class DictionaryPathExtensions
    {
        /// <summary>
        /// Returns null for a null or empty path, and a new empty dictionary when no key matches,
        /// so a null result does not signal a missing key.
        /// </summary>
        public static object GetByPath(this Dictionary<object, object> dictionary, string key)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // For "a.b", firstKey is "a" and the remainder is "b". For a single segment "a",
            // IndexOf returns -1, so Substring(0) leaves key equal to firstKey and isLastSegment
            // true.
            var firstKey = key.Split('.').First();
            var isLastSegment = key.Split('.').Length == 1;
            key = key.Substring(
                key.IndexOf('.') + 1);

            if (dictionary.ContainsKey(firstKey))
            {
                if (key == firstKey && isLastSegment)
                {
                    return dictionary[firstKey];
                }

                return dictionary[firstKey].ToDictionary().GetByPath(
                    key);
            }

            // Reached only when the first segment is absent, and this lookup uses the remaining
            // path rather than the first segment.
            object value;
            if (dictionary.TryGetValue(key, out value))
            {
                return value;
            }

            return new Dictionary<object, object>();
        }

        /// <summary>
        /// A null value leaves the dictionary unchanged, while a null or empty path throws.
        /// </summary>
        public static void SetByPath(this Dictionary<object, object> dictionary, string key, object value)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            if (value == null)
            {
                return;
            }

            var firstKey = key.Split('.').First();
            var isLastSegment = key.Split('.').Length == 1;
            key = key.Substring(
                key.IndexOf('.') + 1);

            if (dictionary.ContainsKey(firstKey))
            {
                if (key == firstKey && isLastSegment)
                {
                    dictionary[firstKey] = value;
                    return;
                }

                dictionary[firstKey].ToDictionary().SetByPath(key, value);
                return;
            }

            // A single segment that is not yet present is added as a new entry.
            if (key == firstKey && isLastSegment)
            {
                dictionary[firstKey] = value;
                return;
            }

            // An absent intermediate segment gets a new empty dictionary, and the rest of the path
            // is then applied to it through ToDictionary.
            dictionary[firstKey] = new Dictionary<object, object>();
            dictionary[firstKey].ToDictionary().SetByPath(key, value);
        }

        public static string ToTypeNameString(this Dictionary<object, object> dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }
            var json = dictionary.ToJson();

            if (json.Contains("Array0"))
            {
                // Placeholder maps become arrays, e.g. {"Array0":1,"Array1":2} turns into an
                // opening marker followed by 1,2}. The brackets are fixed afterwards.
                json = json.Replace(@"{""Array0"":", "\u0001");
                // Removes the key prefix of every remaining placeholder entry, leaving only the
                // values separated by commas.
                json = Regex.Replace(json, "\"Array+\\d*\":", "");
                json = RestoreArrayBrackets(json);
            }
            return json;
        }

        private static string RestoreArrayBrackets(string json, int index = 0, int openCount = 0, int closeCount = 0, bool inArray = false)
        {
            // Each pass marks one bracket pair with '*' and '%' so it is not counted again. Then
            // it recurses on the marked text until no opening marker is left.
            var builder = new StringBuilder(json);

            if (HasBrackets(json))
            {
                while (index < builder.Length)
                {
                    if (inArray)
                    {
                        switch (builder[index])
                        {
                            case '{': openCount++;break;
                            case '}': closeCount++;break;
                        }

                        // A closing brace with no opening brace since the marker closes this
                        // array.
                        if (openCount == 0 && closeCount > 0)
                        {
                            builder = builder.Remove(index, 1).Insert(index, "%");
                            break;
                        }
                        // Once nested maps are balanced, a '}' directly after them closes the
                        // array.
                        if (openCount == closeCount &&
                            openCount > 0 &&
                            closeCount > 0 &&
                            builder[index + 1] == '}' &&
                            index < builder.Length - 1)
                        {
                            builder = builder.Remove(index + 1, 1).Insert(index + 1, "%");
                            break;
                        }
                    }
                    else if (json[index] == '\u0001')
                    {
                        // Replacing one character with one keeps builder aligned with json, which
                        // the marker check reads from.
                        builder = builder.Remove(index, 1).Insert(index, "*");
                        inArray = true;
                    }
                    index++;
                }
                return RestoreArrayBrackets(builder.ToString());
            }
            // Reached once HasBrackets finds no unmarked opening marker, so every pair has been
            // marked.
            json = json.Replace("*", "[");
            json = json.Replace("%", "]");
            return json;
        }

        private static bool HasBrackets(string json)
        {
            var openBrackets = json.Count(c => c == '\u0001');
            var closeBrackets = json.Count(c => c == ']');
            // True whenever any opening marker remains unmarked.
            return openBrackets > 0;
        }
    }
}
