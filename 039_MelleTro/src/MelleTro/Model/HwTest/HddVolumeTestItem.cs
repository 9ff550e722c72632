/*
 * Checks each logical hard-disk volume in turn and folds the per-volume outcomes into one test
 * result. Start lists the volumes through DiskInfoUtils, records one untested entry per volume and
 * launches the first. Each Update call then polls the volume named by curTestId and stores its
 * latest snapshot. Once that volume reports its end state, Update marks it tested and either
 * launches the next volume or calls Complete. ProgressUtils turns the current volume's percentage
 * into an overall figure, and IsResultSuccess scans the stored snapshots to choose between Normal
 * and Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using SolveZa.Manager;

namespace MelleTro.Model.HwTest
{
    [DataContract()]
    class HddVolumeTestItem : HwTestItem
    {
        private string className = "HddVolumeTestItem";

        public bool HasHdd { get; private set; }

        public bool HasNonHdd { get; private set; }

        /// <summary>
        /// Id of the volume whose check is in progress. It stays null until a start call succeeds,
        /// and Update does nothing while it is null.
        /// </summary>
        private string curTestId;

        /// <summary>
        /// Holds one entry per volume found at Start, in the order DiskInfoUtils returned them. It
        /// is serialized with the item, so the per-volume snapshots travel with it.
        /// </summary>
        [DataMember()]
        private List<RTHddVolumeTestData> ResultList = new List<RTHddVolumeTestData>();

        /// <summary>
        /// Created at Start with the volume count, so it exists only on the hard-disk path; Update
        /// reaches it only when HasHdd is set.
        /// </summary>
        private ProgressUtils pUtils;

        public HddVolumeTestItem(int _index = 0)
        {
            this.name = TestItemName.SectorCheck;
            this.progress = 0.0;
            this.type = Type.Test;
            this.index = _index;
            this.status = TestStatus.Init;
            this.result = ResultStatus.Normal;
            this.symptomCode = "HW_N_01";
        }

        public override void Complete()
        {
            try
            {
                // The verdict comes from the stored snapshots. With no volumes the list is empty,
                // IsResultSuccess returns true and the result is Normal.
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
                LogManager.WriteLine(className, "HddVolumeTestItem Test Complete.");
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        public override void Start(ASHWTest test)
        {
            try
            {
                this.status = TestStatus.Run;
                this.result = ResultStatus.Normal;
                DiskInfoUtils diskInfoUtils = new DiskInfoUtils(test);
                HasHdd = diskInfoUtils.HasHDD;
                HasNonHdd = diskInfoUtils.HasNonHDD;
                // With no hard disk there is nothing to poll, so the item completes at once.
                if (diskInfoUtils.HasHDD)
                {
                    IList<string> localHddIdList = diskInfoUtils.GetLogicalHddList();
                    pUtils = new ProgressUtils(localHddIdList.Count);
                    foreach (string hddId in localHddIdList)
                    {
                        RTHddVolumeTestData testData = new RTHddVolumeTestData()
                        {
                            id = hddId,
                            isTested = false
                        };
                        ResultList.Add(testData);
                    }
                    StartHddTest(test);
                }
                else
                {
                    Complete();
                }
            }
            catch (Exception)
            {
                // A failure while listing or starting volumes ends the item as a service error;
                // the exception is not logged here.
                status = TestStatus.Finish;
                result = ResultStatus.ServiceError;
            }
        }

        public override async Task Stop(ASHWTest test)
        {
            // Only a running check is stopped through the service. The stop request is followed by
            // a one-second wait and a single state read. If the volume has not reached its end
            // state by then, status stays Run and later Update calls keep polling.
            if (status == TestStatus.Run)
            {
                test.DiskCheckVolumeStop(curTestId);

                await Task.Delay(1000);

                if (test.DiskCheckVolumeResultGet(curTestId).State == ASHWTest.CLIENT_DSKCHK_VOLUME_STATE.CLIENT_DSKCHK_VOLUME_END)
                {
                    status = TestStatus.Finish;
                    result = ResultStatus.Stop;
                }
            }
            else
            {
                this.status = TestStatus.Finish;
                this.result = ResultStatus.Stop;
            }
        }

        public override void Update(ASHWTest test)
        {
            try
            {
                if (HasHdd && curTestId != null)
                {
                    ASHWTest.ClientDiskCheckVolume rtDiskCheckVolume = test.DiskCheckVolumeResultGet(curTestId);
                    // Progress combines the finished volumes with the current one. For example,
                    // with three volumes, one done and the current one at 40%, the figure is (100
                    // + 40) / 3 = 46.
                    progress = pUtils.GetTotalProgress(rtDiskCheckVolume.Progress);
                    // The snapshot is stored on every poll, so a volume's entry always holds the
                    // last state read, including its final symptom code.
                    SaveTestResult(curTestId, rtDiskCheckVolume);
                    if (rtDiskCheckVolume.State == ASHWTest.CLIENT_DSKCHK_VOLUME_STATE.CLIENT_DSKCHK_VOLUME_END)
                    {
                        // Marking the volume tested before HasUntest runs is what moves the scan
                        // on; without it the same volume would be launched again.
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
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        protected override bool IsResultSuccess(string symptomCode=null)
        {
            // The parameter is ignored; the verdict comes from the stored snapshots.
            // HDD_VOLUME_CODE is recorded into symptomCode but still counts as a pass. The first
            // other code that is not SUCCESS_CODE becomes the symptom code and fails the item at
            // once, so later volumes are not inspected.
            if (ResultList != null && ResultList.Count > 0)
            {
                foreach (RTHddVolumeTestData data in ResultList)
                {
                    if(data.rtDiskCheckVolume.SymptomCode == ErrorCode.HDD_VOLUME_CODE)
                    {
                        this.symptomCode = data.rtDiskCheckVolume.SymptomCode;
                    }
                    if (data.rtDiskCheckVolume.SymptomCode != ErrorCode.HDD_VOLUME_CODE && data.rtDiskCheckVolume.SymptomCode != ErrorCode.SUCCESS_CODE)
                    {
                        this.symptomCode = data.rtDiskCheckVolume.SymptomCode;
                        return false;
                    }

                }
            }
            return true;
        }

        private void StartHddTest(ASHWTest hwTest)
        {
            // Launches only the first untested volume, and the loop breaks either way, so volumes
            // are checked one at a time. Return values 0 and 2 both count as started. Any other
            // value ends the whole item without trying the remaining volumes.
            foreach (RTHddVolumeTestData data in ResultList)
            {
                if (!data.isTested)      // start hdd
                {
                    int errorCode = hwTest.DiskCheckVolumeStartAsync(data.id);              // get error code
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

        private void SaveTestResult(string curTestId, ASHWTest.ClientDiskCheckVolume rtDiskCheckVolume)
        {
            // Matches by id and updates only the first entry with that id, wrapping the raw result
            // in a new ASRTDiskCheckVolume before storing it.
            for (int index = 0; index < ResultList.Count; index++)
            {
                if (ResultList[index].id == curTestId)
                {
                    ResultList[index].rtDiskCheckVolume = new ASRTDiskCheckVolume(rtDiskCheckVolume);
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

        private bool HasUntest()
        {
            // True while any volume still lacks its end state; Update uses it to choose between
            // launching the next volume and calling Complete.
            foreach (RTHddVolumeTestData data in ResultList)
            {
                if (!data.isTested)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Per-volume record holding the volume id, whether its check has ended, and the last
        /// snapshot read for it. The snapshot stays null until the first Update for that volume.
        /// </summary>
        [DataContract()]
        private class RTHddVolumeTestData
        {
            [DataMember()]
            public string id;
            [DataMember()]
            public bool isTested;
            [DataMember()]
            public ASRTDiskCheckVolume rtDiskCheckVolume;
        }
    }
}
