// Stand-in for Windows.Foundation.IAsyncAction and its awaiter (WinRT is absent under Mono).
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    /// <summary>An asynchronous action; here a wrapper over a Task.</summary>
    public interface IAsyncAction
    {
        Task AsTask();
    }

    internal sealed class TaskAsyncAction : IAsyncAction
    {
        private readonly Task task;
        internal TaskAsyncAction(Task task) { this.task = task; }
        public Task AsTask() => task;
    }
}

namespace System
{
    /// <summary>Lets an IAsyncAction be awaited, as the WinRT projection does.</summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static TaskAwaiter GetAwaiter(this global::Windows.Foundation.IAsyncAction action) => action.AsTask().GetAwaiter();
    }
}
