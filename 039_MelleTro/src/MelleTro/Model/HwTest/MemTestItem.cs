/*
 * Runs the service's memory test as a single job and reports its outcome. Start launches the test.
 * Each Update call rereads the full result into resultData, copies its progress and symptom code,
 * and calls Complete when the state reads 2. Complete then judges the copied symptom code against
 * ErrorCode.SUCCESS_CODE.
 */
using System;
using System.Threading.Tasks;
using SolveZa.Manager;
using System.Runtime.Serialization;

namespace MelleTro.Model.HwTest
{
    [DataContract()]
    class MemTestItem : HwTestItem
    {
        private string className = "MemTestItem";

        /// <summary>
        /// Latest snapshot from the service, replaced on every Update and on a Stop of a running
        /// test. Complete reads its symptom code, so at least one read must have filled it first.
        /// </summary>
        [DataMember()]
        public ASRTMemoryTest resultData;

        public MemTestItem(int _index = 0)
        {
            this.name = TestItemName.Memory;
            this.progress = 0.0;
            this.index = _index;
            this.type = Type.Test;
            this.status = TestStatus.Init;
            this.result = ResultStatus.Normal;
        }

        public override void Complete()
        {
            try
            {
                if (IsResultSuccess(symptomCode))
                {
                    result = ResultStatus.Normal;
                }
                else
                {
                    result = ResultStatus.Error;
                }
                status = TestStatus.Finish;
                progress = 100.0;
                symptomCode = resultData.SymptomCode;
                LogManager.WriteLine(className, "MemTestItem Complete.");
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
                int errorCode = test.MemoryTestStartAsync();
                // Return values 0 and 2 both count as a launched test; any other value ends the
                // item at once as a service error.
                if (errorCode == 0 || errorCode == 2)
                {
                    status = TestStatus.Run;
                }
                else
                {
                    status = TestStatus.Finish;
                    result = ResultStatus.ServiceError;
                }
            }
            catch (Exception)
            {
                status = TestStatus.Finish;
                result = ResultStatus.ServiceError;
            }
        }

        private void MemoryTestStartAsync(ASHWTest hwTest)
        {
            Task.Run(() =>
            {
                hwTest.MemoryTestStartAsync();
            });
        }

        public override async Task Stop(ASHWTest hwTest)
        {
            if (status == TestStatus.Run)
            {
                hwTest.MemoryTestStop();

                // After the stop request the state is read once, one second later. If it is not 2
                // yet, status stays Run and Update keeps polling until it is.
                await Task.Delay(1000);
                resultData = new ASRTMemoryTest(hwTest.MemoryTestResultGet());
                if (resultData.State == 2)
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

        public override void Update(ASHWTest hwTest)
        {
            try
            {
                resultData = new ASRTMemoryTest(hwTest.MemoryTestResultGet());
                progress = resultData.Progrsss;
                // Copying the symptom code here is what Complete judges, since Complete passes the
                // current symptomCode to IsResultSuccess.
                symptomCode = resultData.SymptomCode;
                if (resultData.State == 2)
                {
                    Complete();
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        protected override bool IsResultSuccess(string symptomCode)
        {
            // Only an exact match with SUCCESS_CODE passes; any other code fails the item.
            if (!symptomCode.Equals(ErrorCode.SUCCESS_CODE))
            {
                return false;
            }
            return true;
        }
    }
}
