using System;
using System.Diagnostics.CodeAnalysis;


namespace CdmLauncher
{
    public static class SystemHelpers
    {
        // Fields
        public const string TorritixManufacturer = "Torritix Inc";
        public const string BrametoManufacturer = "BRAMETO LLC";
        public const string MicrosoftWindowsName = "Microsoft Windows";
        public const string McAfeeVendor = "McAfee, LLC";
        public const string IndefiniteWaitFailureMessage = "Failed to wait indefinitely on an object.";
        public const int SynchronizeAccess = 0x100000;
        public const int WriteOwnerAccess = 0x80000;
        public const int WriteDacAccess = 0x40000;
        public const int ReadControlAccess = 0x20000;
        public const int DeleteAccess = 0x10000;

        // Nested Types
        public enum ByteOrder : int
        {
            LittleEndian = 0,
            BigEndian = 1,
        }

        /// <summary>
        ///  Determines whether the specified value is in this array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="value">The value.</param>
        /// <returns>true if found, false if not</returns>
        public static bool ContainsValue<T>(this T[] array, T value)
        {
            // Items are matched with the default equality comparer for T. A null array makes
            // Array.IndexOf throw.
            return !(Array.IndexOf<T>(array, value) == -1);
        }

        /// <summary>
        /// Reads a uint from the start of the byte array using the given byte order.
        /// </summary>
        /// <param name="arr">The arr.</param>
        /// <param name="endian">The endian.</param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public static uint ReadUInt32(this byte[] arr, ByteOrder endian)
        {
            return ReadUInt32(arr, 0, endian);
        }

        /// <summary>
        /// Reads a uint from the byte array at the given offset using the given byte order.
        /// </summary>
        /// <param name="arr">The arr.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="endian">The endian.</param>
        /// <returns></returns>
        public static uint ReadUInt32(this byte[] arr, int offset, ByteOrder endian)
        {
            // A null array returns 0 instead of throwing. So does an unknown byte order value.
            // Callers cannot tell this result apart from a stored zero.
            if (endian == ByteOrder.LittleEndian && arr != null)
            {
                // The byte at offset is the least significant. For example, bytes 01 02 03 04 give
                // 0x04030201. Fewer than four bytes from offset throws IndexOutOfRangeException.
                return (uint)arr[offset] | ((uint)arr[offset + 1] << 8) | ((uint)arr[offset + 2] << 16) | ((uint)arr[offset + 3] << 24);
            }
            if (endian == ByteOrder.BigEndian && arr != null)
            {
                // The byte at offset is the most significant. For example, bytes 01 02 03 04 give
                // 0x01020304.
                return ((uint)arr[offset] << 24) | ((uint)arr[offset + 1] << 16) | ((uint)arr[offset + 2] << 8) | arr[offset + 3];
            }
            return 0U;
        }
    }
}
