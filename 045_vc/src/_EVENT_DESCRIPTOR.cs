/*
 * Reserves 16 bytes for a native C++ type marked UnsafeValueType.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass, UnsafeValueType]
internal struct _EVENT_DESCRIPTOR
{
    private long value;
}
