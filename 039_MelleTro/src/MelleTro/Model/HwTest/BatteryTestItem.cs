/*
 * Runs a battery diagnostic through the hardware test object and turns its result into a pass or
 * error status plus a summary of charger state, health and charge percentage. Start picks one of
 * two API sets by the diagnosis service version and the model name, stores the readings in
 * resultData or resultData2 and copies the symptom code, but does not finish the item. Update then
 * calls Complete. Complete judges the stored code through IsResultSuccess, marks the item finished
 * at 100 percent and builds the BatteryInfo summary from the result set that matches the version
 * check.
 */
namespace MelleTro.Model.HwTest
{

    using SolveZa.DiagnosisService;
    using SolveZa.Manager;
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    [DataContract]
    class BatteryTestItem : HwTestItem
    {
        private const string className = "BatteryTestItem";
        /// <summary>
        /// Filled by Start on the older API path and left at its default when the version-2 path
        /// runs; both result sets are serialized with the item.
        /// </summary>
        [DataMember]
        public RTBatteryData resultData;
        /// <summary>
        /// Filled only on the version-2 path, where the service version string starts with '2', its
        /// number exceeds 2014 and the model name contains neither FX505 nor FX705.
        /// </summary>
        [DataMember]
        public RTBatteryData2 resultData2;
        /// <summary>
        /// Copied from the global service version on each Start and stays -1 until Start runs.
        /// </summary>
        public int serviceVersionInt = -1;
        /// <summary>
        /// Set by Start to the UTC start time as day-month-year_hour:minute:second, formatted with
        /// en-US culture so the separators do not follow the machine locale.
        /// </summary>
        string batterydatetimestart = string.Empty;
        // 設定 Idnex, 初始化屬性
        public BatteryTestItem(int _index = 0)
        {
            name = TestItemName.Battery;
            progress = 0;
            index = _index;
            type = HwTestItem.Type.Test;
            status = HwTestItem.TestStatus.Init;
            result = HwTestItem.ResultStatus.Normal;
        }

