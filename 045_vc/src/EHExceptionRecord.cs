/*
 * Reserves 64 opaque bytes for a native C++ type, plus a nested 32-byte EHParameters block;
 * neither exposes a readable field.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct EHExceptionRecord
{
    private long value;

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass, CLSCompliant(false)]
    public struct EHParameters
    {
        private long value;
    }
}
