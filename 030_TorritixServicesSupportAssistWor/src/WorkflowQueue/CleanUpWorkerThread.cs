/*
 * Runs the queue controller's cleanup sweep every 15 seconds through a thread-pool registered
 * wait. The controller comes in as an injected property, so it is set only after construction.
 */
using Unity;
using System.Threading;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue
{
    public class CleanUpWorkerThread
    {
        [Dependency]
        public IQueueController<BaseQueueItem> Controller { get; set; }

        private RegisteredWaitHandle handle;
        private AutoResetEvent resetEvent;

        public CleanUpWorkerThread()
        {
            resetEvent = new AutoResetEvent(false);
            int timeout = 15000;

            // Nothing in this class signals the event, so each callback fires on the timeout.
            // Passing false for executeOnlyOnce re-arms the wait after every run.
            handle = ThreadPool.RegisterWaitForSingleObject(resetEvent, new WaitOrTimerCallback(CleanUpItemFromQueue), null, timeout, false);

        }

        private void CleanUpItemFromQueue(object state, bool activated)
        {
            Controller.CleanUpItemFromQueue();
        }
    }
}
