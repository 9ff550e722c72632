using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public static class ThreadPoolEx
    {
        /// <summary>
        /// Awaiting the result continues the method on a thread-pool thread.
        /// </summary>
        public static YieldAwaitable Yield() => default(YieldAwaitable);

        public struct YieldAwaitable : INotifyCompletion
        {
            public YieldAwaitable GetAwaiter() => this;

            public bool IsCompleted => false;

            public void OnCompleted(Action continuation) =>
                ThreadPool.QueueUserWorkItem(state => ((Action) state)(), continuation);

            public void GetResult()
            {
            }
        }
    }
}
