/*
 * Declares a migration pre-check contract, a shared separator array, and a static P/Invoke surface
 * over the native Everything64.dll search library. EverythingNative keeps no managed state: search
 * text, match options, paging, sort and request flags live inside the native library between
 * calls. A caller therefore sets those options first, then runs EverythingQuery, then reads
 * results by uint index through the per-result getters. Functions that return native text are
 * declared as private IntPtr externs, and public wrappers copy the UTF-16 characters into managed
 * strings.
 */
namespace Migration
{
	/// <summary>
	/// Each collaborator (pre-check service, process watcher, firewall options) is passed in per
	/// call rather than held, so one implementation can be driven with different services on each
	/// call.
	/// </summary>
	public interface IMigrationPreCheck
	{
		/// <summary>
		/// The returned MimeLio.PreCheck.Out.MigrationResponse is the aggregate outcome. The flag
		/// only tells the implementation whether it was started from a command line.
		/// </summary>
		MimeLio.PreCheck.Out.MigrationResponse RunAllPreChecks(bool isCommandLineInvoked);
		/// <summary>
		/// The registerTcp flag and firewall options are handed straight to the implementation
		/// alongside the pre-check service. The bool result is the validation verdict.
		/// </summary>
		bool ValidateMigration(bool registerTcp, IPreCheckService preCheckService, FirewallOptions firewallOptions);
		bool CanMigrate(IPreCheckService preCheckService);
		/// <summary>
		/// Returns a fresh list of message strings for the caller to display or log.
		/// allowIdleProcess is forwarded to the implementation's use of the process watcher.
		/// </summary>
		System.Collections.Generic.List<string> GetPreCheckMessages(IProcessWatcher processWatcher, IPreCheckService preCheckService, bool allowIdleProcess);
	}
	/// <summary>
	/// Holder for a single static separator array shared by every user in the process.
	/// </summary>
	internal sealed class SearchSeparators
	{
		/// <summary>
		/// There is no initializer, so this stays null until some code assigns it. Readers should
		/// not assume a default set of characters.
		/// </summary>
		internal static char[] Separators;
	}
	/// <summary>
	/// Thin binding layer. Every member maps one-to-one to an export of Everything64.dll, resolved
	/// when first called. A missing DLL or entry point therefore surfaces as a load exception at
	/// that first call, not at startup.
	/// </summary>
	internal static class EverythingNative
	{
		/// <summary>
		/// CharSet.Unicode marshals the managed search string as UTF-16 so non-ASCII paths reach
		/// the library intact. The int result is returned unchanged.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_SetSearch")]
		public static extern int EverythingSetSearch(string search);
		/// <summary>
		/// A managed bool parameter or return without MarshalAs is marshaled as a 4-byte Win32
		/// BOOL, which matches the native signatures here.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SetMatchPath")]
		public static extern void EverythingSetMatchPath(bool enable);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SetMatchCase")]
		public static extern void EverythingSetMatchCase(bool enable);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SetMatchWholeWord")]
		public static extern void EverythingSetMatchWholeWord(bool enable);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SetRegex")]
		public static extern void EverythingSetRegex(bool enable);
		/// <summary>
		/// Max and offset are unsigned, so negative values cannot be passed. Together they page
		/// results, for example max 50 with offset 100 asks for the third page of fifty.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SetMax")]
		public static extern void EverythingSetMax(uint max);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SetOffset")]
		public static extern void EverythingSetOffset(uint offset);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetMatchPath")]
		public static extern bool EverythingGetMatchPath();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetMatchCase")]
		public static extern bool EverythingGetMatchCase();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetMatchWholeWord")]
		public static extern bool EverythingGetMatchWholeWord();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetRegex")]
		public static extern bool EverythingGetRegex();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetMax")]
		public static extern uint EverythingGetMax();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetOffset")]
		public static extern uint EverythingGetOffset();
		/// <summary>
		/// Kept private and returning IntPtr so the marshaler does not take ownership of the native
		/// buffer. The public wrapper below copies the text instead.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetSearch")]
		private static extern System.IntPtr EverythingGetSearchPtr();
		/// <summary>
		/// Reflects the search text currently set in the library's state, not a managed copy.
		/// </summary>
		public static string EverythingGetSearch()
		{
			// PtrToStringUni reads UTF-16 characters up to the terminating null. It returns null
			// when the pointer is IntPtr.Zero, so callers must handle a null string.
			return System.Runtime.InteropServices.Marshal.PtrToStringUni(EverythingGetSearchPtr());
		}
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetLastError")]
		public static extern int EverythingGetLastError();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_Query")]
		public static extern bool EverythingQuery(bool wait);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SortResultsByPath")]
		public static extern void EverythingSortResultsByPath();
		/// <summary>
		/// The Num and Tot counters are separate native calls, each reading the result list held by
		/// the library after a query. The index getters below take values from 0 up to one less
		/// than the relevant count.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetNumFileResults")]
		public static extern uint EverythingGetNumFileResults();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetNumFolderResults")]
		public static extern uint EverythingGetNumFolderResults();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetNumResults")]
		public static extern uint EverythingGetNumResults();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetTotFileResults")]
		public static extern uint EverythingGetTotFileResults();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetTotFolderResults")]
		public static extern uint EverythingGetTotFolderResults();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetTotResults")]
		public static extern uint EverythingGetTotResults();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_IsVolumeResult")]
		public static extern bool EverythingIsVolumeResult(uint index);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_IsFolderResult")]
		public static extern bool EverythingIsFolderResult(uint index);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_IsFileResult")]
		public static extern bool EverythingIsFileResult(uint index);
		/// <summary>
		/// The native side writes into the caller's StringBuilder. Pass the builder's capacity in
		/// characters as bufferSize so the written path stays within that buffer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetResultFullPathName")]
		public static extern void EverythingGetResultFullPathName(uint index, System.Text.StringBuilder buffer, uint bufferSize);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetResultPath")]
		private static extern System.IntPtr EverythingGetResultPathPtr(uint index);
		/// <summary>
		/// Same copy-out pattern as EverythingGetSearch. The index refers to the current result
		/// list, and a zero pointer yields null.
		/// </summary>
		public static string EverythingGetResultPath(uint index)
		{
			return System.Runtime.InteropServices.Marshal.PtrToStringUni(EverythingGetResultPathPtr(index));
		}
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetResultFileName")]
		private static extern System.IntPtr EverythingGetResultFileNamePtr(uint index);
		/// <summary>
		/// Returns only the name part of the indexed result, copied into a managed string, with
		/// null on a zero pointer.
		/// </summary>
		public static string EverythingGetResultFileName(uint index)
		{
			return System.Runtime.InteropServices.Marshal.PtrToStringUni(EverythingGetResultFileNamePtr(index));
		}
		/// <summary>
		/// Reset and CleanUp act on the library's internal state shared by all callers in the
		/// process. Any settings or results made beforehand are affected for everyone.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_Reset")]
		public static extern void EverythingReset();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_CleanUp")]
		public static extern void EverythingCleanUp();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetMajorVersion")]
		public static extern uint EverythingGetMajorVersion();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetMinorVersion")]
		public static extern uint EverythingGetMinorVersion();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetRevision")]
		public static extern uint EverythingGetRevision();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetBuildNumber")]
		public static extern uint EverythingGetBuildNumber();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_Exit")]
		public static extern bool EverythingExit();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_IsDBLoaded")]
		public static extern bool EverythingIsDBLoaded();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_IsAdmin")]
		public static extern bool EverythingIsAdmin();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_IsAppData")]
		public static extern bool EverythingIsAppData();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_RebuildDB")]
		public static extern bool EverythingRebuildDB();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_UpdateAllFolderIndexes")]
		public static extern bool EverythingUpdateAllFolderIndexes();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SaveDB")]
		public static extern bool EverythingSaveDB();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SaveRunHistory")]
		public static extern bool EverythingSaveRunHistory();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_DeleteRunHistory")]
		public static extern bool EverythingDeleteRunHistory();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetTargetMachine")]
		public static extern uint EverythingGetTargetMachine();
		/// <summary>
		/// Sort and request flags are raw uint codes passed through unchanged. No validation or
		/// enum mapping is done on the managed side.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SetSort")]
		public static extern void EverythingSetSort(uint sortType);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetSort")]
		public static extern uint EverythingGetSort();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultListSort")]
		public static extern uint EverythingGetResultListSort();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_SetRequestFlags")]
		public static extern void EverythingSetRequestFlags(uint requestFlags);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetRequestFlags")]
		public static extern uint EverythingGetRequestFlags();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultListRequestFlags")]
		public static extern uint EverythingGetResultListRequestFlags();
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetResultExtension")]
		private static extern System.IntPtr EverythingGetResultExtensionPtr(uint index);
		/// <summary>
		/// Extension text for the indexed result, copied from the native pointer, and null if that
		/// pointer is zero.
		/// </summary>
		public static string EverythingGetResultExtension(uint index)
		{
			return System.Runtime.InteropServices.Marshal.PtrToStringUni(EverythingGetResultExtensionPtr(index));
		}
		/// <summary>
		/// Each of these fills a 64-bit out value for the indexed result and returns a Win32 BOOL.
		/// The out value should be used only when the call returns true.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultSize")]
		public static extern bool EverythingGetResultSize(uint index, out long fileSize);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultDateCreated")]
		public static extern bool EverythingGetResultDateCreated(uint index, out long fileTime);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultDateModified")]
		public static extern bool EverythingGetResultDateModified(uint index, out long fileTime);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultDateAccessed")]
		public static extern bool EverythingGetResultDateAccessed(uint index, out long fileTime);
		/// <summary>
		/// The attribute bits come back as a raw uint with no managed decoding.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultAttributes")]
		public static extern uint EverythingGetResultAttributes(uint index);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetResultFileListFileName")]
		private static extern System.IntPtr EverythingGetResultFileListFileNamePtr(uint index);
		/// <summary>
		/// Copy-out wrapper for the file-list file name, following the same null-on-zero-pointer
		/// rule as the other wrappers.
		/// </summary>
		public static string EverythingGetResultFileListFileName(uint index)
		{
			return System.Runtime.InteropServices.Marshal.PtrToStringUni(EverythingGetResultFileListFileNamePtr(index));
		}
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultRunCount")]
		public static extern uint EverythingGetResultRunCount(uint index);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultDateRun")]
		public static extern bool EverythingGetResultDateRun(uint index, out long fileTime);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", EntryPoint = "Everything_GetResultDateRecentlyChanged")]
		public static extern bool EverythingGetResultDateRecentlyChanged(uint index, out long fileTime);
		/// <summary>
		/// Unlike the IntPtr-plus-wrapper pattern used above, these three declare a string return
		/// directly. Converting the returned native pointer is therefore left to the default
		/// marshaler.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetResultHighlightedFileName")]
		public static extern string EverythingGetResultHighlightedFileName(uint index);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetResultHighlightedPath")]
		public static extern string EverythingGetResultHighlightedPath(uint index);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetResultHighlightedFullPathAndFileName")]
		public static extern string EverythingGetResultHighlightedFullPathAndFileName(uint index);
		/// <summary>
		/// These work by file name rather than result index, so they do not depend on a prior
		/// query. Strings go across as UTF-16 because of CharSet.Unicode.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_GetRunCountFromFileName")]
		public static extern uint EverythingGetRunCountFromFileName(string fileName);
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_SetRunCountFromFileName")]
		public static extern bool EverythingSetRunCountFromFileName(string fileName, uint runCount);
		/// <summary>
		/// Returns the run count as a uint after the increment has been applied by the library.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Everything64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "Everything_IncRunCountFromFileName")]
		public static extern uint EverythingIncRunCountFromFileName(string fileName);
	}
}
