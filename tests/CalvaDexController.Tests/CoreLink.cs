using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CalvaDexController.Validators;
using CalvaDexController.Workers;
using CdmController.AckProcessors;
using CdmController.Workers;
using MessageRouting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;
using WebSocket4Net;
using Xunit;

namespace CalvaDexController.Tests
{
    /// <summary>
    /// A test core: a TLS web-socket server on loopback with the launch certificate (CN = this host),
    /// and the CDM's CdmClient connected to it, with the CDM's own workers and 025's initializer,
    /// validators and workers registered as the launcher creates them (module "Migration").
    /// </summary>
    public sealed class CoreLink : IDisposable
    {
        public const string LaunchSecret = "6f1c1b0e-6a43-4a5e-9a51-0d5b1c0f7a11";
        private readonly List<JObject> received = new List<JObject>();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cdx025-" + Guid.NewGuid().ToString("N"));
        public readonly WebSocketServer Server = new WebSocketServer();
        public readonly CdmClient Client;
        public WebSocketSession Session;
        public readonly System.Threading.ManualResetEventSlim Started = new System.Threading.ManualResetEventSlim();
        public readonly JObject Init;

        public CoreLink() : this(false)
        {
        }

        /// <param name="otherPc">The other PC's CDM (OtherCdm): it keeps this process's config file and environment.</param>
        internal CoreLink(bool otherPc)
        {
            if (!otherPc)
            {
                Configure();
            }

            // The error texts, as the launcher loads them per module; the CDM's texts of its coded
            // errors (24xx) are not in the tree: the one the tests meet is registered here.
            new IxviDex.Exceptions.CommonErrorCodes();
            new CalvaDex.Exceptions.MigrationErrorCodes();
            new CdmErrorTexts();
            Loggers.Ensure(Folder);
            Directory.CreateDirectory(Folder);
            App.DataTransfer.DatabaseInitializer.Initialize(false);
            var pfx = Path.Combine(Folder, "launch.pfx");
            LaunchCertificate.Write(pfx, Dns.GetHostName());
            int port = FreePort();
            Server.Setup(new ServerConfig { Ip = "127.0.0.1", Port = port, Security = "Tls12", Certificate = new CertificateConfig { FilePath = pfx, Password = "" } });
            Server.NewSessionConnected += s => Session = s;
            Server.NewMessageReceived += (s, m) => { lock (received) { received.Add(JObject.Parse(m)); System.Threading.Monitor.PulseAll(received); } };
            Assert.True(Server.Start());

            MigrationState.Instance.CertificateLocation = pfx;
            MigrationState.Instance.SecretGuid = LaunchSecret;
            MigrationState.Instance.DevicePairingEnabled = true;
            HostEventHub.Started += () => Started.Set();
            new CDMJobStatusWorker();
            new TerminateWorker();
            new InitAckProcessor();
            new Initializer();
            new PairingValidator();
            new PreCheckValidator();
            new MigrationInfoValidator();
            new MigrationValidator();
            new PairingWorker();
            new PreCheckWorker();
            new CompatibilityWorker();
            new NetworkWorker();
            new BatteryWorker();
            new LogWorker();

            Client = new CdmClient("wss://127.0.0.1:" + port + "/", "basic", WebSocketVersion.Rfc6455);
            Client.Connect();
            Init = Next(m => (string)m["MessageHeader"]["MessageID"] == "Init");
            // The core answers the init; the ack carries the client settings and the CDM secret.
            Send("Ack", 1, "Init", "CDM", new JObject { ["Component"] = "", ["Context"] = "ctx", ["Locale"] = "de-DE", ["CDMSecretGuid"] = Guid.NewGuid().ToString() });
            Assert.True(Started.Wait(TimeSpan.FromSeconds(20)), "no started notification after Init.In.CDMAck");
        }

