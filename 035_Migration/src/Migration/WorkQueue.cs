/*
 * Process-wide queue of PathRewriteRecord items, shared by producers and consumers through the
 * lazily created Instance. Producers call Add and then CompleteAdding. Take blocks until an item
 * arrives, and throws InvalidOperationException once adding is complete and the queue is empty,
 * which is the state IsCompleted reports. ResetQueue starts a fresh collection so the queue can be
 * used again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Migration
{
    public sealed class WorkQueue : IDisposable
    {
        BlockingCollection<PathRewriteRecord> mEventQueue = new BlockingCollection<PathRewriteRecord>();

        private WorkQueue()
        {

        }

        static readonly ILogger trace = LogManager.Instance.GetLogger(StringHolder.Text);
        static readonly Type DeclaringType = typeof(WorkQueue);

        /// <summary>
        /// Lazy with default settings builds exactly one WorkQueue even under concurrent first
        /// access.
        /// </summary>
        static readonly Lazy<WorkQueue> instanceLazyHolder = new Lazy<WorkQueue>(()=>new WorkQueue());

        public static WorkQueue Instance
        {
            get
            {
                return instanceLazyHolder.Value;
            }
        }

        public void Add(PathRewriteRecord plan)
        {
            mEventQueue.Add(plan);
        }

        public void CompleteAdding()
        {
            mEventQueue.CompleteAdding();
        }

        public PathRewriteRecord Take()
        {
            return mEventQueue.Take();
        }

        public bool IsCompleted()
        {
            return mEventQueue.IsCompleted;
        }

        public void ResetQueue()
        {
            // A collection that has had CompleteAdding called rejects Add with
            // InvalidOperationException, so reuse needs a new collection.
            mEventQueue?.Dispose();
            mEventQueue = new BlockingCollection<PathRewriteRecord>();
        }

        #region IDisposable Support
        private bool mIsDisposed = false; // To detect redundant calls

        private void Dispose(bool disposing)
        {
            if (!mIsDisposed)
            {
                if (disposing)
                {
                    mEventQueue.Dispose();
                }

                mIsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
