/*
 * Reports two byte totals for a session: how much data has been transferred and how much already
 * existed at the destination. Each method first finds the session's migration status Id, then sums
 * one per-drive column over the real-time transfer statistics rows that carry that migration Id.
 * Both methods use the context created in the constructor, and any failure during summing is
 * logged and turned into 0.
 */
using System;
using Shared;
using System.Linq;

namespace App.DataTransfer
{
    /// <summary>
    /// Get the transfered data size for a specific session.
    /// </summary>
    public sealed class TransferSizeCalculator : Repository<RealTimeTransferStatistic>
    {
        private static readonly ILogger _logger = LogManager.Instance.GetLogger(TemplateBank.Title);
        private static readonly Type LoggingType = typeof(TransferSizeCalculator);

        /// <summary>
        /// Set is read from the context made on the line before it, so Context must be assigned
        /// first.
        /// </summary>
        public TransferSizeCalculator()
        {
            Context = new MigrationContext();
            Set = Context.RealTimeTransferStatistics;
        }

        /// <summary>
        /// Get the transfered data size
        /// </summary>
        /// <param name="sessionId">the session id</param>
        /// <returns>the transfered data size, if not successful returns 0</returns>
        public long GetDataTransferedSize2(string sessionId)
        {
            _logger.LogTrace(LoggingType, "Start Implementation: GetDataTransferedSize(sessionId={0})", sessionId);

            // When no status matches the session, FirstOrDefault gives the default value of the Id
            // type, and the sum below runs with that value. This lookup sits outside the try, so
            // an exception here reaches the caller instead of becoming 0.
            var migrationId =
                    Context.MigrationStatus.Where(x => x.SessionId == sessionId).Select(status => status.Id).FirstOrDefault();

            _logger.LogTrace(LoggingType, "MigrationId={0}", migrationId);
            try
            {
                // Adds one value per drive row; for example, rows of 10, 20 and 30 give 60.
                var dataTransferedSize = Context.RealTimeTransferStatistics
                                      .Where(rtts => rtts.MigrationId == migrationId)
                                      .Sum(rtts => rtts.CompletedTransferSizePerDrive);

                _logger.LogTrace(LoggingType, "dataTransferedSize={0}", dataTransferedSize);
                _logger.LogTrace(LoggingType, "End Implementation: GetDataTransferedSize(sessionId={0})", sessionId);

                return dataTransferedSize;

            }
            catch (Exception ex)
            {
                // The caller receives 0 here, the same total as a migration whose rows sum to
                // nothing.
                _logger.LogError(LoggingType, "Error occured in GetDataTransferedSize, returning the size=0, Reason:{0}", ex);
                _logger.LogTrace(LoggingType, "End Implementation: GetDataTransferedSize(sessionId={0})", sessionId);
                return 0;
            }
        }

        /// <summary>
        /// Follows the same lookup-then-sum steps as GetDataTransferedSize2 but totals
        /// AlreadyExistingSizePerDrive, and also returns 0 on failure.
        /// </summary>
        public long GetAlreadyExistingDataSize2(string sessionId)
        {
            _logger.LogTrace(LoggingType, "Start Implementation: GetAlreadyExistingDataSize(sessionId={0})", sessionId);

            var migrationId =
                    Context.MigrationStatus.Where(x => x.SessionId == sessionId).Select(status => status.Id).FirstOrDefault();

            _logger.LogTrace(LoggingType, "MigrationId={0}", migrationId);
            try
            {
                var alreadyExistingDataSize = Context.RealTimeTransferStatistics
                                      .Where(rtts => rtts.MigrationId == migrationId)
                                      .Sum(rtts => rtts.AlreadyExistingSizePerDrive);
                _logger.LogTrace(LoggingType, "alreadyExistingDataSize={0}", alreadyExistingDataSize);
                _logger.LogTrace(LoggingType, "End Implementation: GetAlreadyExistingDataSize(sessionId={0})", sessionId);

                return alreadyExistingDataSize;

            }
            catch (Exception ex)
            {
                _logger.LogError(LoggingType, "Error occured in GetAlreadyExistingDataSize, returning the size=0, Reason:{0}", ex);
                _logger.LogTrace(LoggingType, "End Implementation: GetAlreadyExistingDataSize(sessionId={0})", sessionId);
                return 0;
            }
        }
    }
}
