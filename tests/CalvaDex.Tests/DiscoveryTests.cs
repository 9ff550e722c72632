using System;
using System.Threading;
using System.Threading.Tasks;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void InitiatorAndResponderOnLoopbackDiscoverEachOther()
        {
            Loggers.Ensure();
            int port = int.Parse(ConfigReader.GetValue(SettingScope.Application, "DiscoveryPort", true));
            var initiatorFound = new TaskCompletionSource<string>();
            var responderFound = new TaskCompletionSource<string>();
            using (var cts = new CancellationTokenSource())
            using (var initiator = new DeviceDiscovery())
            using (var responder = new DeviceDiscovery())
            {
                initiator.DeviceDiscovered += (address, connection, hostname) => initiatorFound.TrySetResult(address + "|" + hostname);
                responder.DeviceDiscovered += (address, connection, hostname) => responderFound.TrySetResult(address + "|" + hostname);

                initiator.StartDiscoveryInitiator(port, 200, ip => false, cts.Token);
                var responderTask = Task.Run(() => responder.StartDiscoveryResponder(port, ip => false, cts.Token));

                Assert.True(Task.WaitAll(new Task[] { initiatorFound.Task, responderFound.Task }, 20000), "both sides discover the other");
                string host = System.Net.Dns.GetHostName();
                Assert.Equal("127.0.0.1|" + host, initiatorFound.Task.Result);
                Assert.Equal("127.0.0.1|" + host, responderFound.Task.Result);
                cts.Cancel();
                responderTask.Wait(10000);
            }
        }
    }
}
