/*
 * Holds the progress of one operation and copies every value that is set into the shared service
 * state monitor. Setters work only inside an access scope: Access takes the object's lock and
 * allows writing until the returned object is disposed, so callers write using (state.Access()) {
 * ... }. ToOperationProgress takes the same lock, so a snapshot never falls in the middle of a
 * writer's scope. Getters take no lock and need no scope.
 */
using System;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Update
{
    internal sealed class OperationProgressState
    {
        readonly object _AccessSync = new object();
        /// <summary>
        /// Fetched once when the object is created; each setter passes its value on to it.
        /// </summary>
        readonly ServiceStateMonitor monitor = StateMonitorFactory.GetInstance();

        /// <summary>
        /// True only between an Accessor's construction and its disposal; each setter throws
        /// AccessDeniedException while it is false.
        /// </summary>
        bool _IsAccessible;
        string _ItemName;
        long _BytesDownloaded;
        long _TotalBytesToDownload;
        int _CurrentItem;
        int _TotalItem;
        ProgressStage _Stage;
        float _StageCompletion;
        float _Completion;

        public string ItemName
        {
            get { return _ItemName; }
            set
            {
                if(!_IsAccessible)
                {
                    throw new AccessDeniedException();
                }
                _ItemName = value;
                // Update monitor state after updating local state...
                monitor.ProgressItemName = value;
            }
        }

        public long BytesDownloaded
        {
            get { return _BytesDownloaded; }
            set
            {
                if(!_IsAccessible)
                {
                    throw new AccessDeniedException();
                }
                _BytesDownloaded = value;
                // Update monitor state after updating local state...
                monitor.ProgressBytesDownlaoded = value;
            }
        }

        public long TotalBytesToDownload
        {
            get { return _TotalBytesToDownload; }
            set
            {
                if (!_IsAccessible)
                {
                    throw new AccessDeniedException();
                }
                _TotalBytesToDownload = value;
                // Update monitor state after updating local state...
                monitor.ProgressTotalBytesToDownlaod = value;
            }
        }

        public int CurrentItem
        {
            get { return _CurrentItem; }
            set
            {
                if (!_IsAccessible)
                {
                    throw new AccessDeniedException();
                }
                _CurrentItem = value;
                // Update monitor state after updating local state...
                monitor.ProgressCurrentItem = value;
            }
        }

        public int TotalItem
        {
            get { return _TotalItem; }
            set
            {
                if (!_IsAccessible)
                {
                    throw new AccessDeniedException();
                }
                _TotalItem = value;
                // Update monitor state after updating local state...
                monitor.ProgressTotalItems = value;
            }
        }

        public ProgressStage Stage
        {
            get { return _Stage; }
            set
            {
                if (!_IsAccessible)
                {
                    throw new AccessDeniedException();
                }
                // The monitor keeps the stage as its enum name, so ProgressStage.Apply is stored
                // as "Apply".
                _Stage = value;
                // Update monitor state after updating local state...
                monitor.ProgressStage = value.ToString();
            }
        }

        public float StageCompletion
        {
            get { return _StageCompletion; }
            set
            {
                if (!_IsAccessible)
                {
                    throw new AccessDeniedException();
                }
                _StageCompletion = value;
                // Update monitor state after updating local state...
                monitor.ProgressStageCompletion = value;
            }
        }

        public float Completion
        {
            get { return _Completion; }
            set
            {
                if (!_IsAccessible)
                {
                    throw new AccessDeniedException();
                }
                _Completion = value;
                // Update monitor state after updating local state...
                monitor.ProgressCompletion = value;
            }
        }

        /// <summary>
        /// Blocks until the lock is free. The returned object must be disposed exactly once on the
        /// calling thread, because Monitor.Exit requires the owning thread. A nested Access on the
        /// same thread succeeds because the lock is reentrant, but disposing it clears the flag, so
        /// setters in the outer scope then throw.
        /// </summary>
        public System.IDisposable Access()
        {
            return new Accessor(this);
        }

        #region ToOperationProgress

        /// <summary>
        /// Reads every field under the lock, giving a consistent set even while another thread is
        /// inside an access scope. The status flags and the exception come from the caller.
        /// </summary>
        public OperationProgress ToOperationProgress(Guid opearionId, string owner, string invocationName,
            bool isCancellationRequested, bool isFaulted, bool isCanceled, bool isCompleted, Exception exception)
        {
            lock(_AccessSync)
            {
                return new OperationProgress(opearionId, owner, invocationName, ItemName, BytesDownloaded,
                    TotalBytesToDownload, CurrentItem, TotalItem, Stage, StageCompletion, Completion,
                    isCancellationRequested, isFaulted, isCanceled, isCompleted, exception);
            }
        }
        #endregion ToOperationProgress

        /// <summary>
        /// The flag is raised only after the lock is entered and lowered before the lock is
        /// released, so it is never true while the lock is free.
        /// </summary>
        private sealed class Accessor : IDisposable
        {
            readonly OperationProgressState _Owner;

            public Accessor(OperationProgressState owner)
            {
                System.Threading.Monitor.Enter(owner._AccessSync);
                owner._IsAccessible = true;
                _Owner = owner;
            }

            public void Dispose()
            {
                _Owner._IsAccessible = false;
                System.Threading.Monitor.Exit(_Owner._AccessSync);
            }
        }
    }
}
