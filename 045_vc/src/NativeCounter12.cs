/*
 * Reserves 12 bytes for a native C++ type; only one int is declared.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct NativeCounter12
{
    private int value;
}
