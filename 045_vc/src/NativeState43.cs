/*
 * Reserves 43 bytes for a native C++ type marked UnsafeValueType.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 43)]
[UnsafeValueType, NativeCppClass]
internal struct NativeState43
{
    private long value;
}
