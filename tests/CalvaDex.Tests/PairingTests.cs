using System;
using System.Threading;
using System.Threading.Tasks;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// Two instances discover each other on loopback, then pair over the discovered connection:
    /// J-PAKE rounds 1-3 with the verification code, certificates and the TLS connection in round 4.
    /// </summary>
    public class PairingTests
    {
        private sealed class Outcome
        {
            public readonly TaskCompletionSource<Tuple<IPeerSession, bool>> Result = new TaskCompletionSource<Tuple<IPeerSession, bool>>();

            public void OnPairing(IPeerSession transport, string hostname, string sharedSecret, long backOffDuration, bool clientAlive, DateTime? startPairingAfter, string password, bool stoppedDueToInactivity)
            {
                Result.TrySetResult(Tuple.Create(transport, clientAlive));
            }
        }

        private static void DiscoverAndPair(string initiatorCode, string responderCode, out Tuple<IPeerSession, bool> initiatorResult, out Tuple<IPeerSession, bool> responderResult)
        {
            Loggers.Ensure();
            int port = int.Parse(ConfigReader.GetValue(SettingScope.Application, "DiscoveryPort", true));
            var initiatorFound = new TaskCompletionSource<IConnectionSettings>();
            var responderFound = new TaskCompletionSource<IConnectionSettings>();
            using (var cts = new CancellationTokenSource())
            using (var initiatorDiscovery = new DeviceDiscovery())
            using (var responderDiscovery = new DeviceDiscovery())
            using (var initiator = new PairingSession())
            using (var responder = new PairingSession())
            {
                initiatorDiscovery.DeviceDiscovered += (address, connection, hostname) => initiatorFound.TrySetResult(connection);
                responderDiscovery.DeviceDiscovered += (address, connection, hostname) => responderFound.TrySetResult(connection);
                initiatorDiscovery.StartDiscoveryInitiator(port, 200, ip => initiatorFound.Task.IsCompleted, cts.Token);
                var responderTask = Task.Run(() => responderDiscovery.StartDiscoveryResponder(port, ip => responderFound.Task.IsCompleted, cts.Token));
                Assert.True(Task.WaitAll(new Task[] { initiatorFound.Task, responderFound.Task }, 20000), "both sides discover the other");

                var initiatorOutcome = new Outcome();
                var responderOutcome = new Outcome();
                initiator.StateChanged += initiatorOutcome.OnPairing;
                responder.StateChanged += responderOutcome.OnPairing;
                var tlsChannel = new TlsSocketServer();
                tlsChannel.Names = new System.Collections.Generic.List<string>();
                responder.StartPairResponder(responderCode, Guid.NewGuid().ToString(), responderFound.Task.Result, cts.Token, tlsChannel, 30);
                initiator.StartPairInitiator(initiatorCode, Guid.NewGuid().ToString(), cts.Token, initiatorFound.Task.Result, new UdpTcpTlsChannelFactory());

                Assert.True(Task.WaitAll(new Task[] { initiatorOutcome.Result.Task, responderOutcome.Result.Task }, 30000), "both sides finish pairing");
                initiatorResult = initiatorOutcome.Result.Task.Result;
                responderResult = responderOutcome.Result.Task.Result;
                cts.Cancel();
                if (responderResult.Item1 != null)
                {
                    // The TLS listener stays up for the control channel's reconnects; the channel's
                    // owner stops it.
                    tlsChannel.Reset();
                }

                responderTask.Wait(10000);
            }
        }

        [Fact]
        public void SameCodeOnBothPcsPairsThemOverTls()
        {
            DiscoverAndPair("123456", "123456", out var initiatorResult, out var responderResult);

            Assert.NotNull(initiatorResult.Item1);
            Assert.NotNull(responderResult.Item1);
            Assert.IsType<TlsTransport>(initiatorResult.Item1);
            Assert.IsType<TlsTransport>(responderResult.Item1);
            initiatorResult.Item1.Dispose();
            responderResult.Item1.Dispose();
        }

        [Fact]
        public void WrongCodeIsRefused()
        {
            DiscoverAndPair("123456", "654321", out var initiatorResult, out var responderResult);

            Assert.Null(initiatorResult.Item1);
            Assert.Null(responderResult.Item1);
        }
    }
}
