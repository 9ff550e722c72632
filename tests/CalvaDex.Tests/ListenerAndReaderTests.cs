using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>Discovery, control channel, file channel and profile helpers.</summary>
    public class ListenerAndReaderTests
    {
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>A TLS listener whose port is always taken by another program.</summary>
        private sealed class BusyChannel : IChannel
        {
            public int Attempts;
            public List<string> Names { get; set; }
            public event TcpSocketHandler StatusChanged { add { } remove { } }
            public Task SendAsync(int port, string pfxFileLocation, string pfxPassword, CancellationToken cancellationToken, string forIpAddress = "")
            {
                Interlocked.Increment(ref Attempts);
                throw new IxviDex.Exceptions.PortInUseException();
            }
            public void Flush(CancellationToken cancellationToken) { }
            public void Reset() { }
            public string GetLabel() { return ""; }
        }

        [Fact]
        public void BindingABusyControlChannelPortWaitsBetweenTriesAndStopsOnCancel()
        {
            Loggers.Ensure();
            var channel = new BusyChannel();
            var bind = typeof(DeviceDiscovery).Assembly.GetType("Migration.DiscoveryListeners").GetMethod("BindListenerAsync");
            using (var cts = new CancellationTokenSource())
            {
                var task = Task.Run(() => ((Task<int>)bind.Invoke(null, new object[] { "", "", channel, cts.Token })).Wait());
                cts.CancelAfter(500);
                Assert.True(task.Wait(10000), "the bind returns once cancelled");
                Assert.InRange(channel.Attempts, 1, 3);
            }
        }

        [Fact]
        public void AClientThatNeverShakesHandsDoesNotBlockTheNextClient()
        {
            Loggers.Ensure();
            int port = FreePort();
            string folder = Path.Combine(Path.GetTempPath(), "CalvaDexA1-" + Guid.NewGuid().ToString("N"));
            var generator = new SelfSignedCertificateGenerator();
            string serverPfx = generator.GenerateCertificates(Path.Combine(folder, "old"), "127.0.0.1", "localhost", out string serverPassword, out string serverHash);
            string clientPfx = generator.GenerateCertificates(Path.Combine(folder, "new"), "127.0.0.1", "localhost", out string clientPassword, out string clientHash);
            var accepted = new BlockingCollection<IConnectionSettings>();
            var listener = new TlsSocketServer { Names = new List<string> { clientHash } };
            listener.StatusChanged += connection => accepted.Add(connection);
            using (var cts = new CancellationTokenSource())
            using (var silent = new TcpClient())
            {
                listener.SendAsync(port, serverPfx, serverPassword, cts.Token, "127.0.0.1").Wait();
                silent.Connect("127.0.0.1", port);
                var client = new TlsTransport { ServerCertificateHashWhiteList = new List<string> { serverHash } };
                Task.Run(() => client.Connect("127.0.0.1", clientPfx, clientPassword, port));
                Assert.True(accepted.TryTake(out IConnectionSettings serverSide, 15000), "the second client is accepted while the first stays silent");
                cts.Cancel();
            }
        }

        [Fact]
        public void DisposeAfterACopyProcessHasFinishedReleasesEverything()
        {
            Loggers.Ensure();
            var client = (FileChannelClient)Activator.CreateInstance(typeof(FileChannelClient), true);
            var finished = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            finished.WaitForExit();
            finished.Dispose();
            typeof(FileChannelClient).GetField("restoreProcess", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, finished);

            client.Dispose();

            Assert.True((bool)typeof(FileChannelClient).GetField("disposed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client));
        }

        [Fact]
        public void DisposingAUdpListenerEndsItsLoop()
        {
            Loggers.Ensure();
            var listener = new UdpDataListener();
            listener.Connect("127.0.0.1", FreePort(), "127.0.0.1", CancellationToken.None);
            var loop = listener.StartListenerAsync(CancellationToken.None);

            listener.Dispose();

            Assert.True(loop.Wait(10000), "the listen loop ends after Dispose");
        }

        [Fact]
        public void LocalesSectionWithACommentIsRead()
        {
            var document = new XmlDocument();
            document.LoadXml("<SupportedLocales><!-- United States --><locale location=\"United States\" code=\"en-US\" /></SupportedLocales>");

            var locales = (List<LocaleEntry>)new CalvaDex.Common.SupportedLocales().Create(null, null, document.DocumentElement);

            Assert.Equal("en-US", Assert.Single(locales).Code);
        }

        [Fact]
        public void JfifTagSixBytesIntoAJpegIsFound()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0x00, 0x01 });
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    Assert.Equal(6L, AccountPictureReader.FindPatternOffset(stream, "JFIF", 100));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
