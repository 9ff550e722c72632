using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CalvaDexController.Workers;
using Migration;

namespace CalvaDexController.Tests
{
    /// <summary>
    /// The old PC in an application domain of its own (035 keeps its control channel and migrators
    /// in statics), paired with this domain (the new PC) over the control channel on loopback.
    /// </summary>
    public sealed class PairedOldPc : IDisposable
    {
        private readonly AppDomain domain;
        private readonly SecureNetworkTransport newPc = new SecureNetworkTransport();
        private readonly bool unload;
        public readonly OldPc Pc;

        /// <summary>
        /// With drives given, the old PC has drive letters of its own (DriveLetterFolders) and its own
        /// file transfer folder; its domain then stays loaded (Mono does not survive unloading it with
        /// the file transfer's threads).
        /// </summary>
        public PairedOldPc(string folder, string drives = null)
        {
            string configuration = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            unload = drives == null;
            if (drives != null)
            {
                var config = XDocument.Load(configuration);
                var settings = config.Root.Element("appSettings");
                settings.Elements("add").Where(e => (string)e.Attribute("key") == "DriveLetterFolders" || (string)e.Attribute("key") == "FileTransferWorkFolder").Remove();
                settings.Add(new XElement("add", new XAttribute("key", "DriveLetterFolders"), new XAttribute("value", drives)));
                settings.Add(new XElement("add", new XAttribute("key", "FileTransferWorkFolder"), new XAttribute("value", Path.Combine(folder, "old-work-" + Guid.NewGuid().ToString("N")))));
                configuration = Path.Combine(folder, "old-" + Guid.NewGuid().ToString("N") + ".config");
                config.Save(configuration);
            }
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configuration };
            domain = AppDomain.CreateDomain("OldPc-" + Guid.NewGuid().ToString("N"), null, setup);
            Pc = (OldPc)domain.CreateInstanceAndUnwrap(typeof(OldPc).Assembly.FullName, typeof(OldPc).FullName);
            Pc.Start(folder);

            var generator = new SelfSignedCertificateGenerator();
            string oldPfx = generator.GenerateCertificates(Path.Combine(folder, "old"), "127.0.0.1", "localhost", out string oldPassword, out string oldHash);
            string newPfx = generator.GenerateCertificates(Path.Combine(folder, "new"), "127.0.0.1", "localhost", out string newPassword, out string newHash);
            int port = CoreLink.FreePort();
            Pc.Listen(port, oldPfx, oldPassword, newHash);
            var client = new TlsTransport { ServerCertificateHashWhiteList = new List<string> { oldHash } };
            client.Connect("127.0.0.1", newPfx, newPassword, port);
            newPc.StartSession(null, client, "oldpc", AddressKind.IPAddress);
            SecureNetworkTransport.Instance = newPc;
            Pc.Accept();
        }

        public void Dispose()
        {
            SecureNetworkTransport.Instance = null;
            newPc.Dispose();
            Pc.Stop();
            if (unload)
            {
                AppDomain.Unload(domain);
            }
        }
    }

    /// <summary>The old PC's side, in its own application domain.</summary>
    public sealed class OldPc : MarshalByRefObject
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly BlockingCollection<IConnectionSettings> accepted = new BlockingCollection<IConnectionSettings>();
        private TlsSocketServer listener;
        private SecureNetworkTransport transport;

        public override object InitializeLifetimeService() => null;

        public void Start(string folder)
        {
            Loggers.Ensure(folder);
            // The error texts, as the launcher loads them per module.
            new IxviDex.Exceptions.CommonErrorCodes();
            new CalvaDex.Exceptions.MigrationErrorCodes();
            // The process's database (the test's domain made it).
            App.DataTransfer.DatabaseInitializer.Initialize(false);
        }

        public void Listen(int port, string pfx, string password, string peerHash)
        {
            listener = new TlsSocketServer { Names = new List<string> { peerHash } };
            listener.StatusChanged += connection => accepted.Add(connection);
            listener.SendAsync(port, pfx, password, cts.Token, "127.0.0.1").Wait();
        }

        public void Accept()
        {
            if (!accepted.TryTake(out IConnectionSettings serverSide, 30000))
            {
                throw new TimeoutException("the old PC accepts the new PC");
            }

            transport = new SecureNetworkTransport();
            transport.StartSession(listener, (IPeerSession)serverSide, "newpc", AddressKind.IPAddress);
            SecureNetworkTransport.Instance = transport;
        }

        /// <summary>As the launcher and pairing leave the old PC: 025's compatibility worker, told of the pairing.</summary>
        public void Paired()
        {
            new CompatibilityWorker();
            AppEvents.RaisePairingCompleted(false);
        }

        /// <summary>As the launcher and pairing leave the old PC: 025's migration info worker, the CDM started (it gathers the drives), then paired.</summary>
        public void MigrationInfoPaired()
        {
            new MigrationInfoWorker();
            // The old PC's migration, as the router records it from the core's first message.
            App.DataTransfer.MigrationStatusHelper.AddMigrationStatus("OldPC", string.Empty);
            Started();
            AppEvents.RaisePairingCompleted(false);
        }

        /// <summary>
        /// As the launcher and pairing leave the old PC for a migration: its core link (recorded here),
        /// 025's migration-info and migration workers, the CDM started, the terminate channel joined
        /// (022's TerminateWorker does so when pairing creates the control channel), then paired.
        /// </summary>
        public void MigrationPaired()
        {
            MessageRouting.ConnectionStatusNotifier.Instance.SetClientSocket(core);
            new MigrationInfoWorker();
            new MigrationWorker();
            App.DataTransfer.MigrationStatusHelper.AddMigrationStatus("OldPC", string.Empty);
            Started();
            TerminateChannel.RegisterWithControlChannel();
            AppEvents.RaisePairingCompleted(false);
        }

        /// <summary>
        /// The CDM started (022's notification after the core's Init ack), long before a pairing: returns once
        /// its handlers ran (the migration info worker gathers the drives there).
        /// </summary>
        private static void Started()
        {
            var started = new ManualResetEventSlim();
            MessageRouting.HostEventHub.Started += () => started.Set();
            typeof(MessageRouting.HostEventHub).GetMethod("ScheduleStartedNotification", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            if (!started.Wait(60000))
            {
                throw new TimeoutException("the old PC's CDM starts");
            }
        }

        /// <summary>The first message with the command that the old PC sent to its core (JSON), waiting up to 60 s.</summary>
        public string Sent(string command)
        {
            string marker = "\"Command\":\"" + command + "\"";
            for (var until = DateTime.UtcNow.AddSeconds(60); ;)
            {
                if (!core.Messages.TryTake(out string message, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
                {
                    throw new TimeoutException("the old PC sends " + command + " to its core");
                }
                if (message.Contains(marker))
                {
                    return message;
                }
            }
        }

        private readonly CoreRecorder core = new CoreRecorder();

        /// <summary>The old PC's link to its core: keeps what the CDM sends.</summary>
        private sealed class CoreRecorder : MessageRouting.IWebSocketClient
        {
            public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
            public event EventHandler<IxviDex.Events.AppCloseEventArgs> AppClosed;
            public WebSocket4Net.WebSocket WebSocket => null;
            public bool IsNetworkAndBatterSubscribe { get; set; }
            public void Connect() { }
            public void Send(string message) => Messages.Add(message);
            public void Disconnect() { }
            public void Open() { }
            public void Reconnect() { }
            public void Close() { }
        }

        public void Stop()
        {
            SecureNetworkTransport.Instance = null;
            transport?.Dispose();
            cts.Cancel();
        }
    }
}
