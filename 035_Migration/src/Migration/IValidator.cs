/*
 * Declares only boolean predicates over strings, integers, a uint range and object-keyed
 * dictionaries. Callers can use them to test keys, names, ports, versions and addresses without
 * knowing the rules behind them.
 */
using System.Collections.Generic;

namespace Migration
{
    public interface IValidator
    {
        bool IsValidKey(string value);

        bool IsMatchingPair(string value, string other);

        bool IsKnownName(string value);

        bool IsSameValue(string value, string other);

        bool IsEmptyValue(string value);

        bool HasValue(string value);

        bool ContainsPair(string value, string other);

        bool MatchesRecord(int first, int second, int third, int fourth, int fifth);

        bool HasEntry(Dictionary<object, object> map, string key);

        /// <summary>
        /// Whether the lower and upper limits are inclusive is left to the implementation.
        /// </summary>
        bool IsWithinBounds(uint value, uint lower, uint upper);

        bool IsEmptyMap(Dictionary<object, object> map);

        bool IsSupportedVersion(int version);

        bool IsValidPort(int port);

        bool IsSameAddress(string address, string otherAddress);
    }
}
