/*
 * Gathers per-process CPU and memory figures from the service and condenses them into two ranked
 * lists for display. Start launches collection. Each Update call raises a synthetic progress value
 * and, on a worker thread guarded by a shared semaphore, asks the service for the collected
 * figures. As soon as any figures arrive, Update stops collection and calls Complete. Complete
 * copies the figures and sorts them by CPU usage and then by memory use. It stores the leading
 * entries, minus those whose name contains a fixed substring, as a ProcessInfoList in extraInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolveZa.Manager;
using System.Runtime.Serialization;
using System.Threading;

namespace MelleTro.Model.HwTest
{
    [DataContract()]
    public class ProcessItem : HwTestItem
    {
        /// <summary>
        /// Payload put into extraInfo: processes ranked by CPU usage and by memory use, with their
        /// values already formatted as text.
        /// </summary>
        public class ProcessInfoList{
            public List<ProcessInfo> DIAG_HEADER_TOP10_CPU_LIST { get; set; }
            public List<ProcessInfo> DIAG_HEADER_TOP10_MEM_LIST { get; set; }
        }


        public class ProcessInfo{
            public string DIAG_HEADER_PROCESS_NAME { get; set; }
            public string DIAG_HEADER_PROCESS_USERNAME { get; set; }
            public string DIAG_HEADER_PROCESS_CPUUSAGE { get; set; }
            public string DIAG_HEADER_PROCESS_MEMORYUSAGE { get; set; }
            public string DIAG_HEADER_PROCESS_DESC { get; set; }

		}
		private const string className = "ProcessItem";

		/// <summary>
		/// Number of Update calls since Start. It drives the progress curve and is passed to the
		/// service as the time span argument of ProcessPerfEnum.
		/// </summary>
		private int updatecount;

        /// <summary>
        /// Static, so at most one collection request runs at a time across every ProcessItem
        /// instance.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        [DataMember()]
        public IList<ASRTProcessPerf> resultList;

        public ProcessItem(int _index = 0)
        {
            this.name = TestItemName.AppUsage;
            this.progress = 0.0;
            this.type = Type.Adujst;
            this.index = _index;
            this.status = TestStatus.Init;
            this.result = ResultStatus.Normal;
            this.symptomCode = "SW_Apps_01";
        }

        public override void Complete()
        {
            try
            {
                // Complete sets Normal without checking the data; the ranked lists are the
                // outcome.
                result = ResultStatus.Normal;
                status = TestStatus.Finish;
                progress = 100.0;
                
                ProcessInfoList processInfoList = new ProcessInfoList();
                
                processInfoList.DIAG_HEADER_TOP10_CPU_LIST = new List<ProcessInfo>();
                processInfoList.DIAG_HEADER_TOP10_MEM_LIST = new List<ProcessInfo>();

                // Working on a copy leaves resultList in the order the service returned. A null
                // resultList makes the copy throw inside GetList, which catches the exception and
                // yields an empty list, so both rankings come out empty.
                List<ASRTProcessPerf> list = GetList(resultList);


                // Negating CompareTo sorts the highest CPU usage first.
                list.Sort((ASRTProcessPerf x, ASRTProcessPerf y) => { return -x.CPUUsage.CompareTo(y.CPUUsage); });
                // Reads at most ten entries, fewer when fewer processes were collected.
                // Filtered names also mean fewer than ten can be kept.
                for (int i = 0; i < 10 && i < list.Count; i++)
                {
                    ASRTProcessPerf it = list[i];
                    ProcessInfo processInfo = new ProcessInfo()
                    {
						DIAG_HEADER_PROCESS_NAME = it.ProcessName,
						DIAG_HEADER_PROCESS_USERNAME = it.UserName,
						DIAG_HEADER_PROCESS_CPUUSAGE = it.CPUUsage + "%",
						DIAG_HEADER_PROCESS_MEMORYUSAGE = it.MemoryUse + "k",
						DIAG_HEADER_PROCESS_DESC = it.ProcessDesc.ToString()
                    };
                    // Processes whose name contains the fixed substring, in any letter case, are
                    // left out of the ranking.
                    if (!processInfo.DIAG_HEADER_PROCESS_NAME.ToLower().Contains("briveria"))
                    {
                        processInfoList.DIAG_HEADER_TOP10_CPU_LIST.Add(processInfo);
                        if (processInfoList.DIAG_HEADER_TOP10_CPU_LIST.Count == 11)
                        {
                            break;
                        }
                    }
                }

                list.Sort((ASRTProcessPerf x, ASRTProcessPerf y) => { return -x.MemoryUse.CompareTo(y.MemoryUse); });
                // Unlike the CPU pass, this loop has no index bound; it runs until eleven entries
                // are kept or the list ends.
                for (int i = 0; i < list.Count; i++)
                {
                    ASRTProcessPerf it = list[i];
                    ProcessInfo processInfo = new ProcessInfo()
                    {
						DIAG_HEADER_PROCESS_NAME = it.ProcessName,
						DIAG_HEADER_PROCESS_USERNAME = it.UserName,
						DIAG_HEADER_PROCESS_CPUUSAGE = it.CPUUsage + "%",
						DIAG_HEADER_PROCESS_MEMORYUSAGE = it.MemoryUse + "K",
						DIAG_HEADER_PROCESS_DESC = it.ProcessDesc.ToString()
                    };
                    if (!processInfo.DIAG_HEADER_PROCESS_NAME.ToLower().Contains("briveria"))
                    {
                        processInfoList.DIAG_HEADER_TOP10_MEM_LIST.Add(processInfo);
                        if (processInfoList.DIAG_HEADER_TOP10_MEM_LIST.Count == 11)
                        {
                            break;
                        }
                    }
                }
                extraInfo = processInfoList;
                LogManager.WriteLine(className, "Process Item Complete.");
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

                ASHWTest.isProcessTestNew = 0;
                test.ProcessPerfCollectStartAsync();
                updatecount = 0;
            }
            catch (Exception)
            {
                status = TestStatus.Finish;
                result = ResultStatus.ServiceError;
            }
        }

        public override async Task Stop(ASHWTest test)
        {
            // The stop call runs on a worker thread, and status becomes Finish only after it
            // returns. The next Update then sees Finish and builds the lists through Complete from
            // whatever resultList holds.
            await Task.Run(() =>
            {
                test.ProcessPerfCollectStop();
                status = TestStatus.Finish;
                result = ResultStatus.Stop;
            });

        }
        /// <summary>
        /// Declared async void, so the polling caller does not wait for the worker below, and a
        /// poll may return before its collection request finishes.
        /// </summary>
        public async override void Update(ASHWTest test)
        {
            // Once the item is finished, each further Update call rebuilds extraInfo through
            // Complete.
            if (status == TestStatus.Finish)
            {
                LogManager.WriteLine(className, "ProcessItem, Update => TestStatus.Finish");
                Complete();
                return;
            }
            updatecount++;
            LogManager.WriteLine(className, String.Format("ProcessItem, updatecount = {0}", updatecount));
            // Integer arithmetic gives a curve that rises fast and never reaches 100. For example,
            // 1 call gives 100 / 31 = 3, 30 calls give 3000 / 60 = 50, and 90 calls give 9000 /
            // 120 = 75.
            this.progress = updatecount * 100 / (updatecount + 30);
            await Task.Run(() =>
            {
                // Wait(0) does not block. If an earlier request still holds the semaphore, this
                // poll skips the request and only the progress moves.
                if (semaphore.Wait(0))
                {
                    try
                    {
                        resultList = GetProcessPerf(test, updatecount);
                        // An empty list means nothing has been collected yet, so collection
                        // continues and a later Update asks again.
                        if (resultList.Count > 0)
                        {
                            test.ProcessPerfCollectStop();
                            Complete();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                }
            });
            
        }

        /// <summary>
        /// Passes whenever a result list has been assigned, even an empty one.
        /// </summary>
        protected override bool IsResultSuccess(string symptomCode=null)
        {
            if (resultList != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private IList<ASRTProcessPerf> GetProcessPerf(ASHWTest test, int timeSpan)
        {
            // Failures are logged and the entries converted so far are returned, so a service
            // error shows up as an empty or shorter list rather than an exception.
            IList<ASRTProcessPerf> resultList = new List<ASRTProcessPerf>();
            try
            {
                IList<ASHWTest.ClientProcessPerf> perfList = test.ProcessPerfEnum(timeSpan);
                foreach (ASHWTest.ClientProcessPerf clientProcessPerf in perfList)
                {
                    resultList.Add(new ASRTProcessPerf(clientProcessPerf));
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
            return resultList;
        }

        private bool GotCpuValue()
        {
            foreach (ASRTProcessPerf perf in resultList)
            {
                if (perf.CPUUsage > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a fresh List so Sort can be called whatever the concrete IList type is.
        /// </summary>
        private List<ASRTProcessPerf> GetList(IList<ASRTProcessPerf> origList)
        {
            List<ASRTProcessPerf> list = new List<ASRTProcessPerf>();
            try
            {
                foreach (ASRTProcessPerf item in origList)
                {
                    list.Add(item);
                }
            }
            catch (Exception)
            {
            }
            return list;
        }
    }
}
