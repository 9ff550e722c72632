using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    /// <summary>
    /// A class which schedules tasks according to the specified limit on max number of concurrent tasks.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class LimitedConcurrencyTaskScheduler : IDisposable
    {
        /// <summary>
        /// The max number of concurrent tasks.
        /// </summary>
        private readonly int maxNumberOfConcurrentTasks;

        /// <summary>
        /// The dictionary of task IDs to the task objects.
        /// </summary>
        private readonly ConcurrentDictionary<int, Task> taskDictionary;

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(StringHolder.Text);

        /// <summary>
        /// The type of this instance.
        /// </summary>
        private static readonly Type Type = typeof(LimitedConcurrencyTaskScheduler);

        /// <summary>
        /// Whether this instance has been disposed.
        /// </summary>
        private bool hasBeenDisposed;

        /// <summary>
        /// An instance of semaphore used to synchronize task scheduling.
        /// </summary>
        private readonly SemaphoreSlim taskSchedulingSemaphore;

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedConcurrencyTaskScheduler" /> class.
        /// </summary>
        public LimitedConcurrencyTaskScheduler()
        {
            this.taskDictionary = new ConcurrentDictionary<int, Task>();
            this.taskSchedulingSemaphore = new SemaphoreSlim(1, 1);

            // A missing or non-numeric setting falls back to five; a parsed zero or negative value
            // is kept and disables the cap.
            if (!int.TryParse(ConfigReader.GetSetting(SettingScope.Application, "MaxNumberOfConcurrentTasks", true), out this.maxNumberOfConcurrentTasks))
            {
                Logger.Error(Type, "Unable to fetch maxNumberOfConcurrentTasks. Defaulting to 5");
                this.maxNumberOfConcurrentTasks = 5;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedConcurrencyTaskScheduler"/> class.
        /// </summary>
        /// <param name="maxNumberOfConcurrentTasks">The maximum number of concurrent tasks.</param>
        public LimitedConcurrencyTaskScheduler(int maxNumberOfConcurrentTasks)
        {
            Logger.Info(Type, "Max concurrent tasks: {0}", maxNumberOfConcurrentTasks);                        
            this.taskDictionary = new ConcurrentDictionary<int, Task>();
            this.taskSchedulingSemaphore = new SemaphoreSlim(1, 1);

            this.maxNumberOfConcurrentTasks = maxNumberOfConcurrentTasks;
        }

        /// <summary>
        /// Schedules the specified task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>A task.</returns>
        public Task Enqueue(Task task)
        {
            // Null is rejected before any locking, so a bad argument never holds the semaphore.
            ScheduleOrThrow(task);

            Task returnValue;
            // A cap of zero or less means no limit: the task starts at once and is never tracked.
            if (this.maxNumberOfConcurrentTasks < 1)
            {
                returnValue = this.StartAndAddTask(task);
            }
            else
            {
                int semaphoreReleaseRetVal;
                bool waitForTaskSchedulingSemaphore;
                while (true)
                {
                    Logger.Info(Type, "Acquiring taskSchedulingSemaphore");
                    this.taskSchedulingSemaphore.Wait();
                    // The count is checked only while holding the semaphore, so two callers cannot
                    // both see a free slot and exceed the cap.
                    if (this.taskDictionary.Count < this.maxNumberOfConcurrentTasks)
                    {
                        returnValue = this.StartAndAddTask(task);
                        Logger.Info(Type, "Releasing taskSchedulingSemaphore");
                        semaphoreReleaseRetVal = this.taskSchedulingSemaphore.Release();
                        break;
                    }

                    Logger.Info(Type, "Releasing taskSchedulingSemaphore");
                    semaphoreReleaseRetVal = this.taskSchedulingSemaphore.Release();
                    // The semaphore is released before waiting so other callers and completions
                    // are not blocked; the count is checked again under the lock, so a completion
                    // between the release and this wait is not missed.
                    lock (this.taskSchedulingSemaphore)
                    {
                        if (this.taskDictionary.Count >= this.maxNumberOfConcurrentTasks)
                        {
                            Logger.Info(Type, "Waiting for taskSchedulingSemaphore");
                            waitForTaskSchedulingSemaphore = Monitor.Wait(this.taskSchedulingSemaphore);
                        }
                    }

                    Logger.Info(Type, "Got taskSchedulingSemaphore");
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Throws if the specified task is null.
        /// </summary>
        /// <param name="task">The task.</param>
        private static void ScheduleOrThrow(Task task)
        {
            // Throws ArgumentNullException on null; otherwise returns without effect.
            if (task == null)
            {
                Logger.Error(Type, "Task is null. Throwing excpetion");
                throw new ArgumentNullException("task");
            }
        }

        /// <summary>
        /// Starts and adds the task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>A task.</returns>
        private Task StartAndAddTask(Task task)
        {
            // Untracked tasks get no removal continuation, so the dictionary stays empty when
            // there is no cap.
            if (this.maxNumberOfConcurrentTasks < 1)
            {
                task.Start();
            }
            else
            {
                int taskId = task.Id;
                Logger.Info(Type, "Got task ID {0}", taskId);
                // The continuation is attached before the task is added and started, so removal
                // cannot be missed even if the task finishes at once; it captures the ID because
                // the lambda runs after the task ends.
                var continuation = task.ContinueWith(antecedent => this.RemoveTask(taskId), TaskScheduler.Current);

                Logger.Info(Type, "Adding task to list");
                this.taskDictionary.TryAdd(taskId, task);

                Logger.Info(Type, "Starting task");
                task.Start();
            }
            
            return task;
        }

        /// <summary>
        /// Removes the task.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        private void RemoveTask(int taskId)
        {
            Logger.Info(Type, "Removing task with ID {0}", taskId);
            Task removedTask;
            if (this.taskDictionary.TryRemove(taskId, out removedTask))
            {
                Logger.Info(Type, "Removed task from dictionary. Pulsing");
                // Pulse wakes only one waiting caller per finished task, which matches the one
                // slot just freed.
                lock (this.taskSchedulingSemaphore)
                {
                    Monitor.Pulse(this.taskSchedulingSemaphore);
                }
            }
            else
            {
                Logger.Error(Type, "Unable to remove task from dictionary");
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected void Dispose(bool disposing)
        {
            if (!this.hasBeenDisposed)
            {
                if (disposing)
                {
                    // Only the semaphore is disposed; tasks still running keep their continuations
                    // and may call into this instance afterwards.
                    this.taskSchedulingSemaphore.Dispose();
                }

                this.hasBeenDisposed = true;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
