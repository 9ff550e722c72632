using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native half of this C++/CLI module: the RPC client of the live-update service. Each member binds
/// to the export of the same name in the native library "AluRpcClient" (on this machine the stand-in
/// built from stubs/AluRpcClient).
/// </summary>
internal static unsafe class Module1
{
    private const string Lib = "AluRpcClient";

    /// <summary>Item buffer handed out by the native side; freed with <see cref="RPCClientFree"/>.</summary>
    internal static IntPtr g_pItems = IntPtr.Zero;

    [DllImport(Lib)] internal static extern void RPCClientInit();
    [DllImport(Lib)] internal static extern void RPCClientUnInit();
    [DllImport(Lib)] internal static extern void RPCClientFree(void* p);
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientIsUpdating();
    [DllImport(Lib)] internal static extern uint RPCClientGetLogCount();
    [DllImport(Lib)] internal static extern void RPCClientClearLogs();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientCheckIfSecialItemsExist();
    [DllImport(Lib)] internal static extern uint RPCClientClearUpdateResultList();
    [DllImport(Lib)] internal static extern uint RPCClientKeepQueueUpdate();
    [DllImport(Lib)] internal static extern uint RPCClientKeepUpdate();
    [DllImport(Lib)] internal static extern void RPCClientCancelUpdate();
    [DllImport(Lib)] internal static extern void RPCClientDoNothingWhenExiting();
    [DllImport(Lib)] internal static extern void RPCClientAluClean();
    [DllImport(Lib)] internal static extern void RPCClientAluDelete();
    [DllImport(Lib)] internal static extern void RPCClientRebootSystem();
    [DllImport(Lib)] internal static extern void RPCClientShutdownSystem();
    [DllImport(Lib)] internal static extern void RPCClientCancelUpdateWu();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientUpdateBIOSInUEFI();
    [DllImport(Lib)] internal static extern uint RPCClientGetLastCheckTime();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientGetRunningMode();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientCheckIfShutdownFileExist();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientCheckIfRebootFileExist();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientCheckIfBIOSFileExist();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientCheckIfSpecialFileExist();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientIsBatteryLow();
    [DllImport(Lib)] internal static extern void RPCClientCallbackTest();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientSwitchToALUPage();
    [DllImport(Lib)] internal static extern void RPCClientRunUpdateChecker();
    [DllImport(Lib)] internal static extern void RPCClientCheckToRunUpdateChecker();
    [DllImport(Lib)] [return: MarshalAs(UnmanagedType.I1)] internal static extern bool RPCClientIsUpdatingWU();
    [DllImport(Lib)] internal static extern void RPCClientTraceOutput(int level, byte[] msg, int length);
    [DllImport(Lib)] internal static extern long RPCClientCmdRequest(long ticket, long cmd, ref uint outValue, byte[] command, int commandLength, byte[] parameter, int parameterLength);
    [DllImport(Lib)] internal static extern void __ExceptionPtrCopy(std.exception_ptr* target, std.exception_ptr* source);
    [DllImport(Lib)] internal static extern void __ExceptionPtrDestroy(std.exception_ptr* pointer);
}
