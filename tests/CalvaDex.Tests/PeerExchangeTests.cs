using System;
using System.Net;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>The system-information exchange and the battery relay over the control channel of two paired PCs.</summary>
    public sealed class PeerExchangeTests : IDisposable
    {
        private readonly PairedPeers peers = new PairedPeers();

        [Fact]
        public void SystemInformationIsExchangedAndBatteryMessagesRelayed()
        {
            peers.OldPc.StartSystemInfo(false);
            peers.NewPc.StartSystemInfo(true);
            // each side learns the other's host (here both are this machine)
            Assert.Equal("SystemInfo " + Dns.GetHostName() + " EXPORT", peers.OldPc.WaitForResponse());
            Assert.Equal("SystemInfo " + Dns.GetHostName() + " IMPORT", peers.NewPc.WaitForResponse());

            peers.OldPc.ReceiveBatteryMessages();
            peers.NewPc.SendBatteryMessage("Battery low: 9%");
            Assert.Equal("Battery Battery low: 9%", peers.OldPc.WaitForResponse());
        }

        public void Dispose()
        {
            peers.Dispose();
        }
    }
}
