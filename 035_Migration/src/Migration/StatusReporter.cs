namespace Migration
{
    using System;
    using App.DataTransfer;

    /// <summary>
    /// Writes the migration's status into the CDM database (043) and the log (025 calls it MigrationLogger).
    /// </summary>
    public static class StatusReporter
    {
        private static readonly ILogger logger = LogManager.Instance.GetLogger(string.Empty);

        private static readonly Type logType = typeof(StatusReporter);

        /// <summary>Sets the migration's current state.</summary>
        public static void UpdateStatus(string status)
        {
            MigrationStatusHelper.UpdateMigrationStatus(status);
        }

        /// <summary>
        /// Adds an audit row with the status. Before a migration is recorded (the pre-check the CDM runs at its
        /// start) there is no row to add it to: the status is only logged.
        /// </summary>
        public static void Report(string status)
        {
            if (MigrationInfo.Current.MigrationId == 0)
            {
                logger.Info(logType, "Migration status (no migration recorded yet): " + status);
                return;
            }

            MigrationStatusHelper.AuditMigrationStatus(status);
        }

        public static void AddSuccessMessageLog(string status)
        {
            logger.Info(logType, "Migration status: " + status);
            Report(status);
        }

        public static void LogAndWriteToConsoleIfPossible(string status)
        {
            logger.Info(logType, "Migration status: " + status);
            Console.WriteLine(status);
        }

        public static void LastMigrationResultInfo(bool isMigrationSuccess)
        {
            logger.Info(logType, "Last migration result: " + (isMigrationSuccess ? "success" : "failure"));
        }

        public static void LogStatus(string status)
        {
            AddSuccessMessageLog(status);
        }

        public static void SetMigrationStatus(string status)
        {
            UpdateStatus(status);
        }

        public static void UpdateMigrationStatus(string status)
        {
            UpdateStatus(status);
        }

        public static void LogStep(string step)
        {
            logger.Info(logType, "Migration step: " + step);
        }

        public static void StepCompleted(string step)
        {
            LogStep(step);
        }

        public static void SetUpgradingState(string state)
        {
            logger.Info(logType, "Upgrading state: " + state);
        }

        public static void UpdateTelemetryData(string step)
        {
            logger.Info(logType, "Telemetry step: " + step);
        }
    }
}
