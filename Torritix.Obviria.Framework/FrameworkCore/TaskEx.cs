using System.Threading.Tasks;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.FrameworkCore
{
    public static class TaskEx
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(TaskEx));

        /// <summary>
        /// Lets a task run on without waiting for it; a fault is logged instead of going unobserved.
        /// </summary>
        public static void GoOn(Task task)
        {
            task.ContinueWith(t => _Logger.Error(t.Exception.GetBaseException().Message, t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
