/*
 * Runs the AC adapter test for one hardware-test item. Start reads the battery status from
 * ASHWTest and, only when external power is online, starts the adapter test and takes its symptom
 * code; otherwise it records HW_AC_01. Update then calls Complete, which maps the symptom code and
 * the stored power flag to Normal, Suggestion or Error and marks the item finished at 100 percent.
 * Both results live in the resultAdapterData struct, so Start must run before Complete for the
 * battery status to be present.
 */
using SolveZa.Manager;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace MelleTro.Model.HwTest
{
    [DataContract]
    internal class AdapterTestItem : HwTestItem
    {
        private static readonly string className = "AdapterTestItem";

        private string adapterdatetimestart = string.Empty;

        [DataMember]
        public RTAdapterData resultAdapterData;

        public AdapterTestItem(int _index = 0)
        {
            this.name = TestItemName.Adapter;
            this.progress = 0;
            this.index = _index;
            this.type = Type.Test;
            this.status = TestStatus.Init;
            this.result = ResultStatus.Normal;
        }

        public override void Complete()
        {
            try
            {
                // An exact success code gives Normal. HW_AC_01 with power flag 0 gives Suggestion.
                // Anything else gives Error, including HW_AC_01 with a flag such as 2.
                if (IsResultSuccess(this.symptomCode))
                {
                    this.result = ResultStatus.Normal;
                }
                else if (this.symptomCode == "HW_AC_01" && resultAdapterData.batteryStatus.IsPowerOnline == 0)
                {
                    this.result = ResultStatus.Suggestion;
                }
                else
                {
                    this.result = ResultStatus.Error;
                }
                this.status = TestStatus.Finish;
                this.progress = 100;
                LogManager.WriteLine(className, string.Format("Adapter Test Item Complete. result = {0}, symptomCode = {1}", this.result, this.symptomCode));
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
                type = Type.Test;
                status = TestStatus.Run;
                result = ResultStatus.Normal;
                // Start time in UTC, formatted day-month-year with the en-US culture, so the text
                // does not vary with the machine's locale.
                adapterdatetimestart = DateTime.UtcNow.ToString("dd-MM-yyyy_HH:mm:ss", new CultureInfo("en-US"));
                resultAdapterData.batteryStatus = new ASRTBatteryStatus(test.BatteryStatusGet());
                // The battery status is read first because its power flag decides whether the
                // adapter test runs at all.
                if (resultAdapterData.batteryStatus.IsPowerOnline == 1)
                {
                    resultAdapterData.adapterTest2 = new ASRTAdapterTest2(test.AdapterTestStart2());
                    symptomCode = resultAdapterData.adapterTest2.SymptomCode;
                }
                else
                {
                    symptomCode = "HW_AC_01";
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        public override async Task Stop(ASHWTest test)
        {
            // Only the item's own status and result change here; the test object is not called.
            await Task.Run(() =>
            {
                status = TestStatus.Finish;
                result = ResultStatus.Stop;
            });
        }

        public override void Update(ASHWTest test)
        {
            try
            {
                Complete();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        protected override bool IsResultSuccess(string symptomCode = null)
        {
            // The parameter hides the field, which is why Complete passes this.symptomCode
            // explicitly.
            if (symptomCode == ErrorCode.SUCCESS_CODE)
            {
                return true;
            }
            return false;
        }
        [DataContract]
        public struct RTAdapterData
        {
            [DataMember]
            public ASRTBatteryStatus batteryStatus;

            [DataMember]
            public ASRTAdapterTest2 adapterTest2;
        }
    }
}
