/*
 * Runs the service's SSD test on each local SSD in turn and combines the outcomes. Start clears
 * earlier entries, lists the SSDs through DiskInfoUtils and launches the first. Each Update call
 * polls the drive named by curTestId and stores its snapshot. Once that drive reaches its end
 * state, Update marks it tested and launches the next drive, or picks the item's symptom code and
 * calls Complete. Progress uses the read-phase percentage through ProgressUtils. IsResultSuccess
 * fails the item when any stored drive code is neither success nor empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using SolveZa.Manager;

namespace MelleTro.Model.HwTest
{
    [DataContract()]
    class SSDTestItem : HwTestItem
    {
        private string className = "SSDTestItem";

        public bool HasSSD { get; private set; }

        public bool HasNonSSD { get; private set; }

        /// <summary>
        /// Id of the drive under test. It stays null until a launch succeeds, and Update does
        /// nothing while it is null.
        /// </summary>
        private string curTestId;

        /// <summary>
        /// Holds one serialized entry per SSD and is rebuilt on each Start.
        /// </summary>
        [DataMember()]
        private List<RTSSDTestData> ResultList = new List<RTSSDTestData>();

        private ProgressUtils pUtils;

        /// <summary>
        /// Latest raw result read for the current drive, refreshed by Update and by a Stop of a
        /// running test.
        /// </summary>
        private ASHWTest.ClientSSDTest rTSSDTestBI;

        public SSDTestItem(int _index = 0)
        {
            this.name = TestItemName.SSD;
            this.progress = 0.0;
            this.index = _index;
            this.type = Type.Test;
            this.status = TestStatus.Init;
            this.result = ResultStatus.Normal;
        }

        public override void Start(ASHWTest test)
        {
            try
            {
                // Clearing first keeps entries from an earlier run from mixing into this run's
                // verdict and progress.
                ResultList.Clear();
                status = TestStatus.Run;
                result = ResultStatus.Normal;
                DiskInfoUtils diskInfoUtils = new DiskInfoUtils(test);
                HasSSD = diskInfoUtils.HasSSD;
                HasNonSSD = diskInfoUtils.HasNonSSD;

                // With no SSD the list stays empty and Complete runs at once; IsResultSuccess then
                // returns true, so the result is Normal.
                if (diskInfoUtils.HasSSD)
                {
                    IList<string> localSSDIdList = diskInfoUtils.GetLocalSSDIdList();
                    pUtils = new ProgressUtils(localSSDIdList.Count);
                    foreach (string ssdId in localSSDIdList)
                    {
                        RTSSDTestData testData = new RTSSDTestData()
                        {
                            id = ssdId,
                            isTested = false
                        };
                        ResultList.Add(testData);
                    }
                    StartSSDTest(test);
                }
                else
                {
                    Complete();
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing or launching ends the item as a service error and is
                // logged.
                status = TestStatus.Finish;
                result = ResultStatus.ServiceError;
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        public override void Update(ASHWTest hwTest)
        {
            try
            {
                if (HasSSD && curTestId != null)
                {
                    ASHWTest.ClientSSDTest rtSSDTest = hwTest.LocalDiskSSDTestResultGet(curTestId);
                    rTSSDTestBI = rtSSDTest;
                    // Only ReadProgress feeds the figure. For example, with two drives, the first
                    // done and the second at 30% read, the figure is (100 + 30) / 2 = 65.
                    progress = pUtils.GetTotalProgress(rtSSDTest.ReadProgress);
                    // The snapshot is stored on every poll, so each entry ends up holding the
                    // drive's final symptom code.
                    SaveTestResult(curTestId, rtSSDTest);
                    if (rtSSDTest.State == ASHWTest.Client_SSD_TEST_STATE.CLIENT_SSD_TEST_END)
                    {
                        // Marking the drive tested before HasUntest runs moves the scan on;
                        // otherwise the same drive would be launched again.
                        SetTestComplete(curTestId);
                        pUtils.AddCompleteCount();
                        if (HasUntest(hwTest))
                        {
                            StartSSDTest(hwTest);
                        }
                        else
                        {
                            // The first failing drive's symptom code is kept, or the last
                            // drive's when all pass.
                            symptomCode = rtSSDTest.SymptomCode;
                            foreach (RTSSDTestData data in ResultList)
                            {
                                if (data.rtSSDTest.SymptomCode != ErrorCode.SUCCESS_CODE && !string.IsNullOrEmpty(data.rtSSDTest.SymptomCode))
                                {
                                    symptomCode = data.rtSSDTest.SymptomCode;
                                    break;
                                }
                            }
                            Complete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        public override async Task Stop(ASHWTest test)
        {
            // A running test is asked to stop, then its state is read once after one second. If
            // the drive has not reached its end state by then, status stays Run and polling
            // continues.
            if (status == TestStatus.Run)
            {
                test.LocalDiskSSDTestStop(curTestId);

                await Task.Delay(1000);
                ASHWTest.ClientSSDTest rtSSDTest = test.LocalDiskSSDTestResultGet(curTestId);
                rTSSDTestBI = rtSSDTest;
                if (rtSSDTest.State == ASHWTest.Client_SSD_TEST_STATE.CLIENT_SSD_TEST_END)
                {
                    status = TestStatus.Finish;
                    result = ResultStatus.Stop;
                }
            }
            else
            {
                status = TestStatus.Finish;
                result = ResultStatus.Stop;
            }
        }

        protected override bool IsResultSuccess(string symptomCode=null)
        {
            // The argument is ignored. A drive passes when its code equals SUCCESS_CODE or is null
            // or empty. The first other code fails the item and ends the scan.
            if (ResultList != null && ResultList.Count > 0)
            {
                foreach (RTSSDTestData data in ResultList)
                {
                    if (data.rtSSDTest.SymptomCode != ErrorCode.SUCCESS_CODE && !string.IsNullOrEmpty(data.rtSSDTest.SymptomCode))
                    {
                        return false;
                    }

                }
            }
            return true;
        }

        public override void Complete()
        {
            try
            {
                // The verdict comes from the stored entries; status and progress are then set the
                // same way whichever way it falls.
                if (IsResultSuccess(null))
                {
                    result = ResultStatus.Normal;
                }
                else
                {
                    result = ResultStatus.Error;
                }
                status = TestStatus.Finish;
                progress = 100.0;
                LogManager.WriteLine(className, "SSDTestItem Item Complete.");
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        private void StartSSDTest(ASHWTest hwTest)
        {
            // Launches only the first untested drive and breaks either way, so drives run one at a
            // time. Return values 0 and 2 count as launched. Any other value ends the whole item
            // without trying the remaining drives.
            foreach (RTSSDTestData data in ResultList)
            {
                if (!data.isTested)      // start ssd
                {
                    int errorCode = hwTest.LocalDiskSSDTestStartAsync(data.id);              // get error code
                    if (errorCode == 0 || errorCode == 2)
                    {
                        this.status = TestStatus.Run;
                        curTestId = data.id;
                        break;
                    }
                    else
                    {
                        this.status = TestStatus.Finish;
                        this.result = ResultStatus.ServiceError;
                        Complete();
                        break;
                    }
                }
            }
        }

        private void SaveTestResult(string curTestId, ASHWTest.ClientSSDTest rtSSDTest)
        {
            // Matches the first entry with the given id and wraps the raw result in a new
            // ASRTSSDTest before storing it.
            for (int index = 0; index < ResultList.Count; index++)
            {
                if (ResultList[index].id == curTestId)
                {
                    ResultList[index].rtSSDTest = new ASRTSSDTest(rtSSDTest);
                    break;
                }
            }
        }

        private void SetTestComplete(string curTestId)
        {
            for (int index = 0; index < ResultList.Count; index++)
            {
                if (ResultList[index].id == curTestId)
                {
                    ResultList[index].isTested = true;
                    break;
                }
            }
        }

        private bool HasUntest(ASHWTest hwTest)
        {
            // True while any drive has not yet reached its end state.
            foreach (RTSSDTestData data in ResultList)
            {
                if (!data.isTested)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Per-drive record holding the id, whether its test has ended, and its last snapshot. The
        /// snapshot stays null until the first Update for that drive.
        /// </summary>
        [DataContract()]
        private class RTSSDTestData
        {
            [DataMember()]
            public string id;
            [DataMember()]
            public bool isTested;
            [DataMember()]
            public ASRTSSDTest rtSSDTest;
        }
    }
}
