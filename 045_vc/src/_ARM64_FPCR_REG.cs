/*
 * Reserves a 4-byte native C++ value with explicit layout, its single int placed at offset 0 so it
 * spans the whole value. Five nested 4-byte types follow, each opaque and each the same size as
 * the outer value; none of them is a field of it.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Explicit, Size = 4)]
[NativeCppClass]
internal struct _ARM64_FPCR_REG
{
    [FieldOffset(0)]
    private int value;

    /// <summary>
    /// Each nested type keeps Size = 4 so it matches the outer value byte for byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct FpcrBitsOne
    {
        private int value;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct FpcrBitsTwo
    {
        private int value;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct FpcrBitsThree
    {
        private int value;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct FpcrBitsFour
    {
        private int value;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct FpcrBitsFive
    {
        private int value;
    }
}
