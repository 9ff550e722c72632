/*
 * Declares the native functions and constants used to check file signatures through crypt32.dll,
 * wintrust.dll and kernel32.dll, plus an enum of file open modes. The catalog path runs in order:
 * open the file with CreateFile, acquire a catalog admin context, hash the file from its handle,
 * look that hash up in the installed catalogs, read the matching catalog's info, then release the
 * catalog context before the admin context. The embedded-signature path uses CryptQueryObject to
 * get a message handle, CryptMsgGetParam to read parameters from that message, and certificate
 * lookups to read names. WinVerifyTrust returns its result as an ErrorCode value rather than
 * through the last Win32 error.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.Runtime.InteropServices;

namespace CdmLauncher
{
    /// <summary>
    /// The values match the Win32 CreateFile dispositions, so casting to uint passes them through
    /// unchanged. For example, OpenExisting (3) fails when the file is absent, while CreateAlways
    /// (2) truncates a file that already exists.
    /// </summary>
    public enum CreationDisposition : uint
    {
        CreateNew = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5,
    }

    /// <summary>
    /// Under code access security this attribute removes the per-call stack walk for unmanaged-code
    /// permission, so code in the assembly calls these native functions without that check.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class NativeCryptoMethods
    {
        /// <summary>
        /// The values restart at 1 in several runs (CryptFlag01, 03, 07, 42, 44 and 71 all equal
        /// 1). Constants from different runs therefore share values and must be picked by name, not
        /// compared by value.
        /// </summary>
        public const Int32 CryptFlag01 = 1;
        public const Int32 CryptFlag02 = 2;
        public const Int32 CryptFlag03 = 1;
        public const Int32 CryptFlag04 = 2;
        public const Int32 CryptFlag05 = 65536;
        public const Int32 CryptFlag06 = 131072;
        public const Int32 CryptFlag07 = 1;
        public const Int32 CryptFlag08 = 2;
        public const Int32 CryptFlag09 = 3;
        public const Int32 CryptFlag10 = 4;
        public const Int32 CryptFlag11 = 5;
        public const Int32 CryptFlag12 = 6;
        public const Int32 CryptFlag13 = 7;
        public const Int32 CryptFlag14 = 8;
        public const Int32 CryptFlag15 = 9;
        public const Int32 CryptFlag16 = 10;
        public const Int32 CryptFlag17 = 11;
        public const Int32 CryptFlag18 = 12;
        public const Int32 CryptFlag19 = 13;
        public const Int32 CryptFlag20 = 14;
        public const Int32 CryptFlag21 = 15;
        public const Int32 CryptFlag22 = 17;
        public const Int32 CryptFlag23 = 18;
        public const Int32 CryptFlag24 = 19;
        public const Int32 CryptFlag25 = 20;
        public const Int32 CryptFlag26 = 21;
        public const Int32 CryptFlag27 = 22;
        public const Int32 CryptFlag28 = 26;
        public const Int32 CryptFlag29 = 27;
        public const Int32 CryptFlag30 = 28;
        public const Int32 CryptFlag31 = 29;
        public const Int32 CryptFlag32 = 30;
        public const Int32 CryptFlag33 = 31;
        public const Int32 CryptFlag34 = 32;
        /// <summary>
        /// CryptFlag57 through CryptFlag69 are single bits from 2 to 8192, so they can be combined
        /// with bitwise OR without overlapping.
        /// </summary>
        public const Int32 CryptFlag35 = 33;
        public const Int32 CryptFlag36 = 34;
        public const Int32 CryptFlag37 = 35;
        public const Int32 CryptFlag38 = 36;
        public const Int32 CryptFlag39 = 37;
        public const Int32 CryptFlag40 = 38;
        public const Int32 CryptFlag41 = 39;
        public const Int32 CryptFlag42 = 1;
        public const Int32 CryptFlag43 = 2;
        public const Int32 CryptFlag44 = 1;
        public const Int32 CryptFlag45 = 2;
        public const Int32 CryptFlag46 = 3;
        public const Int32 CryptFlag47 = 4;
        public const Int32 CryptFlag48 = 5;
        public const Int32 CryptFlag49 = 6;
        public const Int32 CryptFlag50 = 7;
        public const Int32 CryptFlag51 = 8;
        public const Int32 CryptFlag52 = 9;
        public const Int32 CryptFlag53 = 10;
        public const Int32 CryptFlag54 = 11;
        public const Int32 CryptFlag55 = 12;
        public const Int32 CryptFlag56 = 13;
        public const Int32 CryptFlag57 = 2;
        public const Int32 CryptFlag58 = 4;
        public const Int32 CryptFlag59 = 8;
        public const Int32 CryptFlag60 = 16;
        public const Int32 CryptFlag61 = 32;
        public const Int32 CryptFlag62 = 64;
        public const Int32 CryptFlag63 = 128;
        public const Int32 CryptFlag64 = 256;
        public const Int32 CryptFlag65 = 512;
        public const Int32 CryptFlag66 = 1024;
        public const Int32 CryptFlag67 = 2048;
        public const Int32 CryptFlag68 = 4096;
        public const Int32 CryptFlag69 = 8192;
        public const Int32 CryptFlag70 = 16382;
        public const Int32 CryptFlag71 = 1;
        public const Int32 CryptFlag72 = 2;
        public const Int32 CryptFlag73 = 3;
        public const Int32 CryptFlag74 = 2;
        public const Int32 CryptFlag75 = 4;
        public const Int32 CryptFlag76 = 8;
        public const Int32 CryptFlag77 = 14;

        #region CryptDetails

        /// <summary>
        /// Pass the three handle arguments in as IntPtr.Zero. On success, the store, message and
        /// context handles written back belong to the caller, who must free them. The out
        /// parameters report which encoding, content type and format were actually matched.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean CryptQueryObject(
            Int32 dwObjectType,
            IntPtr pvObject,
            Int32 dwExpectedContentTypeFlags,
            Int32 dwExpectedFormatTypeFlags,
            Int32 dwFlags,
            out Int32 pdwMsgAndCertEncodingType,
            out Int32 pdwContentType,
            out Int32 pdwFormatType,
            ref IntPtr phCertStore,
            ref IntPtr phMsg,
            ref IntPtr ppvContext);
        
        /// <summary>
        /// Call this overload with pvData set to IntPtr.Zero to get the required size in pcbData.
        /// Then allocate an array of that size and call the byte-array overload below.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean CryptMsgGetParam(
            IntPtr hCryptMsg,
            Int32 dwParamType,
            Int32 dwIndex,
            IntPtr pvData,
            ref Int32 pcbData);

        /// <summary>
        /// pcbData must hold the array length on entry. On return it holds the number of bytes
        /// written, which can be fewer than the array length.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean CryptMsgGetParam(
            IntPtr hCryptMsg,
            Int32 dwParamType,
            Int32 dwIndex,
            [In][Out] Byte[] pvData,
            ref Int32 pcbData);

        /// <summary>
        /// Start the search with pPrevCertContext as IntPtr.Zero, then pass each result back in to
        /// continue. The native call frees a non-null previous context, and it returns IntPtr.Zero
        /// when nothing more matches.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CertFindCertificateInStore(
            IntPtr hCertStore,
            CertFindMode dwCertEncodingType,
            Int32 dwFindFlags,
            MaskOptions dwFindType,
            [MarshalAs(UnmanagedType.LPWStr)]
        String pvFindPara,
            IntPtr pPrevCertContext);

        /// <summary>
        /// The return value counts characters including the terminating null, so a result of 1
        /// means an empty name. With a zero-length buffer it returns the size to allocate. The
        /// StringBuilder's capacity must be at least cchNameString.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern UInt32 CertGetNameString(
            IntPtr pCertContext,
            UInt32 dwType,
            UInt32 dwFlags,
            IntPtr pvTypePara,
            StringBuilder pszNameString,
            UInt32 cchNameString);

        #endregion CryptDetails


        #region CatalogDetails

        /// <summary>
        /// hCatalogContext must come from CryptCATAdminEnumCatalogFromHash and is valid only until
        /// that context is released.
        /// </summary>
        [DllImport("wintrust.dll", SetLastError = true)]
        internal static extern Boolean CryptCATCatalogInfoFromContext(
            [In] IntPtr hCatalogContext,
            out CatalogInfoStruct psCatalogInfo,
            [In] Int32 dwFlags
        );

        /// <summary>
        /// Start with phPrevCatInfo as IntPtr.Zero; IntPtr.Zero is returned when no installed
        /// catalog contains the hash. Each returned context belongs to hCatAdmin and is released
        /// with CryptCATAdminReleaseCatalogContext.
        /// </summary>
        [DllImport("wintrust.dll", SetLastError = true)]
        internal static extern IntPtr CryptCATAdminEnumCatalogFromHash(
            [In] IntPtr hCatAdmin,
            [In] Byte[] pbHash,
            [In] Int32 cbHash,
            [In] Int32 dwFlags,
            [In] IntPtr phPrevCatInfo
        );

        /// <summary>
        /// The Guid is marshaled as a pointer to the structure, because the native function takes a
        /// GUID pointer. The handle returned in phCatAdmin must be released only after every
        /// catalog context obtained from it.
        /// </summary>
        [DllImport("wintrust.dll", SetLastError = true)]
        internal static extern Boolean CryptCATAdminAcquireContext(
            out IntPtr phCatAdmin,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgSubsystem,
            [In] Int32 dwFlags
        );

        /// <summary>
        /// pcbHash carries the buffer size in and the hash length out. If the buffer is too small,
        /// the call fails and pcbHash reports the needed size, so a first call can be used to size
        /// the array.
        /// </summary>
        [DllImport("wintrust.dll", SetLastError = true)]
        internal static extern Boolean CryptCATAdminCalcHashFromFileHandle(
            [In] IntPtr hCatAdmin,
            ref Int32 pcbHash,
            [In] Byte[] pbHash,
            [In] Int32 dwFlags
        );

        [DllImport("wintrust.dll", SetLastError = true)]
        internal static extern Boolean CryptCATAdminReleaseContext(
            [In] IntPtr hCatAdmin,
            [In] Int32 dwFlags
        );

        /// <summary>
        /// Use the same admin handle that produced hCatInfo, and call this before
        /// CryptCATAdminReleaseContext on that handle.
        /// </summary>
        [DllImport("wintrust.dll", SetLastError = true)]
        internal static extern Boolean CryptCATAdminReleaseCatalogContext(
            [In] IntPtr hCatAdmin,
            [In] IntPtr hCatInfo,
            [In] Int32 dwFlags
        );

        /// <summary>
        /// On failure this returns INVALID_HANDLE_VALUE (-1 as an IntPtr), not IntPtr.Zero. A
        /// successful handle is owned by the caller and must be closed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateFile(
            [In] String lpFileName,
            [In] AccessFlags dwDesiredAccess,
            [In] ViewOptions dwShareMode,
            [In, Optional] Int32 lpSecurityAttributes_MustBeZero,
            [In] CreationDisposition dwCreationDisposition,
            [In] Int32 dwFlagsAndAttributes,
            [In, Optional] IntPtr hTemplateFile
        );

        #endregion

        /// <summary>
        /// Verifies the file.
        /// </summary>
        /// <param name="hWnd">The wnd.</param>
        /// <param name="pgActionID">The pg action ID.</param>
        /// <param name="pWinTrustData">The win trust data.</param>
        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        internal static extern ErrorCode WinVerifyTrust(
            [In] IntPtr hWnd,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
            [In] TrustVerificationData pWinTrustData);

    }
}
