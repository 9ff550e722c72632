/*
 * Reserves 4 opaque bytes, sequential layout, for a native C++ type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HDC__
{
    private int value;
}