        private void Configure()
        {
            // Free ports for discovery and the control channel (both PCs of the tests run here).
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);
            config.AppSettings.Settings["DiscoveryPort"].Value = FreePort().ToString();
            config.AppSettings.Settings["ControlChannelPort"].Value = FreePort().ToString();
            // This machine's drive C: a folder of this test (both PCs of the tests see it).
            config.AppSettings.Settings.Add("DriveLetterFolders", "C=" + Path.Combine(Folder, "C"));
            Directory.CreateDirectory(Path.Combine(Folder, "C", "Data"));
            File.WriteAllBytes(Path.Combine(Folder, "C", "Data", "doc.txt"), new byte[100]);
            // A copy of the file transfer tool (rclone) under a name of this test run: the file channel ends
            // every process of the tool's name, so other test runs' copies are left alone. Mono names a
            // process after the file it runs, the target of a link, so the tool is copied, not linked.
            string tool = Path.Combine(Folder, "cdx" + Guid.NewGuid().ToString("N").Substring(0, 8));
            System.Diagnostics.Process.Start("cp", "/usr/bin/rclone " + tool).WaitForExit();
            config.AppSettings.Settings.Add("FileTransferUtilPath", tool);
            config.AppSettings.Settings.Add("FileTransferWorkFolder", Path.Combine(Folder, "work"));
            config.Save();
            // Mono's ConfigurationManager keeps the file it read first (RefreshSection does not read it
            // again): its copy is dropped so that the ports written above are read.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);
            ConfigurationManager.RefreshSection("appSettings");
            // Windows names the user's home folder in HOMEDRIVE + HOMEPATH (the pre-checks read it); a
            // Windows profile always has an AppData folder.
            Directory.CreateDirectory(Path.Combine(Folder, "home", "AppData"));
            Environment.SetEnvironmentVariable("HOMEDRIVE", string.Empty);
            Environment.SetEnvironmentVariable("HOMEPATH", Path.Combine(Folder, "home"));
            // The CDM database (043) in this test's folder, as the launcher creates it at start.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "roaming"));
        }

        public string Secret => MigrationState.Instance.SecretGuid;

        private bool migrationWorkers;

        /// <summary>025's migration-info and migration workers of this PC, registered once (the router keeps one per message).</summary>
        public void EnsureMigrationWorkers()
        {
            if (!migrationWorkers)
            {
                migrationWorkers = true;
                new MigrationInfoWorker();
                new MigrationWorker();
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Send(string type, long sequence, string messageId, string command, JObject message,
            string signature = null, string source = "Core", string target = "CDM", string version = "1.0.0.0", bool ackRequired = true)
        {
            var envelope = new JObject
            {
                ["MetaData"] = new JObject { ["SequenceNumber"] = sequence, ["Source"] = source, ["Target"] = target, ["Version"] = version,
                    ["MessageType"] = type, ["AckRequired"] = ackRequired, ["SessionSignature"] = signature ?? Secret },
                ["MessageHeader"] = new JObject { ["MessageID"] = messageId, ["Command"] = command, ["Message"] = message }
            };
            Session.Send(envelope.ToString(Formatting.None));
        }

        public JObject Next(Func<JObject, bool> match)
        {
            // Takes the first matching message; the others stay for the tests that wait for them.
            var deadline = DateTime.UtcNow.AddSeconds(40);
            lock (received)
            {
                while (true)
                {
                    var m = received.FirstOrDefault(match);
                    if (m != null)
                    {
                        received.Remove(m);
                        return m;
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !System.Threading.Monitor.Wait(received, left))
                        throw new TimeoutException("no matching message from the CDM");
                }
            }
        }

        public void Dispose()
        {
            Client.Disconnect();
            Server.Stop();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>The launch certificate: self-signed, CN = this host, PFX without password.</summary>
    internal static class LaunchCertificate
    {
        internal static void Write(string path, string host)
        {
            var keys = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 2048));
            var pair = keys.GenerateKeyPair();
            var name = new Org.BouncyCastle.Asn1.X509.X509Name("CN=" + host);
            var generator = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(pair.Public);
            generator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.BasicConstraints, true, new Org.BouncyCastle.Asn1.X509.BasicConstraints(true));
            var certificate = generator.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            var store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
            var entry = new Org.BouncyCastle.Pkcs.X509CertificateEntry(certificate);
            store.SetKeyEntry(host, new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(pair.Private), new[] { entry });
            using (var file = File.Create(path))
            {
                store.Save(file, new char[0], new Org.BouncyCastle.Security.SecureRandom());
            }
        }
    }

