/*
 * Worker type declaring no members beyond those of WorkerBase.
 */
using App.Registries;

namespace CalvaDexController.Workers
{
    public class LogWorker : WorkerBase
    {
    }
}
