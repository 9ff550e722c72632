using System;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CdmMessages;
using IxviDex.Events;
using MessageRouting;
using WebSocket4Net;
using Xunit;

namespace CdmController.Tests
{
    [Collection("core link")]
    public sealed class LinkNoticeTests
    {
        private readonly CoreLink core;

        public LinkNoticeTests(CoreLink core)
        {
            this.core = core;
        }

        /// <summary>A link to the core whose sends fail.</summary>
        private sealed class FailingLink : IWebSocketClient
        {
            public event EventHandler<AppCloseEventArgs> AppClosed;
            public WebSocket4Net.WebSocket WebSocket => null;
            public bool IsNetworkAndBatterSubscribe { get; set; }
            public void Connect() { }
            public void Send(string message) => throw new InvalidOperationException("link down");
            public void Disconnect() { }
            public void Open() { }
            public void Reconnect() { }
            public void Close() { }
        }

        /// <summary>Runs what an async void method posts inline and keeps the exception it would throw.</summary>
        private sealed class TickContext : SynchronizationContext
        {
            public Exception Error;
            public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();
            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); } catch (Exception e) { Error = e; }
            }
            public override void OperationCompleted() => Completed.Set();
        }

        [Fact]
        public void ALostNoticeWhoseSendFailsDoesNotBlockTheNextNotice()
        {
            var state = new NetworkStateEventArgs { NetworkName = "lan" };
            try
            {
                ConnectionStatusNotifier.Instance.SetClientSocket(new FailingLink());
                Assert.Throws<InvalidOperationException>(() => ConnectionStatusNotifier.Instance.SendNetworkLostMessage(state));

                Task next = Task.Run(() => ConnectionStatusNotifier.Instance.SendNetworkReEstablishedMessage(state, true));
                Assert.True(next.Wait(TimeSpan.FromSeconds(20)), "the re-established notice waits for the failed lost notice");
            }
            finally
            {
                ConnectionStatusNotifier.Instance.Reset();
                ConnectionStatusNotifier.Instance.SetClientSocket(core.Client);
            }
        }

        [Fact]
        public void ANetworkChangeWhoseNoticeFailsDoesNotBlockTheNextChange()
        {
            var onNetworkChanged = typeof(CdmClient).GetMethod("OnNetworkChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            var lastStatus = NetworkStatusCache.LastStatus;
            string lan = ClientSettings.Instance.LanNetworkName, wifi = ClientSettings.Instance.WiFiNetworkName;
            // No network seen yet: the first change sends the network status (the lost notice where no network is available).
            ClientSettings.Instance.LanNetworkName = null;
            using (var client = new CdmClient("wss://127.0.0.1:1/", "basic", WebSocketVersion.Rfc6455))
            {
                try
                {
                    ConnectionStatusNotifier.Instance.SetClientSocket(new FailingLink());
                    onNetworkChanged.Invoke(client, new object[] { null, EventArgs.Empty });

                    Task next = Task.Run(() => onNetworkChanged.Invoke(client, new object[] { null, EventArgs.Empty }));
                    Assert.True(next.Wait(TimeSpan.FromSeconds(20)), "the next network change waits for the failed one");
                }
                finally
                {
                    NetworkStatusCache.LastStatus = lastStatus;
                    ClientSettings.Instance.LanNetworkName = lan;
                    ClientSettings.Instance.WiFiNetworkName = wifi;
                    ConnectionStatusNotifier.Instance.Reset();
                    ConnectionStatusNotifier.Instance.SetClientSocket(core.Client);
                }
            }
        }

        [Fact]
        public void ANetworkNameChangeOnAnAvailableNetworkIsReported()
        {
            // Only where a network is available: elsewhere a change sends the lost notice.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return;
            }
            var onNetworkChanged = typeof(CdmClient).GetMethod("OnNetworkChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            var state = NetworkDBOperations.SelectActiveConnection();
            var lastStatus = NetworkStatusCache.LastStatus;
            string lan = ClientSettings.Instance.LanNetworkName, wifi = ClientSettings.Instance.WiFiNetworkName;
            ClientSettings.Instance.LanNetworkName = "an earlier network";
            ClientSettings.Instance.WiFiNetworkName = state.WifiName;
            using (var client = new CdmClient("wss://127.0.0.1:1/", "basic", WebSocketVersion.Rfc6455))
            {
                try
                {
                    onNetworkChanged.Invoke(client, new object[] { null, EventArgs.Empty });

                    Assert.Equal(state.NetworkName, ClientSettings.Instance.LanNetworkName);
                    var status = core.Next(m => (string)m["MessageHeader"]["MessageID"] == "Network");
                    Assert.Equal(state.NetworkName, (string)status["MessageHeader"]["Message"]["Lan"]["LanName"] ?? "");
                }
                finally
                {
                    NetworkStatusCache.LastStatus = lastStatus;
                    ClientSettings.Instance.LanNetworkName = lan;
                    ClientSettings.Instance.WiFiNetworkName = wifi;
                }
            }
        }

        [Fact]
        public void TimerTicksWhoseBatteryNoticeFailsEndWithoutAnUnhandledException()
        {
            var tick = typeof(CdmClient).GetMethod("CheckTimerStatus", BindingFlags.NonPublic | BindingFlags.Instance);
            int? stored = ClientSettings.Instance.LastBatteryStatus;
            var testContext = SynchronizationContext.Current;
            using (var client = new CdmClient("wss://127.0.0.1:1/", "basic", WebSocketVersion.Rfc6455))
            {
                try
                {
                    ConnectionStatusNotifier.Instance.SetClientSocket(new FailingLink());
                    for (int i = 0; i < 2; i++)
                    {
                        // A battery code other than the stored one: the tick sends it, and the send fails.
                        ClientSettings.Instance.LastBatteryStatus = NetworkDBOperations.SelectBatteryStatus().Item2 == 0 ? 2465 : 0;
                        var context = new TickContext();
                        SynchronizationContext.SetSynchronizationContext(context);
                        tick.Invoke(client, new object[] { null });
                        SynchronizationContext.SetSynchronizationContext(testContext);
                        Assert.True(context.Completed.Wait(TimeSpan.FromSeconds(20)), "timer tick " + i + " did not end");
                        Assert.Null(context.Error);
                    }
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(testContext);
                    ClientSettings.Instance.LastBatteryStatus = stored;
                    ConnectionStatusNotifier.Instance.Reset();
                    ConnectionStatusNotifier.Instance.SetClientSocket(core.Client);
                }
            }
        }
    }
}
