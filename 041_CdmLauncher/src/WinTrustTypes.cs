namespace CdmLauncher
{
    using System;
    using System.Runtime.InteropServices;

    // Types of the Windows declarations in WinTrust.cs (crypt32/wintrust/kernel32; Windows only).

    /// <summary>Certificate encoding types for CertFindCertificateInStore.</summary>
    public enum CertFindMode : int
    {
        X509Asn = 0x1,
        Pkcs7Asn = 0x10000,
    }

    /// <summary>Find types for CertFindCertificateInStore.</summary>
    public enum MaskOptions : int
    {
        Any = 0,
        SubjectString = 0x00080007,
    }

    /// <summary>CreateFile desired access.</summary>
    [Flags]
    public enum AccessFlags : uint
    {
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000,
    }

    /// <summary>CreateFile share mode.</summary>
    [Flags]
    public enum ViewOptions : uint
    {
        None = 0,
        Read = 1,
        Write = 2,
        Delete = 4,
    }

    /// <summary>WinVerifyTrust result.</summary>
    public enum ErrorCode : uint
    {
        Success = 0,
        NoSignature = 0x800B0100,
        UntrustedRoot = 0x800B0109,
    }

    /// <summary>CATALOG_INFO.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CatalogInfoStruct
    {
        public int StructSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string CatalogFile;
    }

    /// <summary>WINTRUST_DATA.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public sealed class TrustVerificationData
    {
        public int StructSize = Marshal.SizeOf(typeof(TrustVerificationData));
        public IntPtr PolicyCallbackData;
        public IntPtr SipClientData;
        public int UiChoice;
        public int RevocationChecks;
        public int UnionChoice;
        public IntPtr InfoStruct;
        public int StateAction;
        public IntPtr StateData;
        public IntPtr UrlReference;
        public int ProviderFlags;
        public int UiContext;
    }
}
