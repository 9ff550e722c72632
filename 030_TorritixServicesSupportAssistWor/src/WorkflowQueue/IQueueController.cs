/*
 * Generic queue contract over BaseQueueItem types: enqueue, remove, wait for the next item, and
 * clean up per client source or overall.
 */
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue
{
    public interface IQueueController<T> where T : BaseQueueItem
    {
        void Enqueue(T t);

        bool Remove(T t);

        void TerminateItem(ClientSource source);

        T WaitForTheNewItem();

        void CleanUpItemFromQueue();
    }
}
