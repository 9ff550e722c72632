using System;
using App.DataTransfer;
using MessageRouting;

namespace CalvaDexController
{
    /// <summary>The migration service the lifecycle initializer drives on pairing and stop.</summary>
    public interface IMigrationServiceHost
    {
        void SetPairedStatus(bool isPaired);
        void UpdatePairingStatus();
        void LaunchApplicationOnDevicePair();
        void StopApplications();
    }

    /// <summary>
    /// Hosts the applications a migration needs once the PCs are paired (the search service, the
    /// machine kept awake) and stops them when the migration stops.
    /// </summary>
    public sealed class MigrationServiceHost : IMigrationServiceHost
    {
        private static readonly Lazy<MigrationServiceHost> instance = new Lazy<MigrationServiceHost>(() => new MigrationServiceHost());
        private static readonly ILogger logger = LogManager.Instance.GetLogger(string.Empty);
        private static readonly Type declaringType = typeof(MigrationServiceHost);

        public static MigrationServiceHost Instance => instance.Value;

        public bool IsPaired { get; private set; }

        public void SetPairedStatus(bool isPaired)
        {
            IsPaired = isPaired;
            ConfigKeys.Instance.IsPaired = isPaired;
        }

        /// <summary>Records the pairing state of the current migration in the CDM database.</summary>
        public void UpdatePairingStatus()
        {
            MigrationStatusHelper.AuditMigrationStatus(IsPaired ? "Paired" : "NotPaired");
        }

        public void LaunchApplicationOnDevicePair()
        {
            logger.Info(declaringType, "Launching migration applications after pairing");
            try
            {
                IxviDex.Utility.PreventSleep();
            }
            catch (Exception ex)
            {
                logger.Error(declaringType, "Prevent Sleep", ex);
            }
            MigrationStatusHelper.AuditMigrationStatus("Paired");
        }

        public void StopApplications()
        {
            logger.Info(declaringType, "Stopping migration applications");
            EverythingSearchService.Instance.Refresh();
            IsPaired = false;
        }
    }
}
