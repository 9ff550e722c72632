/*
 * Reserves 28 bytes for a native C++ type; only one int is declared.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeCounter28
{
    private int value;
}
