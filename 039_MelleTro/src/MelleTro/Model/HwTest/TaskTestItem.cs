/*
 * Lists scheduled tasks and reports them as a finding. Start keeps at most ten named entries from
 * the service's task enumeration. Update calls Complete, which grades the item by whether that
 * list is empty and, if it is not, builds a TaskInfoList sorted by name and stores it in
 * extraInfo. Complete relies on resultList, so Start must have run first.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;
using SolveZa.Manager;

namespace MelleTro.Model.HwTest {
    public class TaskInfo {
        public string DIAG_HEADER_TASK_NAME { get; set; }
        public string DIAG_HEADER_TASK_FOLDER { get; set; }
    }

    public class TaskInfoList {
        public List<TaskInfo> DIAG_HEADER_TASKINFO_LIST { get; set; }
    }

    [DataContract]
    public class TaskTestItem : HwTestItem {

        private const string className = nameof(TaskTestItem);

        [DataMember]
        public IList<ASRTTaskScheduler> resultList;

        public TaskTestItem(int _index = 0) {
            name = TestItemName.TaskScheduler;
            progress = 0;
            type = Type.Test;
            index = _index;
            status = TestStatus.Init;
            result = ResultStatus.Normal;

            // This stays the reported code when no task is found, because Complete replaces it
            // only when resultList is non-empty.
            symptomCode = "HW_N_01";
        }

        public override void Complete() {
            try {
                if (IsResultSuccess(symptomCode)) {
                    result = ResultStatus.Normal;
                } else {
                    result = ResultStatus.Error;
                }
                status = TestStatus.Finish;
                progress = 100;
                // If Start threw before assigning resultList, the list is null; IsResultSuccess
                // then throws, and the catch below only logs it.
                if (resultList.Count > 0) {
                    symptomCode = "SW_Apps_02";
                    TaskInfoList temp = new TaskInfoList();
                    temp.DIAG_HEADER_TASKINFO_LIST = new List<TaskInfo>();
                    // The copy is a List, so Sort can reorder it without changing resultList. The
                    // negated CompareTo sorts names in descending order, for example "B", "A", "C"
                    // become "C", "B", "A".
                    List<ASRTTaskScheduler> resultTask = GetList(resultList);
                    resultTask.Sort((x, y) => -x.Name.CompareTo(y.Name));
                    for (int i = 0; i < resultTask.Count; i++) {
                        if (String.IsNullOrEmpty(resultTask[i].Name) == false) {
                            temp.DIAG_HEADER_TASKINFO_LIST.Add(new TaskInfo { DIAG_HEADER_TASK_NAME = resultTask[i].Name, DIAG_HEADER_TASK_FOLDER = resultTask[i].Folder });
                        }
                    }
                    extraInfo = temp;
                }
                LogManager.WriteLine(className, "TaskTestItem Item Complete.");
            } catch (Exception e) {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        public override void Start(ASHWTest test) {
            try {
                status = TestStatus.Run;
				result = ResultStatus.Normal;
				resultList = GetTaskScheduler(test);
			} catch (Exception e) {
                status = TestStatus.Finish;
                result = ResultStatus.ServiceError;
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
        /// Any listed task counts as a failure, so an empty list is the only success and the
        /// symptomCode argument is ignored.
        /// </summary>
        protected override bool IsResultSuccess(string symptomCode = null) {
			if (resultList.Count == 0) {
				return true;
			}
			return false;
		}

        private IList<ASRTTaskScheduler> GetTaskScheduler(ASHWTest test) {
			IList<ASRTTaskScheduler> resultList = new List<ASRTTaskScheduler>();
			try {
				List<ASHWTest.ClientTaskScheduler> clientTaskSchedulerList = test.TaskSchedulerEnum();
				int count = 0;
				foreach (ASHWTest.ClientTaskScheduler clientTaskScheduler in clientTaskSchedulerList) {
					// Only entries with a name are counted. With twelve named tasks, the first ten
					// in enumeration order are kept.
					if (count == 10) {
						break;
					}
					if (String.IsNullOrEmpty(clientTaskScheduler.Name) == false) {
						resultList.Add(new ASRTTaskScheduler(clientTaskScheduler));
						count++;
					}
				}
			} catch (Exception) {
			}
			return resultList;
		}

		private List<ASRTTaskScheduler> GetList(IList<ASRTTaskScheduler> origList) {
			List<ASRTTaskScheduler> result = new List<ASRTTaskScheduler>();

			foreach (var item in origList) {
				result.Add(item);
			}

			return result;
		}
	}
}
