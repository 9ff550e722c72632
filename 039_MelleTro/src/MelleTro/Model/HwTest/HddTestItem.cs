/*
 * Runs the service's read test over each local hard disk in turn and passes only if every disk
 * ends with SUCCESS_CODE. Start clears ResultList, fills it from DiskInfoUtils.GetLocalHddIdList
 * and starts the first disk. Each Update call reads the current disk's snapshot and keeps it in
 * ResultList and rTHDDTestBI. On END it marks the disk tested, then either starts the next disk or
 * picks the item's symptom code and calls Complete. curTestId is the one disk the service is
 * working on and links Start, Update and Stop, and progress comes from each disk's ReadProgress
 * passed through pUtils.GetTotalProgress.
 */
using SolveZa.DiagnosisService;
using SolveZa.Manager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace MelleTro.Model.HwTest
{
    [DataContractAttribute]
    class HddTestItem : HwTestItem
    {
        /// <summary>
        /// Null until StartHddTest starts a disk; Update does nothing while it is null.
        /// </summary>
        private string curTestId;

        /// <summary>
        /// One record per disk holding the id, whether its test reached END, and a copy of the
        /// latest snapshot.
        /// </summary>
        [DataContractAttribute]
        private class RTHddTestData
        {
            [DataMemberAttribute]
            public string id;
            [DataMemberAttribute]
            public bool isTested;
            [DataMemberAttribute]
            public ASRTHDDTest rtHDDTest;
        }

        private const string className = "HddTestItem";
        public bool HasHdd { get; private set; }
        public bool HasNonHdd { get; private set; }

        [DataMemberAttribute]
        private List<RTHddTestData> ResultList = new List<RTHddTestData>();
        private ProgressUtils pUtils;
        /// <summary>
        /// Latest raw result from the service, written by both Update and Stop.
        /// </summary>
        private ASHWTest.ClientHDDTest rTHDDTestBI;

        public HddTestItem(int _index = 0)
        {
            name = TestItemName.HDD;
            progress = 0;
            index = _index;
            type = Type.Test;
            status = TestStatus.Init;
            result = ResultStatus.Normal;
        }

        override public void Complete()
        {
            try
            {
                if (IsResultSuccess())
                {
                    result = ResultStatus.Normal;
                }
                else
                {
                    result = ResultStatus.Error;
                }
                status = TestStatus.Finish;
                progress = 100;
                LogManager.WriteLine(className, "HddTestItem Test Complete.");
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        override public void Start(ASHWTest test)
        {
            try
            {
                // Clearing first means a repeated Start builds the list from scratch rather than
                // adding duplicate disk ids.
                ResultList.Clear();
                status = TestStatus.Run;
                result = ResultStatus.Normal;
                DiskInfoUtils infoUtils = new DiskInfoUtils(test);
                HasHdd = infoUtils.HasHDD;
                HasNonHdd = infoUtils.HasNonHDD;
                // With no hard disk, Complete sees an empty list, which counts as a pass.
                if (infoUtils.HasHDD)
                {
                    IList<string> hddIdList = infoUtils.GetLocalHddIdList();
                    // pUtils is built with the disk count; AddCompleteCount follows each END, and
                    // GetTotalProgress maps the current disk's ReadProgress to the item's
                    // progress.
                    pUtils = new ProgressUtils(hddIdList.Count);
                    foreach (string id in hddIdList)
                    {
                        RTHddTestData rd = new RTHddTestData()
                        {
                            id = id,
                            isTested = false
                        };
                        ResultList.Add(rd);
                    }
                    StartHddTest(test);
                }
                else
                {
                    Complete();
                }
            }
            catch (Exception e)
            {
                status = TestStatus.Finish;
                result = ResultStatus.ServiceError;
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        async public override Task Stop(ASHWTest test)
        {
            if (status == TestStatus.Run)
            {
                // Only the current disk is stopped; after a one-second pause the item finishes as
                // Stop if the service reports END, and otherwise it stays in Run.
                test.LocalDiskHDDTestStop(curTestId);
                await Task.Delay(1000);
                ASHWTest.ClientHDDTest rTHDDTest = test.LocalDiskHDDTestResultGet(curTestId);
                rTHDDTestBI = rTHDDTest;
                if (rTHDDTest.State == ASHWTest.CLIENT_HDD_TEST_STATE.CLIENT_HDD_TEST_END)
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

        override public void Update(ASHWTest test)
        {
            try
            {
                // Requires Start to have found a hard disk and StartHddTest to have set curTestId.
                if (HasHdd && curTestId != null)
                {
                    ASHWTest.ClientHDDTest rTHDDTest = test.LocalDiskHDDTestResultGet(curTestId);
                    rTHDDTestBI = rTHDDTest;
                    progress = pUtils.GetTotalProgress(rTHDDTest.ReadProgress);
                    // Each poll replaces the stored snapshot, so once the disk finishes the entry
                    // holds the state seen at END.
                    SaveTestResult(curTestId, rTHDDTest);
                    if (rTHDDTest.State == ASHWTest.CLIENT_HDD_TEST_STATE.CLIENT_HDD_TEST_END)
                    {
                        // Marking the disk tested before HasUntest lets StartHddTest move on to
                        // the next untested entry, e.g. from the first of two disks to the second.
                        SetTestComplete(curTestId);
                        pUtils.AddCompleteCount();
                        if (HasUntest())
                        {
                            StartHddTest(test);
                        }
                        else
                        {
                            // The item reports the first failing disk's symptom code, or the last
                            // disk's when all pass, while pass or fail is judged across all disks.
                            symptomCode = rTHDDTest.SymptomCode;
                            foreach (var item in ResultList)
                            {
                                if (item.rtHDDTest.SymptomCode != ErrorCode.SUCCESS_CODE)
                                {
                                    symptomCode = item.rtHDDTest.SymptomCode;
                                    break;
                                }
                            }
                            Complete();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        protected override bool IsResultSuccess(string symptomCode = null)
        {
            if (ResultList != null && ResultList.Count > 0)
            {
                foreach (var item in ResultList)
                {
                    // Every entry must hold a snapshot here; the first code other than
                    // SUCCESS_CODE makes the item an Error, and the parameter is ignored.
                    if (item.rtHDDTest.SymptomCode != ErrorCode.SUCCESS_CODE)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// OK and RUNNING both count as started. Any other return sets Finish and ServiceError and
        /// calls Complete without trying the remaining disks.
        /// </summary>
        private void StartHddTest(ASHWTest hwTest)
        {
            foreach (var item in ResultList)
            {
                if (!item.isTested)
                {
                    int ret = hwTest.LocalDiskHDDTestStartAsync(item.id);
                    if (ret == (int)ASHWTest.BRIVERIA_HW_TEST_STATUS.HWTEST_STATUS_OK || ret == (int)ASHWTest.BRIVERIA_HW_TEST_STATUS.HWTEST_STATUS_RUNNING)
                    {
                        status = TestStatus.Run;
                        curTestId = item.id;
                        return;
                    }
                    else
                    {
                        status = TestStatus.Finish;
                        result = ResultStatus.ServiceError;
                        Complete();
                        return;
                    }

                }
            }
        }

        /// <summary>
        /// Stores a copy of the service result for the matching id; an unknown id changes nothing.
        /// </summary>
        private void SaveTestResult(string curTestId, ASHWTest.ClientHDDTest rtHDDTest)
        {
            for (int i = 0; i < ResultList.Count; i++)
            {
                if (ResultList[i].id == curTestId)
                {
                    ResultList[i].rtHDDTest = new ASRTHDDTest(rtHDDTest);
                    return;
                }
            }
        }

        /// <summary>
        /// Looks the entry up by id rather than by index, so list order doesn't matter.
        /// </summary>
        private void SetTestComplete(string curTestId)
        {
            for (int i = 0; i < ResultList.Count; i++)
            {
                if (ResultList[i].id == curTestId)
                {
                    ResultList[i].isTested = true;
                    return;
                }
            }
        }

        /// <summary>
        /// False once every entry is tested, and also for an empty list.
        /// </summary>
        private bool HasUntest()
        {
            foreach (var item in ResultList)
            {
                if (!item.isTested)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
