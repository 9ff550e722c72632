/*
 * Serves a local HTTP diagnosis API and keeps the machine facts it depends on. DiagnosisManager
 * takes each request through HandleCommand, reads the JSON body, and under one lock moves a state
 * machine among ReadyForTest, Testing, TestStopping, TestFinished and Invalid while it lists
 * scenarios, starts or stops a hardware test, or returns results. DiagnosisRoot gathers hardware
 * and service data into static fields in Initial, which the manager's constructor calls and which
 * GetScenarios calls again after an Invalid state. The g_serVersion string gates the request path
 * and several detection branches. While a test runs, a one-second timer checks that the process
 * owning the request's connection still exists, and the scenario's test utilities raise completion
 * and stop events that reset the state under the same lock.
 */
using SolveZa.Helper;
using SolveZa.Manager;
using SolveZa.Services.DiagnosisService.Utils;
using MelleTro.Model;
using MelleTro.Model.HwTest;
using MelleTro.Model.Inspect;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Windows.Data.Json;

namespace SolveZa.DiagnosisService
{
    /// <summary>
    /// Process-wide singleton reached through Instance; one state machine here serves every HTTP
    /// client.
    /// </summary>
    public class DiagnosisManager
    {
        /// <summary>
        /// Lazy with no factory calls the public parameterless constructor on first access, so
        /// discovery and timer setup run once, on the first use of Instance, with default
        /// thread-safe initialization.
        /// </summary>
        private static Lazy<DiagnosisManager> lazyInstance = new Lazy<DiagnosisManager>();
        public static DiagnosisManager Instance
        {
            get => lazyInstance.Value;
        }
        private string className = "DiagnosisManager";
        /// <summary>
        /// Static watchdog timer, created once by the constructor, started when a test starts, and
        /// stopped by StopTest and by SetStateTestFinished.
        /// </summary>
        internal static System.Timers.Timer checkProcessActiveTimer = null;

        public readonly SemaphoreSlim semaphoreDiagnosisServiceRequest = new SemaphoreSlim(1, 1);
        public readonly TimeSpan RequestTimeOut = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Guards _currentState and _currentScenario across HandleCommand and the stop and
        /// completion handlers that the test utilities raise.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// Transitions: ReadyForTest to Testing on StartTest; Testing to TestStopping on StopTest,
        /// then to ReadyForTest on the stop event; Testing to TestFinished on the completion event,
        /// then to ReadyForTest after one result read; Invalid when no service version is found.
        /// </summary>
        private State _currentState;
        /// <summary>
        /// Null until a StartTest matches a scenario; Testing is entered only after it is set, and
        /// StopTest returns early outside Testing.
        /// </summary>
        private InspectItem _currentScenario;

        /// <summary>
        /// PID of the process that owns the TCP connection which started the test; the watchdog
        /// polls it.
        /// </summary>
        private int _browserPID;

