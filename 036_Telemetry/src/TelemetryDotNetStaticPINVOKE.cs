/*
 * Declares the native entry points of the telemetry library, so that managed wrapper types can
 * create native objects, query them, push them and delete them. The objects include records of
 * many kinds, configuration and provider objects, vectors and optional values. Every method here
 * is a static extern P/Invoke stub with no managed body, so control goes straight into the
 * TelemetryDotNetStatic library and comes back as a scalar or as an IntPtr to a native object.
 * Native objects go back in as HandleRef, which keeps the managed wrapper reachable until the call
 * returns. The usual life of a native type runs from a new_ or create entry that yields a pointer,
 * through getters and methods that take that pointer, to a delete_ entry that ends it. The
 * director_connect entries give managed delegates to native code so it can call back into managed
 * overrides.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

partial class TelemetryDotNetStaticPINVOKE {

  /// <summary>
  /// A single instance held in a protected static field and created by the field initializer as
  /// part of type initialization, not once per call. The whole class and any subclass share this
  /// one object. No stub below takes it as an argument, so what it adds comes from its construction
  /// and from code that reads the field.
  /// </summary>
  protected static SWIGExceptionHelper swigExceptionHelper = new SWIGExceptionHelper();

  /// <summary>
  /// Built the same way as the exception helper: one static instance shared by every user of this
  /// class. No declaration below returns a managed string. Text that comes back from native code
  /// arrives, if at all, behind an IntPtr, so any conversion to a managed string happens outside
  /// the marshaller for these calls.
  /// </summary>
  protected static SWIGStringHelper swigStringHelper = new SWIGStringHelper();

  /// <summary>
  /// Ends the life of the native object behind the handle. Nothing on the managed side marks the
  /// pointer inside jarg1 as freed, so after this returns that pointer must not reach any other
  /// entry in this class. HandleRef keeps the wrapper alive until the native call finishes, which
  /// matters when the delete runs from that same wrapper's finalizer or Dispose path.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IConfiguration")]
  public static extern void delete_IConfiguration(HandleRef jarg1);

  /// <summary>
  /// Returns the count by value as a 32-bit unsigned number, so nothing has to be freed and no
  /// wrapper is built. A caller that stores it in an int must allow for values above 2147483647. An
  /// unchecked cast turns those negative, so 4294967295 becomes -1.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfiguration_uploadFailureRetryCount")]
  public static extern uint IConfiguration_uploadFailureRetryCount(HandleRef jarg1);

  /// <summary>
  /// The timeout comes back as a pointer to a native object rather than as a number, and so do the
  /// three threshold-time entries below. A wrapper has to take the pointer before the value can be
  /// read. The signature does not say whether that object outlives the IConfiguration it came from,
  /// so the wrapping code sets its lifetime.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfiguration_uploadTimeout")]
  public static extern IntPtr IConfiguration_uploadTimeout(HandleRef jarg1);

  /// <summary>
  /// The return uses the default P/Invoke bool marshaling: a 4-byte native value in which zero
  /// reads as false and any nonzero value reads as true. The export has to return a value of that
  /// width for the flag to be read correctly.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfiguration_storeThrottledRecords")]
  public static extern bool IConfiguration_storeThrottledRecords(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfiguration_uploadCachedThresholdTime")]
  public static extern IntPtr IConfiguration_uploadCachedThresholdTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfiguration_storeCachedThresholdTime")]
  public static extern IntPtr IConfiguration_storeCachedThresholdTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfiguration_uploadDatabaseThresholdTime")]
  public static extern IntPtr IConfiguration_uploadDatabaseThresholdTime(HandleRef jarg1);

  /// <summary>
  /// Takes no arguments and returns a raw pointer to a new native object. The IntPtr alone keeps
  /// nothing alive and frees nothing. The caller must wrap it at once and pass that wrapper to
  /// delete_IConfiguration exactly once when done. The signature allows a zero pointer, and a zero
  /// pointer would reach every later call unchanged.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_IConfiguration")]
  public static extern IntPtr new_IConfiguration();

  /// <summary>
  /// Gives six managed delegates to the native object so that native code can call managed
  /// overrides. The six slots are positional, so swapping two arguments wires the wrong callback.
  /// The marshaller turns each delegate into a function pointer, but the garbage collector cannot
  /// see native code holding it. Each delegate must therefore stay reachable from a managed field
  /// for as long as the native object may call it; otherwise a later callback runs through a
  /// collected thunk.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfiguration_director_connect")]
  public static extern void IConfiguration_director_connect(HandleRef jarg1, IConfiguration.SwigDelegateIConfiguration_0 delegate0, IConfiguration.SwigDelegateIConfiguration_1 delegate1, IConfiguration.SwigDelegateIConfiguration_2 delegate2, IConfiguration.SwigDelegateIConfiguration_3 delegate3, IConfiguration.SwigDelegateIConfiguration_4 delegate4, IConfiguration.SwigDelegateIConfiguration_5 delegate5);

  /// <summary>
  /// Releases one native telemetry instance through the handle its wrapper holds. The pointer must
  /// come from one of the createTelemetry entries further down, and it must be released once only,
  /// because a second delete on the same address reaches native code unchecked.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_ITelemetrySwigImpl")]
  public static extern void delete_ITelemetrySwigImpl(HandleRef jarg1);

  /// <summary>
  /// Shuts down one instance: it takes the handle of a single telemetry object, unlike
  /// fullShutdownTelemetry further down, which takes no argument. Freeing the object is a separate
  /// export, delete_ITelemetrySwigImpl, so a wrapper that wants both must call them in turn.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_shutdown")]
  public static extern void ITelemetrySwigImpl_shutdown(HandleRef jarg1);

  /// <summary>
  /// The first of 27 pushRecord exports, numbered __SWIG_0 to __SWIG_26. Exported C symbols cannot
  /// share a name, so each overload has its own numbered export. All 27 have the same managed
  /// signature, (HandleRef, HandleRef), so the marshaller cannot tell them apart by parameter type.
  /// The caller picks the number that matches the kind of record in jarg2. HandleRef carries no
  /// type, so a record of the wrong kind reaches native code as a pointer of the wrong type with no
  /// managed error.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_0")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_0(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_1")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_2")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_2(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_3")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_3(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_4")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_4(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_5")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_5(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_6")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_6(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_7")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_7(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_8")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_8(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_9")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_9(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_10")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_10(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_11")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_11(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_12")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_12(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Same shape as its neighbours: a telemetry handle and a record handle, and no result, so a
  /// pushed record that fails to reach native storage gives no return value to this caller. Both
  /// wrappers stay reachable only until the call returns. Whether native code keeps its own copy of
  /// the record after that is not visible here.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_13")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_13(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_14")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_14(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_15")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_15(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_16")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_16(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_17")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_17(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_18")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_18(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_19")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_19(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_20")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_20(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_21")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_21(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_22")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_22(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_23")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_23(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_24")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_24(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_25")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_25(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// The last numbered pushRecord export. The managed method name and the EntryPoint text are tied
  /// together only by this attribute, so renumbering has to change both strings at once. Otherwise
  /// the first call fails with EntryPointNotFoundException, or it binds to an overload meant for a
  /// different record kind.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_pushRecord__SWIG_26")]
  public static extern void ITelemetrySwigImpl_pushRecord__SWIG_26(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Mixes one managed string with five native handles. LPWStr sends a pointer to a null-terminated
  /// UTF-16 copy that lives only for the duration of the call, so native code that keeps the text
  /// must copy it. A null string arrives as a null pointer. An embedded '\0' makes the native side
  /// see the text end at that character, so "ab\0cd" arrives as "ab".
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_createAndPushRecordError")]
  public static extern void ITelemetrySwigImpl_createAndPushRecordError(HandleRef jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6, HandleRef jarg7);

  /// <summary>
  /// The 4-byte bool result is the only outcome signal this signature carries. No count of uploaded
  /// records and no error detail comes back, so a caller that needs more must get it some other
  /// way.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_uploadStoredRecords")]
  public static extern bool ITelemetrySwigImpl_uploadStoredRecords(HandleRef jarg1);

  /// <summary>
  /// The two creation overloads differ by one trailing HandleRef: six arguments here and seven in
  /// __SWIG_1. Every argument is a handle to a native object that must already exist. Providers and
  /// configuration are therefore built first, and their wrappers must stay alive at least until
  /// this call returns.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_createTelemetry__SWIG_0")]
  public static extern IntPtr createTelemetry__SWIG_0(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6);

  /// <summary>
  /// The returned IntPtr is raw. Whichever overload produced it, the wrapper later pairs it with
  /// delete_ITelemetrySwigImpl, and a zero result passes through unchecked to any later call that
  /// receives it.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_createTelemetry__SWIG_1")]
  public static extern IntPtr createTelemetry__SWIG_1(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6, HandleRef jarg7);

  /// <summary>
  /// Takes no handle and returns nothing, so it cannot name a particular instance. Whatever it
  /// shuts down is library-wide. Any instance handles still held keep pointing at their native
  /// objects, because nothing on the managed side is told about this call.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_fullShutdownTelemetry")]
  public static extern void fullShutdownTelemetry();

  /// <summary>
  /// The only argument is one string sent as LPWStr, a pointer to a UTF-16 copy valid for this call
  /// alone. Passing null sends a null pointer. How native code treats that is not visible here.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_enableLogging")]
  public static extern void enableLogging([MarshalAs(UnmanagedType.LPWStr)] string jarg1);

  /// <summary>
  /// Takes four arguments, two strings and two handles, while ClientEvent has five getters. None of
  /// the arguments is a ulong, so utcTimestamp, the only ulong getter, is not passed in as a ulong
  /// here. The same one-fewer pattern holds for ErrorRecord, ExceptionRecord, InstallUninstall,
  /// Warranty and the other record types whose constructors do not start with a U8 ulong.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_ClientEvent")]
  public static extern IntPtr new_ClientEvent([MarshalAs(UnmanagedType.LPWStr)] string jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, HandleRef jarg3, HandleRef jarg4);

  /// <summary>
  /// The ulong comes back unchanged as a 64-bit value. The signature states no unit or epoch, so
  /// turning it into a DateTime belongs to code that knows the native clock. Values above
  /// 9223372036854775807 would turn negative under an unchecked cast to long.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ClientEvent_utcTimestamp")]
  public static extern ulong ClientEvent_utcTimestamp(HandleRef jarg1);

  /// <summary>
  /// Field getters like this one return an IntPtr, not a managed copy. The declaration does not
  /// show whether the pointer refers into the record or to a separate value. Code that reads
  /// through it should keep the record alive until that read is done, and HandleRef only covers the
  /// call itself.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ClientEvent_component")]
  public static extern IntPtr ClientEvent_component(HandleRef jarg1);

  /// <summary>
  /// The method name keeps its double underscore because the EntryPoint string must match the
  /// native symbol text exactly. Renaming the managed method alone changes nothing for the binding.
  /// Editing the EntryPoint string without the export makes the first call throw
  /// EntryPointNotFoundException.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ClientEvent__event")]
  public static extern IntPtr ClientEvent__event(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ClientEvent_description")]
  public static extern IntPtr ClientEvent_description(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ClientEvent_details")]
  public static extern IntPtr ClientEvent_details(HandleRef jarg1);

  /// <summary>
  /// Frees the ClientEvent created by new_ClientEvent. Pointers earlier returned by its field
  /// getters are not tracked here, so code that still holds them after this call reads through
  /// addresses whose lifetime it cannot check.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_ClientEvent")]
  public static extern void delete_ClientEvent(HandleRef jarg1);

  /// <summary>
  /// Six arguments, one string then five handles, against seven getters counting utcTimestamp. The
  /// handles must point at native values already built with the right types; HandleRef carries only
  /// an address, so a swapped pair goes through unnoticed.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_ErrorRecord")]
  public static extern IntPtr new_ErrorRecord([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6);

  /// <summary>
  /// The same 64-bit ulong timestamp getter shared by most record types below. It returns by value,
  /// so unlike the IntPtr field getters next to it, the result stays valid after the record is
  /// deleted.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ErrorRecord_utcTimestamp")]
  public static extern ulong ErrorRecord_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ErrorRecord_component")]
  public static extern IntPtr ErrorRecord_component(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ErrorRecord_source")]
  public static extern IntPtr ErrorRecord_source(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ErrorRecord_code")]
  public static extern IntPtr ErrorRecord_code(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ErrorRecord_message")]
  public static extern IntPtr ErrorRecord_message(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ErrorRecord_description")]
  public static extern IntPtr ErrorRecord_description(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ErrorRecord_details")]
  public static extern IntPtr ErrorRecord_details(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_ErrorRecord")]
  public static extern void delete_ErrorRecord(HandleRef jarg1);

  /// <summary>
  /// Five arguments, one string and four handles, against six getters counting utcTimestamp. The
  /// string argument is copied into native memory only for the call's duration, as with every
  /// LPWStr parameter in this class.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_ExceptionRecord")]
  public static extern IntPtr new_ExceptionRecord([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ExceptionRecord_utcTimestamp")]
  public static extern ulong ExceptionRecord_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ExceptionRecord_message")]
  public static extern IntPtr ExceptionRecord_message(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ExceptionRecord_source")]
  public static extern IntPtr ExceptionRecord_source(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ExceptionRecord_stackTrace")]
  public static extern IntPtr ExceptionRecord_stackTrace(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ExceptionRecord_data")]
  public static extern IntPtr ExceptionRecord_data(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ExceptionRecord_sourceDetails")]
  public static extern IntPtr ExceptionRecord_sourceDetails(HandleRef jarg1);

  /// <summary>
  /// Releases the native ExceptionRecord. The record kinds here each have their own delete_ export,
  /// so a pointer must go to the delete that matches the new_ that made it. A mismatched delete
  /// reaches native code with no type check.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_ExceptionRecord")]
  public static extern void delete_ExceptionRecord(HandleRef jarg1);

  /// <summary>
  /// Three handles in and three getters out: smbiosT208SysId, ppid and saaVersion.
  /// Customer_torritix below returns a pointer from a Customer, so a Torritix can be reached either
  /// by building one here or by reading it from a Customer.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Torritix")]
  public static extern IntPtr new_Torritix(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Torritix_smbiosT208SysId")]
  public static extern IntPtr Torritix_smbiosT208SysId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Torritix_ppid")]
  public static extern IntPtr Torritix_ppid(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Torritix_saaVersion")]
  public static extern IntPtr Torritix_saaVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Torritix")]
  public static extern void delete_Torritix(HandleRef jarg1);

  /// <summary>
  /// Two handles in and two getters out, releaseVersion and buildNumber. The export names line up
  /// with the OperatingSystem_windows getter further down, as Linux's two-handle constructor lines
  /// up with OperatingSystem_linux.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Windows")]
  public static extern IntPtr new_Windows(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Windows_releaseVersion")]
  public static extern IntPtr Windows_releaseVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Windows_buildNumber")]
  public static extern IntPtr Windows_buildNumber(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Windows")]
  public static extern void delete_Windows(HandleRef jarg1);

  /// <summary>
  /// Two handles in and two getters out, kernelDate and distribution. Like Windows, it has a
  /// constructor, getters and a delete, and it takes no scalar arguments, so every field value has
  /// to be built as a native object first.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Linux")]
  public static extern IntPtr new_Linux(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Linux_kernelDate")]
  public static extern IntPtr Linux_kernelDate(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Linux_distribution")]
  public static extern IntPtr Linux_distribution(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Linux")]
  public static extern void delete_Linux(HandleRef jarg1);

  /// <summary>
  /// Built from a single handle and read back through a single getter, torritix, so a Customer adds
  /// one level of nesting above the value it holds. Global_customer and optionalCustomer below are
  /// the other entries named after this type.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Customer")]
  public static extern IntPtr new_Customer(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Customer_torritix")]
  public static extern IntPtr Customer_torritix(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Customer")]
  public static extern void delete_Customer(HandleRef jarg1);

  /// <summary>
  /// Six handles in and six getters out: siteId, company, address, repairActivity,
  /// repairActivityDetail and dongleStatus. No scalar crosses here, so every field is a native
  /// object, and each one must already exist before this call.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Site")]
  public static extern IntPtr new_Site(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Site_siteId")]
  public static extern IntPtr Site_siteId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Site_company")]
  public static extern IntPtr Site_company(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Site_address")]
  public static extern IntPtr Site_address(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Site_repairActivity")]
  public static extern IntPtr Site_repairActivity(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Site_repairActivityDetail")]
  public static extern IntPtr Site_repairActivityDetail(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Site_dongleStatus")]
  public static extern IntPtr Site_dongleStatus(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Site")]
  public static extern void delete_Site(HandleRef jarg1);

  /// <summary>
  /// Five handles in and five getters out: version, operatingSystem, group, config and phase. The
  /// operatingSystem getter returns an IntPtr like the rest, so reading it yields a pointer the
  /// caller must wrap before use.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Server")]
  public static extern IntPtr new_Server(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Server_version")]
  public static extern IntPtr Server_version(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Server_operatingSystem")]
  public static extern IntPtr Server_operatingSystem(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Server_group")]
  public static extern IntPtr Server_group(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Server_config")]
  public static extern IntPtr Server_config(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Server_phase")]
  public static extern IntPtr Server_phase(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Server")]
  public static extern void delete_Server(HandleRef jarg1);

  /// <summary>
  /// The first argument is a plain int, which the marshaller passes through unchanged, so any
  /// value, including one no enum defines, reaches native code. It lines up in type with
  /// Factory_uploadChannel, the only int getter. The two handles line up with the Site and server
  /// getters.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Factory")]
  public static extern IntPtr new_Factory(int jarg1, HandleRef jarg2, HandleRef jarg3);

  /// <summary>
  /// Returns the int by value. If a managed enum is cast from it, a number that the enum does not
  /// define still produces a value, so code that switches on the result should keep a default
  /// branch.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Factory_uploadChannel")]
  public static extern int Factory_uploadChannel(HandleRef jarg1);

  /// <summary>
  /// Factory_Site keeps its capital S, unlike Factory_server below. Both EntryPoint strings hold
  /// that spelling, so these methods must keep matching the export text exactly.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Factory_Site")]
  public static extern IntPtr Factory_Site(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Factory_server")]
  public static extern IntPtr Factory_server(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Factory")]
  public static extern void delete_Factory(HandleRef jarg1);

  /// <summary>
  /// One handle in and one getter, factory. Product is a wrapper one level above Factory, and
  /// Factory in turn exposes Site and server, so reading a server from a product takes three calls
  /// that each return an IntPtr to wrap.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Product")]
  public static extern IntPtr new_Product(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Product_factory")]
  public static extern IntPtr Product_factory(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Product")]
  public static extern void delete_Product(HandleRef jarg1);

  /// <summary>
  /// Seven arguments line up in type with the seven getters: four uints (major, minor, buildId,
  /// revision), two handles (customer, variant) and a bool (debugBuild). The uints cannot carry
  /// negative numbers. A managed int of -1 cast to uint arrives as 4294967295. The bool uses the
  /// default 4-byte marshaling.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Build")]
  public static extern IntPtr new_Build(uint jarg1, uint jarg2, uint jarg3, uint jarg4, HandleRef jarg5, HandleRef jarg6, bool jarg7);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Build_major")]
  public static extern uint Build_major(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Build_minor")]
  public static extern uint Build_minor(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Build_buildId")]
  public static extern uint Build_buildId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Build_revision")]
  public static extern uint Build_revision(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Build_customer")]
  public static extern IntPtr Build_customer(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Build_variant")]
  public static extern IntPtr Build_variant(HandleRef jarg1);

  /// <summary>
  /// A 4-byte bool result, read as true for any nonzero value. It pairs with the bool argument of
  /// new_Build, so a Build made with true for that last argument is the one case where this
  /// getter's link to an input is visible in the types.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Build_debugBuild")]
  public static extern bool Build_debugBuild(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Build")]
  public static extern void delete_Build(HandleRef jarg1);

  /// <summary>
  /// Seven handles in and seven getters out: platform, majorVersion, minorVersion, architecture,
  /// kernelVersion, windows and linux. The version fields come back as IntPtr, not as numbers,
  /// unlike Build's uint versions, so they are read through wrappers.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_OperatingSystem")]
  public static extern IntPtr new_OperatingSystem(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6, HandleRef jarg7);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OperatingSystem_platform")]
  public static extern IntPtr OperatingSystem_platform(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OperatingSystem_majorVersion")]
  public static extern IntPtr OperatingSystem_majorVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OperatingSystem_minorVersion")]
  public static extern IntPtr OperatingSystem_minorVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OperatingSystem_architecture")]
  public static extern IntPtr OperatingSystem_architecture(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OperatingSystem_kernelVersion")]
  public static extern IntPtr OperatingSystem_kernelVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OperatingSystem_windows")]
  public static extern IntPtr OperatingSystem_windows(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OperatingSystem_linux")]
  public static extern IntPtr OperatingSystem_linux(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OperatingSystem")]
  public static extern void delete_OperatingSystem(HandleRef jarg1);

  /// <summary>
  /// Two constructor overloads: ten handles in __SWIG_0 and two in __SWIG_1. Neither has a ulong
  /// argument, yet Global has a ulong utcTimestamp getter, so the timestamp is not passed in as a
  /// ulong by either path.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Global__SWIG_0")]
  public static extern IntPtr new_Global__SWIG_0(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6, HandleRef jarg7, HandleRef jarg8, HandleRef jarg9, HandleRef jarg10);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Global__SWIG_1")]
  public static extern IntPtr new_Global__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_utcTimestamp")]
  public static extern ulong Global_utcTimestamp(HandleRef jarg1);

  /// <summary>
  /// One of the four getters that return a nested object: build, operatingSystem, customer and
  /// product. Each gives back a pointer the wrapper must own or borrow, and the four lead to the
  /// Build, OperatingSystem, Customer and Product entries declared above.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_build")]
  public static extern IntPtr Global_build(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_operatingSystem")]
  public static extern IntPtr Global_operatingSystem(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_customer")]
  public static extern IntPtr Global_customer(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_product")]
  public static extern IntPtr Global_product(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_systemGuid")]
  public static extern IntPtr Global_systemGuid(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_systemSerial")]
  public static extern IntPtr Global_systemSerial(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_systemModel")]
  public static extern IntPtr Global_systemModel(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_systemVersion")]
  public static extern IntPtr Global_systemVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_systemFirmwareVersion")]
  public static extern IntPtr Global_systemFirmwareVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_boardSerial")]
  public static extern IntPtr Global_boardSerial(HandleRef jarg1);

  /// <summary>
  /// Returns a pointer, like the system and board getters before it. The signature gives no element
  /// type or count, so how many attributes are held is learned from the wrapper type this pointer
  /// becomes, not here.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Global_otherAttributes")]
  public static extern IntPtr Global_otherAttributes(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Global")]
  public static extern void delete_Global(HandleRef jarg1);

  /// <summary>
  /// Two strings and one handle in, against four getters counting utcTimestamp. The strings are
  /// copied into native memory only for the call, so what the record keeps from them is its own
  /// copy, if it keeps one.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_InstallUninstall")]
  public static extern IntPtr new_InstallUninstall([MarshalAs(UnmanagedType.LPWStr)] string jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_InstallUninstall_utcTimestamp")]
  public static extern ulong InstallUninstall_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_InstallUninstall_type")]
  public static extern IntPtr InstallUninstall_type(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_InstallUninstall_evt")]
  public static extern IntPtr InstallUninstall_evt(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_InstallUninstall_description")]
  public static extern IntPtr InstallUninstall_description(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_InstallUninstall")]
  public static extern void delete_InstallUninstall(HandleRef jarg1);

  /// <summary>
  /// The int fileType goes first. The byte array goes as an LPArray, a pointer to the first element
  /// with no length attached, so native code knows its size only through another argument. If the
  /// uint that follows is that count, it should equal the array length; a smaller value drops
  /// trailing bytes and a larger one reads past the array. A null array arrives as a null pointer.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_FileArchive")]
  public static extern IntPtr new_FileArchive(int jarg1, HandleRef jarg2, [In, MarshalAs(UnmanagedType.LPArray)] byte[] jarg3, uint jarg4);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FileArchive_fileType")]
  public static extern int FileArchive_fileType(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FileArchive_zipFileNames")]
  public static extern IntPtr FileArchive_zipFileNames(HandleRef jarg1);

  /// <summary>
  /// The contents come back as an IntPtr, not as a byte array, so the bytes given to
  /// new_FileArchive as a managed array return as a native object. Turning them back into managed
  /// bytes takes a wrapper such as the VectorVectorUint8 entries further down.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FileArchive_fileContent")]
  public static extern IntPtr FileArchive_fileContent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_FileArchive")]
  public static extern void delete_FileArchive(HandleRef jarg1);

  /// <summary>
  /// Three handles in, and four getters counting utcTimestamp. The fileArchives getter returns a
  /// pointer, and VectorFileArchive below is the collection type whose entries fit FileArchive
  /// items.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_SystemInformationCollection")]
  public static extern IntPtr new_SystemInformationCollection(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SystemInformationCollection_utcTimestamp")]
  public static extern ulong SystemInformationCollection_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SystemInformationCollection_addonTrackingId")]
  public static extern IntPtr SystemInformationCollection_addonTrackingId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SystemInformationCollection_addonVersion")]
  public static extern IntPtr SystemInformationCollection_addonVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SystemInformationCollection_fileArchives")]
  public static extern IntPtr SystemInformationCollection_fileArchives(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_SystemInformationCollection")]
  public static extern void delete_SystemInformationCollection(HandleRef jarg1);

  /// <summary>
  /// One string and three handles in, against five getters counting utcTimestamp: awrReturnData,
  /// endDate, shipDate and country. The date getters return IntPtr, so their format is not fixed by
  /// this signature.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Warranty")]
  public static extern IntPtr new_Warranty([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Warranty_utcTimestamp")]
  public static extern ulong Warranty_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Warranty_awrReturnData")]
  public static extern IntPtr Warranty_awrReturnData(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Warranty_endDate")]
  public static extern IntPtr Warranty_endDate(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Warranty_shipDate")]
  public static extern IntPtr Warranty_shipDate(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Warranty_country")]
  public static extern IntPtr Warranty_country(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Warranty")]
  public static extern void delete_Warranty(HandleRef jarg1);

  /// <summary>
  /// The simplest record type: one string in, and two getters, utcTimestamp and jsonMessage. The
  /// text is copied as UTF-16 for the call only, and jsonMessage returns it as an IntPtr rather
  /// than a managed string.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_JsonError")]
  public static extern IntPtr new_JsonError([MarshalAs(UnmanagedType.LPWStr)] string jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonError_utcTimestamp")]
  public static extern ulong JsonError_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonError_jsonMessage")]
  public static extern IntPtr JsonError_jsonMessage(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_JsonError")]
  public static extern void delete_JsonError(HandleRef jarg1);

  /// <summary>
  /// An int followed by eight handles, against ten getters counting utcTimestamp. The int lines up
  /// with context, the only int getter, and the eight handles line up with locale, proxyType,
  /// upload, download, the three notification levels and entitlement.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_JsonInitAckSettings")]
  public static extern IntPtr new_JsonInitAckSettings(int jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6, HandleRef jarg7, HandleRef jarg8, HandleRef jarg9);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_utcTimestamp")]
  public static extern ulong JsonInitAckSettings_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_context")]
  public static extern int JsonInitAckSettings_context(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_locale")]
  public static extern IntPtr JsonInitAckSettings_locale(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_proxyType")]
  public static extern IntPtr JsonInitAckSettings_proxyType(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_upload")]
  public static extern IntPtr JsonInitAckSettings_upload(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_download")]
  public static extern IntPtr JsonInitAckSettings_download(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_notificationLow")]
  public static extern IntPtr JsonInitAckSettings_notificationLow(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_notificationMedium")]
  public static extern IntPtr JsonInitAckSettings_notificationMedium(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_notificationHigh")]
  public static extern IntPtr JsonInitAckSettings_notificationHigh(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonInitAckSettings_entitlement")]
  public static extern IntPtr JsonInitAckSettings_entitlement(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_JsonInitAckSettings")]
  public static extern void delete_JsonInitAckSettings(HandleRef jarg1);

  /// <summary>
  /// A string, a handle and an int, which line up in type with messageId, command and source.
  /// Source is an int both ways, so any value passes through unchecked in either direction.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_JsonMessage")]
  public static extern IntPtr new_JsonMessage([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonMessage_utcTimestamp")]
  public static extern ulong JsonMessage_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonMessage_messageId")]
  public static extern IntPtr JsonMessage_messageId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonMessage_command")]
  public static extern IntPtr JsonMessage_command(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonMessage_source")]
  public static extern int JsonMessage_source(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_JsonMessage")]
  public static extern void delete_JsonMessage(HandleRef jarg1);

  /// <summary>
  /// The seven arguments line up by type with the seven getters after utcTimestamp: a string for
  /// trackingId, an int for version, three strings for title, shortText and criticality, a U8 ulong
  /// for triggerTime, and a string for type. Passing the trigger time in the sixth position is what
  /// makes JsonNotification_triggerTime return it, so keep that position if the argument order
  /// changes.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_JsonNotification")]
  public static extern IntPtr new_JsonNotification([MarshalAs(UnmanagedType.LPWStr)] string jarg1, int jarg2, [MarshalAs(UnmanagedType.LPWStr)] string jarg3, [MarshalAs(UnmanagedType.LPWStr)] string jarg4, [MarshalAs(UnmanagedType.LPWStr)] string jarg5, [MarshalAs(UnmanagedType.U8)] ulong jarg6, [MarshalAs(UnmanagedType.LPWStr)] string jarg7);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonNotification_utcTimestamp")]
  public static extern ulong JsonNotification_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonNotification_trackingId")]
  public static extern IntPtr JsonNotification_trackingId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonNotification_version")]
  public static extern int JsonNotification_version(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonNotification_title")]
  public static extern IntPtr JsonNotification_title(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonNotification_shortText")]
  public static extern IntPtr JsonNotification_shortText(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonNotification_criticality")]
  public static extern IntPtr JsonNotification_criticality(HandleRef jarg1);

  /// <summary>
  /// The second ulong getter on this type, next to utcTimestamp. Unlike the timestamp, this value
  /// is passed in, as the U8 argument of new_JsonNotification.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonNotification_triggerTime")]
  public static extern ulong JsonNotification_triggerTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_JsonNotification_type")]
  public static extern IntPtr JsonNotification_type(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_JsonNotification")]
  public static extern void delete_JsonNotification(HandleRef jarg1);

  /// <summary>
  /// The first of the constructors whose first argument is a ulong marshaled as U8. For these, the
  /// number of arguments equals the number of getters counting utcTimestamp; here 4 and 4. The
  /// leading ulong lines up with utcTimestamp, so callers supply the timestamp themselves for Alert
  /// and the crash, driver and OS timing records that follow.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Alert")]
  public static extern IntPtr new_Alert([MarshalAs(UnmanagedType.U8)] ulong jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, [MarshalAs(UnmanagedType.LPWStr)] string jarg3, HandleRef jarg4);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Alert_utcTimestamp")]
  public static extern ulong Alert_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Alert_type")]
  public static extern IntPtr Alert_type(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Alert_key")]
  public static extern IntPtr Alert_key(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Alert_values")]
  public static extern IntPtr Alert_values(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Alert")]
  public static extern void delete_Alert(HandleRef jarg1);

  /// <summary>
  /// A U8 timestamp then seven handles, eight in all, matching eight getters: utcTimestamp,
  /// appName, appVersion, moduleName, moduleVersion, exceptionCode, faultOffset and uid. Every
  /// field but the timestamp is a native object built beforehand.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_ApplicationCrash")]
  public static extern IntPtr new_ApplicationCrash([MarshalAs(UnmanagedType.U8)] ulong jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6, HandleRef jarg7, HandleRef jarg8);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ApplicationCrash_utcTimestamp")]
  public static extern ulong ApplicationCrash_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ApplicationCrash_appName")]
  public static extern IntPtr ApplicationCrash_appName(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ApplicationCrash_appVersion")]
  public static extern IntPtr ApplicationCrash_appVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ApplicationCrash_moduleName")]
  public static extern IntPtr ApplicationCrash_moduleName(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ApplicationCrash_moduleVersion")]
  public static extern IntPtr ApplicationCrash_moduleVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ApplicationCrash_exceptionCode")]
  public static extern IntPtr ApplicationCrash_exceptionCode(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ApplicationCrash_faultOffset")]
  public static extern IntPtr ApplicationCrash_faultOffset(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ApplicationCrash_uid")]
  public static extern IntPtr ApplicationCrash_uid(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_ApplicationCrash")]
  public static extern void delete_ApplicationCrash(HandleRef jarg1);

  /// <summary>
  /// A U8 timestamp, one string and four handles: six arguments for six getters. The string maps in
  /// type to deviceId, the first field getter after utcTimestamp, and the four driver fields come
  /// in as handles.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_DriverIssue")]
  public static extern IntPtr new_DriverIssue([MarshalAs(UnmanagedType.U8)] ulong jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DriverIssue_utcTimestamp")]
  public static extern ulong DriverIssue_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DriverIssue_deviceId")]
  public static extern IntPtr DriverIssue_deviceId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DriverIssue_driverProblemCode")]
  public static extern IntPtr DriverIssue_driverProblemCode(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DriverIssue_driverVendor")]
  public static extern IntPtr DriverIssue_driverVendor(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DriverIssue_driverVersion")]
  public static extern IntPtr DriverIssue_driverVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DriverIssue_driverFilename")]
  public static extern IntPtr DriverIssue_driverFilename(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_DriverIssue")]
  public static extern void delete_DriverIssue(HandleRef jarg1);

  /// <summary>
  /// Fifteen arguments, the longest list in this class: a U8 timestamp, two strings and twelve
  /// handles, matching fifteen getters. The handles have no type, so putting two of the driver
  /// timestamp, checksum or version arguments in the wrong order passes the marshaller unnoticed.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_OSCrash")]
  public static extern IntPtr new_OSCrash([MarshalAs(UnmanagedType.U8)] ulong jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, [MarshalAs(UnmanagedType.LPWStr)] string jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6, HandleRef jarg7, HandleRef jarg8, HandleRef jarg9, HandleRef jarg10, HandleRef jarg11, HandleRef jarg12, HandleRef jarg13, HandleRef jarg14, HandleRef jarg15);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_utcTimestamp")]
  public static extern ulong OSCrash_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_reportId")]
  public static extern IntPtr OSCrash_reportId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_code")]
  public static extern IntPtr OSCrash_code(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_parameters")]
  public static extern IntPtr OSCrash_parameters(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_dumpPath")]
  public static extern IntPtr OSCrash_dumpPath(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_bsodTimestamp")]
  public static extern IntPtr OSCrash_bsodTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_probableCauseDevice")]
  public static extern IntPtr OSCrash_probableCauseDevice(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_probableCauseDriver")]
  public static extern IntPtr OSCrash_probableCauseDriver(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_probableCauseDriverTimestamp")]
  public static extern IntPtr OSCrash_probableCauseDriverTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_probableCauseDriverChecksum")]
  public static extern IntPtr OSCrash_probableCauseDriverChecksum(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_currentDriver")]
  public static extern IntPtr OSCrash_currentDriver(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_currentDriverTimestamp")]
  public static extern IntPtr OSCrash_currentDriverTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_currentDriverChecksum")]
  public static extern IntPtr OSCrash_currentDriverChecksum(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_currentDriverVersion")]
  public static extern IntPtr OSCrash_currentDriverVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSCrash_currentDriverVendor")]
  public static extern IntPtr OSCrash_currentDriverVendor(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OSCrash")]
  public static extern void delete_OSCrash(HandleRef jarg1);

  /// <summary>
  /// A U8 timestamp and four handles for five getters: utcTimestamp, suspendTime, resumeTime,
  /// hibernateReadTime and hibernateWriteTime. The four durations come back as IntPtr, not as
  /// numbers, so their unit is not fixed here.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_OSHibernateTime")]
  public static extern IntPtr new_OSHibernateTime([MarshalAs(UnmanagedType.U8)] ulong jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSHibernateTime_utcTimestamp")]
  public static extern ulong OSHibernateTime_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSHibernateTime_suspendTime")]
  public static extern IntPtr OSHibernateTime_suspendTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSHibernateTime_resumeTime")]
  public static extern IntPtr OSHibernateTime_resumeTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSHibernateTime_hibernateReadTime")]
  public static extern IntPtr OSHibernateTime_hibernateReadTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSHibernateTime_hibernateWriteTime")]
  public static extern IntPtr OSHibernateTime_hibernateWriteTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OSHibernateTime")]
  public static extern void delete_OSHibernateTime(HandleRef jarg1);

  /// <summary>
  /// A U8 timestamp and four handles for five getters. Like the hibernate record, only the
  /// timestamp crosses as a plain number; the four time fields are native objects.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_OSShutdownTime")]
  public static extern IntPtr new_OSShutdownTime([MarshalAs(UnmanagedType.U8)] ulong jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSShutdownTime_utcTimestamp")]
  public static extern ulong OSShutdownTime_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSShutdownTime_shutdownTime")]
  public static extern IntPtr OSShutdownTime_shutdownTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSShutdownTime_shutdownNotificationTime")]
  public static extern IntPtr OSShutdownTime_shutdownNotificationTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSShutdownTime_servicesTime")]
  public static extern IntPtr OSShutdownTime_servicesTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSShutdownTime_kernelTime")]
  public static extern IntPtr OSShutdownTime_kernelTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OSShutdownTime")]
  public static extern void delete_OSShutdownTime(HandleRef jarg1);

  /// <summary>
  /// The smallest of the timed OS records: a U8 timestamp and two handles for utcTimestamp,
  /// suspendTime and resumeTime. Its field names also appear on OSHibernateTime, but the two are
  /// separate types with separate exports.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_OSSleepTime")]
  public static extern IntPtr new_OSSleepTime([MarshalAs(UnmanagedType.U8)] ulong jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSSleepTime_utcTimestamp")]
  public static extern ulong OSSleepTime_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSSleepTime_suspendTime")]
  public static extern IntPtr OSSleepTime_suspendTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSSleepTime_resumeTime")]
  public static extern IntPtr OSSleepTime_resumeTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OSSleepTime")]
  public static extern void delete_OSSleepTime(HandleRef jarg1);

  /// <summary>
  /// A U8 timestamp and seven handles for eight getters. Even bootNumApps, whose name suggests a
  /// count, comes back as IntPtr, so no field but the timestamp can be read without a wrapper.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_OSStartupTime")]
  public static extern IntPtr new_OSStartupTime([MarshalAs(UnmanagedType.U8)] ulong jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5, HandleRef jarg6, HandleRef jarg7, HandleRef jarg8);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSStartupTime_utcTimestamp")]
  public static extern ulong OSStartupTime_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSStartupTime_bootTimeTotal")]
  public static extern IntPtr OSStartupTime_bootTimeTotal(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSStartupTime_bootTimeToDesktop")]
  public static extern IntPtr OSStartupTime_bootTimeToDesktop(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSStartupTime_bootTimeToDesktopToIdle")]
  public static extern IntPtr OSStartupTime_bootTimeToDesktopToIdle(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSStartupTime_bootNumApps")]
  public static extern IntPtr OSStartupTime_bootNumApps(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSStartupTime_driversTime")]
  public static extern IntPtr OSStartupTime_driversTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSStartupTime_devicesTime")]
  public static extern IntPtr OSStartupTime_devicesTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSStartupTime_servicesTime")]
  public static extern IntPtr OSStartupTime_servicesTime(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OSStartupTime")]
  public static extern void delete_OSStartupTime(HandleRef jarg1);

  /// <summary>
  /// A U8 timestamp and two strings for three getters: utcTimestamp, reportId and uid. This is the
  /// only timed OS record here whose fields all come in as managed strings, not handles.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_OSUnexpectedShutdown")]
  public static extern IntPtr new_OSUnexpectedShutdown([MarshalAs(UnmanagedType.U8)] ulong jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, [MarshalAs(UnmanagedType.LPWStr)] string jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSUnexpectedShutdown_utcTimestamp")]
  public static extern ulong OSUnexpectedShutdown_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSUnexpectedShutdown_reportId")]
  public static extern IntPtr OSUnexpectedShutdown_reportId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OSUnexpectedShutdown_uid")]
  public static extern IntPtr OSUnexpectedShutdown_uid(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OSUnexpectedShutdown")]
  public static extern void delete_OSUnexpectedShutdown(HandleRef jarg1);

  /// <summary>
  /// UpdaterBuild, unlike Build, has no constructor arguments. Instead it has a set and get export
  /// for each of four uint fields: major, minor, buildId and revision. A new UpdaterBuild therefore
  /// gets its values through these setters after new_UpdaterBuild. A negative managed int cast to
  /// uint, such as -1, is stored as 4294967295.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterBuild_major_set")]
  public static extern void UpdaterBuild_major_set(HandleRef jarg1, uint jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterBuild_major_get")]
  public static extern uint UpdaterBuild_major_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterBuild_minor_set")]
  public static extern void UpdaterBuild_minor_set(HandleRef jarg1, uint jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterBuild_minor_get")]
  public static extern uint UpdaterBuild_minor_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterBuild_buildId_set")]
  public static extern void UpdaterBuild_buildId_set(HandleRef jarg1, uint jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterBuild_buildId_get")]
  public static extern uint UpdaterBuild_buildId_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterBuild_revision_set")]
  public static extern void UpdaterBuild_revision_set(HandleRef jarg1, uint jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterBuild_revision_get")]
  public static extern uint UpdaterBuild_revision_get(HandleRef jarg1);

  /// <summary>
  /// Takes no arguments, so the four version fields hold whatever the native constructor gives them
  /// until the _set exports change them. The native object lives until delete_UpdaterBuild is
  /// called on its wrapper.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_UpdaterBuild")]
  public static extern IntPtr new_UpdaterBuild();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_UpdaterBuild")]
  public static extern void delete_UpdaterBuild(HandleRef jarg1);

  /// <summary>
  /// No arguments and one getter, utcTimestamp. Every value this record carries is set on the
  /// native side, because nothing can be passed in.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_UpdaterLaunched")]
  public static extern IntPtr new_UpdaterLaunched();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterLaunched_utcTimestamp")]
  public static extern ulong UpdaterLaunched_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_UpdaterLaunched")]
  public static extern void delete_UpdaterLaunched(HandleRef jarg1);

  /// <summary>
  /// One string and four handles in, against six getters counting utcTimestamp. The
  /// installedVersions and latestInstalledVersion getters return pointers whose element type is not
  /// named in these signatures.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_UpdaterAvailableProductUpdate")]
  public static extern IntPtr new_UpdaterAvailableProductUpdate([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterAvailableProductUpdate_utcTimestamp")]
  public static extern ulong UpdaterAvailableProductUpdate_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterAvailableProductUpdate_productName")]
  public static extern IntPtr UpdaterAvailableProductUpdate_productName(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterAvailableProductUpdate_installedVersions")]
  public static extern IntPtr UpdaterAvailableProductUpdate_installedVersions(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterAvailableProductUpdate_latestInstalledVersion")]
  public static extern IntPtr UpdaterAvailableProductUpdate_latestInstalledVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterAvailableProductUpdate_availableVersionToInstall")]
  public static extern IntPtr UpdaterAvailableProductUpdate_availableVersionToInstall(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterAvailableProductUpdate_upgradePath")]
  public static extern IntPtr UpdaterAvailableProductUpdate_upgradePath(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_UpdaterAvailableProductUpdate")]
  public static extern void delete_UpdaterAvailableProductUpdate(HandleRef jarg1);

  /// <summary>
  /// One string and three handles, against five getters counting utcTimestamp.
  /// downloadBytesCompleted and downloadBytesTotal come back as IntPtr, so comparing them to get
  /// progress needs their wrappers, not raw numbers.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_UpdaterDownloadProductUpdate")]
  public static extern IntPtr new_UpdaterDownloadProductUpdate([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterDownloadProductUpdate_utcTimestamp")]
  public static extern ulong UpdaterDownloadProductUpdate_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterDownloadProductUpdate__event")]
  public static extern IntPtr UpdaterDownloadProductUpdate__event(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterDownloadProductUpdate_description")]
  public static extern IntPtr UpdaterDownloadProductUpdate_description(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterDownloadProductUpdate_downloadBytesCompleted")]
  public static extern IntPtr UpdaterDownloadProductUpdate_downloadBytesCompleted(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterDownloadProductUpdate_downloadBytesTotal")]
  public static extern IntPtr UpdaterDownloadProductUpdate_downloadBytesTotal(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_UpdaterDownloadProductUpdate")]
  public static extern void delete_UpdaterDownloadProductUpdate(HandleRef jarg1);

  /// <summary>
  /// Two strings and two handles, against five getters counting utcTimestamp. The __event getter
  /// keeps the double underscore for the same exact-match reason as ClientEvent__event.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_UpdaterExecuteInstaller")]
  public static extern IntPtr new_UpdaterExecuteInstaller([MarshalAs(UnmanagedType.LPWStr)] string jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, HandleRef jarg3, HandleRef jarg4);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterExecuteInstaller_utcTimestamp")]
  public static extern ulong UpdaterExecuteInstaller_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterExecuteInstaller__event")]
  public static extern IntPtr UpdaterExecuteInstaller__event(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterExecuteInstaller_productName")]
  public static extern IntPtr UpdaterExecuteInstaller_productName(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterExecuteInstaller_build")]
  public static extern IntPtr UpdaterExecuteInstaller_build(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_UpdaterExecuteInstaller_description")]
  public static extern IntPtr UpdaterExecuteInstaller_description(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_UpdaterExecuteInstaller")]
  public static extern void delete_UpdaterExecuteInstaller(HandleRef jarg1);

  /// <summary>
  /// Five arguments line up in type with the first five getters: a string for trackingId, a uint
  /// for addonVersion, two ints for recordType and determination, and a handle for reason. The ints
  /// pass through unchecked. The timestamp is not among the arguments.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Addon")]
  public static extern IntPtr new_Addon([MarshalAs(UnmanagedType.LPWStr)] string jarg1, uint jarg2, int jarg3, int jarg4, HandleRef jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Addon_trackingId")]
  public static extern IntPtr Addon_trackingId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Addon_addonVersion")]
  public static extern uint Addon_addonVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Addon_recordType")]
  public static extern int Addon_recordType(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Addon_determination")]
  public static extern int Addon_determination(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Addon_reason")]
  public static extern IntPtr Addon_reason(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Addon_utcTimestamp")]
  public static extern ulong Addon_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Addon")]
  public static extern void delete_Addon(HandleRef jarg1);

  /// <summary>
  /// The second argument is a plain ulong without MarshalAs. It has the same 8-byte layout as the
  /// U8-marshaled ulongs elsewhere, so both forms cross as 64-bit values. It lines up with
  /// AddonAction_addonVersion, which also returns ulong, while Addon's addonVersion is a uint.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_AddonAction")]
  public static extern IntPtr new_AddonAction([MarshalAs(UnmanagedType.LPWStr)] string jarg1, ulong jarg2, [MarshalAs(UnmanagedType.LPWStr)] string jarg3, HandleRef jarg4, HandleRef jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_AddonAction_trackingId")]
  public static extern IntPtr AddonAction_trackingId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_AddonAction_addonVersion")]
  public static extern ulong AddonAction_addonVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_AddonAction_action")]
  public static extern IntPtr AddonAction_action(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_AddonAction_details")]
  public static extern IntPtr AddonAction_details(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_AddonAction_utcTimestamp")]
  public static extern ulong AddonAction_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_AddonAction_metadata")]
  public static extern IntPtr AddonAction_metadata(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_AddonAction")]
  public static extern void delete_AddonAction(HandleRef jarg1);

  /// <summary>
  /// Seven arguments, three strings and four handles, against eight getters counting utcTimestamp.
  /// Here the field getters, addonVersion included, all return IntPtr, unlike Addon and
  /// AddonAction, whose version getters return numbers.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Click")]
  public static extern IntPtr new_Click([MarshalAs(UnmanagedType.LPWStr)] string jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, HandleRef jarg3, HandleRef jarg4, [MarshalAs(UnmanagedType.LPWStr)] string jarg5, HandleRef jarg6, HandleRef jarg7);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Click_objectId")]
  public static extern IntPtr Click_objectId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Click_parentId")]
  public static extern IntPtr Click_parentId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Click_trackingId")]
  public static extern IntPtr Click_trackingId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Click_addonVersion")]
  public static extern IntPtr Click_addonVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Click_action")]
  public static extern IntPtr Click_action(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Click_description")]
  public static extern IntPtr Click_description(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Click_utcTimestamp")]
  public static extern ulong Click_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Click_metadata")]
  public static extern IntPtr Click_metadata(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Click")]
  public static extern void delete_Click(HandleRef jarg1);

  /// <summary>
  /// One string and three handles for five getters counting utcTimestamp. The getters put parentId
  /// last, so reading the fields in getter order does not show the argument order.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_View")]
  public static extern IntPtr new_View([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_View_objectId")]
  public static extern IntPtr View_objectId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_View_trackingId")]
  public static extern IntPtr View_trackingId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_View_addonVersion")]
  public static extern IntPtr View_addonVersion(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_View_parentId")]
  public static extern IntPtr View_parentId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_View_utcTimestamp")]
  public static extern ulong View_utcTimestamp(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_View")]
  public static extern void delete_View(HandleRef jarg1);

  /// <summary>
  /// There is no new_ export for this type in the list. Its pointers come from elsewhere, and the
  /// IntPtr-to-IntPtr GetInterfaceCPtr entry near the end of the class converts them.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IConfigurationParserProviderSwigImpl")]
  public static extern void delete_IConfigurationParserProviderSwigImpl(HandleRef jarg1);

  /// <summary>
  /// Takes the object handle and one string copied as UTF-16 for the call, and returns a pointer.
  /// If native code keeps any part of the text, it holds its own copy, because the marshaled buffer
  /// is released when the call returns.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfigurationParserProviderSwigImpl_parseConfiguration")]
  public static extern IntPtr IConfigurationParserProviderSwigImpl_parseConfiguration(HandleRef jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IThrottleConfigurationProvider")]
  public static extern void delete_IThrottleConfigurationProvider(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IThrottleConfigurationProvider_timeWindow")]
  public static extern IntPtr IThrottleConfigurationProvider_timeWindow(HandleRef jarg1);

  /// <summary>
  /// Same shape as the parse entry on IConfigurationParserProviderSwigImpl above: a handle, one
  /// string and a pointer result. It is a separate export, so the two entries bind to different
  /// native functions.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_XMLThrottleConfigurationParser_parseConfiguration")]
  public static extern IntPtr XMLThrottleConfigurationParser_parseConfiguration(HandleRef jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_XMLThrottleConfigurationParser")]
  public static extern IntPtr new_XMLThrottleConfigurationParser();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_XMLThrottleConfigurationParser")]
  public static extern void delete_XMLThrottleConfigurationParser(HandleRef jarg1);

  /// <summary>
  /// Takes a handle and a string. XMLThrottleConfigurationProvider_SWIGSmartPtrUpcast near the end
  /// of the class converts this provider's pointer for use where a base-type pointer is needed.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_XMLThrottleConfigurationProvider")]
  public static extern IntPtr new_XMLThrottleConfigurationProvider(HandleRef jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_XMLThrottleConfigurationProvider_timeWindow")]
  public static extern IntPtr XMLThrottleConfigurationProvider_timeWindow(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_XMLThrottleConfigurationProvider")]
  public static extern void delete_XMLThrottleConfigurationProvider(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IRecordBufferProviderSwigImpl")]
  public static extern void delete_IRecordBufferProviderSwigImpl(HandleRef jarg1);

  /// <summary>
  /// Two buffer writes, one record and one batch, each returning a 4-byte bool.
  /// SQLiteDatabaseAndRecordBufferProvider has exports with the same names further down, so both
  /// types answer the same two calls.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IRecordBufferProviderSwigImpl_writeRecordData")]
  public static extern bool IRecordBufferProviderSwigImpl_writeRecordData(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IRecordBufferProviderSwigImpl_writeBatchRecordData")]
  public static extern bool IRecordBufferProviderSwigImpl_writeBatchRecordData(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Proxy is a plain field holder: each of Host, Port, UserName and Password has a set and a get
  /// export, and new_Proxy takes no arguments. Every value, Port included, goes in as a HandleRef,
  /// not as a number or string, so callers build the native value first.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Proxy_Host_set")]
  public static extern void Proxy_Host_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Proxy_Host_get")]
  public static extern IntPtr Proxy_Host_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Proxy_Port_set")]
  public static extern void Proxy_Port_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Proxy_Port_get")]
  public static extern IntPtr Proxy_Port_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Proxy_UserName_set")]
  public static extern void Proxy_UserName_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Proxy_UserName_get")]
  public static extern IntPtr Proxy_UserName_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Proxy_Password_set")]
  public static extern void Proxy_Password_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_Proxy_Password_get")]
  public static extern IntPtr Proxy_Password_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_Proxy")]
  public static extern IntPtr new_Proxy();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_Proxy")]
  public static extern void delete_Proxy(HandleRef jarg1);

  /// <summary>
  /// IUploadProvider, FirehoseUploadProvider and S3UploadProvider each declare the same six
  /// methods: setProxy, two uploadData overloads, buildUploadDataBatch and two uploadDataBatch
  /// overloads. Only the name prefix selects which native implementation a call reaches.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IUploadProvider")]
  public static extern void delete_IUploadProvider(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IUploadProvider_setProxy")]
  public static extern void IUploadProvider_setProxy(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// The two overloads differ by a trailing handle: three arguments in __SWIG_0 and two in
  /// __SWIG_1. Both return a 4-byte bool.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IUploadProvider_uploadData__SWIG_0")]
  public static extern bool IUploadProvider_uploadData__SWIG_0(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IUploadProvider_uploadData__SWIG_1")]
  public static extern bool IUploadProvider_uploadData__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// buildUploadDataBatch takes one data handle and returns a pointer. The uploadDataBatch
  /// overloads that follow also return pointers rather than bools, so their outcome is read through
  /// a wrapper.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IUploadProvider_buildUploadDataBatch")]
  public static extern IntPtr IUploadProvider_buildUploadDataBatch(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IUploadProvider_uploadDataBatch__SWIG_0")]
  public static extern IntPtr IUploadProvider_uploadDataBatch__SWIG_0(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IUploadProvider_uploadDataBatch__SWIG_1")]
  public static extern IntPtr IUploadProvider_uploadDataBatch__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Takes no arguments. The object it returns gets its managed overrides only after
  /// IUploadProvider_director_connect runs on it, so that call comes straight after construction.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_IUploadProvider")]
  public static extern IntPtr new_IUploadProvider();

  /// <summary>
  /// Six delegates, one for each of the six IUploadProvider method exports declared above. The same
  /// rule applies as for IConfiguration: the delegates must stay reachable from managed code while
  /// native code may call them, and they must be given in slot order.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IUploadProvider_director_connect")]
  public static extern void IUploadProvider_director_connect(HandleRef jarg1, IUploadProvider.SwigDelegateIUploadProvider_0 delegate0, IUploadProvider.SwigDelegateIUploadProvider_1 delegate1, IUploadProvider.SwigDelegateIUploadProvider_2 delegate2, IUploadProvider.SwigDelegateIUploadProvider_3 delegate3, IUploadProvider.SwigDelegateIUploadProvider_4 delegate4, IUploadProvider.SwigDelegateIUploadProvider_5 delegate5);

  /// <summary>
  /// Two constructor overloads: three strings in __SWIG_0 and none in __SWIG_1. Each string is
  /// copied to native memory only for the call.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_FirehoseUploadProvider__SWIG_0")]
  public static extern IntPtr new_FirehoseUploadProvider__SWIG_0([MarshalAs(UnmanagedType.LPWStr)] string jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, [MarshalAs(UnmanagedType.LPWStr)] string jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_FirehoseUploadProvider__SWIG_1")]
  public static extern IntPtr new_FirehoseUploadProvider__SWIG_1();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_FirehoseUploadProvider")]
  public static extern void delete_FirehoseUploadProvider(HandleRef jarg1);

  /// <summary>
  /// The Firehose method set repeats the IUploadProvider one, export for export, with its own
  /// prefix. FirehoseUploadProvider_SWIGSmartPtrUpcast at the end converts its pointer where a base
  /// pointer is needed.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FirehoseUploadProvider_setProxy")]
  public static extern void FirehoseUploadProvider_setProxy(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FirehoseUploadProvider_uploadData__SWIG_0")]
  public static extern bool FirehoseUploadProvider_uploadData__SWIG_0(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FirehoseUploadProvider_uploadData__SWIG_1")]
  public static extern bool FirehoseUploadProvider_uploadData__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FirehoseUploadProvider_buildUploadDataBatch")]
  public static extern IntPtr FirehoseUploadProvider_buildUploadDataBatch(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FirehoseUploadProvider_uploadDataBatch__SWIG_0")]
  public static extern IntPtr FirehoseUploadProvider_uploadDataBatch__SWIG_0(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FirehoseUploadProvider_uploadDataBatch__SWIG_1")]
  public static extern IntPtr FirehoseUploadProvider_uploadDataBatch__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Two constructor overloads: five strings in __SWIG_0 and none in __SWIG_1. The strings are
  /// copied as UTF-16 for the call only; native code must keep its own copies if it stores them.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_S3UploadProvider__SWIG_0")]
  public static extern IntPtr new_S3UploadProvider__SWIG_0([MarshalAs(UnmanagedType.LPWStr)] string jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, [MarshalAs(UnmanagedType.LPWStr)] string jarg3, [MarshalAs(UnmanagedType.LPWStr)] string jarg4, [MarshalAs(UnmanagedType.LPWStr)] string jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_S3UploadProvider__SWIG_1")]
  public static extern IntPtr new_S3UploadProvider__SWIG_1();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_S3UploadProvider")]
  public static extern void delete_S3UploadProvider(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_S3UploadProvider_setProxy")]
  public static extern void S3UploadProvider_setProxy(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_S3UploadProvider_uploadData__SWIG_0")]
  public static extern bool S3UploadProvider_uploadData__SWIG_0(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_S3UploadProvider_uploadData__SWIG_1")]
  public static extern bool S3UploadProvider_uploadData__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_S3UploadProvider_buildUploadDataBatch")]
  public static extern IntPtr S3UploadProvider_buildUploadDataBatch(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_S3UploadProvider_uploadDataBatch__SWIG_0")]
  public static extern IntPtr S3UploadProvider_uploadDataBatch__SWIG_0(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_S3UploadProvider_uploadDataBatch__SWIG_1")]
  public static extern IntPtr S3UploadProvider_uploadDataBatch__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Two fields, optETag and optXMLContent, each with a set and get export taking or returning a
  /// native object. new_DatabaseThrottleConfiguration takes no arguments, so both fields are filled
  /// through the setters. optionalDatabaseThrottleConfiguration further down is the optional type
  /// named after it.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DatabaseThrottleConfiguration_optETag_set")]
  public static extern void DatabaseThrottleConfiguration_optETag_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DatabaseThrottleConfiguration_optETag_get")]
  public static extern IntPtr DatabaseThrottleConfiguration_optETag_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DatabaseThrottleConfiguration_optXMLContent_set")]
  public static extern void DatabaseThrottleConfiguration_optXMLContent_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DatabaseThrottleConfiguration_optXMLContent_get")]
  public static extern IntPtr DatabaseThrottleConfiguration_optXMLContent_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_DatabaseThrottleConfiguration")]
  public static extern IntPtr new_DatabaseThrottleConfiguration();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_DatabaseThrottleConfiguration")]
  public static extern void delete_DatabaseThrottleConfiguration(HandleRef jarg1);

  /// <summary>
  /// IDatabaseProviderSwigImpl and SQLiteDatabaseAndRecordBufferProvider share storeData,
  /// dataUploadEnabled, setDataUploadEnabled, systemId, storeThrottledRecordsEnabled and
  /// internalLastRecordBufferReadTime. The SQLite type adds further exports of its own.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IDatabaseProviderSwigImpl")]
  public static extern void delete_IDatabaseProviderSwigImpl(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IDatabaseProviderSwigImpl_storeData")]
  public static extern bool IDatabaseProviderSwigImpl_storeData(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// The getter returns an IntPtr, but the setter below takes a plain bool. Reading the flag back
  /// therefore goes through a wrapper type, not the bool that was written.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IDatabaseProviderSwigImpl_dataUploadEnabled")]
  public static extern IntPtr IDatabaseProviderSwigImpl_dataUploadEnabled(HandleRef jarg1);

  /// <summary>
  /// The argument and the result are both 4-byte bools. The result is separate from the value
  /// passed in, so true here can only report how the call went.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IDatabaseProviderSwigImpl_setDataUploadEnabled")]
  public static extern bool IDatabaseProviderSwigImpl_setDataUploadEnabled(HandleRef jarg1, bool jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IDatabaseProviderSwigImpl_systemId")]
  public static extern IntPtr IDatabaseProviderSwigImpl_systemId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IDatabaseProviderSwigImpl_storeThrottledRecordsEnabled")]
  public static extern IntPtr IDatabaseProviderSwigImpl_storeThrottledRecordsEnabled(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IDatabaseProviderSwigImpl_internalLastRecordBufferReadTime")]
  public static extern IntPtr IDatabaseProviderSwigImpl_internalLastRecordBufferReadTime(HandleRef jarg1);

  /// <summary>
  /// A provider type with one method, parameters, which returns a pointer.
  /// new_IOutOfBandProductParameterProvider plus director_connect with one delegate let a managed
  /// class supply that method.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IOutOfBandProductParameterProvider")]
  public static extern void delete_IOutOfBandProductParameterProvider(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IOutOfBandProductParameterProvider_parameters")]
  public static extern IntPtr IOutOfBandProductParameterProvider_parameters(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_IOutOfBandProductParameterProvider")]
  public static extern IntPtr new_IOutOfBandProductParameterProvider();

  /// <summary>
  /// One delegate slot for the one method export above. That delegate must stay reachable from
  /// managed code while the native provider can call it, or the callback runs through a collected
  /// thunk.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IOutOfBandProductParameterProvider_director_connect")]
  public static extern void IOutOfBandProductParameterProvider_director_connect(HandleRef jarg1, IOutOfBandProductParameterProvider.SwigDelegateIOutOfBandProductParameterProvider_0 delegate0);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IOutOfBandProviderSwigImpl")]
  public static extern void delete_IOutOfBandProviderSwigImpl(HandleRef jarg1);

  /// <summary>
  /// Two bool-returning calls, checkGetRequestAllowed and issueGetRequest, shared by name with
  /// OutOfBandProvider further down. They take only the object handle, so any inputs must already
  /// be stored in the native object.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IOutOfBandProviderSwigImpl_checkGetRequestAllowed")]
  public static extern bool IOutOfBandProviderSwigImpl_checkGetRequestAllowed(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IOutOfBandProviderSwigImpl_issueGetRequest")]
  public static extern bool IOutOfBandProviderSwigImpl_issueGetRequest(HandleRef jarg1);

  /// <summary>
  /// Six fields (model, os, build, upload, guid and serial), each with a set and get export passing
  /// a native object. new_OutOfBandParameters takes no arguments, so the setters fill the fields
  /// after construction.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_model_set")]
  public static extern void OutOfBandParameters_model_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_model_get")]
  public static extern IntPtr OutOfBandParameters_model_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_os_set")]
  public static extern void OutOfBandParameters_os_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_os_get")]
  public static extern IntPtr OutOfBandParameters_os_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_build_set")]
  public static extern void OutOfBandParameters_build_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_build_get")]
  public static extern IntPtr OutOfBandParameters_build_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_upload_set")]
  public static extern void OutOfBandParameters_upload_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_upload_get")]
  public static extern IntPtr OutOfBandParameters_upload_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_guid_set")]
  public static extern void OutOfBandParameters_guid_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_guid_get")]
  public static extern IntPtr OutOfBandParameters_guid_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_serial_set")]
  public static extern void OutOfBandParameters_serial_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandParameters_serial_get")]
  public static extern IntPtr OutOfBandParameters_serial_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_OutOfBandParameters")]
  public static extern IntPtr new_OutOfBandParameters();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OutOfBandParameters")]
  public static extern void delete_OutOfBandParameters(HandleRef jarg1);

  /// <summary>
  /// Six create overloads in pairs that differ only by a trailing bool: (h,h,bool)/(h,h),
  /// (h,h,h,bool)/(h,h,h) and (h,h,h,string,bool)/(h,h,h,string). The shorter member of each pair
  /// gives the caller no way to pass that bool; what it uses in its place is not visible here.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_create__SWIG_0")]
  public static extern IntPtr OutOfBandProvider_create__SWIG_0(HandleRef jarg1, HandleRef jarg2, bool jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_create__SWIG_1")]
  public static extern IntPtr OutOfBandProvider_create__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_create__SWIG_2")]
  public static extern IntPtr OutOfBandProvider_create__SWIG_2(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, bool jarg4);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_create__SWIG_3")]
  public static extern IntPtr OutOfBandProvider_create__SWIG_3(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_create__SWIG_4")]
  public static extern IntPtr OutOfBandProvider_create__SWIG_4(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, [MarshalAs(UnmanagedType.LPWStr)] string jarg4, bool jarg5);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_create__SWIG_5")]
  public static extern IntPtr OutOfBandProvider_create__SWIG_5(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, [MarshalAs(UnmanagedType.LPWStr)] string jarg4);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_OutOfBandProvider")]
  public static extern void delete_OutOfBandProvider(HandleRef jarg1);

  /// <summary>
  /// The same two calls as on IOutOfBandProviderSwigImpl, but bound to separate exports. A pointer
  /// from OutOfBandProvider_create must use these names; the IOutOfBandProvider_GetInterfaceCPtr
  /// entry at the end converts it for code that needs the interface pointer.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_checkGetRequestAllowed")]
  public static extern bool OutOfBandProvider_checkGetRequestAllowed(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_issueGetRequest")]
  public static extern bool OutOfBandProvider_issueGetRequest(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_IGlobalDataProviderSwigImpl")]
  public static extern void delete_IGlobalDataProviderSwigImpl(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IGlobalDataProviderSwigImpl_globalData")]
  public static extern IntPtr IGlobalDataProviderSwigImpl_globalData(HandleRef jarg1);

  /// <summary>
  /// Named create, not new_, and takes one handle. Its pointer is released through
  /// delete_DefaultGlobalDataProvider, and the
  /// DefaultGlobalDataProvider_IGlobalDataProvider_GetInterfaceCPtr entry converts it when an
  /// IGlobalDataProvider is needed.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DefaultGlobalDataProvider_create")]
  public static extern IntPtr DefaultGlobalDataProvider_create(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DefaultGlobalDataProvider_globalData")]
  public static extern IntPtr DefaultGlobalDataProvider_globalData(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_DefaultGlobalDataProvider")]
  public static extern void delete_DefaultGlobalDataProvider(HandleRef jarg1);

  /// <summary>
  /// Three overloads that shorten from the end: (string, handle, bool), (string, handle) and
  /// (string). The string is the one argument common to all three, and it is copied as UTF-16 for
  /// the call only.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_create__SWIG_0")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_create__SWIG_0([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2, bool jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_create__SWIG_1")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_create__SWIG_1([MarshalAs(UnmanagedType.LPWStr)] string jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_create__SWIG_2")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_create__SWIG_2([MarshalAs(UnmanagedType.LPWStr)] string jarg1);

  /// <summary>
  /// This type answers both the IDatabaseProvider method set and the record-buffer writes. Each
  /// call names the SQLite export directly, so it reaches this type's functions even when the
  /// object is also used through an interface pointer.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_storeData")]
  public static extern bool SQLiteDatabaseAndRecordBufferProvider_storeData(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_dataUploadEnabled")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_dataUploadEnabled(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_setDataUploadEnabled")]
  public static extern bool SQLiteDatabaseAndRecordBufferProvider_setDataUploadEnabled(HandleRef jarg1, bool jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_systemId")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_systemId(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_storeThrottledRecordsEnabled")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_storeThrottledRecordsEnabled(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_internalLastRecordBufferReadTime")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_internalLastRecordBufferReadTime(HandleRef jarg1);

  /// <summary>
  /// Takes a data handle and returns a 4-byte bool. This export has no counterpart on
  /// IDatabaseProviderSwigImpl, so code that holds only the interface pointer cannot reach it.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_internalStoreThrottledData")]
  public static extern bool SQLiteDatabaseAndRecordBufferProvider_internalStoreThrottledData(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Two strings in and a bool back. readThrottleConfiguration below returns an IntPtr, not two
  /// strings, so the stored text is read back through a native object such as the
  /// DatabaseThrottleConfiguration type, whose fields are optETag and optXMLContent.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_storeThrottleConfiguration")]
  public static extern bool SQLiteDatabaseAndRecordBufferProvider_storeThrottleConfiguration(HandleRef jarg1, [MarshalAs(UnmanagedType.LPWStr)] string jarg2, [MarshalAs(UnmanagedType.LPWStr)] string jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_readThrottleConfiguration")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_readThrottleConfiguration(HandleRef jarg1);

  /// <summary>
  /// Same names and shapes as the two IRecordBufferProviderSwigImpl writes: a data handle in, a
  /// 4-byte bool out.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_writeRecordData")]
  public static extern bool SQLiteDatabaseAndRecordBufferProvider_writeRecordData(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_writeBatchRecordData")]
  public static extern bool SQLiteDatabaseAndRecordBufferProvider_writeBatchRecordData(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_SQLiteDatabaseAndRecordBufferProvider")]
  public static extern void delete_SQLiteDatabaseAndRecordBufferProvider(HandleRef jarg1);

  /// <summary>
  /// VectorUpdaterBuild, VectorFileArchive and VectorVectorUint8 each declare the same set of list
  /// exports: Clear, Add, size, capacity, reserve, three constructors, item access, range calls,
  /// Repeat, Reverse, SetRange and delete. A change to one set usually needs the same change in the
  /// others.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_Clear")]
  public static extern void VectorUpdaterBuild_Clear(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_Add")]
  public static extern void VectorUpdaterBuild_Add(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// size and capacity are uint, but every index and count argument in this set is int. A vector
  /// can report a size up to 4294967295, while an int index stops at 2147483647. Code that converts
  /// between the two should check the range.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_size")]
  public static extern uint VectorUpdaterBuild_size(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_capacity")]
  public static extern uint VectorUpdaterBuild_capacity(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_reserve")]
  public static extern void VectorUpdaterBuild_reserve(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// Three constructors: no arguments, one handle (__SWIG_1) and one int (__SWIG_2). The int passes
  /// unchecked, so a negative value reaches native code as it is.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorUpdaterBuild__SWIG_0")]
  public static extern IntPtr new_VectorUpdaterBuild__SWIG_0();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorUpdaterBuild__SWIG_1")]
  public static extern IntPtr new_VectorUpdaterBuild__SWIG_1(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorUpdaterBuild__SWIG_2")]
  public static extern IntPtr new_VectorUpdaterBuild__SWIG_2(int jarg1);

  /// <summary>
  /// getitemcopy hands back a separate copy. getitem hands back a pointer to the element held in
  /// the vector, and any later Add, Insert, Remove, Clear or reserve can invalidate that pointer,
  /// because a std::vector may move or shift its elements. getitem results should be read before
  /// the vector changes.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_getitemcopy")]
  public static extern IntPtr VectorUpdaterBuild_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_getitem")]
  public static extern IntPtr VectorUpdaterBuild_getitem(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Replaces the element at the given int index with the value behind the handle. The index is not
  /// range-checked by the marshaller, so a negative or too-large index reaches native code
  /// unchanged.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_setitem")]
  public static extern void VectorUpdaterBuild_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_AddRange")]
  public static extern void VectorUpdaterBuild_AddRange(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Takes an int start and an int count and returns a new vector pointer. In the List-style
  /// convention these names follow, a start of 2 and a count of 3 would take positions 2, 3 and 4.
  /// The result is its own native object with its own delete.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_GetRange")]
  public static extern IntPtr VectorUpdaterBuild_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_Insert")]
  public static extern void VectorUpdaterBuild_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_InsertRange")]
  public static extern void VectorUpdaterBuild_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_RemoveAt")]
  public static extern void VectorUpdaterBuild_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_RemoveRange")]
  public static extern void VectorUpdaterBuild_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  /// <summary>
  /// Takes a handle and an int and returns a new vector pointer without naming an existing vector.
  /// Unlike the other range calls, it does not change the vector held by the wrapper.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_Repeat")]
  public static extern IntPtr VectorUpdaterBuild_Repeat(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Two Reverse overloads: one reverses the whole vector, and __SWIG_1 takes an int pair for a
  /// sub-range, following the same start-and-count shape as GetRange and RemoveRange.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_Reverse__SWIG_0")]
  public static extern void VectorUpdaterBuild_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_Reverse__SWIG_1")]
  public static extern void VectorUpdaterBuild_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorUpdaterBuild_SetRange")]
  public static extern void VectorUpdaterBuild_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_VectorUpdaterBuild")]
  public static extern void delete_VectorUpdaterBuild(HandleRef jarg1);

  /// <summary>
  /// The same list export set as VectorUpdaterBuild, for FileArchive items.
  /// SystemInformationCollection_fileArchives returns a pointer of a matching kind, and the getitem
  /// rule about pointers that go stale applies here as well.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_Clear")]
  public static extern void VectorFileArchive_Clear(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_Add")]
  public static extern void VectorFileArchive_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_size")]
  public static extern uint VectorFileArchive_size(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_capacity")]
  public static extern uint VectorFileArchive_capacity(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_reserve")]
  public static extern void VectorFileArchive_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorFileArchive__SWIG_0")]
  public static extern IntPtr new_VectorFileArchive__SWIG_0();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorFileArchive__SWIG_1")]
  public static extern IntPtr new_VectorFileArchive__SWIG_1(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorFileArchive__SWIG_2")]
  public static extern IntPtr new_VectorFileArchive__SWIG_2(int jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_getitemcopy")]
  public static extern IntPtr VectorFileArchive_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_getitem")]
  public static extern IntPtr VectorFileArchive_getitem(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_setitem")]
  public static extern void VectorFileArchive_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_AddRange")]
  public static extern void VectorFileArchive_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_GetRange")]
  public static extern IntPtr VectorFileArchive_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_Insert")]
  public static extern void VectorFileArchive_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_InsertRange")]
  public static extern void VectorFileArchive_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_RemoveAt")]
  public static extern void VectorFileArchive_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_RemoveRange")]
  public static extern void VectorFileArchive_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_Repeat")]
  public static extern IntPtr VectorFileArchive_Repeat(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_Reverse__SWIG_0")]
  public static extern void VectorFileArchive_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_Reverse__SWIG_1")]
  public static extern void VectorFileArchive_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorFileArchive_SetRange")]
  public static extern void VectorFileArchive_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_VectorFileArchive")]
  public static extern void delete_VectorFileArchive(HandleRef jarg1);

  /// <summary>
  /// The same list export set for a vector of byte vectors. Each element is itself a native byte
  /// vector reached through getitem or getitemcopy, so reading the bytes takes two levels of
  /// wrapping.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_Clear")]
  public static extern void VectorVectorUint8_Clear(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_Add")]
  public static extern void VectorVectorUint8_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_size")]
  public static extern uint VectorVectorUint8_size(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_capacity")]
  public static extern uint VectorVectorUint8_capacity(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_reserve")]
  public static extern void VectorVectorUint8_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorVectorUint8__SWIG_0")]
  public static extern IntPtr new_VectorVectorUint8__SWIG_0();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorVectorUint8__SWIG_1")]
  public static extern IntPtr new_VectorVectorUint8__SWIG_1(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_VectorVectorUint8__SWIG_2")]
  public static extern IntPtr new_VectorVectorUint8__SWIG_2(int jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_getitemcopy")]
  public static extern IntPtr VectorVectorUint8_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_getitem")]
  public static extern IntPtr VectorVectorUint8_getitem(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_setitem")]
  public static extern void VectorVectorUint8_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_AddRange")]
  public static extern void VectorVectorUint8_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_GetRange")]
  public static extern IntPtr VectorVectorUint8_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_Insert")]
  public static extern void VectorVectorUint8_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_InsertRange")]
  public static extern void VectorVectorUint8_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_RemoveAt")]
  public static extern void VectorVectorUint8_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_RemoveRange")]
  public static extern void VectorVectorUint8_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_Repeat")]
  public static extern IntPtr VectorVectorUint8_Repeat(HandleRef jarg1, int jarg2);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_Reverse__SWIG_0")]
  public static extern void VectorVectorUint8_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_Reverse__SWIG_1")]
  public static extern void VectorVectorUint8_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_VectorVectorUint8_SetRange")]
  public static extern void VectorVectorUint8_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_VectorVectorUint8")]
  public static extern void delete_VectorVectorUint8(HandleRef jarg1);

  /// <summary>
  /// The optional types share one export set: get, isPresent, makeOptional, none, a parameterless
  /// constructor and delete. isPresent returns a 4-byte bool, and get returns a pointer. An IntPtr
  /// alone does not say whether a value is present, so callers check isPresent to tell the two
  /// cases apart.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalBuild_get")]
  public static extern IntPtr optionalBuild_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalBuild_isPresent")]
  public static extern bool optionalBuild_isPresent(HandleRef jarg1);

  /// <summary>
  /// Takes a handle to a value and returns a new optional pointer, which is a separate native
  /// object with its own delete_optionalBuild. Whether the optional copies the value or refers to
  /// it is not visible here.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalBuild_makeOptional")]
  public static extern IntPtr optionalBuild_makeOptional(HandleRef jarg1);

  /// <summary>
  /// none takes no arguments and returns a new pointer. Like every IntPtr returned by a non-delete
  /// export here, it needs a wrapper that later passes it to the matching delete.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalBuild_none")]
  public static extern IntPtr optionalBuild_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalBuild")]
  public static extern IntPtr new_optionalBuild();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalBuild")]
  public static extern void delete_optionalBuild(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalCustomer_get")]
  public static extern IntPtr optionalCustomer_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalCustomer_isPresent")]
  public static extern bool optionalCustomer_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalCustomer_makeOptional")]
  public static extern IntPtr optionalCustomer_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalCustomer_none")]
  public static extern IntPtr optionalCustomer_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalCustomer")]
  public static extern IntPtr new_optionalCustomer();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalCustomer")]
  public static extern void delete_optionalCustomer(HandleRef jarg1);

  /// <summary>
  /// The same optional export set for the nested Torritix-related type. Its export names follow the
  /// Customer-then-Torritix nesting that Customer_torritix shows above.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalCustomerTorritix_get")]
  public static extern IntPtr optionalCustomerTorritix_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalCustomerTorritix_isPresent")]
  public static extern bool optionalCustomerTorritix_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalCustomerTorritix_makeOptional")]
  public static extern IntPtr optionalCustomerTorritix_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalCustomerTorritix_none")]
  public static extern IntPtr optionalCustomerTorritix_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalCustomerTorritix")]
  public static extern IntPtr new_optionalCustomerTorritix();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalCustomerTorritix")]
  public static extern void delete_optionalCustomerTorritix(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalOperatingSystem_get")]
  public static extern IntPtr optionalOperatingSystem_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalOperatingSystem_isPresent")]
  public static extern bool optionalOperatingSystem_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalOperatingSystem_makeOptional")]
  public static extern IntPtr optionalOperatingSystem_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalOperatingSystem_none")]
  public static extern IntPtr optionalOperatingSystem_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalOperatingSystem")]
  public static extern IntPtr new_optionalOperatingSystem();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalOperatingSystem")]
  public static extern void delete_optionalOperatingSystem(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalOSWindows_get")]
  public static extern IntPtr optionalOSWindows_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalOSWindows_isPresent")]
  public static extern bool optionalOSWindows_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalOSWindows_makeOptional")]
  public static extern IntPtr optionalOSWindows_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalOSWindows_none")]
  public static extern IntPtr optionalOSWindows_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalOSWindows")]
  public static extern IntPtr new_optionalOSWindows();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalOSWindows")]
  public static extern void delete_optionalOSWindows(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalDatabaseThrottleConfiguration_get")]
  public static extern IntPtr optionalDatabaseThrottleConfiguration_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalDatabaseThrottleConfiguration_isPresent")]
  public static extern bool optionalDatabaseThrottleConfiguration_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalDatabaseThrottleConfiguration_makeOptional")]
  public static extern IntPtr optionalDatabaseThrottleConfiguration_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalDatabaseThrottleConfiguration_none")]
  public static extern IntPtr optionalDatabaseThrottleConfiguration_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalDatabaseThrottleConfiguration")]
  public static extern IntPtr new_optionalDatabaseThrottleConfiguration();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalDatabaseThrottleConfiguration")]
  public static extern void delete_optionalDatabaseThrottleConfiguration(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProduct_get")]
  public static extern IntPtr optionalProduct_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProduct_isPresent")]
  public static extern bool optionalProduct_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProduct_makeOptional")]
  public static extern IntPtr optionalProduct_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProduct_none")]
  public static extern IntPtr optionalProduct_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalProduct")]
  public static extern IntPtr new_optionalProduct();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalProduct")]
  public static extern void delete_optionalProduct(HandleRef jarg1);

  /// <summary>
  /// One of three optional types along the Product, Factory, Site/Server chain: optionalProduct,
  /// optionalProductFactory, and this one with its Site sibling. Each level has its own export set,
  /// so code that walks the chain checks isPresent at each level.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactoryServer_get")]
  public static extern IntPtr optionalProductFactoryServer_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactoryServer_isPresent")]
  public static extern bool optionalProductFactoryServer_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactoryServer_makeOptional")]
  public static extern IntPtr optionalProductFactoryServer_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactoryServer_none")]
  public static extern IntPtr optionalProductFactoryServer_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalProductFactoryServer")]
  public static extern IntPtr new_optionalProductFactoryServer();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalProductFactoryServer")]
  public static extern void delete_optionalProductFactoryServer(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactorySite_get")]
  public static extern IntPtr optionalProductFactorySite_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactorySite_isPresent")]
  public static extern bool optionalProductFactorySite_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactorySite_makeOptional")]
  public static extern IntPtr optionalProductFactorySite_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactorySite_none")]
  public static extern IntPtr optionalProductFactorySite_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalProductFactorySite")]
  public static extern IntPtr new_optionalProductFactorySite();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalProductFactorySite")]
  public static extern void delete_optionalProductFactorySite(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactory_get")]
  public static extern IntPtr optionalProductFactory_get(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactory_isPresent")]
  public static extern bool optionalProductFactory_isPresent(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactory_makeOptional")]
  public static extern IntPtr optionalProductFactory_makeOptional(HandleRef jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_optionalProductFactory_none")]
  public static extern IntPtr optionalProductFactory_none();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_new_optionalProductFactory")]
  public static extern IntPtr new_optionalProductFactory();

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_delete_optionalProductFactory")]
  public static extern void delete_optionalProductFactory(HandleRef jarg1);

  /// <summary>
  /// Converts a raw pointer to the pointer used where an ITelemetry is needed. It takes IntPtr
  /// rather than HandleRef, so nothing keeps a managed wrapper alive during the call; the caller
  /// passes a pointer it already keeps live.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_ITelemetrySwigImpl_ITelemetry_GetInterfaceCPtr")]
  public static extern IntPtr ITelemetrySwigImpl_ITelemetry_GetInterfaceCPtr(IntPtr jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IConfigurationParserProviderSwigImpl_IConfigurationParserProvider_GetInterfaceCPtr")]
  public static extern IntPtr IConfigurationParserProviderSwigImpl_IConfigurationParserProvider_GetInterfaceCPtr(IntPtr jarg1);

  /// <summary>
  /// Converts an XMLThrottleConfigurationProvider pointer for use as its base type. Like the other
  /// IntPtr-in entries in this block, it keeps no wrapper alive, and its result is a plain pointer
  /// that must be wrapped before use.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_XMLThrottleConfigurationProvider_SWIGSmartPtrUpcast")]
  public static extern IntPtr XMLThrottleConfigurationProvider_SWIGSmartPtrUpcast(IntPtr jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IRecordBufferProviderSwigImpl_IRecordBufferProvider_GetInterfaceCPtr")]
  public static extern IntPtr IRecordBufferProviderSwigImpl_IRecordBufferProvider_GetInterfaceCPtr(IntPtr jarg1);

  /// <summary>
  /// The upcast for the Firehose provider, and S3 has its own below. The two providers share method
  /// names but have separate upcast exports, so each pointer goes only to the entry named for its
  /// own type.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_FirehoseUploadProvider_SWIGSmartPtrUpcast")]
  public static extern IntPtr FirehoseUploadProvider_SWIGSmartPtrUpcast(IntPtr jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_S3UploadProvider_SWIGSmartPtrUpcast")]
  public static extern IntPtr S3UploadProvider_SWIGSmartPtrUpcast(IntPtr jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IDatabaseProviderSwigImpl_IDatabaseProvider_GetInterfaceCPtr")]
  public static extern IntPtr IDatabaseProviderSwigImpl_IDatabaseProvider_GetInterfaceCPtr(IntPtr jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IOutOfBandProviderSwigImpl_IOutOfBandProvider_GetInterfaceCPtr")]
  public static extern IntPtr IOutOfBandProviderSwigImpl_IOutOfBandProvider_GetInterfaceCPtr(IntPtr jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_OutOfBandProvider_IOutOfBandProvider_GetInterfaceCPtr")]
  public static extern IntPtr OutOfBandProvider_IOutOfBandProvider_GetInterfaceCPtr(IntPtr jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_IGlobalDataProviderSwigImpl_IGlobalDataProvider_GetInterfaceCPtr")]
  public static extern IntPtr IGlobalDataProviderSwigImpl_IGlobalDataProvider_GetInterfaceCPtr(IntPtr jarg1);

  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_DefaultGlobalDataProvider_IGlobalDataProvider_GetInterfaceCPtr")]
  public static extern IntPtr DefaultGlobalDataProvider_IGlobalDataProvider_GetInterfaceCPtr(IntPtr jarg1);

  /// <summary>
  /// The SQLite provider has two interface conversions: this one for IDatabaseProvider and the next
  /// for IRecordBufferProvider. In C++ a class with more than one base can place each base at a
  /// different address, so the two results need not be equal. Each should go only to code expecting
  /// that interface.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_IDatabaseProvider_GetInterfaceCPtr")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_IDatabaseProvider_GetInterfaceCPtr(IntPtr jarg1);

  /// <summary>
  /// The IRecordBufferProvider conversion for the same SQLite object. Since it may differ from the
  /// IDatabaseProvider pointer above, code that needs both interfaces calls both entries rather
  /// than reusing one result.
  /// </summary>
  [DllImport("TelemetryDotNetStatic", EntryPoint="CSharp_Telemetry_SQLiteDatabaseAndRecordBufferProvider_IRecordBufferProvider_GetInterfaceCPtr")]
  public static extern IntPtr SQLiteDatabaseAndRecordBufferProvider_IRecordBufferProvider_GetInterfaceCPtr(IntPtr jarg1);
}

}
