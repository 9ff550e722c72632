/*
 * Watches battery readings and sends failure status messages while the device is unpaired. The
 * constructor subscribes to device-paired, power-mode and network-status events. The pairing event
 * sets PowerStatusIntialized, which lets power-mode events through. It then either passes the
 * change to a new NetworkWatcher when paired, or starts a polling timer. Timer ticks and power
 * events both reach SystemInformationPowerStatusChanged, where a semaphore lets only one check run
 * at a time. Dispose releases the timer and the semaphore.
 */
using App.Registries;
using CdmMessaging.Battery.Out;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalvaDexController.Workers
{
    public class BatteryWorker : WorkerBase, IDisposable
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public BatteryWorker()
        {
            AppEvents.CdmOnDevicePaired += CdmOnDevicePairedEventHandler;
            CdmClient.PowerModeChanged += CdmOnPowerStatusChangedEvenetHandler;
            NetworkWatcher.CdmPnetUiControllerStatus += CdmPnetUiControllerStatus;
        }

        #region fields

        private static readonly ILogger logger = LogManager.Instance.GetLogger(TextHolder.Text);
        private static readonly Type declaringType = typeof(BatteryWorker);
        /// <summary>
        /// With an initial and maximum count of 1, this acts as a mutex: at most one battery check
        /// runs at once.
        /// </summary>
        private readonly SemaphoreSlim batteryUpdateSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Created only when the pairing event reports unpaired, and stays null otherwise.
        /// </summary>
        private Timer timer;
        private bool disposedValue = false; // To detect redundant calls

        #endregion fields

        #region event handlers
        private void CdmOnPowerStatusChangedEvenetHandler(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                // Power-mode events are dropped until the device-paired handler has set this flag.
                // A failing check is logged with the exception text appended to the message.
                if (ConfigKeys.Instance.PowerStatusIntialized)
                {
                    SystemInformation_PowerStatusChanged(sender, e);
                }
            }
            catch (Exception exception)
            {
                logger.Error(declaringType, "Exception occured while sending battery status" + exception);
            }
        }

        /// <summary>
        /// CDM connection event handler
        /// </summary>
        private void CdmPnetUiControllerStatus(string CdmPnetUiControllerConnectionStatus)
        {
            // The event payload is JSON text deserialized into a Status. It is forwarded with
            // LAUNCHED and the current migration items. A deserialization exception propagates to
            // the event's raiser.
            Status status = JsonConvert.DeserializeObject<Status>(CdmPnetUiControllerConnectionStatus);
            ConnectionStatusNotifier.Instance.SendStatusMessage(status, null, ResponseCode.LAUNCHED, null, MigrationItemHolder.Items);
        }

        /// <summary>
        /// CDM device paired lifecycle event handler
        /// </summary>
        private void CdmOnDevicePairedEventHandler(bool isDevicePaired)
        {
            logger.Info(declaringType, "BatteryWorker Start: CalvaDexLifecycleEvents_DevicePaired");

            logger.Info(declaringType, "Pairing confirmed, unsubscribing windows network events");
            // Set before branching, so power-mode events are handled from here on, paired or not.
            ConfigKeys.Instance.PowerStatusIntialized = true;
            NetworkWatcher networkWatcher = new NetworkWatcher();
            // Paired: the lifecycle change goes to a fresh NetworkWatcher and no timer starts.
            // Unpaired: battery polling begins.
            if (isDevicePaired)
            {
                networkWatcher.OnLifeCycleChange(isDevicePaired);
            }
            else
            {
                CloudConnectorRestClient cloudConnectorClient = DeviceServices.GetCloudConnectorClient();
                string accessionNumber = cloudConnectorClient.GetAccessionNumber();
                // The interval depends on the accession number: 300000 ms when it equals "100",
                // otherwise 60000 ms. A dueTime of 0 runs the first check at once.
                if (accessionNumber.Equals("100", StringComparison.InvariantCultureIgnoreCase))
                {
                    timer = new Timer(CreateStatus, null, 0, 300000);
                }
                else
                {
                    timer = new Timer(CreateStatus, null, 0, 60000);
                }
            }

            logger.Info(declaringType, "BatteryWorker Complete: CalvaDexLifecycleEvents_DevicePaired");
        }

        /// <summary>
        /// Timer callback, refreshes the battery status on a worker thread.
        /// </summary>
        private async void CreateStatus(object state)
        {
            // The check runs on the thread pool. TaskBatteryAsync catches its own exceptions and
            // hands them to CrashController.
            await Task.Run(() => TaskBatteryAsync());
        }


        /// <summary>
        /// Fire on status change of power mode
        /// </summary>
        private void SystemInformation_PowerStatusChanged(object sender, PowerModeChangedEventArgs e)
        {
            var powerMode = e.Mode;
            // Only StatusChange triggers a check; Resume and Suspend are ignored.
            if (powerMode == PowerModes.StatusChange)
            {
                SystemInformationPowerStatusChanged();
            }
        }

        /// <summary>
        /// Send current battery status/ information
        /// </summary>
        private void SystemInformationPowerStatusChanged()
        {
            // The semaphore allows one battery check at a time across the timer thread and power
            // events. It is released even when reading or sending the status throws.
            batteryUpdateSemaphore.Wait();
            try
            {
            var batteryInformation = DeviceServices.GetSystemBatteryChargeStatus();
            // Only readings of 2465 or 0 are acted on. Any other value sends nothing and leaves
            // PreviousBatteryCharge unchanged.
            if (batteryInformation.Item2 == 2465 || batteryInformation.Item2 == 0)
            {
                int? previousBatteryCharge = BatteryState.Instance.PreviousBatteryCharge;
                // Sends only when the reading differs from the stored one, and skips a first
                // reading of 0 when nothing is stored. Example: stored null, reading 2465 sends
                // and stores 2465. A second 2465 sends nothing. A following 0 sends and stores 0.
                // Stored null with reading 0 does nothing and keeps null.
                if (previousBatteryCharge != batteryInformation.Item2
                    && (previousBatteryCharge.HasValue || batteryInformation.Item2 != 0))
                {
                    // While paired, nothing is sent, but the reading is still stored below. A
                    // repeated value seen after unpairing is therefore not resent.
                    if (!ConfigKeys.Instance.IsPaired)
                    {
                        if (batteryInformation.Item2 == 2465)
                        {
                            Status batteryStatus = new Status();
                            batteryStatus.Details = ErrorCatalog.Default.GetError(BatteryErrorCode.PercentageFetchFailure).Message;
                            // Reading 2465 gives failure code 2461 with IsStatusFetchFailure
                            // false. Reading 0 below gives 2496 with true.
                            batteryStatus.FailureCode = 2461;
                            batteryStatus.IsStatusFetchFailure = false;
                            NetworkWatcher.SendMessage(JsonConvert.SerializeObject(batteryStatus));
                        }
                        else if (batteryInformation.Item2 == 0)
                        {
                            Status batteryStatus = new Status();
                            batteryStatus.Details = ErrorCatalog.Default.GetError(BatteryErrorCode.StatusFetchFailure).Message;
                            batteryStatus.FailureCode = 2496;
                            batteryStatus.IsStatusFetchFailure = true;
                            NetworkWatcher.SendMessage(JsonConvert.SerializeObject(batteryStatus));
                        }
                    }

                    BatteryState.Instance.PreviousBatteryCharge = batteryInformation.Item2;
                }
            }

            }
            finally
            {
                batteryUpdateSemaphore.Release();
            }
        }
        #endregion event handlers

        #region life cycle support 
        /// <summary>
        /// Releases the timer and the battery semaphore
        /// </summary>
        protected virtual void DisposeResources(bool disposing)
        {
            // disposedValue turns repeated Dispose calls into no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The null check covers the paired case, where no timer was ever created.
                    timer?.Dispose();
                    batteryUpdateSemaphore.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose worker
        /// </summary>
        public void Dispose()
        {
            DisposeResources(true);
            GC.SuppressFinalize(this);
        }
        #endregion life cycle support

        #region support internal functions
        /// <summary>
        /// Raises a power status change and reports a crash on failure
        /// </summary>
        private void TaskBatteryAsync()
        {
            try
            {
                // Builds a synthetic StatusChange event so timer-driven checks follow the same
                // path as real power events.
                SystemInformation_PowerStatusChanged(this, new PowerModeChangedEventArgs(PowerModes.StatusChange));
            }
            catch (Exception exception)
            {
                // When CrashController.Instance is null, the exception is dropped without being
                // reported.
                CrashController.Instance?.ReportCrash(exception);
            }
        }
        #endregion support internal functions
    }
}