        /// <summary>
        /// Runs full hardware and service discovery before any request is handled. If Initial
        /// throws, the state assignment and timer creation are skipped and only the log entry
        /// remains.
        /// </summary>
        public DiagnosisManager()
        {
            try
            {
                DiagnosisRoot.Instance.Initial();
                _currentState = State.ReadyForTest;

                if (checkProcessActiveTimer == null)
                {
                    // Interval of 1000 ms. AutoReset defaults to true, so once started the timer
                    // fires every second until it is stopped.
                    checkProcessActiveTimer = new System.Timers.Timer(1000);
                    checkProcessActiveTimer.Elapsed += CheckProcessActive_Elapsed;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Stops the test once the process that started it no longer exists. StopTest ignores the
        /// call unless the state is still Testing.
        /// </summary>
        private void CheckProcessActive_Elapsed(object sender, ElapsedEventArgs e)
        {          
            if (!IsProcessRunning(_browserPID))
            {
                LogManager.WriteLine(className, $"ProcessID({_browserPID}) not exist, stop test.");
                StopTest();
            }
        }

        /// <summary>
        /// Handles one HTTP request. Every path writes the outcome code to resultJObject["Action"].
        /// Because GetScenarios and GetTestResult replace the whole object through ref, that key
        /// must be written last, as it is.
        /// </summary>
        public void HandleCommand(HttpListenerRequest request, ref JObject resultJObject)
        {
            // Finds the PID that owns the client's TCP connection. It is read through .Value only
            // when the request starts a test.
            var browserPID = TcpConnectionHelper.Instance.FindProcessID(request.RemoteEndPoint, request.LocalEndPoint);
            string result = ActionResult.SUCCESS;

            // Refreshes the service version on every request. An empty version rejects the request
            // before the body is read and sets Invalid; the next GetScenarios re-runs Initial to
            // leave that state.
            DiagnosisRoot.Instance.GetServersion();
            if (string.IsNullOrEmpty(DiagnosisRoot.g_serVersion))
            {
                _currentState = State.Invalid;
                result = ActionResult.FAIL_ServiceError;
                LogManager.WriteLine(className, "ActionResult = " + ActionResult.FAIL_ServiceError);
                resultJObject["Action"] = result;
                return;
            }

            string jsonString;
            // Reads the body as UTF-8. Disposing the reader also closes the request's input
            // stream.
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                jsonString = reader.ReadToEnd();
                LogManager.WriteLine(className, $"Received Request: [{jsonString}]");
            }

            try
            {
                // One lock covers parsing and the whole switch, so state checks and updates cannot
                // interleave with the stop and completion handlers, which take the same lock.
                lock (_lockObject)
                {
                    var requestJson = JsonObject.Parse(jsonString);
                    // Malformed JSON or a missing Method key throws into the catch below, and the
                    // request is answered with FAIL_WrongParamter.
                    switch (ActionIndex.map[requestJson.GetNamedString("Method")])
                    {
                        // Scenarios can be listed only when no test is running, stopping or
                        // waiting for its result to be read. Listing from Invalid re-runs Initial
                        // first, and a successful listing leaves the state ReadyForTest.
                        case Action.GetScenarios:
                            if (_currentState == State.Testing)
                                result = ActionResult.FAIL_Testing;
                            else if (_currentState == State.TestStopping)
                                result = ActionResult.FAIL_TestStopping;
                            else if (_currentState == State.TestFinished)
                                result = ActionResult.FAIL_TestComplete;
                            else
                            {
                                if (_currentState == State.Invalid)
                                    DiagnosisRoot.Instance.Initial();
                                GetScenarios(ref resultJObject);
                                _currentState = State.ReadyForTest;
                            }
                            break;

                        case Action.StartTest:
                            if (_currentState != State.ReadyForTest)
                            {
                                result = ActionResult.FAIL_StateError;
                                break;
                            }

                            // Any nonzero return from the service rejects the start, and the state
                            // stays ReadyForTest.
                            if (DiagnosisRoot.Instance.TrySetServiceOccupied() != 0)
                            {
                                result = ActionResult.FAIL_ServiceOccupied;
                                break;
                            }


                            // website, domain and Scenario are required, because GetNamedString
                            // throws on a missing key; a missing TestItems array throws in the
                            // same way.
                            string website = requestJson.GetNamedString("website");
                            string domain = requestJson.GetNamedString("domain");
                            string scenario = requestJson.GetNamedString("Scenario");
                            List<string> testItems = new List<string>();
                            foreach (var item in requestJson.GetNamedArray("TestItems"))
                            {
                                // Array elements turn into JSON text with their quotes, so the
                                // quotes are stripped: the element "CPU" becomes CPU before names
                                // are compared.
                                testItems.Add(item.ToString().Replace("\"", ""));
                            }

                            //Get current scenario
                            _currentScenario = null;
                            // Matches the scenario by exact, case-sensitive comparison with
                            // MainBtnText. The first match wins, and no match gives
                            // FAIL_WrongParamter.
                            foreach (var inspect in DiagnosisRoot.g_InspectColle)
                            {
                                if (scenario == inspect.MainBtnText)
                                {
                                    _currentScenario = inspect;
                                    break;
                                }
                            }

                            if (_currentScenario != null)
                            {
                                _currentState = State.Testing;
                                // Rebuilds the chosen scenario's full item list; the lines below
                                // filter it down to the requested names.
                                _currentScenario.TestItemColle = HwInspect_TestItemUtils.GetInstance().GetTestColle(_currentScenario);
                                ObservableCollection<HwTestItem> specifiedTestItemColle = new ObservableCollection<HwTestItem>();

                                // For Customized, the requested names select from the scenario's
                                // own items, and a SystemCheck entry expands into six sub-items,
                                // or five when g_HasHdd is false and the defragment item is left
                                // out. Each sub-item takes the current count as its index: with
                                // SystemCheck requested first and an HDD present, the indexes run
                                // 0 through 5.
                                if (_currentScenario.MainBtnText == ScenarioName.Customized)
                                {
                                    foreach (var testitem in _currentScenario.TestItemColle)
                                    {
                                        if (testItems.Exists((name) => name == testitem.name))
                                        {
                                            if (testitem.name == TestItemName.SystemCheck)
                                            {
                                                specifiedTestItemColle.Add(new DriverTestItem(specifiedTestItemColle.Count));
                                                specifiedTestItemColle.Add(new HddUsageTestItem(specifiedTestItemColle.Count));
                                                specifiedTestItemColle.Add(new ProcessItem(specifiedTestItemColle.Count));
                                                if (DiagnosisRoot.g_HasHdd)
                                                    specifiedTestItemColle.Add(new HddDefragTestItem(specifiedTestItemColle.Count));
                                                specifiedTestItemColle.Add(new TaskTestItem(specifiedTestItemColle.Count));
                                                specifiedTestItemColle.Add(new BootTestItem(specifiedTestItemColle.Count));
                                            }
                                            else
                                            {
                                                specifiedTestItemColle.Add(testitem);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Other scenarios take their requested items from the last
                                    // entry of g_InspectColle, which is treated here as the
                                    // Customized scenario. Names are therefore matched against
                                    // that list, not against the chosen scenario's own items.
                                    var CustomizedScenario = DiagnosisRoot.g_InspectColle[DiagnosisRoot.g_InspectColle.Count() - 1];
                                    foreach (var testitem in CustomizedScenario.TestItemColle)
                                    {
                                        if (testItems.Exists((name) => name == testitem.name))
                                        {
                                            specifiedTestItemColle.Add(testitem);
                                        }
                                    }
                                }

                                // If no requested name matched, the request fails and the state
                                // returns to ReadyForTest.
                                if (specifiedTestItemColle.Count() == 0)
                                {
                                    _currentState = State.ReadyForTest;
                                    result = ActionResult.FAIL_WrongParamter;
                                    break;
                                }

                                // Order matters. The filtered list must be in place before Init.
                                // The completion handler is attached before Start, so a test that
                                // finishes quickly still moves the state. Website and domain are
                                // stored before the run begins.
                                _currentScenario.TestItemColle = specifiedTestItemColle;
                                _currentScenario.TestUtils.Init(_currentScenario.TestItemColle);
                                _currentScenario.TestUtils.HwTestComplete += SetStateTestFinished;
                                DiagnosisRoot.Instance.SetWebsiteAndDomain(website, domain);
                                _currentScenario.TestUtils.Start();
                                // The PID is stored and the watchdog started only after Start
                                // returns; .Value requires that FindProcessID returned a value.
                                _browserPID = (int)browserPID.Value;                                
                                checkProcessActiveTimer.Start();
                            }
                            else
                            {
                                result = ActionResult.FAIL_WrongParamter;
                                break;
                            }
                            break;

                        // Stopping is valid only while Testing. StopTest moves to TestStopping,
                        // and the stop event later returns the state to ReadyForTest.
                        case Action.StopTest:
                            if (_currentState != State.Testing)
                                result = ActionResult.FAIL_StateError;
                            else
                            {
                                StopTest();
                            }
                            break;

                        // Results can be read during a test and after it. The first read after
                        // TestFinished returns the state to ReadyForTest, so later reads fail with
                        // FAIL_StateError until a new test is started.
                        case Action.GetTestResult:
                            if (_currentState == State.Testing || _currentState == State.TestFinished)
                            {
                                GetTestResult(ref resultJObject);
                                if (_currentState == State.TestFinished)
                                    _currentState = State.ReadyForTest;
                            }

                            else
                                result = ActionResult.FAIL_StateError;
                            break;

                        default:
                            result = ActionResult.FAIL_WrongParamter;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in parsing or in the switch is reported to the client as
                // FAIL_WrongParamter.
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                result = ActionResult.FAIL_WrongParamter;
            }

            resultJObject["Action"] = result;
        }

        /// <summary>
        /// Rebuilds the scenario collection and replaces the caller's whole result object with its
        /// serialized form. On failure the object is left unchanged and the error is only logged.
        /// </summary>
        public void GetScenarios(ref JObject resultJObject)
        {
            try
            {
                DiagnosisRoot.Instance.InitInspectItemcollo();
                Scenarios s = new Scenarios(DiagnosisRoot.g_InspectColle);
                resultJObject = JObject.FromObject(s);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Called from a request or from the watchdog; does nothing outside Testing. The watchdog
        /// is stopped first so it cannot call again, and the stop handler is subscribed before Stop
        /// so the stop event moves the state to ReadyForTest.
        /// </summary>
        public void StopTest()
        {
            if (_currentState != State.Testing)
                return;

            checkProcessActiveTimer.Stop();

            _currentState = State.TestStopping;
            _currentScenario.TestUtils.HwTestStop += SetStateTestStopped;
            _currentScenario.TestUtils.Stop();
        }

        /// <summary>
        /// Stop-event handler: returns the state to ReadyForTest and unsubscribes itself, so the
        /// subscription made by the next StopTest is the only one.
        /// </summary>
        private void SetStateTestStopped()
        {
            lock (_lockObject)
            {
                _currentState = State.ReadyForTest;
                _currentScenario.TestUtils.HwTestStop -= SetStateTestStopped;
            }
        }

        /// <summary>
        /// Completion handler: stops the watchdog, marks TestFinished so one GetTestResult can read
        /// the outcome, and unsubscribes itself so the next StartTest adds the only subscription.
        /// </summary>
        private void SetStateTestFinished()
        {
            lock (_lockObject)
            {
                checkProcessActiveTimer.Stop();
                _currentState = State.TestFinished;
                _currentScenario.TestUtils.HwTestComplete -= SetStateTestFinished;
            }
        }

        /// <summary>
        /// Serializes the current scenario's items into a new object that replaces the caller's.
        /// HandleCommand calls it only in Testing or TestFinished, states that are reached only
        /// after _currentScenario has been set.
        /// </summary>
        public void GetTestResult(ref JObject resultJObject)
        {
            try
            {
                TestItemResults tr = new TestItemResults(_currentScenario);
                resultJObject = JObject.FromObject(tr);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// S mode is checked before the version. The cached g_serVersion is read without being
        /// refreshed, and any exception reports the service as not available.
        /// </summary>
        public DiagnosisServiceStatus GetServiceStatus()
        {
            DiagnosisServiceStatus status = DiagnosisServiceStatus.AVAILABLE;

            try
            {
                if (SysInfoHelper.IsWindowsInSMode())
                    status = DiagnosisServiceStatus.NOTSUPPORT;
                else if (string.IsNullOrEmpty(DiagnosisRoot.g_serVersion))
                    status = DiagnosisServiceStatus.SERVICENOTAVAILABLE;
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                status = DiagnosisServiceStatus.SERVICENOTAVAILABLE;
            }

            LogManager.WriteLine(className, $"GetServiceStatus: return [{status}]");
            return status;
        }

        /// <summary>
        /// GetProcessById throws ArgumentException when no process has that id, which counts as not
        /// running. Any other error counts as running, so an uncertain check does not stop the
        /// test.
        /// </summary>
        private bool IsProcessRunning(int pid)
        {
            try
            {
                Process proc = Process.GetProcessById(pid);
                return !proc.HasExited;
            }
            catch (ArgumentException)
            {
                LogManager.WriteLine(className, "PID not exist.");
                return false;
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, $"錯誤：{ex.Message}");
                return true;
            }
        }
    }

    /// <summary>
    /// Lazily created singleton whose data lives mostly in static g_ fields read across the
    /// program. Initial fills them in a fixed order because later probes read values set by earlier
    /// ones.
    /// </summary>
    public class DiagnosisRoot
    {
        public delegate void OnRecieveWuInfo();
        public delegate void OnRecieveLatestInfo();
        public delegate void OnRecieveEssentialInfo();
        public event OnRecieveWuInfo HwRecieveWuInfo;
        public event OnRecieveLatestInfo HwRecieveLatestInfo;
        public event OnRecieveEssentialInfo HwRecieveEssentialInfo;

        private static Lazy<DiagnosisRoot> lazyInstance = new Lazy<DiagnosisRoot>();
        public static DiagnosisRoot Instance
        {
            get => lazyInstance.Value;
        }

        private string className = "DiagnosisRoot";
        /// <summary>
        /// Shared hardware-test wrapper through which every probe, the version query and the
        /// occupancy calls go.
        /// </summary>
        private ASHWTest test = ASHWTest.GetInstance();
        /// <summary>
        /// InitInspectItemcollo replaces this collection instead of only clearing it, so code
        /// holding the old reference does not see the new items. StartTest treats the last element
        /// as the Customized scenario.
        /// </summary>
        public static ObservableCollection<InspectItem> g_InspectColle = new ObservableCollection<InspectItem>();
        internal static System.Timers.Timer worktimer = null;
        internal static string g_modelName = string.Empty;
        /// <summary>
        /// Empty when no version was obtained. g_serVersionInt holds the same text with the dots
        /// removed, for example 2.0.13 becomes 2013.
        /// </summary>
        internal static string g_serVersion = string.Empty;
        internal static int g_serVersionInt = 0;
        internal static string g_pcTypeHex = string.Empty;
        internal static int g_isMB = -1;
        internal static string g_oemstring2 = string.Empty;
        internal static string g_productName = string.Empty;
        internal static string g_SerialNumber = string.Empty;
        internal static bool g_bSupportBatteryTest = true;
        internal static string g_website = string.Empty;
        internal static string g_domain = string.Empty;
        /// <summary>
        /// Each count stays -1 until its fetch stores a value. GetWuInfo sets g_WuCount to 0 before
        /// searching and again on failure.
        /// </summary>
        internal static int g_LatestCount = -1;
        internal static int g_EssentialCount = -1;
        internal static int g_WuCount = -1;
        internal static int g_FanCounts = 0;
        internal static int g_IsSupportFan = 0;
        internal static string g_strBatteryHex = string.Empty;
        internal static string g_wlanInfoHex = string.Empty;
        internal static string g_BTInfoHex = string.Empty;
        internal static bool g_HasHdd = true;
        internal static bool g_HasSSD = true;
        //不要動,no touch below
        internal static int g_hwAllchkIndex = 0;
        internal static int g_oneClickIndex = 0;

        public DiagnosisRoot()
        {

        }                

        /// <summary>
        /// InitDiagInfo fills g_serVersion and g_serVersionInt, which the product-name check,
        /// UpdateSysInfo and the Wi-Fi and Bluetooth branch all read. g_pcTypeHex and g_productName
        /// must be set before UpdateSysInfo's fan check.
        /// </summary>
        public void Initial()
        {
            InitDiagInfo();
            GetPCModelName();
            GetPcType();
            // The product name is read only for pcType text "3" on versions above 2030;
            // UpdateSysInfo uses it to decide about fans.
            if (g_pcTypeHex.Equals("3") && g_serVersionInt > 2030)
            {
                GetOemstring2andProductname();
            }
            UpdateSysInfo();
            // Services below 2030 are probed by running the Wi-Fi and Bluetooth tests and storing
            // their error codes in hex. Newer ones use driver-presence calls, and the fixed hex
            // values are written only when a call returns 1; otherwise the fields keep their
            // earlier value.
            if (g_serVersionInt < 2030)
            {
                GetWlanIsExist();
                GetBTInfoHex();
            }
            else
            {
                int isExist = test.IsExistBTDriver2();
                int isWlanExist = test.IsExistWlanDriver2();
                if (isExist == 1)                
                    g_BTInfoHex = "4001";
                
                if (isWlanExist == 1)
                {
                    g_wlanInfoHex = "3001";
                }
            }
                

            GetDiskInfo();
            GetComputerSerNumber();
            InitInspectItemcollo();

            // Version-polling timer is created once with a 10-second interval. It stays disabled
            // until PullingServiceVersion enables it.
            if (worktimer == null)
            {
                worktimer = new System.Timers.Timer(10000);
                worktimer.Elapsed += Worktimer_Elapsed;
            }

        }

        private void InitDiagInfo()
        {
            try
            {
                GetServersion();
                g_isMB = test.IsMotherBoard();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }            
        }

        private void GetPCModelName()
        {
            try
            {
                MelleTro.WMI.WMIQuery.Instance.GetSysInfo();
                g_modelName = MelleTro.WMI.WMIQuery.Instance.GetModelName();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        private void GetPcType()
        {
            try
            {
                // Stores the type as lowercase hex text, for example 3 gives "3" and 26 gives
                // "1a"; other checks compare against that text.
                g_pcTypeHex = Convert.ToString(test.GetPCType2(), 16);
                LogManager.WriteLine(className, $"Current pcType:{g_pcTypeHex}");
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            
        }

        private void UpdateSysInfo()
        {
            try
            {
                LogManager.WriteLine(className, $"UpdateSysInfo Start");
                // Fans are assumed present except on pcType "3", where only product names
                // containing MINIPC keep them.
                bool isFanExist = true;
                if (g_pcTypeHex.Equals("3"))
                {
                    isFanExist = false;
                    if (!string.IsNullOrEmpty(g_productName) && g_productName.Contains("MINIPC"))
                        isFanExist = true;
                }

                // The fan count is queried only when fans are assumed, the model matches none of
                // the listed names, the version starts with '2', and its number is at least 2026
                // and not 208; otherwise g_FanCounts keeps its value. When the earlier conditions
                // hold and g_serVersion is empty, [0] throws, the catch logs it, and
                // GetBatteryInfo is skipped.
                if (isFanExist && !g_modelName.Contains("FX505") &&
                    !g_modelName.Contains("FX705") &&
                    !g_modelName.Contains("UX534FAC") &&
                    !g_modelName.Contains("UX533FN") &&
                    !g_modelName.Contains("MJ401TA") &&
                    !g_modelName.Contains("UX534FA") &&
                    g_serVersion[0].Equals('2') && g_serVersionInt >= 2026 && g_serVersionInt != 208)
                {
                    g_FanCounts = test.GetFanCounts2();
                    LogManager.WriteLine(className, $"g_FanCounts =  {g_FanCounts}");
                }
                

                GetBatteryInfo();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }

            LogManager.WriteLine(className, $"UpdateSysInfo Over");
        }

        private void GetBatteryInfo()
        {
            try
            {
                // Keeps the battery status error code as lowercase hex text.
                g_strBatteryHex = Convert.ToString(test.BatteryStatusGet().ErrorCode, 16);
                LogManager.WriteLine(className, "g_strBatteryHex = " + g_strBatteryHex);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        private void GetOemstring2andProductname()
        {
            try
            {
                g_oemstring2 = test.GetOemStringTwo2();
                g_productName = test.GetProductName2();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        private void GetWlanIsExist()
        {
            try
            {
                g_wlanInfoHex = Convert.ToString(test.WifiHWTestStart().ErrorCode, 16);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        private void GetBTInfoHex()
        {
            try
            {
                g_BTInfoHex = Convert.ToString(test.BluetoothHWTestStart().ErrorCode, 16);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        public void GetComputerSerNumber()
        {
            try
            {
                MelleTro.WMI.WMIQuery.Instance.GetSysInfo();
                g_SerialNumber = MelleTro.WMI.WMIQuery.Instance.GetSerialNumber();
                LogManager.WriteLine(className, $"Current ComputerSerNumber:{g_SerialNumber}");
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        private DiskInfoUtils DiskInfo()
        {
            return new DiskInfoUtils(test);
        }

        /// <summary>
        /// Version 1.x services set the flags from HasNonHDD and HasNonSSD, all others from HasHDD
        /// and HasSSD. Both flags start as true and keep their value if the probe throws. g_HasHdd
        /// decides whether StartTest adds the defragment item.
        /// </summary>
        private void GetDiskInfo()
        {
            try
            {
                if (string.IsNullOrEmpty(g_serVersion))
                    GetServersion();
                DiskInfoUtils utils = DiskInfo();
                if (g_serVersion[0].Equals('1'))
                {
                    g_HasHdd = utils.HasNonHDD;
                    g_HasSSD = utils.HasNonSSD;
                }
                else
                {
                    g_HasHdd = utils.HasHDD;
                    g_HasSSD = utils.HasSSD;
                }

                LogManager.WriteLine(className, "HasHdd:" + g_HasHdd.ToString() + "////HasSSD:" + g_HasSSD.ToString());
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// True if any scenario reports IsTesting; false for an empty collection.
        /// </summary>
        public bool CheckTestingStatus()
        {
            bool test = false;
            for (int item = 0; item < g_InspectColle.Count; item++)
            {
                if (g_InspectColle[item].IsTesting)
                {
                    test = true;
                    break;
                }
            }
            return test;
        }
        /// <summary>
        /// Requires Initial to have run first, because worktimer is created there.
        /// </summary>
        public void PullingServiceVersion(bool bEnable)
        {
            worktimer.Enabled = bEnable;
        }

        private void Worktimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetServersion();
        }

        public void GetServersion()
        {
            try
            {
                g_serVersion = test.ServiceVersionGet2();
            }
            catch (Exception)
            {
                g_serVersion = test.ServiceVersionGet();
            }
            finally
            {
                if (string.IsNullOrEmpty(g_serVersion))
                    g_serVersion = test.ServiceVersionGet();
            }

            if (g_serVersion.Equals("2.0.9.1"))
            {
                g_serVersion = "2.0.11";
            }
            else if (g_serVersion.Equals("2.0.9.2"))
            {
                g_serVersion = "2.0.12";
            }
            else if (g_serVersion.Equals("2.0.9.3"))
            {
                g_serVersion = "2.0.13";
            }

            if (!string.IsNullOrEmpty(g_serVersion))
            {
                int.TryParse(g_serVersion.Replace(".", ""), out g_serVersionInt);
                LogManager.WriteLine(className, $"Server Version =  {g_serVersion}, Server Number = {g_serVersionInt}");
            }
            else
                LogManager.WriteLine(className, "Can't get service version!!");
        }

        /// <summary>
        /// Runs GetWuInfo on the thread pool and waits at most timeoutSecond seconds. The event
        /// fires in both cases, so after a timeout listeners read whatever g_WuCount holds then,
        /// and the search keeps running in the background.
        /// </summary>
        public async Task GetWuInfoWithTimeout(int timeoutSecond, CancellationToken cancellationToken = default)
        {
            var task = Task.Run(() => GetWuInfo());

            if (await Task.WhenAny(task, Task.Delay(timeoutSecond * 1000)) == task)
            {
                LogManager.WriteLine(className, $"Recieve windows update count = {g_WuCount}");
            }
            else
            {
                LogManager.WriteLine(className, $"Recieve windows update timeout");
            }

            HwRecieveWuInfo?.Invoke();
        }

        /// <summary>
        /// Has no await, so the Windows Update search runs synchronously on the calling thread. It
        /// counts updates that are not yet installed using an online search, and any failure leaves
        /// the count at 0.
        /// </summary>
        public async Task GetWuInfo()
        {
            LogManager.WriteLine(className, "g_WuCount Start");
            try
            {
                g_WuCount = 0;

                WUApiLib.UpdateSession u = new WUApiLib.UpdateSession();
                WUApiLib.IUpdateSearcher s = u.CreateUpdateSearcher();
                s.Online = true;
                WUApiLib.ISearchResult r = s.Search("IsInstalled=0");
                g_WuCount = r.Updates.Count;
                LogManager.WriteLine(className, "g_WuCount Count:" + g_WuCount.ToString());
            }
            catch (Exception ex)
            {
                g_WuCount = 0;
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fetches the live-update count and raises its event on a pool thread, using g_website and
        /// g_domain, which SetWebsiteAndDomain supplies. Exceptions from the work reach the await
        /// and are logged, and the event is then not raised.
        /// </summary>
        public async Task GetLiveupdateInfo()
        {

            try
            {
                await Task.Run(() =>
                {
                    g_EssentialCount = UpdateService.UpdateHelper.GetLiveUpdateInfo(g_website, g_domain);
                    HwRecieveEssentialInfo?.Invoke();
                });
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs synchronously. The event fires only when the count was fetched without an
        /// exception.
        /// </summary>
        public void GetLatestInfo()
        {
            try
            {
                g_LatestCount = UpdateService.UpdateHelper.GetLatestInfo();
                HwRecieveLatestInfo?.Invoke();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        public void SetWebsiteAndDomain(string website, string domain)
        {
            g_website = website;
            g_domain = domain;
        }

        /// <summary>
        /// Clear empties the old collection in place, so observers of that instance see it emptied,
        /// and then the field points to a newly built collection. If building throws, the field
        /// keeps the cleared, empty collection.
        /// </summary>
        public void InitInspectItemcollo()
        {
            try
            {
                g_InspectColle.Clear();
                HwInspect_ModelSet hw = new HwInspect_ModelSet();
                g_InspectColle = hw.GetCollection();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the service's occupancy result unchanged; StartTest treats any nonzero value as
        /// a refusal.
        /// </summary>
        public int TrySetServiceOccupied()
        {
            return test.TrySetServiceOccupied();
        }

        public int ExtendServiceOccupied()
        {
            return test.ExtendServiceOccupied();
        }
    }
}
