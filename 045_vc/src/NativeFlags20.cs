/*
 * Reserves 20 bytes for a native C++ type; only one int is declared.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeFlags20
{
    private int value;
}
