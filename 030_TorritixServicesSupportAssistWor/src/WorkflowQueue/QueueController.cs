/*
 * A list-backed queue shared by WorkflowEngineManager, which produces items, and the consumer and
 * cleanup threads. Items start as Request and become InProgress when handed out, or Terminate when
 * their source is terminated. Only Request items wake the consumer and can be taken by it. An
 * AutoResetEvent signals new requests. Remove matches items through their Equals method, and a
 * periodic sweep removes non-Request items more than 30 seconds past their UpdatedTime.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue
{
    public class QueueController<T> : IQueueController<T> where T : BaseQueueItem
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(QueueController<T>));

        /// <summary>
        /// Enqueue, Remove, TerminateItem and WaitForTheNewItem all change or read this list under
        /// locker.
        /// </summary>
        private volatile List<T> List;

        private AutoResetEvent resetEvent = new AutoResetEvent(false);

        private readonly object locker = new object();

        public QueueController()
        {
            List = new List<T>();
        }

        #region Public Methods
        public void Enqueue(T t)
        { 
            try
            {
                lock(locker)
                {
                    List.Add(t);
                }

                // Only requests wake the consumer; other items stay until Remove or the cleanup
                // sweep takes them out.
                if (t.Status == MessageType.Request)
                {
                    resetEvent.Set();
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Error occurred while enqueueing request in queue : ", ex);
            }
        }

        public bool Remove(T t)
        {
            bool result = false;
            try
            {
                lock (locker)
                {
                    if(List.Count > 0)
                    {
                        // List.Remove matches by Equals and takes out only the first equal item.
                        result = List.Remove(t);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Error occurred while removing item from queue : ", ex);
                return false;
            }
            return result;
        }

        public void TerminateItem(ClientSource source)
        {
            try
            {
                lock (locker)
                {
                    if(List.Count > 0)
                    {
                        List.ForEach(item =>
                        {
                            if (item.Source == source)
                            {
                                item.Status = MessageType.Terminate;
                            }
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Error occurred while terminating request in the queue : ", ex);
            }
        }

        public T WaitForTheNewItem()
        {
            try
            {
                T item = null;

                int count = 0;
                lock (locker)
                {
                    // Counting first lets the call skip waiting when requests are already queued.
                    count = List.FindAll(x => x.Status == MessageType.Request).Count;
                }

                // The loop rechecks after each wake because the event is auto-reset: one Set can
                // stand for several Enqueue calls made before the wait.
                while (count == 0)
                {
                    resetEvent.WaitOne();
                    lock (locker)
                    {
                        count = List.FindAll(x => x.Status == MessageType.Request).Count;
                    }
                }

                lock(locker)
                {
                    // Find returns the earliest Request in insertion order, so requests are handed
                    // out first in, first out.
                    item = List.Find(x => x.Status == MessageType.Request);

                    //We are changing the status to  inprogress, when item is submitted for execution
                    if (item != null)
                    {
                        // The status changes under the same lock as the Find, so a later call
                        // cannot return this item again.
                        item.Status = MessageType.InProgress;
                    }
                }

                return item;
            }
            catch(Exception ex) when (!(ex is ThreadAbortException))
            {
                // The abort that ends the process (or its domain) is left to end the consumer's loop.
                Logger.Error("Error occurred while fetching the request from the queue : ", ex);
                return null;
            }
        }

        public void CleanUpItemFromQueue()
        {
            try
            {
                // Request items are kept however old they are. For example, an InProgress,
                // Terminate or Response item whose UpdatedTime is 31 seconds ago is removed.
                List<T> items = List.FindAll(item => item.Status != MessageType.Request && (DateTime.Now - item.UpdatedTime).TotalSeconds > 30);
                foreach (var item in items)
                {
                    // Each removal takes the lock on its own, through Remove.
                    Remove(item);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while cleaning up request from the queue after timeout : ", ex);
            }
        }

        #endregion
    }
}
