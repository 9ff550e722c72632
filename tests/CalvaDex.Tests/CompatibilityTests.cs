using System;
using Microsoft.Win32;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>The compatibility check between two paired PCs.</summary>
    public sealed class CompatibilityTests : IDisposable
    {
        private readonly PairedPeers peers;

        public CompatibilityTests()
        {
            // The machine key Windows always has: the registered application paths (browser check).
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths").Dispose();
            peers = new PairedPeers();
        }

        [Fact]
        public void NewPcChecksLocaleAndUserOfTheOldPc()
        {
            peers.OldPc.StartCompatibility(false);
            peers.NewPc.StartCompatibility(true);

            string response = peers.NewPc.WaitForResponse();

            // Same machine, same user and locale on both sides.
            Assert.NotNull(response);
            Assert.Contains("CompatibilityStatus: True", response);
            Assert.Contains("ProfileCompatibilityStatus: True", response);
            Assert.Equal("PreparingOnSource " + Environment.MachineName, peers.OldPc.WaitForResponse());
        }

        public void Dispose()
        {
            peers.Dispose();
        }
    }
}
