using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// A lock that can be awaited; disposing the handle that EnterAsync gives releases it.
    /// </summary>
    public sealed class LockAsync
    {
        private readonly SemaphoreSlim _Semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> EnterAsync()
        {
            await _Semaphore.WaitAsync().ConfigureAwait(false);
            return new Releaser(_Semaphore);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim _Semaphore;

            public Releaser(SemaphoreSlim semaphore) => _Semaphore = semaphore;

            public void Dispose() => Interlocked.Exchange(ref _Semaphore, null)?.Release();
        }
    }
}
