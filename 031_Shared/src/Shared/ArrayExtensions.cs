using System.Linq;

namespace Shared
{
    //Method purpose is to have a uniform way of filling the extent of an array with a given object.
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    static class ArrayExtensions
    {
        internal static void Fill<T>(this T[] array, T o, int from, int length)
        {
            // Fills length items from index from; from 2 with length 5 fills indexes 2 to 6.
            for (int i = from; i < from + length; i++)
            {
                array[i] = o;
            }
        }
    }
}
