/*
 * Routes the packets that arrive on the "MigrationInfo" channel to the drive, file navigation,
 * transfer speed and event handlers. RegisterCallback hands HandleMigrationInfo to the connection
 * and keeps the returned guid in a static field, which UnregisterCallback later passes back, so
 * registration has to come first. HandleMigrationInfo picks a handler by comparing the packet's
 * Command string with packet class names, casts the packet to that class and awaits or calls the
 * handler. Failures inside the dispatch go to the connection's ReportError rather than back to the
 * caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CalvaDex.Packets.MigrationInfo;
using MimeLio;
using MimeLio.Common;

namespace Migration
{
    /// <summary>
    /// The Migration Info Callback.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class MigrationInfoHandler
    {
        /// <summary>
        /// Shared by the two registration methods: null until RegisterCallback stores the
        /// connection's returned value, and overwritten if registration runs again.
        /// </summary>
        private static string guid;

        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);

        private static readonly Type logSourceType = typeof(MigrationInfoHandler);

        /// <summary>
        /// Register the migration info callback.
        /// </summary>
        public static void RegisterCallback()
        {
            TraceLog.Verbose(logSourceType, "Registered callback for Migration info");
            // The log line comes before the request, so it is written even when GetConnection or
            // RequestValue throws.
            guid = RoutePolicy.GetConnection().RequestValue("MigrationInfo", new MigrationCallback(HandleMigrationInfo));
        }

        /// <summary>
        /// Called when packet received.
        /// </summary>
        /// <param name="packet">The packet.</param>
        public static async void HandleMigrationInfo(PacketBase packet)
        {
            // This check sits outside the try block, so a null packet is not passed to
            // ReportError; since the method is async void, the exception is raised on the captured
            // context rather than returned to a caller.
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }

            try
            {
                var packetType = packet.Command;

                // Each case label is a class name taken with nameof, so Command must spell the
                // packet's class name exactly; if the object is not really of that class, the cast
                // throws InvalidCastException, which the catch reports.
                switch (packetType)
                {
                    case nameof(DriveInfoRequestPacket):
                        {
                            var driveInfoRequest = (DriveInfoRequestPacket)packet;
                            TraceLog.Verbose(logSourceType, "Received: DriveInfoRequestPacket, Purpose: {0}", driveInfoRequest.Purpose);

                            // Because the method is async void, the caller regains control at the
                            // first await that does not complete at once, and
                            // ConfigureAwait(false) lets the rest run off the captured context.
                            var driveInfoPacket = await DriveChecks.HandleDriveInforRequestPacket(driveInfoRequest).ConfigureAwait(false);
                            break;
                        }

                    case nameof(DriveInfoPacket):
                        {
                            TraceLog.Verbose(logSourceType, "Received: DriveInfoPacket");
                            DriveChecks.HandleDriveInfoPacket((DriveInfoPacket)packet);
                            break;
                        }

                    case nameof(DriveNameRequestPacket):
                        var driveNameRequest = (DriveNameRequestPacket)packet;

                        TraceLog.Verbose(logSourceType, "Received: DriveNameRequestPacket.", new object[0]);

                        await DriveChecks.HandleDriveNameRequestPacket(driveNameRequest).ConfigureAwait(false);
                        break;

                    case nameof(DriveNamePacket):
                        {
                            TraceLog.Verbose(logSourceType, "Received: DriveNamePacket");
                            // The duplicate check inside waits for the old PC's file search answers,
                            // which arrive on this channel: it must not hold up the channel's reads.
                            await Task.Run(() => DriveChecks.HandleDriveNamePacket((DriveNamePacket)packet)).ConfigureAwait(false);
                            break;
                        }

                    case nameof(FileNavigationRequestPacket):
                        TraceLog.Verbose(logSourceType, "Received: FileNavigationRequestPacket");
                        await FileNavigationHandler.HandleFileNavigationRequestAsync((FileNavigationRequestPacket)packet).ConfigureAwait(false);
                        break;

                    case nameof(FileNavigationInfoPacket):
                        {
                            TraceLog.Verbose(logSourceType, "Received: FileNavigationInfoPacket");
                            FileNavigationHandler.HandleFileNavigationInfoPacket((FileNavigationInfoPacket)packet);
                            break;
                        }

                    case nameof(EstimateTransferSpeedRequestPacket):
                        TraceLog.Verbose(logSourceType, "Received: EstimateTransferSpeedPacket");
                        // Called synchronously: nothing is read from the request packet here, so
                        // only its arrival matters.
                        TransferSpeedEstimator.HandleEstimateTransferSpeedRequestPacket();
                        break;

                    case nameof(EstimateTransferSpeedInfoPacket):
                        {
                            TraceLog.Verbose(logSourceType, "Received: EstimateTransferSpeedPacket");
                            // The test copy waits for the old PC's server start, which arrives on this
                            // channel: it must not hold up the channel's reads.
                            await Task.Run(() => TransferSpeedEstimator.HandleEstimateTransferSpeedInfoPacket((EstimateTransferSpeedInfoPacket)packet)).ConfigureAwait(false);
                            break;
                        }

                    case nameof(MigrationInfoPrepared):
                        TraceLog.Verbose(logSourceType, "Received: MigrationInfoPrepared");
                        MigrationEvents.OnMigrationInfoPrepared((MigrationInfoPrepared)packet);
                        break;

                    case nameof(ErrorPacket):
                        TraceLog.Verbose(logSourceType, "Received: ErrorPacket");
                        // Only the FolderAccessDenied code is acted on, by storing it as an int in
                        // FileNavigationHandler.RequestState; any other error code is just logged.
                        if (((ErrorPacket)packet).ErrorCode == (int)ErrorTypes.FolderAccessDenied)
                        {
                            FileNavigationHandler.RequestState = (int)ErrorTypes.FolderAccessDenied;
                        }

                        break;

                    default:
                        // Packets whose Command matches none of the cases are logged and dropped
                        // without an error.
                        TraceLog.Verbose(logSourceType, "Unknown packet received");
                        break;
                }
            }
            catch (Exception e)
            {
                // Because of the null-conditional call, the exception is swallowed without being
                // reported when no connection is available.
                RoutePolicy.GetConnection()?.ReportError(e);
            }
        }

        /// <summary>
        /// Deregister the migration info callback.
        /// </summary>
        public static void UnregisterCallback()
        {
            TraceLog.Verbose(logSourceType, "Deregistering callback for Migration info");
            // Passes the value saved by RegisterCallback; if registration never ran, guid is still
            // null here.
            RoutePolicy.GetConnection().SendCommand(guid);
        }
    }
}