        // 測項清單 BatteryTestItem 測試完後執行的動作
        public override void Complete()
        {
            try
            {
                // Result, status and progress are set before the summary is built, so they stay
                // set even if the percentage computation below throws.
                if (IsResultSuccess())
                {
                    result = HwTestItem.ResultStatus.Normal;
                }
                else
                {
                    result = HwTestItem.ResultStatus.Error;
                }
                status = HwTestItem.TestStatus.Finish;
                progress = 100;
                var batteryInfo = new BatteryInfo();
                // Version 208 on a model other than FX505 or FX705 reads the older result set;
                // since 208 is not above 2014, Start also filled resultData in that case.
                if (DiagnosisRoot.g_serVersionInt == 208 && (!DiagnosisRoot.g_modelName.Contains("FX505") && !DiagnosisRoot.g_modelName.Contains("FX705")))
                {
                    batteryInfo.DIAG_HEADER_BATTERY_ACON = resultData.batteryStatus.IsPowerOnline == 1 ? true : false;
                    batteryInfo.DIAG_HEADER_BATTERY_HEALTH = resultData.batteryTest.RetentionRate;
                    // Charge percent is remaining divided by full-charge capacity times 100,
                    // rounded half away from zero: 4321/5000 gives 86.42 and then 86, and
                    // 4325/5000 gives 86.5 and then 87. A full-charge capacity of zero gives
                    // infinity or NaN, which Convert.ToDecimal rejects with an OverflowException;
                    // the catch logs it and extraInfo is not assigned.
                    batteryInfo.DIAG_HEADER_BATTERY_VOLUME = int.Parse(Math.Round(Convert.ToDecimal(Convert.ToDouble(resultData.batteryInfo.RemainCapacitty) * 100 / Convert.ToDouble(resultData.batteryInfo.FullChargedCapacity)), MidpointRounding.AwayFromZero).ToString());
                }
                else if (DiagnosisRoot.g_serVersion[0] == '2' && DiagnosisRoot.g_serVersionInt > 2014 && (!DiagnosisRoot.g_modelName.Contains("FX505") && !DiagnosisRoot.g_modelName.Contains("FX705")))
                {
                    // Same fields and formula as the branch above, taken from the version-2 info
                    // and test records.
                    batteryInfo.DIAG_HEADER_BATTERY_ACON = resultData2.batteryStatus.IsPowerOnline == 1 ? true : false;
                    batteryInfo.DIAG_HEADER_BATTERY_HEALTH = resultData2.batteryTest2.RetentionRate;
                    batteryInfo.DIAG_HEADER_BATTERY_VOLUME = int.Parse(Math.Round(Convert.ToDecimal(Convert.ToDouble(resultData2.batteryInfo2.RemainCapacitty) * 100 / Convert.ToDouble(resultData2.batteryInfo2.FullChargedCapacity)), MidpointRounding.AwayFromZero).ToString());
                }
                else
                {
                    batteryInfo.DIAG_HEADER_BATTERY_ACON = resultData.batteryStatus.IsPowerOnline == 1 ? true : false;
                    batteryInfo.DIAG_HEADER_BATTERY_HEALTH = resultData.batteryTest.RetentionRate;
                    batteryInfo.DIAG_HEADER_BATTERY_VOLUME = int.Parse(Math.Round(Convert.ToDecimal(Convert.ToDouble(resultData.batteryInfo.RemainCapacitty) * 100 / Convert.ToDouble(resultData.batteryInfo.FullChargedCapacity)), MidpointRounding.AwayFromZero).ToString());
                }
                // Reached only when every percentage computation succeeded, so a failure leaves
                // extraInfo unchanged.
                extraInfo = batteryInfo;
                LogManager.WriteLine(className, "Battery Test Item Compete.");
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        /// <summary>
        /// 進行 BatteryTestItem 項目的初始化動作
        /// </summary>
        /// <param name="test"> ATKAPI class (ASHWTest) </param>
        public override void Start(Model.ASHWTest test)
        {
            try
            {
                status = HwTestItem.TestStatus.Run;
                result = HwTestItem.ResultStatus.Normal;
                this.batterydatetimestart = DateTime.UtcNow.ToString("dd-MM-yyyy_HH:mm:ss", new CultureInfo("en-US"));

                serviceVersionInt = DiagnosisRoot.g_serVersionInt;
                // The same three-part condition appears in Complete and IsResultSuccess, and all
                // of them must agree so the code reads the result set Start filled. Indexing
                // g_serVersion[0] throws on an empty version string, which ends in the catch as a
                // service error.
                if (DiagnosisRoot.g_serVersion[0] == '2' && DiagnosisRoot.g_serVersionInt > 2014 && (!DiagnosisRoot.g_modelName.Contains("FX505") && !DiagnosisRoot.g_modelName.Contains("FX705")))
                {
                    resultData2.batteryInfo2 = new ASRTBatteryInfo2(test.BatteryInfoGet2());
                    resultData2.batteryStatus = new ASRTBatteryStatus(test.BatteryStatusGet());
                    resultData2.batteryTest2 = new ASRTBatteryTest2(test.BatteryTestStart2());
                    // Start does not call Complete, so the item stays in Run until Update is
                    // called.
                    this.symptomCode = resultData2.batteryTest2.SymptomCode;
                }
                else
                {
                    resultData.batteryInfo = new ASRTBatteryInfo(test.BatteryInfoGet());
                    resultData.batteryStatus = new ASRTBatteryStatus(test.BatteryStatusGet());
                    resultData.batteryTest = new ASRTBatteryTest(test.BatteryTestStart());
                    this.symptomCode = resultData.batteryTest.SymptomCode;
                }

            }
            catch (Exception err)
            {
                // A failing API call ends the item as a service error without a summary; any
                // result fields already filled stay in place.
                status = HwTestItem.TestStatus.Finish;
                result = HwTestItem.ResultStatus.ServiceError;
                LogManager.WriteLine(className, "Message = " + err.Message + ", StackTrace = " + err.StackTrace);
            }
        }

        /// <summary>
        /// Only marks the item as stopped; nothing is sent to the hardware test object to cancel a
        /// battery test in progress.
        /// </summary>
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
                // Each Update recomputes the whole result from the stored readings, so repeated
                // calls produce the same outcome.
                Complete();
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        /// <summary>
        /// The symptomCode argument is ignored and the code on the stored test result decides. Any
        /// of the listed failure codes returns false, and any other code returns true.
        /// </summary>
        protected override bool IsResultSuccess(string symptomCode = null)
        {
            try
            {
                if (DiagnosisRoot.g_serVersion[0] == '2' && DiagnosisRoot.g_serVersionInt > 2014 && (!DiagnosisRoot.g_modelName.Contains("FX505") && !DiagnosisRoot.g_modelName.Contains("FX705")))
                {
                    if (resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_ADAPATER_FAIL ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_BAD ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_CELL_SHUTDOWN_VOLTAGE_PROTECTION_ABNORMAL ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_CELL_VOLTAGE_ABNORMAL ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_DETECT_CURRENT_ABNORMAL ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_NOBATTERY ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_PFSTATUS_ABNORMAL ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_TEMPATURE_ABNORMAL ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_VOLTAGE_ABNORMAL ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_PFTIMEOUT ||
                        resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_SMBUSFAILTIMEOUT)
                    {
                        // On the version-2 path a BAD verdict is overridden while full-charge
                        // capacity is still at least half of design capacity: 2600 of 5000 gives
                        // 52 and passes, while 2400 of 5000 gives 48, fails and has its capacities
                        // logged.
                        if (resultData2.batteryTest2.SymptomCode == ErrorCode.BATTERY_CODE_BAD)
                        {
                            // Integer math truncates; a design capacity of zero throws and the
                            // catch below reports failure.
                            int lifecap = (resultData2.batteryInfo2.FullChargedCapacity * 100) / resultData2.batteryInfo2.DesignedCapacity;
                            if (lifecap >= 50)
                                return true;

                            LogManager.WriteLine(className,
                                string.Format(">> FullChargedCapacity = {0}, DesignedCapacity = {1}, lifecap = {2}",
                                resultData2.batteryInfo2.FullChargedCapacity,
                                resultData2.batteryInfo2.DesignedCapacity,
                                lifecap));
                        }
                        return false;
                    }
                }
                else
                {
                    // The older path has no capacity override, so each listed code fails.
                    if (resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_ADAPATER_FAIL ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_BAD ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_CELL_SHUTDOWN_VOLTAGE_PROTECTION_ABNORMAL ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_CELL_VOLTAGE_ABNORMAL ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_DETECT_CURRENT_ABNORMAL ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_NOBATTERY ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_PFSTATUS_ABNORMAL ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_TEMPATURE_ABNORMAL ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_VOLTAGE_ABNORMAL ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_PFTIMEOUT ||
                        resultData.batteryTest.SymptomCode == ErrorCode.BATTERY_CODE_SMBUSFAILTIMEOUT)
                    {
                        return false;
                    }
                }
                return true;

            }
            catch (Exception)
            {
                // Any exception counts as a failed test, so Complete marks the item as Error.
                return false;
            }
        }

        /// <summary>
        /// Readings from the older API path: battery info, charger status and test result.
        /// </summary>
        [DataContract]
        public struct RTBatteryData
        {
            [DataMember]
            public ASRTBatteryInfo batteryInfo;
            [DataMember]
            public ASRTBatteryStatus batteryStatus;
            [DataMember]
            public ASRTBatteryTest batteryTest;
        }

        /// <summary>
        /// Version-2 readings; the status record has the same type as in RTBatteryData.
        /// </summary>
        [DataContract]
        public struct RTBatteryData2
        {
            [DataMember]
            public ASRTBatteryInfo2 batteryInfo2;
            [DataMember]
            public ASRTBatteryStatus batteryStatus;
            [DataMember]
            public ASRTBatteryTest2 batteryTest2;
        }
    }

}
