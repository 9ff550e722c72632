using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Maps each listed value to its position in the list so it can be used as a switch case;
    /// values not listed give -1.
    /// </summary>
    public sealed class CaseMap<T>
    {
        private readonly Dictionary<T, int> _Cases = new Dictionary<T, int>();

        public CaseMap(params T[] cases)
        {
            for (int i = 0; i < cases.Length; i++)
                _Cases[cases[i]] = i;
        }

        public int this[T value] => value != null && _Cases.TryGetValue(value, out int index) ? index : -1;
    }
}
