namespace Migration
{
    using MimeLio.MigrationInfo.Out;
    using Newtonsoft.Json;
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Defines the <see cref="MigrationEvents" />
    /// </summary>
    public static class MigrationEvents
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);

        /// <summary>
        /// Gets the _domainType.
        /// </summary>
        private readonly static Type logSourceType = typeof(MigrationEvents);

        /// <summary>
        /// Raised when the migration info has been prepared on the source.
        /// </summary>
        public static event PreparedOnSourceHandler PreparedOnSource;

        /// <summary>
        /// Raised when the power state changes.
        /// </summary>
        public static event PcChangedHandler PowerStateChanged;

        /// <summary>
        /// Registers the Callback functions for Migration.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public static void RegisterCallbacks()
        {
            // Registration goes through MigrationInfoHandler, which is expected to call
            // OnMigrationInfoPrepared when a prepared packet arrives.
            TraceLog.Info(logSourceType, "Registering callback for MigrationInfo");
            MigrationInfoHandler.RegisterCallback();
            TraceLog.Info(logSourceType, "Registered callback for MigrationInfo");
        }

        /// <summary>
        /// The OnMigrationInfoPrepared.
        /// </summary>
        /// <param name="migrationInfoPrepared">The <see cref="CalvaDex.Packets.MigrationInfo.MigrationInfoPrepared"/>.</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public static void OnMigrationInfoPrepared(CalvaDex.Packets.MigrationInfo.MigrationInfoPrepared migrationInfoPrepared)
        {
            TraceLog.Info(logSourceType, "Invoking Prepared on Source event");
            // Search jobs are cleared before the packet name is checked, so they are dropped even
            // when the packet is not MigrationInfo.
            EverythingSearchService.Instance.ClearEsJobs();
            // Only a packet named exactly "MigrationInfo" raises PreparedOnSource; the comparison
            // is case sensitive.
            if (string.Equals(migrationInfoPrepared.Purpose, "MigrationInfo", StringComparison.InvariantCulture))
            {
                var preparedOnSource = new MimeLio.MigrationInfo.Out.PreparedOnSource();
                // Copying the event to a local keeps an unsubscribe on another thread from nulling
                // it between the check and the call.
                var handler = PreparedOnSource;
                if (handler == null)
                {
                    return;
                }

                handler(preparedOnSource);
            }
        }

        /// <summary>
        /// Sends a drive info request to the connected peer.
        /// </summary>
        /// <param name="isAutomatedMode">is automated mode.</param>
        /// <param name="purpose">The purpose of the request.</param>
        public static void SendDriveInfoRequest(bool isAutomatedMode, string purpose)
        {
            // The drive state is reset before the connection check, so the cached drives are
            // cleared even when no request is sent.
            DriveChecks.DriveList = null;
            DriveChecks.DriveSettingsInstance = new DriveSettings();
            DriveChecks.DrivesCached = false;
            DriveChecks.ClearAllDrives();

            TraceLog.InfoFormat(logSourceType, "Sending DriveInfoRequestPacket. Purpose: {0}", purpose);
            var messagingClient = RoutePolicy.GetConnection();
            if (messagingClient == null)
            {
                // With no connection the request is dropped silently, and DrivesCached stays
                // false.
                return;
            }
            var driveInfoRequestPacket = new CalvaDex.Packets.MigrationInfo.DriveInfoRequestPacket();
            driveInfoRequestPacket.SendContent = isAutomatedMode;
            driveInfoRequestPacket.Purpose = purpose;
            // The request is passed to ShutDown with false; its meaning is defined by the
            // messaging client.
            messagingClient.ShutDown(driveInfoRequestPacket, false);
        }

        /// <summary>
        /// Concatenated inner exceptions into a single message.
        /// </summary>
        /// <param name="e">The <see cref="Exception"/>to concatenate.</param>
        /// <returns>A string that contains formatted exception message.</returns>
        public static string GetFullExceptionMessage(Exception e)
        {
            // Throws ArgumentNullException for a null argument; inner exceptions are reached by
            // recursion and are never null there.
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Messages are joined outermost first with ";", e.g. "Outer;Middle;Inner", and there
            // is no trailing separator.
            return e.InnerException != null ?
                e.Message + ";" + GetFullExceptionMessage(e.InnerException) :
                e.Message;
        }

        /// <summary>
        /// Gets the OS drive for the current system.
        /// </summary>
        /// <returns> The OS root path.</returns>
        public static string GetOSDrive()
        {
            TraceLog.Debug(logSourceType, "Start Implementation: GetOSDrive");
            // Off Windows the Windows folder is empty: the setting WindowsFolder stands in for it.
            var osPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (string.IsNullOrEmpty(osPath))
            {
                osPath = ConfigReader.GetValue(SettingScope.Defaults, "WindowsFolder", true);
            }
            // Keeps the text up to and including the first backslash, e.g. "C:\Windows" gives
            // "C:\".
            var osDrive = osPath.Substring(0, osPath.IndexOf("\\", StringComparison.Ordinal) + 1);
            TraceLog.Debug(logSourceType, "End Implementation: GetOSDrive");
            return osDrive;
        }

        /// <summary>
        /// Raises the <see cref="PowerStateChanged"/> event.
        /// </summary>
        /// <param name="state">The new state.</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public static void RaisePowerStateChanged(bool state)
        {
            // Local copy for the same reason as in OnMigrationInfoPrepared; with no subscribers
            // the call does nothing.
            var handler = PowerStateChanged;
            if (handler == null)
            {
                return;
            }

            handler(state);
        }

        /// <summary>
        /// Takes this PC's role (old or new) once it is known and starts the duplicate check module
        /// with it, so the old PC answers the new PC's file searches.
        /// </summary>
        public static void SetNewPc(bool isNewPc)
        {
            DuplicateCheckCoordinator.Initialize(isNewPc);
        }
    }
}
