/*
 * Builds a network detail response through the provider's factory, logging a started status before
 * the call and an ended status after it.
 */
using App.Registries;
using static Migration.MigrationStatusCodes;
using MimeLio.Network.Out;

namespace CalvaDexController.Workers
{
    public class NetworkWorker : WorkerBase
    {
        public NetworkWorker()
        {
        }

        public DetailResponse RunGet(MigrationMessage message)
        {
           //log entry
           MigrationLogger.LogStatus(CommonMigrationStatus.NetworkWorkerStarted.ToString());

            // If this factory call throws, the ended status is never logged and the exception
            // reaches the caller.
            DetailResponse result = NetworkDetailProvider.CreateDetailResponse();

            //log exit
            MigrationLogger.LogStatus(CommonMigrationStatus.NetworkWorkerEnded.ToString());

            return result;
        }
    }
}
