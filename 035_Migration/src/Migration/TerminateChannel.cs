/*
 * Routes packets from the "Terminate" control channel to static events by matching each packet's
 * Command string. RegisterWithControlChannel gets a connection from RoutePolicy and passes
 * HandlePacket as the callback for the "Terminate" key, so HandlePacket runs only after
 * registration. HandlePacket casts to a concrete packet type only for the cleanup-completed and
 * migration-completed commands, then forwards their flags to subscribers. The two termination
 * commands carry no data to forward. RaiseCleanupRequested fires CleanupRequested locally, without
 * any packet. All events are static, so every subscriber in the process shares them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CalvaDex.Packets.Terminate;

namespace Migration
{
    /// <summary>
    /// Responsible for handling incoming packets on control channel
    /// </summary>
    public static class TerminateChannel
    {
        public delegate void TerminatedHandler();
        public delegate void AckTerminatedHandler();
        public delegate void CleanupHandler();
        public delegate void CleanUpCompletedHandler(bool StopSent);
        public delegate void MigrationCompletedHandler(bool MigrationCompleted, bool StopSent);

        private static readonly ILogger Logger = LogManager.Instance.GetLogger(StringHolder.Text);

        public static event CleanUpCompletedHandler CleanUpCompleted;
        public static event TerminatedHandler Terminated;
        public static event MigrationCompletedHandler MigrationCompleted;
        public static event AckTerminatedHandler AckTerminated;
        public static event CleanupHandler CleanupRequested;
        /// <summary>
        /// Registers the Packet handlers
        /// 1. MigrationCompletedPacket
        /// 2. CleanUpCompletedOnOldPCPacket
        /// 3. TerminatedOnOldPCPacket
        /// 4. TerminatedOnOldPCPacketAck
        /// </summary>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        public static void RegisterWithControlChannel()
        {
            Logger.LogInfo(typeof(TerminateChannel), "Start Implementation RegisterWithControlChannel");
            var controlPipeClient = RoutePolicy.GetConnection();
            // When GetConnection returns null, RequestValue is never called and result is the
            // empty string, so HandlePacket is not bound to the channel.
            string result = controlPipeClient ==null ? "" : controlPipeClient.RequestValue("Terminate", HandlePacket);
            Logger.LogInfo(typeof(TerminateChannel), "Successfully registered with control channel for Terminate");
        }
       

        /// <summary>
        /// Incoming Packet Hander for Terminate Channel
        /// </summary>
        /// <param name="data"></param>
        public static void HandlePacket(PacketBase data)
        {
            // A null packet is rejected before Command is read.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var packetName = data.Command;
            // The comparison is ordinal and case-sensitive. The cast below assumes that a packet
            // with this Command is a CleanUpCompletedOnOldPCPacket; any other type throws
            // InvalidCastException.
            if (packetName == "CleanUpCompletedOnOldPCPacket")
            {
                CleanUpCompletedOnOldPCPacket packet = (CleanUpCompletedOnOldPCPacket)data;
                Logger.LogInfo(typeof(TerminateChannel), "Received CleanUpCompletedOnOldPC packet");
                // If nobody has subscribed, the packet is only logged and then dropped.
                if (CleanUpCompleted != null)
                    CleanUpCompleted( packet.StopSent);
            }
            else if (packetName == "TerminatedOnOldPCPacket")
            {
                Logger.LogInfo(typeof(TerminateChannel), "Received TerminatedOnOldPC packet");
                if (Terminated != null)
                    Terminated();
            }
            else if (packetName == "AckTerminatedOnOldPCPacket")
            {
                Logger.LogInfo(typeof(TerminateChannel), "Received TerminatedOnOldPC packet Ack");
                if (AckTerminated != null)
                    AckTerminated();
            }
            else if (packetName == "MigrationCompletedPacket")
            {
                Logger.LogInfo(typeof(TerminateChannel), "received stop from New PC, waiting for other processes to finish and sending CompletedOnSource to core");
                // As with the cleanup packet, this cast relies on the Command name matching the
                // runtime type.
                MigrationCompletedPacket packet = (MigrationCompletedPacket)data;
                if (MigrationCompleted != null)
                    MigrationCompleted(packet.MigrationCompleted, packet.StopSent);
            }
            else
            {
                // Unrecognized commands are logged and then ignored. Nothing is thrown, so the
                // caller goes on normally.
                Logger.LogError(typeof(TerminateChannel), "ERROR: Unknown packet");
            }
        }

        /// <summary>
        /// Lets local code raise CleanupRequested without a packet. It does nothing when there are
        /// no subscribers.
        /// </summary>
        public static void RaiseCleanupRequested()
        {
            if (CleanupRequested != null)
                CleanupRequested();
        }
    }
}
