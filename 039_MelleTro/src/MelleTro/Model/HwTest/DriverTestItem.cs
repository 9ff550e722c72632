/*
 * Checks device drivers and pending Windows Update and Live Update counts, and reports problem
 * drivers and a suggestion status. Start repairs drivers through the hardware test object, records
 * devices that still report a problem code, subscribes to three events on DiagnosisRoot and starts
 * the update queries. Each handler sets a flag, unsubscribes itself and advances progress, and
 * Update calls Complete only once all three flags are set. Complete reads the global update counts
 * that Start reset to -1 and stores a name-sorted driver list as extraInfo.
 */
using SolveZa.DiagnosisService;
using SolveZa.Manager;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using MelleTro.Model;

namespace MelleTro.Model.HwTest
{
    [DataContract]
    class DriverTestItem : HwTestItem
    {
        private const string className = "DriverTestItem";
        [DataMember]
        private IList<ASRTProblemDevice> problemDeviceList;
        private bool bWuInfo;
        private bool bEssentialInfo;
        private bool bLatestInfo;
        /// <summary>
        /// Number of progress steps: 2 when g_isMB is 1, otherwise 4. Each step adds
        /// 100/TestItemCount by integer division, which is 50 or 25.
        /// </summary>
        private int TestItemCount;

        // 設定 Idnex, 初始化屬性
        public DriverTestItem(int _index = 0)
        {
            name = TestItemName.Driver;
            progress = 0;
            type = HwTestItem.Type.Adujst;
            index = _index;
            status = HwTestItem.TestStatus.Init;
            result = HwTestItem.ResultStatus.Normal;
            problemDeviceList = new List<ASRTProblemDevice>();
            // Default code, kept unless Start finds that DeviceDriverFix reports drivers.
            symptomCode = "HW_N_01";

            if (DiagnosisRoot.g_isMB == 1)
            {
                TestItemCount = 2;
            }
            else
            {
                TestItemCount = 4;
            }

        }

