using System;
using System.Diagnostics.CodeAnalysis;

namespace CdmLauncher
{
    [ExcludeFromCodeCoverage]
    public static class IntPtrExtensions
    {
        /// <summary>
        /// Adds the specified add.
        /// </summary>
        /// <param name="ptr">The pointer.</param>
        /// <param name="add">The add.</param>
        /// <returns>IntPtr structure that represents incremented pointer</returns>
        public static IntPtr Add(this IntPtr ptr, int add)
        {
            // When the native pointer size is 4, the pointer is read as 32-bit and the sum is
            // computed as int. That arithmetic can wrap when the addition overflows.
            if (IntPtr.Size == 4)
            {
                return new IntPtr(ptr.ToInt32() + add);
            }
            return new IntPtr(ptr.ToInt64() + add);
        }

        /// <summary>
        /// Adds the specified add.
        /// </summary>
        /// <param name="ptr">The pointer.</param>
        /// <param name="add">The add.</param>
        /// <returns>IntPtr structure that represents incremented pointer</returns>
        public static IntPtr Add(this IntPtr ptr, long add)
        {
            if (IntPtr.Size == 4)
            {
                // The long offset is added in 64-bit arithmetic and then truncated to int. On a
                // 32-bit process the result therefore wraps instead of throwing.
                return new IntPtr((int)(ptr.ToInt32() + add));
            }
            return new IntPtr(ptr.ToInt64() + add);
        }

        /// <summary>
        /// Convert to native integer
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>IntPtr structure</returns>
        public static IntPtr ToIntPtr(this int value)
        {
            return new IntPtr(value);
        }

        /// <summary>
        /// Convert to native integer
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>IntPtr structure</returns>
        public static IntPtr ToIntPtr(this long value)
        {
            // Values from 1 through 0xFFFFFFFF go through an int cast, so anything above
            // int.MaxValue becomes negative. For example, 0x80000000 gives -2147483648. That still
            // fits a 32-bit IntPtr.
            if (value > 0x0)
            {
                if (value <= 0xFFFFFFFF)
                {
                    return new IntPtr((int)value);
                }
            }
            // Zero, negative values and values above 0xFFFFFFFF use the long constructor. On a
            // 32-bit process that constructor throws for values outside the int range.
            return new IntPtr(value);
        }
    }
}
