/*
 * Drives the fan test through the service's ASHWTest client and turns its final symptom code into
 * a Normal or Error result. Start reads the service version and either finishes at once with the
 * pass code or asks the service to begin. Each Update call then reads a result snapshot, copies
 * progress and symptom code from it, and calls Complete when the service reports the END state.
 * Stop asks the service to halt, waits a second and checks the state again. If Start never ran,
 * serviceVersionInt keeps -1 and Stop only marks the item stopped.
 */
using SolveZa.DiagnosisService;
using SolveZa.Manager;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace MelleTro.Model.HwTest
{
    [DataContractAttribute]
    class FanTestItem : HwTestItem
    {
        private const string className = "FanTestItem";

        private int serviceVersionInt = -1;
        string fantestdatetimestart = string.Empty;
        [DataMemberAttribute]
        public long IsSilentMode { get; private set; }
        [DataMemberAttribute]
        public int ecVersion = -1;
        [DataMemberAttribute]
        public ASRTFanTest resultData;

        public FanTestItem(int _index = 0)
        {
            name = TestItemName.Fan;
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
                if (IsResultSuccess(symptomCode))
                {
                    result = ResultStatus.Normal;
                }
                else
                {
                    result = ResultStatus.Error;
                }
                status = TestStatus.Finish;
                progress = 100;
                LogManager.WriteLine(className, "FanTestItem test item compete.");
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        override public void Start(ASHWTest hwTest)
        {

            try
            {
                status = TestStatus.Run;
                result = ResultStatus.Normal;
                // UTC start time; the fixed en-US culture keeps the ':' time separator from
                // depending on the machine's locale.
                fantestdatetimestart = DateTime.UtcNow.ToString("dd-MM-yyyy_HH:mm:ss", new CultureInfo("en-US"));
                // Dots are stripped before parsing, e.g. "2.0.14" becomes 2014; a version that
                // isn't all digits after that throws and lands in the ServiceError catch.
                serviceVersionInt = int.Parse(DiagnosisRoot.g_serVersion.Replace(".", string.Empty));
                // Versions up to 2013 skip the hardware run: e.g. 2013 completes at once with
                // SUCCESS_CODE and a Normal result, while 2014 starts the asynchronous test.
                if (serviceVersionInt <= 2013)
                {
                    IsSilentMode = 0;
                    symptomCode = ErrorCode.SUCCESS_CODE;
                    Complete();
                }
                else
                {
                    hwTest.FanTestStartAsync2();
                }
            }
            catch (Exception e)
            {
                status = TestStatus.Finish;
                result = ResultStatus.ServiceError;
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        override async public Task Stop(ASHWTest test)
        {
            // Below 2011 Start never started anything on the service, so only the local state
            // changes.
            if (serviceVersionInt >= 2011)
            {
                if (status == TestStatus.Run)
                {
                    // After the stop request, a one-second pause gives the service time to reach
                    // END; if it hasn't, status and result stay as they are.
                    test.FanTestStop2();
                    await Task.Delay(1000);
                    resultData = new ASRTFanTest(test.FanTestResultGet2());
                    if (resultData.State == (int)ASHWTest.Client_FAN_TEST_STATE2.Client_FAN_TEST_END)
                    {
                        status = TestStatus.Finish;
                        result = ResultStatus.Stop;
                    }
                }
                else
                {
                    // This also covers an item that Start already completed, whose result is
                    // overwritten with Stop.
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
                // Exceptions here are only logged, so status, progress and result keep their last
                // values.
                resultData = new ASRTFanTest(test.FanTestResultGet2());
                progress = resultData.Progrsss;
                symptomCode = resultData.SymptomCode;
                if (resultData.State == (int)ASHWTest.Client_FAN_TEST_STATE2.Client_FAN_TEST_END)
                {
                    Complete();
                }
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        protected override bool IsResultSuccess(string symptomCode)
        {
            // symptomCode must not be null, since Equals is called on it; every other code,
            // including FAN_NOT_SUPPORT_FAIL, returns true.
            if (symptomCode.Equals(ErrorCode.FAN_LOW_RPM_ABNORMAL) ||
                        symptomCode.Equals(ErrorCode.FAN_LOW_RPM_ABNORMAL_2) ||
                        symptomCode.Equals(ErrorCode.FAN_MEDIUM_RPM_ABNORMAL) ||
                        symptomCode.Equals(ErrorCode.FAN_MEDIUM_RPM_ABNORMAL_2) ||
                        symptomCode.Equals(ErrorCode.FAN_HIGH_RPM_ABNORMAL) ||
                        symptomCode.Equals(ErrorCode.FAN_HIGH_RPM_ABNORMAL_2))
            {
                return false;
            }

            return true;
        }
    }
}
