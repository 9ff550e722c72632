/*
 * Adds a ToPairString extension that turns a list of string and long tuples into "name:value, "
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using System.Diagnostics.CodeAnalysis;


using MimeLio.Common;
using MimeLio;


namespace Migration
{
    [ExcludeFromCodeCoverage]
    public static class TupleListExtensions
    {
        public static string ToPairString(this List<Tuple<string, long>> pairs)
        {
            // A null list gives null, while an empty list gives "".
            if (pairs == null) return null;

            StringBuilder tupleToString = new StringBuilder();
            foreach (var tup in pairs)
            {
                 // Every pair, including the last, ends in ", ", so [("a",5)] becomes "a:5, ".
                 tupleToString.Append(string.Format("{0}:{1}, ", tup.Item1, tup.Item2));
            }
            return tupleToString.ToString();
        }
    }
}
