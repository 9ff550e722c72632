// Stand-in for Windows.System.Threading (ThreadPool.RunAsync, ThreadPoolTimer), absent under Mono;
// runs on the .NET thread pool.
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.System.Threading
{
    public delegate void WorkItemHandler(IAsyncAction operation);
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);
    public delegate void TimerDestroyedHandler(ThreadPoolTimer timer);

    public static class ThreadPool
    {
        /// <summary>Runs the work item on a pool thread; the action completes when the handler returns.</summary>
        public static IAsyncAction RunAsync(WorkItemHandler workItemHandler)
        {
            IAsyncAction self = null;
            var task = new Task(() => workItemHandler(self));
            self = new TaskAsyncAction(task);
            task.Start(TaskScheduler.Default);
            return self;
        }
    }

    /// <summary>
    /// A periodic timer: the elapsed handler runs every period (first after one period) until
    /// Cancel, which then runs the destroyed handler once.
    /// </summary>
    public sealed class ThreadPoolTimer
    {
        private readonly TimerElapsedHandler elapsed;
        private readonly TimerDestroyedHandler destroyed;
        private Timer timer;
        private int cancelled;

        public TimeSpan Period { get; }

        private ThreadPoolTimer(TimerElapsedHandler elapsed, TimeSpan period, TimerDestroyedHandler destroyed)
        {
            this.elapsed = elapsed;
            this.destroyed = destroyed;
            Period = period;
        }

        public static ThreadPoolTimer CreatePeriodicTimer(TimerElapsedHandler handler, TimeSpan period) =>
            CreatePeriodicTimer(handler, period, null);

        public static ThreadPoolTimer CreatePeriodicTimer(TimerElapsedHandler handler, TimeSpan period, TimerDestroyedHandler destroyed)
        {
            var t = new ThreadPoolTimer(handler, period, destroyed);
            t.timer = new Timer(_ => t.Tick(), null, period, period);
            return t;
        }

        private void Tick()
        {
            if (Volatile.Read(ref cancelled) == 0) elapsed?.Invoke(this);
        }

        public void Cancel()
        {
            if (Interlocked.Exchange(ref cancelled, 1) != 0) return;
            timer?.Dispose();
            if (destroyed != null) Task.Run(() => destroyed(this));
        }
    }
}
