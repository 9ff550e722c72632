/*
 * COM interop declarations for the Windows Update Agent searcher and its search result.
 * [TypeIdentifier] marks them as embedded equivalent types matched by GUID, and each member is
 * reached through its DispId.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    [ComImport]
    [Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
    [TypeIdentifier]
    public interface IUpdateSearcher
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1610743820)]
        ISearchResult Search([In][MarshalAs(UnmanagedType.BStr)] string criteria);

        /// <summary>
        /// The getter and setter share one DispId, as COM property accessors do.
        /// </summary>
        [DispId(1610743821)]
        bool Online { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743821)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743821)] [param: In] set; }
    }

    [ComImport]
    [Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
    [TypeIdentifier]
    public interface ISearchResult
    {
        /// <summary>
        /// Read-only; the collection comes back as a COM interface pointer.
        /// </summary>
        [DispId(1610743811)]
        UpdateCollection Updates { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743811)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
