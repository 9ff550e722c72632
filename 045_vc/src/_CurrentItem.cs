/*
 * Reserves 1160 bytes for a native C++ type marked UnsafeValueType.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 1160)]
[NativeCppClass, UnsafeValueType]
internal struct _CurrentItem
{
    private int value;
}