        // 測項清單 DriverTestItem 測試完後執行的動作
        public override void Complete()
        {
            try
            {
                status = HwTestItem.TestStatus.Finish;
                progress = 100;

                // Any positive pending count makes the result a suggestion, while the -1 set by
                // Start means no count arrived and leaves the result as it is. Result is never
                // reset to Normal here, so a suggestion set in Start survives.
                if (DiagnosisRoot.g_WuCount > 0 ||
                    DiagnosisRoot.g_EssentialCount > 0 ||
                    DiagnosisRoot.g_LatestCount > 0)
                {
                    result = HwTestItem.ResultStatus.Suggestion;
                }

                var driverInfoList = new DriverInfoList
                {
                    DIAG_HEADER_DRIVERLIST = new List<DriverInfo>()
                };
                if (problemDeviceList != null && problemDeviceList.Count > 0)
                {
                    // Copies the entries so the stored list keeps its original names, and replaces
                    // a null or empty name with "Unknown" so the comparison below never calls
                    // CompareTo on null.
                    List<ASRTProblemDevice> tempList = GetList(problemDeviceList);
                    // The negated comparison sorts names in descending order, so "Audio", "Camera"
                    // becomes "Camera", "Audio".
                    tempList.Sort((ASRTProblemDevice x, ASRTProblemDevice y) => { return -x.DeviceName.CompareTo(y.DeviceName); });
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        driverInfoList.DIAG_HEADER_DRIVERLIST.Add(new DriverInfo
                        {
                            DIAG_HEADER_DRIVER_NAME = tempList[i].DeviceName,
                            DIAG_HEADER_DRIVER_ERRORCODE = tempList[i].ProblemCode.ToString()
                        });
                    }

                }

                extraInfo = driverInfoList;
                LogManager.WriteLine(className, "DriverTestItem Test Item Compete.");

            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        /// <summary>
        /// 進行 DriverTestItem 項目的初始化動作
        /// </summary>
        /// <param name="test"> ATKAPI class (ASHWTest) </param>
        public async override void Start(Model.ASHWTest hwTest)
        {
            try
            {
                status = HwTestItem.TestStatus.Run;
                result = HwTestItem.ResultStatus.Normal;

                // Counts are reset so values from an earlier run cannot cause a suggestion in
                // Complete before new ones arrive.
                DiagnosisRoot.g_WuCount = -1;
                DiagnosisRoot.g_EssentialCount = -1;
                DiagnosisRoot.g_LatestCount = -1;
                bEssentialInfo = false;
                bLatestInfo = false;

                // A positive return from DeviceDriverFix makes Start list the problem drivers and
                // set the SW_DRIVER_01 suggestion; otherwise the list is left as it was.
                if (hwTest.DeviceDriverFix() > 0)
                {
                    GetProblemDriver(hwTest);
                    result = HwTestItem.ResultStatus.Suggestion;
                    symptomCode = "SW_DRIVER_01";
                }
                progress += 100/TestItemCount;


                // 連線 WU
                DiagnosisRoot.Instance.HwRecieveWuInfo += RecieveWuInfo;
                // The handler is attached before the query is awaited, so a reply raised during
                // the wait is not missed.
                await DiagnosisRoot.Instance.GetWuInfoWithTimeout(60);

                // 連線 Liveupdate
                DiagnosisRoot.Instance.HwRecieveLatestInfo += RecieveLatestInfo;
                DiagnosisRoot.Instance.HwRecieveEssentialInfo += RecieveEssentialInfo;
                // Both Live Update handlers are attached before the queries start, for the same
                // reason.
                await DiagnosisRoot.Instance.GetLiveupdateInfo();
                DiagnosisRoot.Instance.GetLatestInfo();  // get both Latest Info and Essential Info, and mark down record on Update()
            }
            catch (Exception)
            {
                // The method is async void, so exceptions from the awaited calls are seen only
                // here; they end the item as a service error with no log entry.
                status = HwTestItem.TestStatus.Finish;
                result = HwTestItem.ResultStatus.ServiceError;
            }
        }

        /// <summary>
        /// Each handler unsubscribes itself, so a repeated event does not add progress twice; with
        /// four steps, Start plus the three handlers reach 25 × 4 = 100.
        /// </summary>
        private void RecieveWuInfo()
        {
            bWuInfo = true;
            DiagnosisRoot.Instance.HwRecieveWuInfo -= RecieveWuInfo;
            progress += 100 / TestItemCount; // 50 or 25
            LogManager.WriteLine(className, string.Format("Recieve windows update count = {0}", DiagnosisRoot.g_WuCount));
        }

        private void RecieveEssentialInfo()
        {
            bEssentialInfo = true;
            DiagnosisRoot.Instance.HwRecieveEssentialInfo -= RecieveEssentialInfo;
            progress += 100 / TestItemCount; // 50 or 25
            LogManager.WriteLine(className, string.Format("Recieve Essential update count = {0}", DiagnosisRoot.g_EssentialCount));
        }

        private void RecieveLatestInfo()
        {
            bLatestInfo = true;
            DiagnosisRoot.Instance.HwRecieveLatestInfo -= RecieveLatestInfo;
            progress += 100 / TestItemCount; // 50 or 25
            LogManager.WriteLine(className, string.Format("Recieve Latest update count = {0}", DiagnosisRoot.g_LatestCount));
        }

        public async override Task Stop(Model.ASHWTest test)
        {
            await Task.Run(() =>
            {
                status = HwTestItem.TestStatus.Finish;
                result = HwTestItem.ResultStatus.Stop;
                return;
            });
        }

        public override void Update(Model.ASHWTest test)
        {
            try
            {
                // All three replies must have arrived; until then Update leaves the item running.
                if (bEssentialInfo && bLatestInfo && bWuInfo)
                {
                    Complete();
                }
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        protected override bool IsResultSuccess(string symptomCode)
        {
            // Always true, because Start and Complete set the result without this check.
            return true;
        }

        private void GetProblemDriver(ASHWTest hwTest)
        {
            // Clears the old list before it is replaced by a fresh one.
            if (problemDeviceList != null)
                problemDeviceList.Clear();

            problemDeviceList = GetDeviceDriverList(hwTest);
        }

        private IList<ASRTProblemDevice> GetDeviceDriverList(ASHWTest hwTest)
        {
            IList<ASRTProblemDevice> deviceDriverWithProblemList = new List<ASRTProblemDevice> { };
            try
            {
               
                IList<ASHWTest.ClientProblemDevice> driverList = hwTest.DeviceDriverCheck();
                if (driverList != null && driverList.Count != 0)
                {
                    foreach (ASHWTest.ClientProblemDevice driver in driverList)
                    {
                        // Only devices with a nonzero problem code are kept.
                        if (driver.ProblemCode != 0)
                        {
                            deviceDriverWithProblemList.Add(new ASRTProblemDevice(driver));
                        }
                    }
                }
            }
            catch (Exception)
            {
                //There were no drivers found
            }

            // A failed DeviceDriverCheck yields an empty list rather than an exception, so Start
            // still goes on to the update queries.
            return deviceDriverWithProblemList;
        }

        private List<ASRTProblemDevice> GetList(IList<ASRTProblemDevice> origList)
        {
            List<ASRTProblemDevice> List = new List<ASRTProblemDevice>();
            foreach (ASRTProblemDevice orig in origList)
            {
                ASRTProblemDevice test = new ASRTProblemDevice(orig);
                if (string.IsNullOrEmpty(test.DeviceName))
                    test.DeviceName = "Unknown";
                List.Add(test);
            }
            return List;
        }
    }


}
