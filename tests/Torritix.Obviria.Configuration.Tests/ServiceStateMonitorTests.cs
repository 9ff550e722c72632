using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using Xunit;
using States = Torritix.Obviria.Configuration.ServiceStateMonitor.ServiceStates;

namespace Torritix.Obviria.Configuration.Tests
{
    /// <summary>
    /// A service process publishes through StateMonitorFactory.CreateServiceInstance and this
    /// process watches it through CreateClientInstance.
    /// </summary>
    public sealed class ServiceStateMonitorTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly Process _Service;
        private readonly ServiceStateMonitor _Client = StateMonitorFactory.CreateClientInstance();
        private readonly BlockingCollection<object> _Events = new BlockingCollection<object>();

        public ServiceStateMonitorTests()
        {
            _Service = Process.Start(new ProcessStartInfo("mono", "\"" + new Uri(typeof(ServiceSideProgram).Assembly.CodeBase).LocalPath + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("ready", _Service.StandardOutput.ReadLine());
            _Client.StateChangedEvent += (s, e) => _Events.Add(e);
            _Client.ServiceAvailableEvent += (s, e) => _Events.Add(new AvailableSeen(e.NewState));
            _Client.ProgressChangedEvent += (s, e) => _Events.Add(e);
            _Client.HeartbeatEvent += (s, e) => _Events.Add(e);
            _Client.NotificationEvent += (s, e) => _Events.Add(e);
        }

        private sealed class AvailableSeen
        {
            public AvailableSeen(States state) => State = state;
            public States State { get; }
        }

        private string Send(string command)
        {
            _Service.StandardInput.WriteLine(command);
            return _Service.StandardOutput.ReadLine();
        }

        private T Expect<T>(Func<T, bool> match) where T : class
        {
            var watch = Stopwatch.StartNew();
            while (_Events.TryTake(out var item, Wait - watch.Elapsed > TimeSpan.Zero ? Wait - watch.Elapsed : TimeSpan.Zero))
            {
                if (item is T found && match(found))
                    return found;
            }
            throw new Xunit.Sdk.XunitException("Expected " + typeof(T).Name + " was not raised");
        }

        [Fact]
        public void ClientInAnotherProcessSeesStateProgressHeartbeatAndNotifications()
        {
            Assert.Equal("ok Starting", Send("state Starting"));
            Assert.Equal("ok Ready", Send("state Ready"));
            // ServiceAvailable is raised just before the StateChanged of the same poll.
            Expect<AvailableSeen>(e => e.State == States.Ready);
            Expect<ServiceStateChangedEventArgs>(e => e.NewState == States.Ready);
            Assert.True(_Client.IsAvailable);

            Assert.Equal("ok Busy", Send("busy Operation=Scan,Owner=test"));
            Expect<ServiceStateChangedEventArgs>(e => e.NewState == States.Busy);
            Assert.Equal("Scan", _Client.GetBusyProperty("operation"));
            Send("progress catalog 42.5");
            Expect<OperationProgressChangedEventArgs>(e => e.ProgressItemName == "catalog" && e.Completion == 42.5f);

            Send("beat");
            Expect<HeatbeatEventArgs>(e => e.HeartbeatCount > 0);
            var content = "note-" + Guid.NewGuid();
            Send("notify " + content);
            Expect<NotificationEventArgs>(e => e.Content == content);
        }

        [Fact]
        public void ProgressStageReadInTheSamePollAsTheItemNameComesBackIntact()
        {
            Send("state Starting");
            Send("state Ready");
            Send("busy Operation=Scan,Owner=test");
            Send("stage Download");
            Send("progress catalog 10");
            Expect<OperationProgressChangedEventArgs>(e => e.ProgressItemName == "catalog" && e.Stage == "Download");
        }

        [Fact]
        public void StoppingServiceRefusesToGoBackToAvailable()
        {
            Send("state Starting");
            Assert.Equal("ok Ready", Send("state Ready"));
            Assert.Equal("ok Stopping", Send("state Stopping"));
            Assert.Equal("ok Stopping", Send("state Available"));
            Assert.Equal(States.Stopping, _Client.CurrentServiceState);
            Assert.Equal("ok Stopped", Send("state Stopped"));
            Assert.Equal("ok Stopped", Send("state Busy"));
            Assert.Equal("ok Starting", Send("state Starting"));
        }

        public void Dispose()
        {
            Send("exit");
            _Service.WaitForExit(10000);
            _Service.Dispose();
            StateMonitorFactory.Dispose();
        }
    }
}
