using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.ApplicationModel;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// One long-running request of a client: it runs in the background once started, reports its
    /// progress (mirrored to the service state monitor) and keeps its result.
    /// </summary>
    public abstract class Operation
    {
        private readonly CancellationTokenSource _Cancellation = new CancellationTokenSource();
        private Task<Operation> _Task;
        internal readonly OperationProgressState Progress = new OperationProgressState();

        protected Operation(ApplicationInfo applicationInfo)
        {
            Id = Guid.NewGuid();
            ApplicationInfo = applicationInfo;
        }

        public Guid Id { get; }

        public ApplicationInfo ApplicationInfo { get; }

        public string ApplicationName => ApplicationInfo?.Name;

        public bool IsCompleted => _Task != null && _Task.IsCompleted;

        public bool IsFaulted => _Task != null && _Task.IsFaulted;

        public bool IsCanceled => _Task != null && _Task.IsCanceled;

        public OperationResult Result { get; private set; }

        /// <summary>The packages the request names, if any.</summary>
        protected virtual List<TorritixUpdatePackageInfo> RequestedPackages => null;

        public OperationRequest OperationRequest => new OperationRequest
        {
            OperationId = Id,
            OperationName = GetType().Name,
            ApplicationInfo = ApplicationInfo,
            Packages = RequestedPackages
        };

        public Task<Operation> Start()
        {
            var token = _Cancellation.Token;
            // Operations block on downloads and installers for long: each gets its own thread
            // rather than one of the thread pool's.
            _Task = Task.Factory.StartNew(() =>
            {
                try
                {
                    Report(ProgressStage.Initialize, GetType().Name, 0f, 0f);
                    Result = Execute(token);
                    Report(ProgressStage.Complete, GetType().Name, 1f, 1f);
                    return this;
                }
                catch (OperationCanceledException)
                {
                    Result = new OperationResult { Error = "The operation was canceled" };
                    throw;
                }
                catch (Exception e)
                {
                    Result = new OperationResult { Error = e.Message };
                    throw;
                }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return _Task;
        }

        public void Cancel() => _Cancellation.Cancel();

        public OperationProgress GetProgress() =>
            Progress.ToOperationProgress(Id, ApplicationName, GetType().Name, _Cancellation.IsCancellationRequested,
                IsFaulted, IsCanceled, IsCompleted, _Task?.Exception);

        /// <summary>The operation's own work; its return value becomes the result.</summary>
        protected abstract OperationResult Execute(CancellationToken cancellationToken);

        protected void Report(ProgressStage stage, string itemName, float stageCompletion, float completion,
            int currentItem = 0, int totalItems = 0)
        {
            using (Progress.Access())
            {
                Progress.Stage = stage;
                Progress.ItemName = itemName;
                Progress.StageCompletion = stageCompletion;
                Progress.Completion = completion;
                Progress.CurrentItem = currentItem;
                Progress.TotalItem = totalItems;
            }
        }

        protected void ReportBytes(long bytesDownloaded, long totalBytesToDownload)
        {
            using (Progress.Access())
            {
                Progress.BytesDownloaded = bytesDownloaded;
                Progress.TotalBytesToDownload = totalBytesToDownload;
            }
        }
    }
}
