/*
 * Runs an antivirus-apps scan as one hardware test item. Start stores the scan's symptom code, and
 * Update only calls Complete, which grades that code and marks the item finished at 100 percent. A
 * code equal to ErrorCode.SUCCESS_CODE gives Normal and any other code gives Suggestion, so this
 * item never reports Error. Stop sets Finish and Stop from a thread-pool task.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using SolveZa.Manager;

namespace MelleTro.Model.HwTest {
    [DataContract]
    class SystemStabilityTestItem : HwTestItem {

        private const string className = nameof(SystemStabilityTestItem);

        public SystemStabilityTestItem(int _index = 0) {
            name = TestItemName.SystemStability;
            progress = 0;
            index = _index;
            type = Type.Test;
            status = TestStatus.Init;
            result = ResultStatus.Normal;
        }

        public override void Complete() {
            try {
                if (IsResultSuccess(symptomCode)) {
                    result = ResultStatus.Normal;
                } else {
                    result = ResultStatus.Suggestion;
                }
                status = TestStatus.Finish;
                progress = 100;
                LogManager.WriteLine(className, $"Adapter Test Item Complete. result = { result }, symptomCode = { symptomCode }");
            } catch (Exception e) {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        public override void Start(ASHWTest test) {
            try {
                type = Type.Test;
                status = TestStatus.Run;
				result = ResultStatus.Normal;
                // Status is set to Run before the scan, so if the scan throws, status stays Run
                // and symptomCode keeps its earlier value; the exception is only logged.
                symptomCode = test.AntiVirusAppsScan();
            } catch (Exception e) {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
		}

        public override async Task Stop(ASHWTest test) {
            await Task.Run(() => {
                status = TestStatus.Finish;
                result = ResultStatus.Stop;
            });
        }

        public override void Update(ASHWTest test) {
            try {
                Complete();
            } catch (Exception e) {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        /// <summary>
        /// Tests the argument rather than the field, so callers pass the code in. String ==
        /// compares by value, so a null argument simply returns false.
        /// </summary>
        protected override bool IsResultSuccess(string symptomCode = null) {
			if (symptomCode == ErrorCode.SUCCESS_CODE) {
				return true;
			}
			return false;
		}
    }
}
