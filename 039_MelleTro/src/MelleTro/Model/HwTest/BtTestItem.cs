/*
 * Runs the Bluetooth hardware test and maps its symptom code to a result. Start stores the wrapped
 * test result, copies its symptom code and calls Complete at once. Complete passes the code when
 * it equals the success code, makes a failing code that contains "SW_" a suggestion and marks any
 * other code an error. Update repeats Complete on the stored data.
 */
namespace MelleTro.Model.HwTest
{

    using SolveZa.Manager;
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    [DataContract]
    class BtTestItem : HwTestItem
    {
        private const string className = "BtTestItem";
        [DataMember]
        public ASRTBluetoothTest resultData;
        // 設定 Idnex, 初始化屬性
        public BtTestItem(int _index = 0)
        {
            name = TestItemName.BT;
            progress = 0;
            index = _index;
            type = HwTestItem.Type.Test;
            status = HwTestItem.TestStatus.Init;
            result = HwTestItem.ResultStatus.Normal;
        }

        // 測項清單 BtTestItem 測試完後執行的動作
        public override void Complete()
        {
            try
            {
                // Judged on the code set in Start; a null code is treated as an error.
                if (IsResultSuccess(symptomCode))
                {
                    result = HwTestItem.ResultStatus.Normal;
                }
                else
                {
                    // A failing code that contains "SW_" gives a suggestion; a null code or any
                    // other code gives an error.
                    if (symptomCode != null && symptomCode.Contains("SW_"))
                        result = HwTestItem.ResultStatus.Suggestion;
                    else
                        result = HwTestItem.ResultStatus.Error;
                }

                status = HwTestItem.TestStatus.Finish;
                progress = 100;
                // Reassigns the code from the stored result, which is the same value Start copied
                // unless symptomCode changed in between.
                symptomCode = resultData.SymptomCode;
                LogManager.WriteLine(className, "BtTestItem Test Item Compete.");
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }

        }

        /// <summary>
        /// 進行 BtTestItem 項目的初始化動作
        /// </summary>
        /// <param name="test"> ATKAPI class (ASHWTest) </param>
        public override void Start(Model.ASHWTest test)
        {
            try
            {
                status = HwTestItem.TestStatus.Run;
                result = HwTestItem.ResultStatus.Normal;

                resultData = new ASRTBluetoothTest(test.BluetoothHWTestStart());
                // Must be set before Complete, which judges this field rather than resultData.
                symptomCode = resultData.SymptomCode;

                // directly call Complete()
                Complete();
            }
            catch (Exception e)
            {
                // A throwing hardware call leaves resultData unset and skips Complete, so the item
                // ends as a service error.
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
            try
            {
                // Rerunning Complete reads only resultData and symptomCode, so the outcome
                // repeats.
                Complete();
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        protected override bool IsResultSuccess(string symptomCode)
        {
            // Exact, case-sensitive string comparison with the success code.
            if (symptomCode == ErrorCode.SUCCESS_CODE)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

}
