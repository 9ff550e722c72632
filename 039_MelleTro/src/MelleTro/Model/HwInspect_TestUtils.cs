/*
 * Runs a scenario's hardware test items one at a time against a shared test service and reports
 * start, stop and completion through events. Start raises HwTestStart and calls
 * StartNextUntestItem. That method starts the first item still in Init on a thread-pool thread and
 * hands it to UpdateItems. There a one-second periodic timer polls the item until it reports
 * Finish, then cancels itself. The timer's destroyed handler then starts the next Init item or
 * calls Complete. Stop, Complete and a missing service version set the shared stopFlag, which the
 * handlers check to end the chain.
 */
using SolveZa;
using SolveZa.DiagnosisService;
using SolveZa.Manager;
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.System.Threading;

namespace MelleTro.Model
{
    public class HwInspect_TestUtils
    {
        /// <summary>
        /// Items run in collection order. Init replaces this reference with the caller's
        /// collection, so status changes made here show up in that collection too.
        /// </summary>
        public ObservableCollection<HwTestItem> testItemColle;

        private ASHWTest hwTest = ASHWTest.GetInstance();
        private Architecture osArchitecture = RuntimeInformation.OSArchitecture;
        /// <summary>
        /// Holds only the timer of the item now running. UpdateItems overwrites it for each item,
        /// and the tick handler cancels through it.
        /// </summary>
        private ThreadPoolTimer updateTimer;
        /// <summary>
        /// Set by Stop, by Complete and by a missing service version. Once it is true, ticks cancel
        /// their timer and the destroyed handler starts nothing more. Start clears it for a new
        /// run.
        /// </summary>
        private bool stopFlag;
        /// <summary>
        /// Passed to HwTestStart so listeners can tell which scenario began.
        /// </summary>
        private int inspectIndex = 0;

        private const string className = "HwInspect_TestUtils";

        public HwInspect_TestUtils(int Index)
        {
            inspectIndex = Index;
            testItemColle = new ObservableCollection<HwTestItem>();
        }

        public event OnHwTestStart HwTestStart;
        public delegate void OnHwTestStart(int index);

        public event OnHwTestUpdate HwTestUpdate;
        public delegate void OnHwTestUpdate(int index);

        public event OnHwTestStop HwTestStop;
        public delegate void OnHwTestStop();

        public event OnHwTestComplete HwTestComplete;
        public delegate void OnHwTestComplete();

        /// <summary>
        /// Static, so only one polling tick runs at a time across every instance. WaitAsync(0)
        /// returns false at once instead of waiting, so a tick that finds another tick still
        /// running is skipped, not queued.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Resets every item to Init with zero progress so StartNextUntestItem treats all of them
        /// as untested, then adopts the collection. Call it before Start.
        /// </summary>
        public void Init(ObservableCollection<HwTestItem> itemColle)
        {
            foreach (HwTestItem test in itemColle)
            {
                test.status = HwTestItem.TestStatus.Init;
                test.progress = 0;
            }
            testItemColle = itemColle;
        }

        public async void Start()
        {
            try
            {
                // Passes true. The same call with false ends pulling in Stop, in Complete and on
                // the missing-version path.
                DiagnosisRoot.Instance.PullingServiceVersion(true);

                LogManager.WriteLine(className, $"> Begin Scenario test, index = {inspectIndex}");
                HwTestStart?.Invoke(inspectIndex);
                // Cleared before the first item starts so the timer handlers of the new run do not
                // treat it as stopped.
                stopFlag = false;
                StartNextUntestItem(IsFirst: true);
            }
            catch (Exception)
            {
                //nothing to do.
            }
        }

