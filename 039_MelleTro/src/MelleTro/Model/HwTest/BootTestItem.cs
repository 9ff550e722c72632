/*
 * Reads the operating system boot time from the hardware test object and reports it in seconds.
 * Start fetches the value and calls Complete at once, and Complete marks the item finished, sets a
 * fixed symptom code and stores the converted time as extraInfo, so Update has nothing to do.
 */
namespace MelleTro.Model.HwTest
{

    using SolveZa.DiagnosisService;
    using SolveZa.Manager;
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// Boot time in whole seconds, carried as the item's extraInfo.
    /// </summary>
    public class BootTimeInfo
    {
        public int DIAG_HEADER_BOOTTIME { get; set; }
    }

    [DataContract]
    class BootTestItem : HwTestItem
    {
        private const string className = "BootTestItem";
        /// <summary>
        /// Sentinel equal to resultData's starting value, so a Complete before any successful read
        /// reports a service error.
        /// </summary>
        private readonly int ERROR_CODE = -1;
        [DataMember]
        public int resultData = -1;
        // 設定 Idnex, 初始化屬性
        public BootTestItem(int _index = 0)
        {
            name = TestItemName.BootTime;
            progress = 0;
            type = HwTestItem.Type.Test;
            index = _index;
            status = HwTestItem.TestStatus.Init;
            result = HwTestItem.ResultStatus.Normal;
        }

        // 測項清單 BootTestItem 測試完後執行的動作
        public override void Complete()
        {
            //Success
            if (resultData != ERROR_CODE)
            {
                result = HwTestItem.ResultStatus.Normal;
            }
            //Fail
            else
            {
                // A -1 from the service, or no read at all, ends as a service error; any other
                // value, including 0, counts as normal.
                result = HwTestItem.ResultStatus.ServiceError;
            }
            status = HwTestItem.TestStatus.Finish;
            progress = 100;
            symptomCode = "HW_N_01";
            // Milliseconds become whole seconds by integer division, so 23456 becomes 23; zero or
            // negative values, including the -1 sentinel, become 0.
            var bootInfo = new BootTimeInfo { DIAG_HEADER_BOOTTIME = resultData > 0 ? resultData / 1000 : 0
            };

            extraInfo = bootInfo;
            
            LogManager.WriteLine(className, "BootTestItem Test Item Compete.");
        }

        /// <summary>
        /// 進行 BootTestItem 項目的初始化動作
        /// </summary>
        /// <param name="test"> ATKAPI class (ASHWTest) </param>
        public override void Start(Model.ASHWTest test)
        {
            try
            {
                status = HwTestItem.TestStatus.Run;
                result = HwTestItem.ResultStatus.Normal;

                resultData = test.OSBootTimeGet();

                // Complete runs here rather than from Update, so the item finishes inside Start.
                Complete();
            }
            catch (Exception e)
            {
                status = HwTestItem.TestStatus.Finish;
                result = HwTestItem.ResultStatus.ServiceError;
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        public override async Task Stop(Model.ASHWTest test)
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

        }

        protected override bool IsResultSuccess(string symptomCode)
        {
            // Complete does not consult this check and judges only against the sentinel.
            return true;
        }
    }

}
