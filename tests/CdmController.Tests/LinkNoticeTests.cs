using System;
using System.Threading.Tasks;
using IxviDex.Events;
using MessageRouting;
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
    }
}
