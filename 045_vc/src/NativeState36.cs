/*
 * Reserves 36 bytes for a native C++ type marked UnsafeValueType.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType, NativeCppClass]
internal struct NativeState36
{
    private long value;
}
