using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using CdmController.Workers;
using MessageRouting;
using Migration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CdmController.Tests
{
    /// <summary>
    /// The control channel of two paired PCs in this process on loopback (035's TLS listener = old PC,
    /// TLS client = new PC), as 035's pairing leaves them.
    /// </summary>
    public sealed class PairedPcs : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly BlockingCollection<IConnectionSettings> accepted = new BlockingCollection<IConnectionSettings>();
        public readonly TlsTransport Client = new TlsTransport();
        public readonly SecureNetworkTransport NewPc = new SecureNetworkTransport();
        public readonly SecureNetworkTransport OldPc = new SecureNetworkTransport();

        public PairedPcs(string folder)
        {
            var generator = new SelfSignedCertificateGenerator();
            string serverPfx = generator.GenerateCertificates(Path.Combine(folder, "old"), "127.0.0.1", "localhost", out string serverPassword, out string serverHash);
            string clientPfx = generator.GenerateCertificates(Path.Combine(folder, "new"), "127.0.0.1", "localhost", out string clientPassword, out string clientHash);
            int port = CoreLink.FreePort();
            var listener = new TlsSocketServer { Names = new List<string> { clientHash } };
            listener.StatusChanged += accepted.Add;
            listener.SendAsync(port, serverPfx, serverPassword, cts.Token, "127.0.0.1").Wait();
            Client.ServerCertificateHashWhiteList = new List<string> { serverHash };
            Client.Connect("127.0.0.1", clientPfx, clientPassword, port);
            NewPc.StartSession(null, Client, "oldpc", AddressKind.IPAddress);
            Assert.True(accepted.TryTake(out IConnectionSettings serverSide, 30000), "the old PC accepts the new PC");
            listener.StatusChanged -= accepted.Add;
            OldPc.StartSession(listener, (IPeerSession)serverSide, "newpc", AddressKind.IPAddress);
        }

        /// <summary>Pairing has made this PC's control channel the process's one (035 PairingManager.TransportCreated).</summary>
        public static void Created(SecureNetworkTransport transport)
        {
            SecureNetworkTransport.Instance = transport;
            var created = (Delegate)typeof(PairingManager).GetField("TransportCreated", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PairingManager.Instance);
            created.DynamicInvoke();
        }

        public void Dispose()
        {
            SecureNetworkTransport.Instance = null;
            NewPc.Dispose();
            OldPc.Dispose();
            cts.Cancel();
        }
    }

    [Collection("core link")]
    public sealed class PeerLinkTests
    {
        private readonly CoreLink core;

        public PeerLinkTests(CoreLink core)
        {
            this.core = core;
        }

        private static JObject Network(JObject m) => (string)m["MessageHeader"]["MessageID"] == "Network" ? (JObject)m["MessageHeader"]["Message"] : null;

        [Fact]
        public void PeerLinkLossAndReturnAreNoticedWithThisMachinesNetwork()
        {
            using (var pcs = new PairedPcs(core.Folder))
            {
                PairedPcs.Created(pcs.NewPc);
                // This machine's wired network as its adapters show it.
                string lan = NetworkDBOperations.SelectNetworkDetails().LanNetworkName ?? "";

                // The network drops the TLS link under the control channel; the new PC reconnects.
                pcs.Client.Close();
                var lost = Network(core.Next(m => Network(m) != null));
                Assert.Equal(2505, (int)lost["FailureCode"]);
                Assert.Equal(lan, (string)lost["Lan"]["LanName"]);
                Assert.Equal(2507, (int)Network(core.Next(m => Network(m) != null))["FailureCode"]);

                // The same ends as the last good link: this PC's view is unchanged, so the other PC dropped.
                pcs.Client.Close();
                Assert.Equal(2506, (int)Network(core.Next(m => Network(m) != null))["FailureCode"]);
                Assert.Equal(2507, (int)Network(core.Next(m => Network(m) != null))["FailureCode"]);
            }
        }

        [Fact]
        public void TerminateOnThePairedNewPcSendsTheStopToTheOldPc()
        {
            var stop = new BlockingCollection<Tuple<bool, bool>>();
            var stopped = new ManualResetEventSlim();
            TerminateChannel.MigrationCompletedHandler onStop = (completed, stopSent) => stop.Add(Tuple.Create(completed, stopSent));
            SignalHandler onStopped = () => stopped.Set();
            TerminateChannel.MigrationCompleted += onStop;
            HostEventHub.Stopped += onStopped;
            // A terminate ends the CDM process; this process has run others: the handshake may run again.
            typeof(TerminateWorker).GetField("_mNewPCPreparingToTerminateCDM", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            try
            {
                using (var pcs = new PairedPcs(core.Folder))
                {
                    // The old PC's pairing registered its terminate channel; this process then terminates as the new PC.
                    PairedPcs.Created(pcs.OldPc);
                    SecureNetworkTransport.Instance = pcs.NewPc;
                    MigrationState.Instance.IsConnectedToTrustedPC = true;
                    MigrationState.Instance.IsJustTrusted = true;
                    MigrationState.Instance.IsPaired = true;

                    core.Send("New", 95, "Terminate", "CDM", new JObject { ["Component"] = "", ["Reason"] = "Docking" });
                    Assert.True(stop.TryTake(out Tuple<bool, bool> packet, 30000), "the old PC gets the new PC's stop");
                    Assert.False(packet.Item1);
                    Assert.False(packet.Item2);

                    // The old PC does not answer here: after its wait the new PC cleans up by itself.
                    pcs.OldPc.Dispose();
                    Assert.True(stopped.Wait(TimeSpan.FromSeconds(60)), "the new PC's cleanup did not start");
                    for (var until = DateTime.UtcNow.AddSeconds(30); MigrationState.Instance.IsCdmBusy && DateTime.UtcNow < until;)
                        Thread.Sleep(50);
                    Assert.False(MigrationState.Instance.IsCdmBusy);
                    Assert.False(MigrationState.Instance.IsJustTrusted);
                    Assert.False(MigrationState.Instance.IsPaired);
                }
            }
            finally
            {
                TerminateChannel.MigrationCompleted -= onStop;
                HostEventHub.Stopped -= onStopped;
                MigrationState.Instance.IsConnectedToTrustedPC = false;
            }
        }
    }
}
