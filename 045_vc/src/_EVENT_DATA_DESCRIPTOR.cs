/*
 * Reserves a 16-byte native C++ value, marked UnsafeValueType, that holds only opaque bytes. Five
 * nested 4-byte types sit under it, each with explicit layout and an int at offset 0. Each of
 * these in turn holds its own nested 4-byte type, whose only declared field is a short. None of
 * these types is a field of the outer value, so its 16 bytes stay opaque.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass, UnsafeValueType]
internal struct _EVENT_DATA_DESCRIPTOR
{
    private long value;

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    [NativeCppClass]
    internal struct EventDataUnionOne
    {
        /// <summary>
        /// Offset 0 makes the int cover the whole 4-byte value.
        /// </summary>
        [FieldOffset(0)]
        private int value;

        /// <summary>
        /// The declared short covers 2 bytes; Size = 4 pads this type to the same 4 bytes as its
        /// parent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 4)]
        [NativeCppClass]
        internal struct EventDataUnionOneShort
        {
            private short value;
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    [NativeCppClass]
    internal struct EventDataUnionTwo
    {
        [FieldOffset(0)]
        private int value;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        [NativeCppClass]
        internal struct EventDataUnionTwoShort
        {
            private short value;
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    [NativeCppClass]
    internal struct EventDataUnionThree
    {
        [FieldOffset(0)]
        private int value;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        [NativeCppClass]
        internal struct EventDataUnionThreeShort
        {
            private short value;
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    [NativeCppClass]
    internal struct EventDataUnionFour
    {
        [FieldOffset(0)]
        private int value;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        [NativeCppClass]
        internal struct EventDataUnionFourShort
        {
            private short value;
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    [NativeCppClass]
    internal struct EventDataUnionFive
    {
        [FieldOffset(0)]
        private int value;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        [NativeCppClass]
        internal struct EventDataUnionFiveShort
        {
            private short value;
        }
    }
}
