/*
 * Runs a list of not-yet-started tasks with at most a given number running at once, in blocking
 * and awaitable forms. Each method first attaches a continuation to every task that frees one
 * semaphore slot when the task ends. It then starts the tasks in list order, taking a slot before
 * each, and finally waits on the continuations.
 */
namespace Shared {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    public static class ConcurrencyLimiter {
        public static void WhenAllThrottled(List<Task> tasks, int concurrency, CancellationToken cancellationToken = default(CancellationToken)) {
            // A timeout of -1 makes each slot wait unbounded.
            WhenAllThrottled(tasks, concurrency, -1, cancellationToken);
        }
        
        public static void WhenAllThrottled(List<Task> tasks, int concurrency, int millisecondsTimeout, CancellationToken cancellationToken = default(CancellationToken)) {
            SemaphoreSlim semaphore = new SemaphoreSlim(concurrency);
            try {
                List<Task> continuations = new List<Task>();
                tasks.ForEach((task) => {
                    // Continuations go on before any Start, so each finished task, faulted or not,
                    // frees its slot; with concurrency 2 and five tasks, the third Start waits
                    // until one of the first two ends.
                    continuations.Add(task.ContinueWith((completed) => semaphore.Release()));
                });
                foreach (Task task in tasks) {
                    bool acquired = semaphore.Wait(millisecondsTimeout, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    // Start requires each task to be unstarted.
                    task.Start();
                }
                // Waiting on the continuations rather than the tasks keeps the semaphore alive
                // until the last Release, and task exceptions are not rethrown here.
                Task.WaitAll(continuations.ToArray(), cancellationToken);
            }
            finally {
                if ((semaphore != null)) {
                    semaphore.Dispose();
                }
            }
        }
        
        public static async Task WhenAllThrottledAsync(List<Task> tasks, int concurrency, CancellationToken cancellationToken = default(CancellationToken)) {
            await WhenAllThrottledAsync(tasks, concurrency, -1, cancellationToken);
        }
        
        public static async Task WhenAllThrottledAsync(List<Task> tasks, int concurrency, int millisecondsTimeout, CancellationToken cancellationToken = default(CancellationToken)) {
            SemaphoreSlim semaphore = new SemaphoreSlim(concurrency);
            try {
                List<Task> continuations = new List<Task>();
                tasks.ForEach((task) => {
                    continuations.Add(task.ContinueWith((completed) => semaphore.Release()));
                });
                foreach (Task task in tasks) {
                    bool acquired = await semaphore.WaitAsync(millisecondsTimeout, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    task.Start();
                }
                // Unlike the blocking form, this final wait does not take the cancellation token.
                await Task.WhenAll(continuations.ToArray());
            }
            finally {
                if ((semaphore != null)) {
                    semaphore.Dispose();
                }
            }
        }
    }
}
