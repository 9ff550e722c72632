/*
 * Runs the service's defragmentation analysis over the volumes from
 * DiskInfoUtils.GetLogicalHddList, one volume at a time, and passes only if each volume's symptom
 * code is HDD_DEFRAG_CODE or SUCCESS_CODE. Start lists the volumes into ResultList and starts the
 * first one. Each Update call reads the current volume's snapshot, stores it, and on END marks
 * that volume tested, then starts the next untested one or calls Complete. curTestId names the
 * single volume the service is working on and is shared by Update, Stop and the helpers. With no
 * hard disk, Start completes at once with an empty list, which counts as a pass.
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
    class HddDefragTestItem : HwTestItem
    {
        /// <summary>
        /// Id of the volume under analysis; it stays null until StartHddTest starts one, which
        /// keeps Update from polling.
        /// </summary>
        private string curTestId;

        /// <summary>
        /// Per-volume record holding the id, whether its analysis ended, and the latest snapshot
        /// copied on each poll.
        /// </summary>
        [DataContract]
        private class RTHddDefragTestData
        {
            [DataMember]
            public string id;
            [DataMember]
            public bool isTested;
            [DataMember]
            public ASRTDefragAnalyse rtDefragAnalyse;
        }

        private const string className = "HddDefragTestItem";
        /// <summary>
        /// Taken from DiskInfoUtils in Start; false before Start runs, which also keeps Update
        /// idle.
        /// </summary>
        public bool HasHdd { get; private set; }
        public bool HasNonHdd { get; private set; }

        [DataMemberAttribute]
        private List<RTHddDefragTestData> ResultList = new List<RTHddDefragTestData>();
        /// <summary>
        /// Built with the volume count in Start; AddCompleteCount is called after each volume ends,
        /// and GetTotalProgress maps the current volume's progress to the item's progress.
        /// </summary>
        private ProgressUtils pUtils;

        public HddDefragTestItem(int _index = 0)
        {
            name = TestItemName.FileDistribution;
            progress = 0;
            type = Type.Test;
            index = _index;
            status = TestStatus.Init;
            result = ResultStatus.Normal;
            // Kept as the symptom code when no volume reports another; e.g. with no hard disk the
            // item ends Normal with this code.
            symptomCode = ErrorCode.HDD_DEFRAG_CODE;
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
                LogManager.WriteLine(className, "HddDefrag Test Item Complete.");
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
                status = TestStatus.Run;
                result = ResultStatus.Normal;
                DiskInfoUtils infoUtils = new DiskInfoUtils(test);
                HasHdd = infoUtils.HasHDD;
                HasNonHdd = infoUtils.HasNonHDD;
                if (infoUtils.HasHDD)
                {
                    IList<string> hddIdList = infoUtils.GetLogicalHddList();
                    // Example: volumes A, B and C give three entries; A starts now, and each END
                    // in Update moves on to the first entry still untested.
                    pUtils = new ProgressUtils(hddIdList.Count);
                    foreach (string id in hddIdList)
                    {
                        RTHddDefragTestData rd = new RTHddDefragTestData()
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

        /// <summary>
        /// Acts only on curTestId; entries not yet started are left untested.
        /// </summary>
        async public override Task Stop(ASHWTest test)
        {
            if (status == TestStatus.Run)
            {
                test.DiskDefragAnalyesStop(curTestId);
                // The one-second pause lets the service reach END; if it hasn't, the item stays in
                // Run.
                await Task.Delay(1000);
                if (test.DiskDefragAnalyesResultGet(curTestId).State == ASHWTest.CLIENT_DEFRAG_ANALYSE_STATE.CLIENT_DEFRAG_ANALYSE_END)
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
                // Skipped until Start has found a hard disk and StartHddTest has set a current
                // volume.
                if (HasHdd && curTestId != null)
                {
                    ASHWTest.ClientDefragAnalyse rtDefragAnalyse = test.DiskDefragAnalyesResultGet(curTestId);
                    progress = pUtils.GetTotalProgress(rtDefragAnalyse.Progress);
                    SaveTestResult(curTestId, rtDefragAnalyse);
                    if (rtDefragAnalyse.State == ASHWTest.CLIENT_DEFRAG_ANALYSE_STATE.CLIENT_DEFRAG_ANALYSE_END)
                    {
                        // Marking the volume tested before HasUntest and StartHddTest is what
                        // moves the scan past it.
                        SetTestComplete(curTestId);
                        pUtils.AddCompleteCount();
                        if (HasUntest())
                        {
                            StartHddTest(test);
                        }
                        else
                        {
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
                    // Stops at the first volume whose code is neither accepted value and copies
                    // that code into the item's symptomCode; the parameter is ignored.
                    if (!(item.rtDefragAnalyse.SymptomCode == ErrorCode.HDD_DEFRAG_CODE || item.rtDefragAnalyse.SymptomCode == ErrorCode.SUCCESS_CODE))
                    {
                        this.symptomCode = item.rtDefragAnalyse.SymptomCode;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Starts the first untested entry, with OK and RUNNING both counting as started. Any other
        /// return sets Finish and ServiceError, then calls Complete without trying later volumes.
        /// </summary>
        private void StartHddTest(ASHWTest hwTest)
        {
            foreach (var item in ResultList)
            {
                if (!item.isTested)
                {
                    int ret = hwTest.DiskDefragAnalyesStartAsync(item.id);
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
        /// Replaces the entry's snapshot with a copy of the latest one; an id not in the list is
        /// ignored.
        /// </summary>
        private void SaveTestResult(string curTestId, ASHWTest.ClientDefragAnalyse rtDefragAnalyse)
        {
            for (int i = 0; i < ResultList.Count; i++)
            {
                if (ResultList[i].id == curTestId)
                {
                    ResultList[i].rtDefragAnalyse = new ASRTDefragAnalyse(rtDefragAnalyse);
                    return;
                }
            }
        }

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
