/*
 * Reserves 47 bytes for a native C++ type marked UnsafeValueType.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 47)]
[UnsafeValueType, NativeCppClass]
internal struct NativeState47
{
    private long value;
}
