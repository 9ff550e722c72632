// Stand-in for SmartThreadPool (Amib.Threading), not served by NuGet here: a pool of at most MaxThreads
// background threads that runs queued work items, higher priorities first.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Amib.Threading
{
    public enum WorkItemPriority
    {
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest
    }

    public class SmartThreadPool
    {
        private const int IdleMilliseconds = 60000;
        private readonly Queue<Action>[] queues = new Queue<Action>[5];
        private readonly object sync = new object();
        private int threads;
        private int idleThreads;

        public SmartThreadPool()
        {
            for (int i = 0; i < queues.Length; i++)
            {
                queues[i] = new Queue<Action>();
            }
            MaxThreads = 25;
        }

        /// <summary>Most threads that run work items at once.</summary>
        public int MaxThreads { get; set; }

        /// <summary>Queues <paramref name="callback"/>(<paramref name="arg"/>); a thread is added when none is idle and fewer than MaxThreads run.</summary>
        public void QueueWorkItem<T>(Action<T> callback, T arg, WorkItemPriority priority)
        {
            lock (sync)
            {
                queues[(int)priority].Enqueue(() => callback(arg));
                if (idleThreads == 0 && threads < MaxThreads)
                {
                    threads++;
                    new Thread(Work) { IsBackground = true, Name = "SmartThreadPool worker" }.Start();
                }
                else
                {
                    Monitor.Pulse(sync);
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                Action item;
                lock (sync)
                {
                    while ((item = Dequeue()) == null)
                    {
                        idleThreads++;
                        bool signalled = Monitor.Wait(sync, IdleMilliseconds);
                        idleThreads--;
                        if (!signalled && (item = Dequeue()) == null)
                        {
                            threads--;
                            return;
                        }
                        if (item != null)
                        {
                            break;
                        }
                    }
                }
                try
                {
                    item();
                }
                catch (Exception ex)
                {
                    // A failing work item must not end the worker.
                    Trace.TraceError("SmartThreadPool: work item failed: " + ex);
                }
            }
        }

        private Action Dequeue()
        {
            for (int i = queues.Length - 1; i >= 0; i--)
            {
                if (queues[i].Count > 0)
                {
                    return queues[i].Dequeue();
                }
            }
            return null;
        }
    }
}
