using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.DataTransfer;
using Migration;

namespace CalvaDex.Tests
{
    /// <summary>
    /// An old PC and a new PC, each in its own application domain (035 keeps one control channel
    /// and its migrators in statics), joined by the control channel over TLS on loopback.
    /// </summary>
    public sealed class PairedPeers : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "CalvaDexPeers-" + Guid.NewGuid().ToString("N"));
        private readonly AppDomain oldDomain;
        private readonly AppDomain newDomain;
        public readonly PeerPc OldPc;
        public readonly PeerPc NewPc;

        public PairedPeers()
        {
            Loggers.Ensure();
            Database.Ensure();
            oldDomain = Create("old", out OldPc);
            newDomain = Create("new", out NewPc);

            var generator = new SelfSignedCertificateGenerator();
            string oldPfx = generator.GenerateCertificates(Path.Combine(root, "old"), "127.0.0.1", "localhost", out string oldPassword, out string oldHash);
            string newPfx = generator.GenerateCertificates(Path.Combine(root, "new"), "127.0.0.1", "localhost", out string newPassword, out string newHash);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            OldPc.Listen(port, oldPfx, oldPassword, newHash);
            NewPc.Connect(port, newPfx, newPassword, oldHash);
            OldPc.Accept();
        }

        private static AppDomain Create(string name, out PeerPc pc)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            AppDomain domain = AppDomain.CreateDomain("CalvaDexPeer-" + name, null, setup);
            pc = (PeerPc)domain.CreateInstanceAndUnwrap(typeof(PeerPc).Assembly.FullName, typeof(PeerPc).FullName);
            return domain;
        }

        public void Dispose()
        {
            OldPc.Stop();
            NewPc.Stop();
            AppDomain.Unload(newDomain);
            AppDomain.Unload(oldDomain);
        }
    }

    /// <summary>One PC's side, in its own application domain.</summary>
    public sealed class PeerPc : MarshalByRefObject
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly BlockingCollection<IConnectionSettings> accepted = new BlockingCollection<IConnectionSettings>();
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        private TlsSocketServer listener;
        private SecureNetworkTransport transport;
        private SettingsMigrationController settings;

        public PeerPc()
        {
            Loggers.Ensure();
            // The process's database (the default domain made it).
            DatabaseInitializer.Initialize(false);
        }

        public override object InitializeLifetimeService() => null;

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

        public void Connect(int port, string pfx, string password, string peerHash)
        {
            var client = new TlsTransport { ServerCertificateHashWhiteList = new List<string> { peerHash } };
            client.Connect("127.0.0.1", pfx, password, port);
            transport = new SecureNetworkTransport();
            transport.StartSession(null, client, "oldpc", AddressKind.IPAddress);
            SecureNetworkTransport.Instance = transport;
        }

        /// <summary>As 025's compatibility worker does: the old PC on pairing, the new PC on the UI's request.</summary>
        public void StartCompatibility(bool isNewPc)
        {
            CompatibilityMigrator.Instance.MigrationResponded += response => received.Add(response.ToString());
            CompatibilityMigrator.Instance.MigrationFailed += (preparing, details) => received.Add("PreparingOnSource " + preparing.HostnameOfOldPC);
            if (isNewPc)
            {
                CompatibilityMigrator.Instance.StartNewPcMigration();
            }
            else
            {
                CompatibilityMigrator.Instance.StartOldPcMigration();
            }
        }

        public string WaitForResponse()
        {
            return received.TryTake(out string response, 30000) ? response : null;
        }

        /// <summary>As 025's migration worker does: the old PC waits on pairing, the new PC starts with the selection.</summary>
        public void StartSettingsMigration(bool isNewPc, string[] selectedSettings)
        {
            settings = new SettingsMigrationController();
            if (isNewPc)
            {
                MigrationStatusHelper.AddMigrationStatus("NewPC", Guid.NewGuid().ToString());
                settings.StartSettingsMigration(new List<string>(selectedSettings));
            }
            else
            {
                settings.SettingsMigrationStartEvent += () => received.Add("SettingsMigrationStart");
                settings.StartSettingsMigrationOnOldPC();
            }
        }

        /// <summary>Waits until the settings migration reports 100 %, then gives each setting's recorded results.</summary>
        public string[] WaitForSettingsMigration(string[] selectedSettings)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(30);
            while (settings.GetSettingsMigrationProgress(new List<string>(selectedSettings)) < 100 && DateTime.UtcNow < until)
            {
                Thread.Sleep(100);
            }

            using (var repository = new SettingsImportContext())
            {
                return repository.GetAll(e => e.MigrationId == MigrationInfo.Current.MigrationId).Select(e => e.SettingName + " " + e.Status + " " + e.Result + " " + e.ErrorCode).ToArray();
            }
        }

        /// <summary>Registers the terminate module on the control channel and records its events.</summary>
        public void RegisterTerminate()
        {
            TerminateChannel.Terminated += () => received.Add("Terminated");
            TerminateChannel.AckTerminated += () => received.Add("AckTerminated");
            TerminateChannel.CleanUpCompleted += stopSent => received.Add("CleanUpCompleted " + stopSent);
            TerminateChannel.MigrationCompleted += (completed, stopSent) => received.Add("MigrationCompleted " + completed + " " + stopSent);
            TerminateChannel.RegisterWithControlChannel();
        }

        /// <summary>The system-information exchange: the old PC waits for the new PC's packet and answers it.</summary>
        public void StartSystemInfo(bool isNewPc)
        {
            // each side's migration entry, as pairing leaves it: the new PC's session id goes to the old PC with its packet
            MigrationStatusHelper.AddMigrationStatus(isNewPc ? "NewPC" : "OldPC", isNewPc ? Guid.NewGuid().ToString() : "");
            var fetcher = new SystemInfoFetcher();
            fetcher.Changed += (host, manufacturer, model, kind) => received.Add("SystemInfo " + host + " " + kind);
            fetcher.Handle(isNewPc ? DeviceKind.IMPORT : DeviceKind.EXPORT);
        }

        /// <summary>Battery messages of the other PC, as the battery relay receives them.</summary>
        public void ReceiveBatteryMessages()
        {
            BatteryMessenger.BatteryMessageReceived += message => received.Add("Battery " + message);
            new BatteryMessenger().SetEnabled(true);
        }

        public void SendBatteryMessage(string message)
        {
            BatteryMessenger.SendBatteryMessage(message);
        }

        /// <summary>Sends a packet of 035 (type name, members as JSON) to the other PC.</summary>
        public void Send(string packetType, string json)
        {
            var packet = (PacketBase)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(PacketBase).Assembly.GetType(packetType, true));
            transport.ShutDown(packet, false);
        }

        public void Stop()
        {
            SecureNetworkTransport.Instance = null;
            transport?.Dispose();
            cts.Cancel();
        }
    }
}
