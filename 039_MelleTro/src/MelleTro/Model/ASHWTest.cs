/*
 * Wraps a native diagnostics library behind one lazily created shared instance, covering battery,
 * disk, memory, fan, Wi‑Fi, Bluetooth, process and system readings plus several long-running tests
 * and repairs. Each public method marshals its managed arguments into the matching P/Invoke
 * declaration: input strings become StringBuilder buffers, results come back through a ref struct,
 * a fixed-size struct array or an output StringBuilder, and raw int codes pass straight through.
 * Long-running work follows a StartAsync, then repeated ResultGet, then Stop sequence, where the
 * ResultGet struct carries a State enum and a progress value. The private constructor opens the
 * native RPC connection and Dispose closes it, so every call is meant to happen through the one
 * instance between those two points. The nested enums and structs mirror native memory layouts, so
 * their field order, types and SizeConst values have to match the library exactly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Linq;
namespace MelleTro.Model
{
    /// <summary>
    /// Only GetInstance creates this class, because the constructor is private. Every wrapper goes
    /// through that shared object, which owns the native RPC session.
    /// </summary>
    public class ASHWTest : IDisposable
    {
        /// <summary>
        /// Static lock object that serialises the creation step in GetInstance, so two threads
        /// racing on first use cannot build two instances.
        /// </summary>
        private static readonly object lockobj = new Object();
        /// <summary>
        /// Declared volatile so a thread reading it outside the lock in GetInstance sees a fully
        /// constructed instance rather than a reference published too early.
        /// </summary>
        private static volatile ASHWTest INSTANCE = null;
        public static int isProcessTestNew = 0;
        /// <summary>
        /// Opens the native RPC session. It is called only from the private constructor, and its
        /// bool result is not inspected there.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern bool ClientRPCInit();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientRPCUnInit();

        /// <summary>
        /// This is the only import that names Cdecl. Every other import uses the platform default
        /// convention, so each declaration has to match how the export was built.
        /// </summary>
        [DllImport("ASHWTestWin32.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void ClientServiceVersionGet([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder version);

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientBatteryInfoGet(ref ClientBatteryInfo pBatteryInfo);

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientBattertStatusGet(ref ClientBatteryStatus pBatteryStatus);

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientBatteryTestStart(ref ClientBatteryTest pBatteryTest);

        /// <summary>
        /// Fills up to arraySize entries into the caller's array and returns an int.
        /// TaskSchedulerEnum treats that int as the number of tasks available and uses it to decide
        /// whether to call again with a bigger array.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientTaskSchedulerEnum(
            [In] int arraySize,
            [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] ClientTaskScheduler[] pTasksArray,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder symptomCode);

        /// <summary>
        /// Shares the three-argument pattern of the task enumeration. LocalDiskInfoEnum ignores the
        /// return, while LogicalDiskInfoEnum uses it as the disk count.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientLocalDiskInfoEnum(
            [In] int arraySize,
            [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] ClientLocalDiskInfo[] pLocalDiskArray,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder symptomCode);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientSystemPerfGet(ref ClientSystemPerf pSystemPerf);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientOSBootTimeGet();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientProcessPerfCollectStartAsync();

        /// <summary>
        /// The int result is a status as well as a size: ProcessPerfEnum checks it for -3 and -2
        /// before it trusts any entries.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientProcessPerfEnum(int arraySize, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] ClientProcessPerf[] pProcessPerfArray, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder symptomCode);

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientProcessPerfCollectStop();

        /// <summary>
        /// A return of 0 is what DeviceDriverCheck turns into an empty list. Any other value makes
        /// it return the whole array.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDeviceDriverCheck(
            [In] int arraySize,
            [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] ClientProblemDevice[] pProblemDeviceArray,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder symptomCode);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDeviceDriverFix();

        /// <summary>
        /// Each disk test takes its disk ID as an input wide string. The matching ResultGet and
        /// Stop imports below take the same ID, so one test is addressed by that ID across all
        /// three calls.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientLocalDiskHDDTestStartAsync([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder diskID);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientLocalDiskHDDTestResultGet([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder diskID, ref ClientHDDTest pHDDTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientLocalDiskHDDTestStop([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder diskID);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientLocalDiskSSDTestStartAsync([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder diskID);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientLocalDiskSSDTestResultGet([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder diskID, ref ClientSSDTest pSSDTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientLocalDiskSSDTestStop([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder diskID);

        /// <summary>
        /// Defrag analysis, defrag, volume check and volume repair are all addressed by a logical
        /// disk string instead of a disk ID. That string comes back in each result struct's 4-char
        /// LogicalDisk field.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskDefragAnalyesStartAsync([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskDefragAnalyesResultGet([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk, ref ClientDefragAnalyse pDefragAnalyse);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskDefragAnalyesStop([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskDefragVolumeStartAsync([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskDefragVolumeResultGet([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk, ref ClientDiskCheckVolume pDefragVolume);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskDefragVolumeStop([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskCheckVolumeStartAsync([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskCheckVolumeResultGet([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk, ref ClientDiskCheckVolume pDskchkVolume);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskCheckVolumeStop([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskFixVolumeStartAsync([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskFixVolumeResultGet([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk, ref ClientDiskFixVolume pDskFixVolume);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientDiskFixVolumeStop([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logicalDisk);

        /// <summary>
        /// Synchronous test: the native call fills the struct in place, and there is no Stop or
        /// ResultGet counterpart.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientWifiHWTestStart(ref ClientWifiTest pWifiTest);


        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientBluetoothHWTestStart(ref ClientBluetoothTest pBTTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientMemoryTestStartAsync();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientMemoryTestResultGet(ref ClientMemoryTest pMemTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientMemoryTestStop();


        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientOpenTaskmgrWindow();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientOpenTaskschdWindow();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientOpenGfrguiWindow();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientOpenNetworkDiagWindow2();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientOpenAPSetPage2();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientOpenSystemresetWindow2();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientOpenRecoveryDriveWindow2();

        /// <summary>
        /// The ping target goes in as a wide string. Result and Stop take no host argument, so only
        /// one ping run is tracked at a time on this interface.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientPingTestStartAsync2([MarshalAs(UnmanagedType.LPWStr)] [In] StringBuilder hostName);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientPingTestResultGet2(ref ClientPingTest2 pPingTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientPingTestStop2();

        /// <summary>
        /// The enum is passed by value as its underlying int. WifiHWTestStart2 casts a caller int
        /// into it without any range check.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientWifiHWTestStart2(CLIENT_WIFI_TEST_SUB2 subItem, ref ClientWifiTest2 pWifiTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientWifiOptimizationSignalQuality2(ref ClientWifiSignalQuality2 pSignalQuality);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientWifiOptimizationStandardMatch2(ref ClientWifiStandardMatch2 pStandardMatch);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetPCType2();

        /// <summary>
        /// The key name is passed in, and the int result returns to the caller untouched, for both
        /// the get and the set variant below.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetUWPAppLaunchValue([In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder keyName);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientSetUWPAppLaunchValue([MarshalAs(UnmanagedType.LPWStr)] [In] StringBuilder keyName, [In] int keyValue);

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientBatteryInfoGet2(ref ClientBatteryInfo2 pBatteryInfo);

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientBatteryTestStart2(ref ClientBatteryTest pBatteryTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientFanTestStartAsync2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientFanTestResultGet2(ref ClientHWFANTest2 pFanTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientFanTestStop2();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientAdapterTestStart2(ref ClientAdapterTest2 pAdapterTest);

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientMyBriveriaLog([MarshalAs(UnmanagedType.LPWStr), In] StringBuilder logInfo);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientIsMotherBoard();

        [DllImport("ASHWTestWin32.dll")]
        static extern void ClientServiceVersionGet2([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder version2);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientIsNBHealthTableSupport2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetFanCounts2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientCPUIsOverclocking2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientInstallWIFIDriver2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientUnInstallWIFIDriver2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetCPUFanSpeed2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetGPUFanSpeed2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetCPUTemperature2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetCPUClock();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetCPUVoltage();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetCPUUsage();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientInstallBTDriver2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientUnInstallBTDriver2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientIsExistWlanDriver2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientIsExistBTDriver2();

        /// <summary>
        /// The output buffers for the OEM string and product name are sized by the StringBuilder
        /// capacity that the wrappers set to 128.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetOemStringTwo2([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder oemstring2);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetProductName2([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder productName);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientSysFileRepairStartAsync2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientSysFileRepairResultGet2(ref Client_SWSysFileRepair pSysFileRepair);

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientSysFileRepairStop2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientSetFanDustyRemovalStart2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientSetFanDustyRemovalStop2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetFanDustySupportedStatus2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetFanDustyIsOverHeat2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetFanDustyRemovalIsRunning2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientIsLaptopSlateIndicatorExisting2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientResetGlobalEvent2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetBatteryTimeoutStatus2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetAP24GEnvirInterfereValue2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetAP5GEnvirInterfereValue2();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetSystemFanIsSupport();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientGetSystemFanSpeed();

        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientSaveEcLogStartAsync();

        /// <summary>
        /// Paired with ClientExtendServiceOccupied below. Both return raw ints that the public
        /// wrappers pass straight through.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientTrySetServiceOccupied();
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientExtendServiceOccupied();

        /// <summary>
        /// Takes two output buffers. AntiVirusAppsScan returns only the first one to its caller.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientAntiVirusAppsScan(
           [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder symptomCode,
           [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder antiVirusAppsName);

        /// <summary>
        /// Takes an explicit length alongside the byte array. VerifyLocalServerCommand computes
        /// that length from the array size.
        /// </summary>
        [DllImport("ASHWTestWin32.dll")]
        static extern int ClientVerifyLocalServerCommand(int cmdBufferLength, Byte[] cmdBuffer);

        /// <summary>
        /// Converts a blittable or marshalable struct to its native byte image by marshaling it
        /// into an unmanaged scratch buffer of Marshal.SizeOf bytes and copying that out. For
        /// example, a ClientLogicalDiskInfo becomes 16 bytes: 8 for the 4-char Unicode Name plus 4
        /// each for TotalSize and FreeSize.
        /// </summary>
        public static byte[] StructToBytes(object structure)
        {
            int size = Marshal.SizeOf(structure);
            IntPtr buffer = Marshal.AllocHGlobal(size);

            try
            {
                // fDeleteOld is false because the buffer was just allocated and holds no earlier
                // marshaled structure whose contents would need releasing.
                Marshal.StructureToPtr(structure, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally 
            {
                // Runs even when marshaling throws, so the HGlobal block is always returned.
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The reverse of StructToBytes: copies exactly Marshal.SizeOf(strcutType) bytes into
        /// unmanaged memory and marshals a new boxed struct from them. Bytes beyond that size are
        /// ignored, and a shorter array makes Marshal.Copy throw before PtrToStructure runs.
        /// </summary>
        public static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            int size = Marshal.SizeOf(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Lazy double-checked singleton: the first caller builds the instance, and that build
        /// opens the native RPC session. Later callers get the same object without taking the lock.
        /// </summary>
        public static ASHWTest GetInstance()
        {
            // Fast path that skips the lock once the instance exists.
            if (INSTANCE == null)
            {
                lock (lockobj)
                {
                    // Second check inside the lock, because another thread may have created the
                    // instance between the first check and acquiring the lock.
                    if (INSTANCE == null)
                        INSTANCE = new ASHWTest();
                }
            }
            return INSTANCE;
        }

        /// <summary>
        /// Closes the native RPC session and swallows every exception, including a missing DLL or
        /// entry point. INSTANCE stays set, so GetInstance keeps returning this object after
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ClientRPCUnInit();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Creation never throws, because any exception from ClientRPCInit is swallowed. If the
        /// library cannot load, the error surfaces later on the first wrapper call that reaches
        /// native code.
        /// </summary>
        private ASHWTest()
        {
            try
            {
                ClientRPCInit();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The native side writes into the StringBuilder buffer. Here the buffer keeps the default
        /// StringBuilder capacity, which is the size the marshaler hands over.
        /// </summary>
        public string ServiceVersionGet()
        {
            StringBuilder sVersion = new StringBuilder();

            ClientServiceVersionGet(sVersion);

            return sVersion.ToString();
        }

        public ClientBatteryInfo BatteryInfoGet()
        {
            ClientBatteryInfo pBatteryInfo = new ClientBatteryInfo();

            ClientBatteryInfoGet(ref pBatteryInfo);

            return pBatteryInfo;
        }

        public ClientBatteryStatus BatteryStatusGet()
        {
            ClientBatteryStatus pBatteryStatus = new ClientBatteryStatus();

            ClientBattertStatusGet(ref pBatteryStatus);

            return pBatteryStatus;
        }

        public ClientBatteryTest BatteryTestStart()
        {
            ClientBatteryTest pBatteryTest = new ClientBatteryTest();

            ClientBatteryTestStart(ref pBatteryTest);

            return pBatteryTest;
        }

        /// <summary>
        /// The first call uses 16 slots. If the returned count exceeds 16, the array is reallocated
        /// to exactly that count and the enumeration runs again. For example, a return of 23 leads
        /// to a second call with a 23-element array. When 16 or fewer are reported, the list still
        /// has all 16 slots, and unused ones are default structs with null strings.
        /// </summary>
        public List<ClientTaskScheduler> TaskSchedulerEnum()
        {
            int arraySize = 16;
            ClientTaskScheduler[] pTasksArray = new ClientTaskScheduler[arraySize];
            StringBuilder symptomCode = new StringBuilder();
            int rtnValue = ClientTaskSchedulerEnum(arraySize, pTasksArray, symptomCode);
            if (arraySize < rtnValue)
            {
                pTasksArray = new ClientTaskScheduler[rtnValue];
                ClientTaskSchedulerEnum(rtnValue, pTasksArray, symptomCode);
            }
            return pTasksArray.ToList();
        }

        /// <summary>
        /// A single call whose return value is ignored, so the list always has 16 entries. Slots
        /// past the real disk count remain default structs.
        /// </summary>
        public List<ClientLocalDiskInfo> LocalDiskInfoEnum()
        {
            StringBuilder symptomCode = new StringBuilder();
            int arraySize = 16;
            ClientLocalDiskInfo[] pLocalDiskArray = new ClientLocalDiskInfo[arraySize];
            ClientLocalDiskInfoEnum(arraySize, pLocalDiskArray, symptomCode);
            return pLocalDiskArray.ToList();
        }

        /// <summary>
        /// Enumerates physical disks, finds the first whose DiskID equals localDiskID, and copies
        /// that disk's first LogicalDiskCount logical entries into new structs. If no disk matches,
        /// the result is an empty list.
        /// </summary>
        public List<ClientLogicalDiskInfo> LogicalDiskInfoEnum(String localDiskID)
        {
            int arraySize = 16;
            ClientLocalDiskInfo[] pLocalDiskArray = new ClientLocalDiskInfo[arraySize];
            List<ClientLogicalDiskInfo> pLogicalDiskInfo = new List<ClientLogicalDiskInfo>();
            StringBuilder symptomCode = new StringBuilder();
            int localDiskCount = ClientLocalDiskInfoEnum(arraySize, pLocalDiskArray, symptomCode);
            // When more than 4 disks are reported, the array is replaced by one sized exactly to
            // the count and filled again. Otherwise the initial 16-slot array from the first call
            // is searched.
            if (localDiskCount > 4)
            {
                pLocalDiskArray = null;
                pLocalDiskArray = new ClientLocalDiskInfo[localDiskCount];
                ClientLocalDiskInfoEnum(localDiskCount, pLocalDiskArray, symptomCode);
            }
            // Iterates over the reported count, not the array length, so only slots the native
            // side claimed to fill are compared.
            for (int i = 0; i < localDiskCount; i++)
            {
                // Uses ordinal string equality against the 32-char DiskID field. The break below
                // means only the first matching disk contributes.
                if (pLocalDiskArray[i].DiskID.Equals(localDiskID))
                {
                    ClientLocalDiskInfo temp = pLocalDiskArray[i];
                    // LogicalDisk is a fixed 16-element inline array, and LogicalDiskCount says
                    // how many leading entries are meaningful.
                    for (int j = 0; j < temp.LogicalDiskCount; j++)
                    {
                        ClientLogicalDiskInfo logincalDiskInfo = new ClientLogicalDiskInfo();
                        logincalDiskInfo.Name = temp.LogicalDisk[j].Name;
                        logincalDiskInfo.TotalSize = temp.LogicalDisk[j].TotalSize;
                        logincalDiskInfo.FreeSize = temp.LogicalDisk[j].FreeSize;
                        pLogicalDiskInfo.Add(logincalDiskInfo);
                    }
                    break;
                }
            }
            return pLogicalDiskInfo;
        }

        /// <summary>
        /// Only the native int result is returned. The filled ClientSystemPerf struct, with its
        /// usage values and symptom codes, stays local to this method.
        /// </summary>
        public int SystemPerfGet()
        {
            ClientSystemPerf pSystemPerf = new ClientSystemPerf();
            return ClientSystemPerfGet(ref pSystemPerf);
        }

        public int OSBootTimeGet()
        {
            return ClientOSBootTimeGet();
        }

        public int ProcessPerfCollectStartAsync()
        {
            return ClientProcessPerfCollectStartAsync();
        }

        /// <summary>
        /// Builds a short list of notable processes from the native collector started by
        /// ProcessPerfCollectStartAsync. It keeps up to 10 top-CPU entries with a name and then
        /// adds up to 10 top-memory entries not already present, so the result has at most 20
        /// items.
        /// </summary>
        public List<ClientProcessPerf> ProcessPerfEnum(int timeSpan)
        {
            int arraySize = 20;
            ClientProcessPerf[] pProcessPerfArray = new ClientProcessPerf[arraySize];
            StringBuilder symptomCode = new StringBuilder();
            List<ClientProcessPerf> tempInfo = new List<ClientProcessPerf>();
            List<ClientProcessPerf> resultInfo = new List<ClientProcessPerf>();
            // The first call's return is treated as a status. Only -3, or -2 when the caller
            // passes a timeSpan of 30 or more, lead to a second enumeration whose entries are
            // used. For example, size -2 with timeSpan 12 skips everything and returns an empty
            // list.
            int size = ClientProcessPerfEnum(arraySize, pProcessPerfArray, symptomCode);

            if (size == -3 || (size == -2 && timeSpan >= 30))//when time is over 30s ,data have not been fully collected
            {
                int arraySizeNew = 20;
                // A fresh 20-slot array is used, so only the second native fill is kept and
                // anything written by the first call is dropped.
                pProcessPerfArray = new ClientProcessPerf[arraySizeNew];
                ClientProcessPerfEnum(arraySizeNew, pProcessPerfArray, symptomCode);
                tempInfo = pProcessPerfArray.ToList();
            }
            if (tempInfo.Count > 0)
            {
                // Comparing y to x sorts in descending CPUUsage order. For example, usages 5, 40
                // and 12 become 40, 12, 5.
                tempInfo.Sort(delegate (ClientProcessPerf x, ClientProcessPerf y)
                 {
                     return y.CPUUsage.CompareTo(x.CPUUsage);
                 });
                for (int i = 0; i < tempInfo.Count; i++)
                {
                    // Caps the CPU pass at 10 entries.
                    if (resultInfo.Count() >= 10)
                    {
                        break;
                    }
                    // Slots the native side left empty have a null or empty ProcessName, and this
                    // check keeps them out of the CPU pass.
                    if (!String.IsNullOrEmpty(tempInfo[i].ProcessName))
                    {
                        resultInfo.Add(tempInfo[i]);
                    }
                }
                // Re-sorting tempInfo does not disturb resultInfo, because a List of structs holds
                // its own copies of each value.
                tempInfo.Sort(delegate (ClientProcessPerf x, ClientProcessPerf y)
                {
                    return y.MemoryUse.CompareTo(x.MemoryUse);
                });
                // Unlike the CPU pass, this pass adds the first 10 memory-ordered entries whatever
                // their ProcessName. It also reads indexes 0 to 9 directly, which relies on
                // tempInfo holding the 20 entries from the array above.
                for (int j = 0; j < 10; j++)
                {
                    // Contains uses the struct's default value equality, which compares every
                    // field. An entry counts as already present only if all its fields match. For
                    // example, if 3 of the top 10 memory users were already picked by CPU, 7 more
                    // are added, for 17 in total.
                    if (!resultInfo.Contains(tempInfo[j]))
                    {
                        resultInfo.Add(tempInfo[j]);
                    }
                }
            }
            return resultInfo;
        }

        public void ProcessPerfCollectStop()
        {
            ClientProcessPerfCollectStop();
        }

        /// <summary>
        /// A zero return yields an empty list. Any other return, including values below 16, yields
        /// all 16 slots, and trailing ones are default structs with null names and ProblemCode 0.
        /// </summary>
        public List<ClientProblemDevice> DeviceDriverCheck()
        {
            int arraySize = 16;
            ClientProblemDevice[] pProblemDeviceArray = new ClientProblemDevice[arraySize];
            StringBuilder symptomCode = new StringBuilder();
            int rtnValue = ClientDeviceDriverCheck(arraySize, pProblemDeviceArray, symptomCode);
            if (rtnValue == 0)
            {
                return new ClientProblemDevice[rtnValue].ToList();
            }
            return pProblemDeviceArray.ToList();
        }

        /// <summary>
        /// Passes the native result straight through. No device list is supplied, so the native
        /// side decides which devices it acts on.
        /// </summary>
        public int DeviceDriverFix()
        {
            return ClientDeviceDriverFix();
        }

        /// <summary>
        /// Starts the HDD read test for one disk and returns the native status code. Progress is
        /// then read with LocalDiskHDDTestResultGet and ended with LocalDiskHDDTestStop, both using
        /// the same disk ID.
        /// </summary>
        public int LocalDiskHDDTestStartAsync(String localDiskID)
        {
            return ClientLocalDiskHDDTestStartAsync(new StringBuilder(localDiskID));
        }

        /// <summary>
        /// The native int result is ignored. The struct is returned as the native call left it, so
        /// a call that wrote nothing yields State 0, which is CLIENT_HDD_TEST_UNKNOWN.
        /// </summary>
        public ClientHDDTest LocalDiskHDDTestResultGet(String diskID)
        {
            ClientHDDTest pHDDTest = new ClientHDDTest();
            ClientLocalDiskHDDTestResultGet(new StringBuilder(diskID), ref pHDDTest);
            return pHDDTest;
        }

        public int LocalDiskHDDTestStop(String diskID)
        {
            return ClientLocalDiskHDDTestStop(new StringBuilder(diskID));
        }

        /// <summary>
        /// The SSD test mirrors the HDD sequence, with its own start, result and stop imports and
        /// the ClientSSDTest layout.
        /// </summary>
        public int LocalDiskSSDTestStartAsync(String diskID)
        {
            return ClientLocalDiskSSDTestStartAsync(new StringBuilder(diskID));
        }

        public ClientSSDTest LocalDiskSSDTestResultGet(String diskID)
        {
            ClientSSDTest pSSDTest = new ClientSSDTest();
            ClientLocalDiskSSDTestResultGet(new StringBuilder(diskID), ref pSSDTest);
            return pSSDTest;
        }

        public int LocalDiskSSDTestStop(String diskID)
        {
            return ClientLocalDiskSSDTestStop(new StringBuilder(diskID));
        }

        /// <summary>
        /// Starts defrag analysis of one logical disk. Its progress and FragmentedSpace come back
        /// through DiskDefragAnalyesResultGet for the same disk string.
        /// </summary>
        public int DiskDefragAnalyesStartAsync(String logicalDisk)
        {
            return ClientDiskDefragAnalyesStartAsync(new StringBuilder(logicalDisk));
        }

        public ClientDefragAnalyse DiskDefragAnalyesResultGet(String logicalDisk)
        {
            ClientDefragAnalyse pDefragAnalyse = new ClientDefragAnalyse();
            ClientDiskDefragAnalyesResultGet(new StringBuilder(logicalDisk), ref pDefragAnalyse);
            return pDefragAnalyse;
        }

        public int DiskDefragAnalyesStop(String logicalDisk)
        {
            return ClientDiskDefragAnalyesStop(new StringBuilder(logicalDisk));
        }

        public int DiskDefragVolumeStartAsync(String logicalDisk)
        {
            return ClientDiskDefragVolumeStartAsync(new StringBuilder(logicalDisk));
        }

        /// <summary>
        /// This public method shares its name with the static import. The inner call binds to the
        /// import because it passes a StringBuilder and a ref struct rather than a string. The
        /// result comes back in the ClientDiskCheckVolume layout.
        /// </summary>
        public ClientDiskCheckVolume ClientDiskDefragVolumeResultGet(String logicalDisk)
        {
            ClientDiskCheckVolume pDefragVolume = new ClientDiskCheckVolume();
            ClientDiskDefragVolumeResultGet(new StringBuilder(logicalDisk), ref pDefragVolume);
            return pDefragVolume;
        }

        public int DiskDefragVolumeStop(String logicalDisk)
        {
            return ClientDiskDefragVolumeStop(new StringBuilder(logicalDisk));
        }

        public int DiskCheckVolumeStartAsync(String logicalDisk)
        {
            return ClientDiskCheckVolumeStartAsync(new StringBuilder(logicalDisk));
        }

        /// <summary>
        /// Its BadSectors field is filled by the native check. As with the other ResultGet
        /// wrappers, the native return code is not passed back.
        /// </summary>
        public ClientDiskCheckVolume DiskCheckVolumeResultGet(String logicalDisk)
        {
            ClientDiskCheckVolume pDskchkVolume = new ClientDiskCheckVolume();
            ClientDiskCheckVolumeResultGet(new StringBuilder(logicalDisk), ref pDskchkVolume);
            return pDskchkVolume;
        }

        public int DiskCheckVolumeStop(String logicalDisk)
        {
            return ClientDiskCheckVolumeStop(new StringBuilder(logicalDisk));
        }

        public int DiskFixVolumeStartAsync(String logicalDisk)
        {
            return ClientDiskFixVolumeStartAsync(new StringBuilder(logicalDisk));
        }

        /// <summary>
        /// NextRestartFix is read from the native result. The other wrappers here leave such fields
        /// for the caller to interpret.
        /// </summary>
        public ClientDiskFixVolume DiskFixVolumeResultGet(String logicalDisk)
        {
            ClientDiskFixVolume pDskFixVolume = new ClientDiskFixVolume();
            ClientDiskFixVolumeResultGet(new StringBuilder(logicalDisk), ref pDskFixVolume);
            return pDskFixVolume;
        }

        public int DiskFixVolumeStop(String logicalDisk)
        {
            return ClientDiskFixVolumeStop(new StringBuilder(logicalDisk));
        }

        /// <summary>
        /// Synchronous: the struct holds ErrorCode and SymptomCode as soon as the call returns.
        /// </summary>
        public ClientWifiTest WifiHWTestStart()
        {
            ClientWifiTest pWifiTest = new ClientWifiTest();
            ClientWifiHWTestStart(ref pWifiTest);
            return pWifiTest;
        }

        public ClientBluetoothTest BluetoothHWTestStart()
        {
            ClientBluetoothTest pBTTest = new ClientBluetoothTest();
            ClientBluetoothHWTestStart(ref pBTTest);
            return pBTTest;
        }

        /// <summary>
        /// The memory test has no target argument. Its status is read through MemoryTestResultGet,
        /// whose State, progress and BadBlockCount fields are filled natively.
        /// </summary>
        public int MemoryTestStartAsync()
        {
            return ClientMemoryTestStartAsync();
        }

        public ClientMemoryTest MemoryTestResultGet()
        {
            ClientMemoryTest pMemTest = new ClientMemoryTest();
            ClientMemoryTestResultGet(ref pMemTest);
            return pMemTest;
        }

        public int MemoryTestStop()
        {
            return ClientMemoryTestStop();
        }

        /// <summary>
        /// This and the following Open wrappers are void calls with no arguments or results, so
        /// their success cannot be observed from managed code.
        /// </summary>
        public void OpenTaskmgrWindow()
        {
            ClientOpenTaskmgrWindow();
        }

        public void OpenTaskschdWindow()
        {
            ClientOpenTaskschdWindow();
        }

        public void OpenGfrguiWindow()
        {
            ClientOpenGfrguiWindow();
        }

        public void OpenNetworkDiagWindow2()
        {
            ClientOpenNetworkDiagWindow2();
        }

        public void OpenAPSetPage2()
        {
            ClientOpenAPSetPage2();
        }

        public void OpenSystemresetWindow2()
        {
            ClientOpenSystemresetWindow2();
        }

        public void OpenRecoveryDriveWindow2()
        {
            ClientOpenRecoveryDriveWindow2();
        }

        /// <summary>
        /// Starts a ping to hostName. Only one run is addressable, because PingTestResultGet2 and
        /// PingTestStop2 take no host. The result struct echoes the host in a 64-char field.
        /// </summary>
        public int PingTestStartAsync2(String hostName)
        {
            return ClientPingTestStartAsync2(new StringBuilder(hostName));
        }

        public ClientPingTest2 PingTestResultGet2()
        {
            ClientPingTest2 pPingTest = new ClientPingTest2();
            ClientPingTestResultGet2(ref pPingTest);
            return pPingTest;
        }

        public int PingTestStop2()
        {
            return ClientPingTestStop2();
        }

        /// <summary>
        /// The int is cast to CLIENT_WIFI_TEST_SUB2 without validation. Named values run from 2 to
        /// 7, and for example 6 selects CLIENT_WIFI_AP_CONNECT_CHECK. Any other number is still
        /// passed to the native side as is.
        /// </summary>
        public ClientWifiTest2 WifiHWTestStart2(int subItem)
        {
            ClientWifiTest2 pWifiTest = new ClientWifiTest2();
            ClientWifiHWTestStart2((CLIENT_WIFI_TEST_SUB2)subItem, ref pWifiTest);
            return pWifiTest;
        }

        public ClientWifiSignalQuality2 WifiOptimizationSignalQuality2()
        {
            ClientWifiSignalQuality2 pSignalQuality = new ClientWifiSignalQuality2();
            ClientWifiOptimizationSignalQuality2(ref pSignalQuality);
            return pSignalQuality;
        }
        /// <summary>
        /// Fills the standard-match result in one call. As with the signal-quality wrapper above,
        /// the native int return is discarded.
        /// </summary>
        public ClientWifiStandardMatch2 WifiOptimizationStandardMatch2()
        {
            ClientWifiStandardMatch2 pStandardMatch = new ClientWifiStandardMatch2();
            ClientWifiOptimizationStandardMatch2(ref pStandardMatch);
            return pStandardMatch;
        }

        public int GetPCType2()
        {
            return ClientGetPCType2();
        }

        /// <summary>
        /// The key name is copied into a StringBuilder only so it can be marshaled as a wide
        /// string. The native int comes back unchanged.
        /// </summary>
        public int GetUWPAppLaunchValue(String keyName)
        {
            return ClientGetUWPAppLaunchValue(new StringBuilder(keyName));
        }

        public int SetUWPAppLaunchValue(String keyName, int keyValue)
        {
            return ClientSetUWPAppLaunchValue(new StringBuilder(keyName), keyValue);
        }

        /// <summary>
        /// Returns the larger battery layout, 1664 bytes when marshaled. The native call is void,
        /// so there is no status besides the struct's own ErrorCode and SymptomCode.
        /// </summary>
        public ClientBatteryInfo2 BatteryInfoGet2()
        {
            ClientBatteryInfo2 pBatteryInfo = new ClientBatteryInfo2();
            ClientBatteryInfoGet2(ref pBatteryInfo);
            return pBatteryInfo;
        }

        /// <summary>
        /// Uses the same ClientBatteryTest struct as BatteryTestStart, but a different native entry
        /// point.
        /// </summary>
        public ClientBatteryTest BatteryTestStart2()
        {
            ClientBatteryTest pBatteryTest = new ClientBatteryTest();
            ClientBatteryTestStart2(ref pBatteryTest);
            return pBatteryTest;
        }

        /// <summary>
        /// Fan test sequence: start here, poll FanTestResultGet2 for State, Progress and IsSuspend,
        /// and end with FanTestStop2.
        /// </summary>
        public int FanTestStartAsync2()
        {
            return ClientFanTestStartAsync2();
        }

        public ClientHWFANTest2 FanTestResultGet2()
        {
            ClientHWFANTest2 pFanTest = new ClientHWFANTest2();
            ClientFanTestResultGet2(ref pFanTest);
            return pFanTest;
        }

        public int FanTestStop2()
        {
            return ClientFanTestStop2();
        }

        public ClientAdapterTest2 AdapterTestStart2()
        {
            ClientAdapterTest2 pAdapterTest = new ClientAdapterTest2();
            ClientAdapterTestStart2(ref pAdapterTest);
            return pAdapterTest;
        }

        /// <summary>
        /// Sends one log line to the native side as a wide string. Nothing is returned.
        /// </summary>
        public void MyBriveriaLog(String logInfo)
        {
            ClientMyBriveriaLog(new StringBuilder(logInfo));
        }

        public int IsMotherBoard()
        {
            return ClientIsMotherBoard();
        }

        /// <summary>
        /// ServiceVersion tries this entry point first and falls back to ServiceVersionGet if it
        /// throws or yields an empty string.
        /// </summary>
        public String ServiceVersionGet2()
        {
            StringBuilder sVersion = new StringBuilder();
            ClientServiceVersionGet2(sVersion);
            return sVersion.ToString();
        }

        public int IsNBHealthTableSupport2()
        {
            return ClientIsNBHealthTableSupport2();
        }

        public int GetFanCounts2()
        {
            return ClientGetFanCounts2();
        }

        public int CPUIsOverclocking2()
        {
            return ClientCPUIsOverclocking2();
        }

        public int InstallWIFIDriver2()
        {
            return ClientInstallWIFIDriver2();
        }

        public int UnInstallWIFIDriver2()
        {
            return ClientUnInstallWIFIDriver2();
        }

        public int GetCPUFanSpeed2()
        {
            return ClientGetCPUFanSpeed2();
        }

        public int GetGPUFanSpeed2()
        {
            return ClientGetGPUFanSpeed2();
        }

        public int GetCPUTemperature2()
        {
            return ClientGetCPUTemperature2();
        }

        public int GetCPUClock()
        {
            return ClientGetCPUClock();
        }

        public int GetCPUVoltage()
        {
            return ClientGetCPUVoltage();
        }

        public int GetCPUUsage()
        {
            return ClientGetCPUUsage();
        }

        public int InstallBTDriver2()
        {
            return ClientInstallBTDriver2();
        }

        public int UnInstallBTDriver2()
        {
            return ClientUnInstallBTDriver2();
        }

        public int IsExistWlanDriver2()
        {
            return ClientIsExistWlanDriver2();
        }

        public int IsExistBTDriver2()
        {
            return ClientIsExistBTDriver2();
        }

        /// <summary>
        /// Setting Capacity to 128 sizes the buffer that the native side writes into. The product
        /// name below uses the same size.
        /// </summary>
        public String GetOemStringTwo2()
        {
            StringBuilder oemString = new StringBuilder() { Capacity = 128 };
            ClientGetOemStringTwo2(oemString);
            return oemString.ToString();
        }

        public String GetProductName2()
        {
            StringBuilder productName = new StringBuilder() { Capacity = 128 };
            ClientGetProductName2(productName);
            return productName.ToString();
        }

        /// <summary>
        /// System file repair follows the same start, result and stop sequence. Its result struct
        /// has State, IsStop and Progress, and no symptom code.
        /// </summary>
        public int SysFileRepairStartAsync2()
        {
            return ClientSysFileRepairStartAsync2();
        }

        public Client_SWSysFileRepair SysFileRepairResultGet2()
        {
            Client_SWSysFileRepair pSysFileRepair = new Client_SWSysFileRepair();
            ClientSysFileRepairResultGet2(ref pSysFileRepair);
            return pSysFileRepair;
        }

        public int SysFileRepairStop2()
        {
            return ClientSysFileRepairStop2();
        }

        /// <summary>
        /// Start and stop for the fan dust routine. The supported, overheat and running queries
        /// below report its state as raw ints.
        /// </summary>
        public int SetFanDustyRemovalStart2()
        {
            return ClientSetFanDustyRemovalStart2();
        }

        public int SetFanDustyRemovalStop2()
        {
            return ClientSetFanDustyRemovalStop2();
        }

        public int GetFanDustySupportedStatus2()
        {
            return ClientGetFanDustySupportedStatus2();
        }

        public int GetFanDustyIsOverHeat2()
        {
            return ClientGetFanDustyIsOverHeat2();
        }

        public int GetFanDustyRemovalIsRunning2()
        {
            return ClientGetFanDustyRemovalIsRunning2();
        }

        public int IsLaptopSlateIndicatorExisting2()
        {
            return ClientIsLaptopSlateIndicatorExisting2();
        }

        /// <summary>
        /// Passes the native int through unchanged. Nothing on the managed side tracks which event
        /// is reset.
        /// </summary>
        public int ResetGlobalEvent2()
        {
            return ClientResetGlobalEvent2();
        }

        public int GetBatteryTimeoutStatus2()
        {
            return ClientGetBatteryTimeoutStatus2();
        }

        /// <summary>
        /// The 2.4 GHz and 5 GHz interference readings come from separate entry points and are
        /// returned as raw ints.
        /// </summary>
        public int GetAP24GEnvirInterfereValue2()
        {
            return ClientGetAP24GEnvirInterfereValue2();
        }

        public int GetAP5GEnvirInterfereValue2()
        {
            return ClientGetAP5GEnvirInterfereValue2();
        }

        /// <summary>
        /// Return codes of the asynchronous native test calls (StartAsync/Stop).
        /// </summary>
        public enum BRIVERIA_HW_TEST_STATUS
        {
            HWTEST_STATUS_OK = 0,
            HWTEST_STATUS_RUNNING = 2
        }
        /// <summary>
        /// Members without explicit values number 0, 1 and 2. UNKNOWN is therefore also what a
        /// freshly created result struct holds before the native side writes State.
        /// </summary>
        public enum CLIENT_DEFRAG_ANALYSE_STATE
        {
            CLIENT_DEFRAG_ANALYSE_UNKNOWN,
            CLIENT_DEFRAG_ANALYSE_RUNNING,
            CLIENT_DEFRAG_ANALYSE_END
        }

        public enum CLIENT_DEFRAG_VOLUME_STATE
        {
            CLIENT_DEFRAG_VOLUME_UNKNOWN,
            CLIENT_DEFRAG_VOLUME_RUNNING,
            CLIENT_DEFRAG_VOLUME_END
        }

        public enum CLIENT_DSKCHK_VOLUME_STATE
        {
            CLIENT_DSKCHK_VOLUME_UNKNOWN,
            CLIENT_DSKCHK_VOLUME_RUNNING,
            CLIENT_DSKCHK_VOLUME_END
        }

        public enum CLIENT_DSKFIX_VOLUME_STATE
        {
            CLIENT_DSKFIX_VOLUME_UNKNOWN,
            CLIENT_DSKFIX_VOLUME_RUNNING,
            CLIENT_DSKFIX_VOLUME_END
        }

        public enum CLIENT_HDD_TEST_STATE
        {
            CLIENT_HDD_TEST_UNKNOWN,
            CLIENT_HDD_TEST_RUNNING,
            CLIENT_HDD_TEST_END
        }

        public enum CLIENT_HWMEMORY_TEST_STATE
        {
            CLIENT_HWMEMORY_TEST_UNKONWN,
            CLIENT_HWMEMORY_TEST_RUNNING,
            CLIENT_HWMEMORY_TEST_END
        }

        /// <summary>
        /// Values run from 0 to 7 in declaration order and are read directly from
        /// ClientLocalDiskInfo.Type. Inserting a member anywhere but the end would shift every
        /// later value away from the native numbering.
        /// </summary>
        public enum CLIENT_LOCAL_DISK_TYPE
        {
            CLIENT_LOCAL_DISK_UNKNOWN,              //未知
            CLIENT_LOCAL_DISK_HDD,                  //机械硬盘
            CLIENT_LOCAL_DISK_SATA_SSD,				//SATA SSD
            CLIENT_LOCAL_DISK_EMMC,					//eMMC
            CLIENT_LOCAL_DISK_RAID,					//RAID
            CLIENT_LOCAL_DISK_NVME_SSD,			//NVME SSD
            CLIENT_LOCAL_DISK_INTEL_OPTANE,		//英特尔 Intel Optane
            CLIENT_LOCAL_DISK_INTEL_RST_NVME,		//英特尔 RST NVME SSD
        }

        public enum CLIENT_PING_TEST_STATE2
        {
            CLIENT_PING_TEST_UNKNOWN,
            CLIENT_PING_TEST_RUNNING,
            CLIENT_PING_TEST_END
        }

        /// <summary>
        /// Starts at 2, so the following members take 3 through 7. The casting in WifiHWTestStart2
        /// depends on these exact numbers.
        /// </summary>
        public enum CLIENT_WIFI_TEST_SUB2
        {
            CLIENT_WIFI_HW_EXIST_CHECK = 2,
            CLIENT_WIFI_HW_STATE_CHECK,
            CLIENT_WIFI_RADIO_SWITCH_CHECK,
            CLIENT_WIFI_AIRPLANE_CHECK,
            CLIENT_WIFI_AP_CONNECT_CHECK,
            CLIENT_WIFI_DRIVER_PROBLEM_CHECK
        }

        public enum Client_FAN_TEST_STATE2
        {
            Client_FAN_TEST_UNKNOWN,
            Client_FAN_TEST_RUNNING,
            Client_FAN_TEST_END
        }

        public enum Client_SSD_TEST_STATE
        {
            CLIENT_SSD_TEST_UNKNOWN,                //未知状态
            CLIENT_SSD_TEST_RUNNING,                //运行状态
            CLIENT_SSD_TEST_END                     //结束状态
        }

        public enum Client_SYSFILEREPAIR_STATE2
        {
            Client_SYSTEMREPAIR_TEST_UNKNOWN,
            Client_SYSTEMREPAIR_TEST_RUNNING,
            Client_SYSTEMREPAIR_TEST_END
        }

        /// <summary>
        /// Every struct here is Sequential with Unicode strings. A ByValTStr of SizeConst n takes
        /// 2n bytes and stores at most n-1 characters plus a terminator, so each 16-char
        /// SymptomCode holds up to 15 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientAdapterTest2
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;

            public int ErrorCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientBatteryInfo
        {
            public uint DesignedCapacity;
            public uint FullChargedCapacity;
            public uint RemainCapacitty;
            public int Voltage;
            public uint CycleCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
            public int ErrorCode;
        }

        /// <summary>
        /// Marshaled size is 1664 bytes: 8 for the two leading uints, 3×512 for the three 256-char
        /// names, 12 for SerialNumber, GaugeIC and ECChipID, 72 for the 18 uints from DesignVoltage
        /// to CycleCount, 32 for SymptomCode and 4 for ErrorCode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientBatteryInfo2
        {
            public uint InitializeWinIo;
            public uint HealthyTableVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String ManufactureName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String DeviceName;
            public uint SerialNumber;
            public uint GaugeIC;
            public uint ECChipID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String ECChipName;
            public uint DesignVoltage;
            public uint CellCount;
            public uint EstimatedChargeRemaining;
            public uint CellVoltage1;
            public uint CellVoltage2;
            public uint CellVoltage3;
            public uint CellVoltage4;
            public uint ACStatus;
            public uint Current;
            public uint Rsoc;
            public uint Temperature;
            public uint SafetyStatus;
            public uint PFStatus;
            public uint DesignedCapacity;
            public uint FullChargedCapacity;
            public uint RemainCapacitty;
            public uint Voltage;
            public uint CycleCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
            public int ErrorCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientBatteryStatus
        {
            public int IsCharging;
            public int IsDisCharging;
            public int IsPowerOnline;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
            public int ErrorCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientBatteryTest
        {
            public int RetentionRate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
            public int ErrorCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientBluetoothTest
        {
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        /// <summary>
        /// LogicalDisk is a 4-char inline field, so at most 3 characters of the drive name come
        /// back. The other volume result structs below share this field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientDefragAnalyse
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public String LogicalDisk;
            public CLIENT_DEFRAG_ANALYSE_STATE State;
            public int Progress;
            public int FragmentedSpace;
            public int IsStop;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientDefragVolume
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public String LogicalDisk;
            public CLIENT_DEFRAG_VOLUME_STATE State;
            public int Progress;
            public int IsStop;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientDiskCheckVolume
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public String LogicalDisk;
            public CLIENT_DSKCHK_VOLUME_STATE State;
            public int IsStop;
            public int Progress;
            public int BadSectors;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientDiskFixVolume
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public String LogicalDisk;
            public CLIENT_DSKFIX_VOLUME_STATE State;
            public int IsStop;
            public int Progress;
            public int NextRestartFix;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        /// <summary>
        /// DiskID is 32 chars wide, matching ClientLocalDiskInfo.DiskID. An ID taken from the disk
        /// enumeration therefore fits when it is echoed back here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientHDDTest
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String DiskID;
            public CLIENT_HDD_TEST_STATE State;
            public int ReadProgress;
            public int ErrorCode;
            public int IsStop;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientHWFANTest2
        {
            public Client_FAN_TEST_STATE2 State;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
            public int IsStop;
            public int Progress;
            public int IsSuspend;
        }

        /// <summary>
        /// Marshals to 1356 bytes: 512 for Model, 512 for PNPDeviceID, 64 for DiskID, 4 each for
        /// Type, TotalSize and LogicalDiskCount, and 256 for the 16 inline logical entries. The
        /// 16-slot arrays in the enumeration wrappers therefore span 21696 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientLocalDiskInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String Model;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String PNPDeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String DiskID;
            public CLIENT_LOCAL_DISK_TYPE Type;
            public uint TotalSize;
            public int LogicalDiskCount;
            /// <summary>
            /// ByValArray keeps all 16 entries inline, whatever LogicalDiskCount says. Entries past
            /// that count are whatever the native side left there.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public ClientLogicalDiskInfo[] LogicalDisk;
        }

        /// <summary>
        /// Marshals to 16 bytes per entry: 8 for the 4-char Name and 4 each for TotalSize and
        /// FreeSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientLogicalDiskInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public String Name;
            public uint TotalSize;
            public uint FreeSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientMemoryTest
        {
            public CLIENT_HWMEMORY_TEST_STATE State;
            public int Progrsss;
            public int BadBlockCount;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientPingTest2
        {
            public CLIENT_PING_TEST_STATE2 State;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
            public int StopTest;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String HostName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientProblemDevice
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String DeviceHWID;
            public uint ProblemCode;
        }

        /// <summary>
        /// Four 128-char strings take 1024 bytes and the four uints add 16, for 1040 bytes per
        /// entry. The 20-slot array in ProcessPerfEnum is therefore 20800 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientProcessPerf
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String InstanceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String ProcessName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String UserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String Description;
            public uint ProcessId;
            public uint CPUUsage;
            public uint MemoryUse;
            public uint IOData;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientSSDTest
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String DiskID;
            public Client_SSD_TEST_STATE State;
            public int ReadProgress;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
            public int IsStop;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientSystemPerf
        {
            public int MemoryUsage;
            public int ProcessorUsage;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String MemSymptomCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String CPUSymptomCode;
        }

        /// <summary>
        /// Two 256-char strings plus the int State give 1028 bytes per task. TaskSchedulerEnum
        /// reallocates an array of these when more than 16 tasks are reported.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientTaskScheduler
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String Name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String Folder;
            public int State;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientWifiSignalQuality2
        {
            public int SignalQuality;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientWifiStandardMatch2
        {
            public int Match;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientWifiTest
        {
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientWifiTest2
        {
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String SymptomCode;
        }

        /// <summary>
        /// The only result layout here without SymptomCode or ErrorCode, so its State and Progress
        /// are the only signals of how the repair went.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct Client_SWSysFileRepair
        {
            public Client_SYSFILEREPAIR_STATE2 State;
            public int IsStop;
            public int Progress;
        }

        /// <summary>
        /// Prefers ServiceVersionGet2. If that throws, the catch falls back to ServiceVersionGet,
        /// and the finally block calls ServiceVersionGet again whenever the version is still empty.
        /// For example, if the second entry point is missing and the first returns an empty string,
        /// the first is called twice. An exception from ServiceVersionGet itself propagates to the
        /// caller.
        /// </summary>
        public String ServiceVersion()
        {
            string version = "";
            try
            {
                version = ServiceVersionGet2();
            }
            catch (Exception)
            {
                version = ServiceVersionGet();
            }
            finally
            {
                if (String.IsNullOrEmpty(version))
                {
                    version = ServiceVersionGet();
                }
            }

            if (version.Equals("2.0.9.1"))
            {
                version = "2.0.11";
            }
            else if (version.Equals("2.0.9.2"))
            {
                version = "2.0.12";
            }
            else if (version.Equals("2.0.9.3"))
            {
                version = "2.0.13";
            }
            return version;
        }

        /// <summary>
        /// System fan support and speed come from their own entry points, separate from the CPU and
        /// GPU fan speed calls.
        /// </summary>
        public int GetSystemFanSupportStatus()
        {
            return ClientGetSystemFanIsSupport();
        }
        public int GetSystemFanSpeeds()
        {
            return ClientGetSystemFanSpeed();
        }

        /// <summary>
        /// Starts a native save of the EC log and returns its status code. There is no result or
        /// stop call on this interface.
        /// </summary>
        public int SaveEcLogStartAsync()
        {
            return ClientSaveEcLogStartAsync();
        }

        /// <summary>
        /// Both calls return raw native ints. The extend call is exposed separately from the
        /// initial attempt so a caller can renew the claim after getting it.
        /// </summary>
        public int TrySetServiceOccupied()
        {
            return ClientTrySetServiceOccupied();
        }
        public int ExtendServiceOccupied()
        {
            return ClientExtendServiceOccupied();
        }

        /// <summary>
        /// Only symptomCode is returned. The antiVirusAppsName buffer is sized to 256 for the
        /// native call, but its contents are not passed back.
        /// </summary>
        public String AntiVirusAppsScan()
        {
            StringBuilder symptomCode = new StringBuilder();
            StringBuilder antiVirusAppsName = new StringBuilder(256);

            ClientAntiVirusAppsScan(symptomCode, antiVirusAppsName);
            return symptomCode.ToString();
        }

        /// <summary>
        /// The length passed is (buffer.Length + 1) * 2, so a 10-byte buffer is sent with a length
        /// of 22. A null buffer throws before the native call when Length is read.
        /// </summary>
        public int VerifyLocalServerCommand(Byte[] buffer)
        {
            return ClientVerifyLocalServerCommand((buffer.Length + 1) * 2, buffer);
        }
    }
}
