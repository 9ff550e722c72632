using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using App.DataTransfer;
using CalvaDex.Packets.Demo;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// Old PC (TLS listener side) and new PC (TLS client side) control channels in one process on
    /// loopback, with certificates made by the pairing's own generator.
    /// </summary>
    public sealed class ControlChannelTests : IDisposable
    {
        private readonly int Port = FreePort();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CalvaDexChannel-" + Guid.NewGuid().ToString("N"));
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly TlsSocketServer listener;
        private readonly BlockingCollection<IConnectionSettings> accepted = new BlockingCollection<IConnectionSettings>();
        private SecureNetworkTransport oldPc;
        private SecureNetworkTransport newPc;
        private TlsTransport client;

        public ControlChannelTests()
        {
            Loggers.Ensure();
            Database.Ensure();
            listener = new TlsSocketServer();
        }

        private void Connect()
        {
            var generator = new SelfSignedCertificateGenerator();
            string serverPfx = generator.GenerateCertificates(Path.Combine(folder, "old"), "127.0.0.1", "localhost", out string serverPassword, out string serverHash);
            string clientPfx = generator.GenerateCertificates(Path.Combine(folder, "new"), "127.0.0.1", "localhost", out string clientPassword, out string clientHash);

            listener.Names = new List<string> { clientHash };
            listener.StatusChanged += OnAccepted;
            listener.SendAsync(Port, serverPfx, serverPassword, cts.Token, "127.0.0.1").Wait();

            client = new TlsTransport { ServerCertificateHashWhiteList = new List<string> { serverHash } };
            client.Connect("127.0.0.1", clientPfx, clientPassword, Port);
            newPc = new SecureNetworkTransport();
            newPc.StartSession(null, client, "oldpc", AddressKind.IPAddress);

            Assert.True(accepted.TryTake(out IConnectionSettings serverSide, 10000), "listener accepts the new PC");
            listener.StatusChanged -= OnAccepted;
            oldPc = new SecureNetworkTransport();
            oldPc.StartSession(listener, (IPeerSession)serverSide, "newpc", AddressKind.IPAddress);
        }

        private static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void OnAccepted(IConnectionSettings connection)
        {
            accepted.Add(connection);
        }

        private static int PendingAcks(SecureNetworkTransport transport)
        {
            var field = typeof(SecureNetworkTransport).GetField("m_PacketsAlreadySent", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((System.Collections.ICollection)field.GetValue(transport)).Count;
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, what);
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void PacketIsDeliveredToTheRegisteredModuleAndAcknowledged()
        {
            Connect();
            var received = new BlockingCollection<PacketBase>();
            oldPc.RequestValue("Demo", packet => received.Add(packet));

            newPc.ShutDown(new MyDemoPacket { Hello = "from new PC" });

            Assert.True(received.TryTake(out PacketBase packet, 15000), "old PC receives the packet");
            Assert.Equal("from new PC", ((MyDemoPacket)packet).Hello);
            WaitFor(() => PendingAcks(newPc) == 0, "the old PC's ack clears the new PC's resend list");
        }

        [Fact]
        public void DroppedConnectionIsReestablishedByTheNewPc()
        {
            Connect();
            var received = new BlockingCollection<PacketBase>();
            oldPc.RequestValue("Demo", packet => received.Add(packet));
            newPc.ShutDown(new MyDemoPacket { Hello = "before" });
            Assert.True(received.TryTake(out PacketBase first, 15000), "first packet arrives");

            // The network drops the TLS connection under both control channels.
            client.Close();

            newPc.ShutDown(new MyDemoPacket { Hello = "after" });
            Assert.True(received.TryTake(out PacketBase second, 20000), "a packet sent after the drop arrives over the new connection");
            Assert.Equal("after", ((MyDemoPacket)second).Hello);
            WaitFor(() => PendingAcks(newPc) == 0, "the packet sent after the drop is acknowledged");
        }

        [Fact]
        public void OldPcLogLinesAreWrittenIntoTheNewPcLog()
        {
            Connect();
            string line = "old PC line " + Guid.NewGuid().ToString("N");
            try
            {
                // The new PC registers the receiving side, the old PC forwards what its loggers
                // mark for the new PC (LogInNewPC) once the channel is up.
                SecureNetworkTransport.Instance = newPc;
                RemoteLogForwarder.Instance.Stop();
                SecureNetworkTransport.Instance = oldPc;
                RemoteLogForwarder.Instance.SetEnabled(false);
                RemoteLogForwarder.Instance.Pause();

                Shared.LogManager.Instance.GetLogger("CdmForNewPC").Info(typeof(ControlChannelTests), line);

                WaitFor(() => Loggers.Read("OtherPC", "OtherPC").Contains(line), "the old PC's line reaches the new PC's log");
            }
            finally
            {
                RemoteLogForwarder.Instance.Start();
                SecureNetworkTransport.Instance = null;
            }
        }

        [Fact]
        public void CleanUpCompletedOnTheOldPcReachesTheNewPcsTerminateChannel()
        {
            Connect();
            var cleanedUp = new BlockingCollection<bool>();
            TerminateChannel.CleanUpCompletedHandler handler = stopSent => cleanedUp.Add(stopSent);
            TerminateChannel.CleanUpCompleted += handler;
            try
            {
                SecureNetworkTransport.Instance = newPc;
                TerminateChannel.RegisterWithControlChannel();

                oldPc.ShutDown(new CalvaDex.Packets.Terminate.CleanUpCompletedOnOldPCPacket { StopSent = true });

                Assert.True(cleanedUp.TryTake(out bool stopSent, 15000), "the new PC hears that the old PC cleaned up");
                Assert.True(stopSent);
            }
            finally
            {
                TerminateChannel.CleanUpCompleted -= handler;
                SecureNetworkTransport.Instance = null;
            }
        }

        public void Dispose()
        {
            newPc?.Dispose();
            oldPc?.Dispose();
            cts.Cancel();
        }
    }

    /// <summary>The old PC's CDM database in a temp folder (its local app data).</summary>
    internal static class Database
    {
        private static readonly object Gate = new object();
        private static bool ready;

        internal static void Ensure()
        {
            lock (Gate)
            {
                if (ready)
                {
                    return;
                }

                string home = Path.Combine(Path.GetTempPath(), "CalvaDexDb-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "local"));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "roaming"));
                DatabaseInitializer.Initialize(false);
                ready = true;
            }
        }
    }
}
