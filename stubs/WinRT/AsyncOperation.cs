// Stand-in for Windows.Foundation.IAsyncOperationWithProgress and its completion handler
// (WinRT is absent under Mono); a wrapper over a Task.
using System;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3
    }

    public delegate void AsyncOperationWithProgressCompletedHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed { get; set; }
        AsyncStatus Status { get; }
        TResult GetResults();
    }

    internal sealed class TaskAsyncOperationWithProgress<TResult, TProgress> : IAsyncOperationWithProgress<TResult, TProgress>
    {
        private readonly Task<TResult> task;
        private AsyncOperationWithProgressCompletedHandler<TResult, TProgress> completed;

        internal TaskAsyncOperationWithProgress(Task<TResult> task) { this.task = task; }

        public AsyncStatus Status =>
            !task.IsCompleted ? AsyncStatus.Started : task.IsFaulted ? AsyncStatus.Error : task.IsCanceled ? AsyncStatus.Canceled : AsyncStatus.Completed;

        /// <summary>Set once; a handler set after completion runs at once, as in WinRT.</summary>
        public AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed
        {
            get => completed;
            set
            {
                completed = value;
                task.ContinueWith(_ => value?.Invoke(this, Status), TaskScheduler.Default);
            }
        }

        /// <summary>Throws while the operation is still running, as WinRT does.</summary>
        public TResult GetResults()
        {
            if (!task.IsCompleted) throw new InvalidOperationException("The operation has not completed.");
            return task.GetAwaiter().GetResult();
        }
    }
}