        /// <summary>
        /// Starts the first item still in Init and begins polling it. If no item is left in Init it
        /// does nothing, so ending the run is left to the destroyed handler's IsAllFinish check.
        /// Exceptions inside the work item are swallowed.
        /// </summary>
        public async void StartNextUntestItem(bool IsFirst)
        {
            try
            {
                var task = Windows.System.Threading.ThreadPool.RunAsync((workItem) =>
                {
                    try
                    {
                        // Only the first call of a run starts EC log saving, and only on an X64
                        // OS. Later calls from the destroyed handler pass false.
                        if (osArchitecture == Architecture.X64 && IsFirst)
                        {
                            LogManager.WriteLine(className, "> Begin SaveEcLog");
                            hwTest.SaveEcLogStartAsync();
                        }

                        for (var i = 0; i < testItemColle.Count; i++)
                        {
                            var item = testItemColle[i];

                            if (item.status == HwTestItem.TestStatus.Init)
                            {
                                LogManager.WriteLine(className, $"> Begin {i} test: {item.GetType()}");

                                item.Start(hwTest);

                                UpdateItems(item);

                                // Only one item is started per call. The next one waits until this
                                // item's timer is cancelled.
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // nothing to do.
                    }
                });

                await task;
            }
            catch (Exception)
            {
                //nothing to do.
            }
        }

        /// <summary>
        /// The first lambda is the tick handler and the second is the destroyed handler, which
        /// ThreadPoolTimer runs after the timer is cancelled. Every Cancel below therefore leads
        /// into the completion logic.
        /// </summary>
        private void UpdateItems(HwTestItem testItem)
        {
            try
            {
                LogManager.WriteLine(className, $"{testItem.GetType()} Update, status = {testItem.status}");

                var period = TimeSpan.FromSeconds(1);
                updateTimer = ThreadPoolTimer.CreatePeriodicTimer(async (source) =>
                {
                    if (await semaphore.WaitAsync(0))
                    {
                        try
                        {
                            if (!stopFlag)
                            {
                                //logblock avoid get null serviceVersion by time.
                                if (string.IsNullOrEmpty(DiagnosisRoot.g_serVersion))
                                {
                                    // An empty service version ends the whole run. stopFlag is set
                                    // before Cancel so that the destroyed handler neither starts
                                    // another item nor calls Complete.
                                    stopFlag = true;
                                    DiagnosisRoot.Instance.PullingServiceVersion(false);

                                    // stop timer
                                    updateTimer.Cancel();
                                    return;
                                }

                                // Renewed on every one-second tick while an item is running.
                                DiagnosisRoot.Instance.ExtendServiceOccupied();
                                //get test report;
                                //get progress;
                                testItem.Update(hwTest);

                                // Finish ends polling for this item. The cancel triggers the
                                // destroyed handler, which moves on to the next item.
                                if (testItem.status == HwTestItem.TestStatus.Finish)
                                {
                                    // stop timer
                                    updateTimer.Cancel();
                                }
                            }
                            else
                            {
                                // stop timer
                                updateTimer.Cancel();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.WriteLine(className, "CreatePeriodicTimer p1 Exception, msg = " + ex.Message);
                        }
                        finally
                        {
                            // Released in finally so an exception from Update still frees the
                            // semaphore. Otherwise every later tick of every instance would be
                            // skipped.
                            semaphore.Release();
                        }
                    }
                }, period, async (source) =>
                {
                    try
                    {
                        // After a stop nothing follows. Otherwise the run continues, or completes
                        // once no item is Init or Run; for example, when the third of three items
                        // has just finished, IsAllFinish is true and Complete runs.
                        if (!stopFlag)
                        {
                            if (!IsAllFinish())
                            {
                                StartNextUntestItem(IsFirst: false);
                            }
                            else
                            {
                                Complete();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.WriteLine(className, "CreatePeriodicTimer p3 Exception, msg = " + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "CreatePeriodicTimer Exception, msg = " + ex.Message);
            }
        }

        /// <summary>
        /// True when no item is Init or Run, so an item in any other status counts as done. An
        /// empty collection gives true; an exception gives false.
        /// </summary>
        private bool IsAllFinish()
        {
            try
            {
                for (var i = 0; i < testItemColle.Count; i++)
                {
                    if (testItemColle[i].status == HwTestItem.TestStatus.Init ||
                        testItemColle[i].status == HwTestItem.TestStatus.Run)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets stopFlag so the running item's next tick cancels its timer, and waits one second
        /// for that tick. It then asks every item to stop and finally ends version pulling.
        /// Awaiting Stop waits until HwTestStop has been raised.
        /// </summary>
        public async Task Stop()
        {
            try
            {
                var task = Task.Run(async () =>
                {
                    stopFlag = true;
                    await Task.Delay(1000);
                    await CheckIfAllTestStop();
                    DiagnosisRoot.Instance.PullingServiceVersion(false);
                });
                await task;
            }
            catch (Exception)
            {
                //nothing to do.
            }
        }

        /// <summary>
        /// Makes up to 30 rounds. Each round asks every item not yet at Finish with a Stop result
        /// to stop, then checks IsAllStop. HwTestStop is raised on every exit path: early success,
        /// after 30 rounds, and on an exception.
        /// </summary>
        private async Task CheckIfAllTestStop()
        {
            try
            {
                int counter = 0;
                do
                {
                    foreach (var item in testItemColle)
                    {
                        if (!(item.status == HwTestItem.TestStatus.Finish && item.result == HwTestItem.ResultStatus.Stop))
                        {
                            await item.Stop(hwTest);
                        }

                    }
                    if (IsAllStop())
                    {
                        HwTestStop?.Invoke();
                        return;
                    }
                    counter++;
                } while (counter < 30);
                HwTestStop?.Invoke();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "CheckIfAllTestStop Exception, msg = " + ex.Message);
                HwTestStop?.Invoke();
            }
        }

        private bool IsAllStop()
        {
            try
            {
                foreach (var item in testItemColle)
                {
                    if (!(item.status == HwTestItem.TestStatus.Finish && item.result == HwTestItem.ResultStatus.Stop))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // An exception counts as all stopped, so the loop in CheckIfAllTestStop ends
                // instead of running out its 30 rounds.
                return true;
            }
        }

        /// <summary>
        /// Reached from the destroyed handler once every item is done. It sets stopFlag, ends
        /// version pulling and raises HwTestComplete on a thread-pool thread.
        /// </summary>
        public async void Complete()
        {
            var task = Windows.System.Threading.ThreadPool.RunAsync((workItem) =>
            {
                try
                {
                    stopFlag = true;
                    DiagnosisRoot.Instance.PullingServiceVersion(false);
                    HwTestComplete?.Invoke();
                }
                catch (Exception ex)
                {
                    LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
                }
            });
            await task;
        }

        public void OpenRecoveryDriveWindow2()
        {
            try
            {
                // Reads the service version twice and compares its first and fifth characters. A
                // version shorter than five characters throws here, and the catch swallows the
                // exception, so no window opens.
                if (hwTest.ServiceVersionGet()[0] == '2' && hwTest.ServiceVersionGet()[4] == '8')
                {
                    hwTest.OpenTaskschdWindow();
                }
                else
                {
                    hwTest.OpenRecoveryDriveWindow2();
                }
            }
            catch (Exception ex)
            {
                //nothing to do.
            }

        }
        public void OpenSystemresetWindow2()
        {
            try
            {
                // Same version check as above; it chooses the task manager window over the system
                // reset window.
                if (hwTest.ServiceVersionGet()[0] == '2' && hwTest.ServiceVersionGet()[4] == '8')
                {
                    hwTest.OpenTaskmgrWindow();
                }
                else {
                    hwTest.OpenSystemresetWindow2();
                }
            }
            catch (Exception ex)
            {
                //nothing to do.
            }
        }
    }
}
