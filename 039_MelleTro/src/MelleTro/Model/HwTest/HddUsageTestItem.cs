/*
 * Reports the free and total space of logical disks in a single synchronous step. Start reads the
 * disk map from DiskInfoUtils.GetLogicalDiskList and calls Complete right away, so Update has
 * nothing to poll. Complete marks the item Normal when the map was obtained and flattens every
 * disk of every map entry into rows stored in extraInfo.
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
    class HddUsageTestItem : HwTestItem
    {
        private const string className = "HddUsageTestItem";
        [DataMemberAttribute]
        public Dictionary<string, IList<ASRTLogicalDiskInfo>> resultDic;

        public HddUsageTestItem(int _index = 0)
        {
            name = TestItemName.DiskSpace;
            progress = 0;
            type = Type.Test;
            index = _index;
            status = TestStatus.Init;
            result = ResultStatus.Normal;
            // Same text as ErrorCode.SUCCESS_CODE, written as a literal; nothing here changes it.
            symptomCode = "HW_N_01";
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
                // Status, result and progress are set before the rows are built, so they stand
                // even if building the rows throws into the catch below.
                status = TestStatus.Finish;
                progress = 100;
                DiskInfoList diskinfolist = new DiskInfoList();
                diskinfolist.DIAG_HEADER_DISKLIST = new List<DiskInfo>();
                foreach (var pairitem in resultDic)
                {
                    foreach (var item in pairitem.Value)
                    {
                        // Sizes become text with a " G" suffix, e.g. FreeSize 120 and TotalSize
                        // 256 give "120 G" and "256 G".
                        DiskInfo diskInfo = new DiskInfo()
                        {
                            DIAG_HEADER_DISK_NAME = item.Name,
                            DIAG_HEADER_DISK_FREESIZE = item.FreeSize + " G",
                            DIAG_HEADER_DISK_TOTALSIZE = item.TotalSize + " G",
                        };
                        diskinfolist.DIAG_HEADER_DISKLIST.Add(diskInfo);
                    }
                }
                // Rows follow the dictionary's enumeration order and, within each entry, the list
                // order.
                extraInfo = diskinfolist;
                LogManager.WriteLine(className, "HddUsageTestItem Test Complete.");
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
                resultDic = infoUtils.GetLogicalDiskList();
                Complete();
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
            // Only sets the local state, on a thread-pool task that is awaited; nothing runs on
            // the service that would need stopping.
            await Task.Run(() =>
            {
                status = TestStatus.Finish;
                result = ResultStatus.Stop;
                return;
            });
        }

        override public void Update(ASHWTest test)
        {
        }

        protected override bool IsResultSuccess(string symptomCode = null)
        {
            // Success means only that the disk map was read; the sizes themselves are not checked.
            if (resultDic != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// One row per logical disk for extraInfo, with the sizes already formatted as text.
        /// </summary>
        public class DiskInfo
        {
            public string DIAG_HEADER_DISK_NAME { get; set; }
            public string DIAG_HEADER_DISK_FREESIZE { get; set; }
            public string DIAG_HEADER_DISK_TOTALSIZE { get; set; }
        }

        public class DiskInfoList
        {
            public List<DiskInfo> DIAG_HEADER_DISKLIST { get; set; }
        }
    }
}