    /// <summary>
    /// The other PC's CDM, in an application domain of its own (the CDM keeps its state in statics)
    /// with a core of its own and the first CDM's config (discovery and control channel ports), run
    /// from a program folder of its own: the CDM writes its settings beside its assemblies.
    /// </summary>
    public sealed class OtherCdm : MarshalByRefObject
    {
        private CoreLink core;

        public override object InitializeLifetimeService() => null;

        public static OtherCdm Start()
        {
            // Beside the program folder (hard links stay on one file system); removed at the stop.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OtherCdm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Settings files are copied, the others linked (one native SQLite library per process).
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                string copy = Path.Combine(folder, Path.GetFileName(file));
                if (file.EndsWith(".config", StringComparison.Ordinal))
                {
                    File.Copy(file, copy);
                }
                else
                {
                    Assert.Equal(0, link(file, copy));
                }
            }

            var setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, Path.GetFileName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)) };
            var cdm = (OtherCdm)AppDomain.CreateDomain("OtherCdm-" + Guid.NewGuid().ToString("N"), null, setup).CreateInstanceAndUnwrap(typeof(OtherCdm).Assembly.FullName, typeof(OtherCdm).FullName);
            cdm.Connect();
            return cdm;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int link(string existing, string created);

        public void Connect() => core = new CoreLink(true);

        public void Send(long sequence, string messageId, string command, string message) => core.Send("New", sequence, messageId, command, JObject.Parse(message));

        public string Next(string messageId, string command) => core.Next(m => (string)m["MessageHeader"]["MessageID"] == messageId && (string)m["MessageHeader"]["Command"] == command).ToString();

        /// <summary>Once paired (the pairing completed event follows the confirmation), whether as the new PC.</summary>
        public bool PairedAsNewPc() => System.Threading.SpinWait.SpinUntil(() => MigrationState.Instance.IsPaired, 30000) && MigrationState.Instance.IsNewPC;

        public void Stop()
        {
            AppEvents.SetMigrationAborted(true);
            core.Dispose();
            Directory.Delete(AppDomain.CurrentDomain.BaseDirectory, true);
        }
    }

    [CollectionDefinition("core link")]
    public sealed class CoreLinkCollection : ICollectionFixture<CoreLink> { }


    /// <summary>Texts of the CDM's coded errors that the tests meet (the CDM's table is not in the tree).</summary>
    internal sealed class CdmErrorTexts : ErrorCodeRegistry
    {
        internal CdmErrorTexts()
        {
            RegisterError(2469, "Invalid job id");
        }
    }

    /// <summary>The launcher's loggers, registered once per application domain before any CDM class reads its own.</summary>
    internal static class Loggers
    {
        internal static void Ensure(string folder)
        {
            lock (LogManager.Instance.Loggers)
            {
                if (LogManager.Instance.Loggers.ContainsKey("CdmThisPC"))
                {
                    return;
                }
                System.Threading.ThreadPool.SetMinThreads(64, 64);
                LogManager.Instance.Loggers.Add("CdmController", new ConfiguredLogger(new LoggerSettings { FileName = "ThisPC", LogDirectory = folder, FolderName = "ThisPC" }));
                LogManager.Instance.Loggers.Add("CdmThisPC", new ConfiguredLogger(new LoggerSettings { FileName = "ThisPC", LogDirectory = folder, FolderName = "ThisPC" }));
                LogManager.Instance.Loggers.Add("CdmAuditThisPC", new ConfiguredLogger(new LoggerSettings { FileName = "AuditThisPC", LogDirectory = folder, FolderName = "ThisPC" }));
                LogManager.Instance.Loggers.Add("CdmOtherPC", new ConfiguredLogger(new LoggerSettings { FileName = "OtherPC", LogDirectory = folder, FolderName = "OtherPC" }));
                LogManager.Instance.Loggers.Add("CdmForNewPC", new ConfiguredLogger(new LoggerSettings { FileName = "ForNewPC", LogDirectory = folder, FolderName = "ThisPC", LogInNewPC = true, NewPCLoggerKey = "CdmOtherPC" }));
            }
        }
    }
}
