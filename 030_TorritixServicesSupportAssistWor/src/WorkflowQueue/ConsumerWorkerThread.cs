/*
 * Consumes the work queue. The constructor starts a background loop that blocks on
 * WaitForTheNewItem and hands each item to a SmartThreadPool, where IResolveHandler.Execute runs
 * the item's handler. The loop has no exit, so it runs for the life of the process.
 */
using Amib.Threading;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue
{
    public class ConsumerWorkerThread
    {
        IQueueController<BaseQueueItem> _controller;

        SmartThreadPool smartThreadPool;

        IResolveHandler _resolveHandler;

        public ConsumerWorkerThread(IQueueController<BaseQueueItem> controller, IResolveHandler resolveHandler)
        {
            this._controller = controller;
            this._resolveHandler = resolveHandler;

            smartThreadPool = new SmartThreadPool();
            // At most five handlers run at once; further items wait in the pool's own queue.
            smartThreadPool.MaxThreads = 5;

            System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
            {
                RetrieveWorkItem();
            });
        }

        private void RetrieveWorkItem()
        {
            while (true)
            {
                BaseQueueItem request = _controller.WaitForTheNewItem();

                // A null returned after a queue error is queued as well; ResolveHandler.Execute
                // returns at once on null.
                smartThreadPool.QueueWorkItem(new Action<BaseQueueItem>(TriggerHandler), request, WorkItemPriority.Normal);
            }
        }

        private void TriggerHandler(object request)
        {
            _resolveHandler.Execute(request as BaseQueueItem);
        }
    }
}
