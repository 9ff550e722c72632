using System;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>The terminate packets between two paired PCs raise TerminateChannel's events on the receiving side.</summary>
    public sealed class TerminateTests : IDisposable
    {
        private const string Terminate = "CalvaDex.Packets.Terminate.";

        private readonly PairedPeers peers = new PairedPeers();

        [Fact]
        public void TerminatePacketsRaiseTheirEvents()
        {
            peers.OldPc.RegisterTerminate();
            peers.NewPc.RegisterTerminate();

            peers.NewPc.Send(Terminate + "MigrationCompletedPacket", "{ MigrationCompleted: true, StopSent: false }");
            Assert.Equal("MigrationCompleted True False", peers.OldPc.WaitForResponse());
            peers.NewPc.Send(Terminate + "TerminatedOnOldPCPacket", "{}");
            Assert.Equal("Terminated", peers.OldPc.WaitForResponse());
            peers.OldPc.Send(Terminate + "AckTerminatedOnOldPCPacket", "{}");
            Assert.Equal("AckTerminated", peers.NewPc.WaitForResponse());
            peers.OldPc.Send(Terminate + "CleanUpCompletedOnOldPCPacket", "{ StopSent: true }");
            Assert.Equal("CleanUpCompleted True", peers.NewPc.WaitForResponse());
        }

        public void Dispose()
        {
            peers.Dispose();
        }
    }
}
