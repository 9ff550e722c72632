using System;
using MessageRouting;
using Migration;

namespace CalvaDexController
{
    /// <summary>Handler of the device connection lost event (true when the pair is on the target).</summary>
    public delegate void ConnectionLostHandler(bool isPairedOnTarget);

    /// <summary>Handler of the CDM closing event.</summary>
    public delegate void CdmClosingEventHandler();

    /// <summary>
    /// The calvadex lifecycle events: pairing completed, connection lost and migration stopped. The
    /// pairing worker raises them; the workers and the initializer subscribe.
    /// </summary>
    public static class AppEvents
    {
        /// <summary>Raised once a pairing is confirmed (argument: this PC is the new PC).</summary>
        public static event PcChangedHandler CdmOnDevicePaired;
        public static event PcChangedHandler DevicePaired;
        public static event PcChangedHandler MigrationLifecycleEvents_DevicePaired;
        public static event PcChangedHandler NewPcChanged;
        public static event ConnectionLostHandler DeviceConnectionLost;
        /// <summary>Raised when a migration is stopped or aborted.</summary>
        public static event PcChangedHandler MigrationStopped;
        public static event PcChangedHandler CdmOnMigrationStopped;

        /// <summary>Pairing done: records the role (before the pairing, so whoever sees this PC paired sees its role) and tells every subscriber.</summary>
        public static void RaisePairingCompleted(bool isNewPc)
        {
            MigrationState.Instance.IsNewPC = isNewPc;
            MigrationState.Instance.IsPaired = true;
            NewPcChanged?.Invoke(isNewPc);
            DevicePaired?.Invoke(isNewPc);
            MigrationLifecycleEvents_DevicePaired?.Invoke(isNewPc);
            CdmOnDevicePaired?.Invoke(isNewPc);
        }

        public static void RaiseDeviceConnectionLost(bool isLost)
        {
            DeviceConnectionLost?.Invoke(isLost);
        }

        /// <summary>Marks the migration stopped (aborted when true) and tells every subscriber.</summary>
        public static void SetMigrationAborted(bool aborted)
        {
            MigrationStopped?.Invoke(aborted);
            CdmOnMigrationStopped?.Invoke(MigrationState.Instance.IsPaired);
        }
    }

    /// <summary>The CDM host's lifecycle (022's host events) as the workers name it.</summary>
    public static class LifecycleEvents
    {
        /// <summary>The CDM is connected to its core and initialized.</summary>
        public static event ConnectedHandler Initialized
        {
            add { HostEventHub.Started += value; }
            remove { HostEventHub.Started -= value; }
        }

        /// <summary>The CDM host is stopping.</summary>
        public static event SignalHandler Stopping
        {
            add { HostEventHub.Stopped += value; }
            remove { HostEventHub.Stopped -= value; }
        }
    }

    /// <summary>The CDM closing event (host stopped, e.g. at shutdown).</summary>
    public static class CdmLifecycleEvents
    {
        static CdmLifecycleEvents()
        {
            HostEventHub.Stopped += () => CdmClosing?.Invoke();
        }

        public static event CdmClosingEventHandler CdmClosing;
    }
}
