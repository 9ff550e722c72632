namespace MessageRouting
{
    using CalvaDex.Packets.Terminate;
    using Migration;

    /// <summary>
    /// The terminate side of the control channel to the other PC: 035's SecureNetworkTransport
    /// (its send method is named ShutDown) carries the packets that 035's TerminateChannel reads.
    /// </summary>
    public sealed class ProtocolClient
    {
        public static ProtocolClient Instance { get; } = new ProtocolClient();

        public SecureNetworkTransport Connections { get { return SecureNetworkTransport.Instance; } }

        /// <summary>Tells the old PC that the new PC stops (MigrationCompletedPacket).</summary>
        public static void SendStopPacket(bool migrationCompleted, bool stopSent)
        {
            SecureNetworkTransport.Instance?.ShutDown(new MigrationCompletedPacket { MigrationCompleted = migrationCompleted, StopSent = stopSent });
        }

        /// <summary>Asks the other PC to terminate (TerminatedOnOldPCPacket).</summary>
        public static void SendTerminateOnOldPc()
        {
            SecureNetworkTransport.Instance?.ShutDown(new TerminatedOnOldPCPacket());
        }

        public static void CloseConnections(SecureNetworkTransport connections)
        {
            connections?.Dispose();
        }
    }

    /// <summary>The listening end of the control channel (035's SecureNetworkTransport, see the alias ProtocolServer).</summary>
    public static class ProtocolServerExtensions
    {
        public static void Stop(this SecureNetworkTransport server)
        {
            server?.Dispose();
        }
    }
}
