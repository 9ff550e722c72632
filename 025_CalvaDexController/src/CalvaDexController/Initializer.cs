/*
 * Subscribes two handlers to the app's device lifecycle events when constructed. The paired
 * handler copies the stored paired flag to the migration service host. Depending on that flag, it
 * then either refreshes the pairing status or launches applications. The migration-stopped handler
 * stops applications and logs any exception.
 */
using App.Registries;
using System;
using System.Diagnostics.CodeAnalysis;

namespace CalvaDexController
{
    /// <summary>
    /// Startup class for calvadex service.
    /// Subscribes to the calvadex lifecycle events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Initializer
    {
        private readonly ILogger logger = LogManager.Instance.GetLogger(TextHolder.Text);
        private static readonly Type declaringType = typeof(Initializer);

        #region constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Initializer()
        {
            // Handlers are attached in the constructor, so they react only to events raised after
            // an Initializer has been created.
            AppEvents.CdmOnDevicePaired += CdmOnDevicePairedEventHandler;
            AppEvents.CdmOnMigrationStopped += CdmOnMigrationStoppedEventHandler;
        }

        #endregion constructor

        #region CDM Lifecycle event handler

        /// <summary>
        /// CalvaDex stopped lifecycle event handler
        /// </summary>
        private void CdmOnMigrationStoppedEventHandler(bool isDevicePaired)
        {
            // Any exception from stopping applications is logged here and goes no further up to
            // whoever raised the event.
            try
            {
                MigrationServiceHost.Instance.StopApplications();
            }
            catch (Exception e)
            {
                logger.Error(declaringType, "CalvaDexLifecycleEvents_MigrationStopped ", e);
            }
        }

        /// <summary>
        /// CDM device paired lifecycle event handler
        /// </summary>
        private void CdmOnDevicePairedEventHandler(bool isDevicePaired)
        {
            logger.Info(declaringType, "Initializer Start: CalvaDexLifecycleEvents_DevicePaired");
            IMigrationServiceHost calvaDexInstance = MigrationServiceHost.Instance;

            // The handler ignores its isDevicePaired argument. It reads
            // ConfigKeys.Instance.IsPaired both to set the status and to choose the branch below.
            calvaDexInstance.SetPairedStatus(ConfigKeys.Instance.IsPaired);
           
            // A stored value other than true counts as unpaired and refreshes the pairing status.
            // True launches the applications.
            if (ConfigKeys.Instance.IsPaired != true)
            {
                calvaDexInstance.UpdatePairingStatus();
            }
            else 
            {
                calvaDexInstance.LaunchApplicationOnDevicePair();
            }

            logger.Info(declaringType, "Initializer Complete: CalvaDexLifecycleEvents_DevicePaired");
        }

        #endregion CDM Lifecycle event handler
    }
}
