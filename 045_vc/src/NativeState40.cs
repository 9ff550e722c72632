/*
 * Reserves 40 bytes for a native C++ type marked UnsafeValueType.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType, NativeCppClass]
internal struct NativeState40
{
    private long value;
}
