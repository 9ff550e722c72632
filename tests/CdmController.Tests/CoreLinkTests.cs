using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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

namespace CdmController.Tests
{
    /// <summary>
    /// A test core: a TLS web-socket server on loopback with the launch certificate (CN = this host),
    /// and the CDM's CdmClient connected to it, with the CDM's own workers and ack processor registered.
    /// </summary>
    public sealed class CoreLink : IDisposable
    {
        public const string LaunchSecret = "6f1c1b0e-6a43-4a5e-9a51-0d5b1c0f7a11";
        private readonly List<JObject> received = new List<JObject>();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cdmctl-" + Guid.NewGuid().ToString("N"));
        public readonly WebSocketServer Server = new WebSocketServer();
        public readonly CdmClient Client;
        public WebSocketSession Session;
        public readonly System.Threading.ManualResetEventSlim Started = new System.Threading.ManualResetEventSlim();
        public readonly JObject Init;

        public CoreLink()
        {
            // The launcher's loggers, registered before any CDM class reads its own.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            LogManager.Instance.Loggers.Add("CdmController", new ConfiguredLogger(new LoggerSettings { FileName = "ThisPC", LogDirectory = Folder, FolderName = "ThisPC" }));
            LogManager.Instance.Loggers.Add("CdmAuditThisPC", new ConfiguredLogger(new LoggerSettings { FileName = "AuditThisPC", LogDirectory = Folder, FolderName = "ThisPC" }));
            Directory.CreateDirectory(Folder);
            // The CDM database (043) in this test's folder, as the launcher creates it at start.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "roaming"));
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

            Client = new CdmClient("wss://127.0.0.1:" + port + "/", "basic", WebSocketVersion.Rfc6455);
            Client.Connect();
            Init = Next(m => (string)m["MessageHeader"]["MessageID"] == "Init");
            // The core answers the init; the ack carries the client settings and the CDM secret.
            Send("Ack", 1, "Init", "CDM", new JObject { ["Component"] = "", ["Context"] = "ctx", ["Locale"] = "de-DE", ["CDMSecretGuid"] = Guid.NewGuid().ToString() });
            Assert.True(Started.Wait(TimeSpan.FromSeconds(20)), "no started notification after Init.In.CDMAck");
        }

        public string Secret => MigrationState.Instance.SecretGuid;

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
            var deadline = DateTime.UtcNow.AddSeconds(20);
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

    [CollectionDefinition("core link")]
    public sealed class CoreLinkCollection : ICollectionFixture<CoreLink> { }

    [Collection("core link")]
    public sealed class CoreLinkTests
    {
        private readonly CoreLink core;

        public CoreLinkTests(CoreLink core)
        {
            this.core = core;
        }

        private static string Header(JObject m, string name) => (string)m["MessageHeader"][name];

        [Fact]
        public void InitIsSentAndItsAckAppliesTheClientSettingsAndTheKeptSecret()
        {
            Assert.Equal("New", (string)core.Init["MetaData"]["MessageType"]);
            Assert.Equal("CDM", Header(core.Init, "Command"));
            Assert.Equal("1.0.0.0", (string)core.Init["MessageHeader"]["Message"]["CDMVersion"]);
            Assert.Equal("ctx", ClientSettings.Instance.Context);
            Assert.Equal("de-DE", ClientSettings.Instance.Locale);
            var tag = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DevicePairing", "tag.bin"));
            Assert.Equal(tag, core.Secret);
        }

        [Fact]
        public void CoreWithAnotherCertificateIsRefused()
        {
            var pfx = Path.Combine(core.Folder, "other.pfx");
            LaunchCertificate.Write(pfx, Dns.GetHostName());
            int port = CoreLink.FreePort();
            var server = new WebSocketServer();
            server.Setup(new ServerConfig { Ip = "127.0.0.1", Port = port, Security = "Tls12", Certificate = new CertificateConfig { FilePath = pfx, Password = "" } });
            Assert.True(server.Start());
            var closed = new System.Threading.ManualResetEventSlim();
            bool opened = false;
            using (var client = new CdmClient("wss://127.0.0.1:" + port + "/", "basic", WebSocketVersion.Rfc6455))
            {
                ((IWebSocketClient)client).AppClosed += (s, e) => closed.Set();
                client.WebSocket.Opened += (s, e) => opened = true;
                client.Connect();
                Assert.True(closed.Wait(TimeSpan.FromSeconds(20)));
            }
            server.Stop();
            Assert.False(opened);
        }

        [Fact]
        public void RequestIsAckedAndItsWorkerAnswersTheJobStatus()
        {
            core.Send("New", 41, "CDMJobStatus", "Get", new JObject { ["Component"] = "", ["CurrentTask"] = "CDM_CDMJobStatus_41" });
            var ack = core.Next(m => (long)m["MetaData"]["SequenceNumber"] == 41 && m["MessageHeader"]["Message"]["JobStatus"] == null);
            Assert.Equal("Ack", (string)ack["MetaData"]["MessageType"]);
            Assert.True((bool)ack["MessageHeader"]["Status"]);
            // The job of this very request is registered while its worker runs: it reads as running.
            var reply = core.Next(m => (long)m["MetaData"]["SequenceNumber"] == 41);
            Assert.Equal("Running", (string)reply["MessageHeader"]["Message"]["JobStatus"]);
            Assert.Equal("CDM_CDMJobStatus_41", (string)reply["MessageHeader"]["Message"]["CurrentTask"]);

            core.Send("New", 42, "CDMJobStatus", "Get", new JObject { ["Component"] = "", ["CurrentTask"] = "CDM_Other_1" }, ackRequired: false);
            reply = core.Next(m => (long)m["MetaData"]["SequenceNumber"] == 42);
            Assert.Equal("NotRunning", (string)reply["MessageHeader"]["Message"]["JobStatus"]);
        }

        [Theory]
        [InlineData("Core", "CDM", "9.9", 2552)]
        [InlineData("Other", "CDM", "1.0.0.0", 2550)]
        [InlineData("Core", "Other", "1.0.0.0", 2551)]
        public void InvalidRequestIsRefusedWithItsFailureCode(string source, string target, string version, int code)
        {
            long sequence = 60 + code % 10;
            core.Send("New", sequence, "CDMJobStatus", "Get", new JObject { ["Component"] = "" }, source: source, target: target, version: version);
            var ack = core.Next(m => (long)m["MetaData"]["SequenceNumber"] == sequence);
            Assert.False((bool)ack["MessageHeader"]["Status"]);
            Assert.Equal(code, (int)ack["MessageHeader"]["ErrorDetails"]["ErrorNumber"]);
        }

        [Fact]
        public void RequestWithABadSignatureIsRefused()
        {
            core.Send("New", 70, "CDMJobStatus", "Get", new JObject { ["Component"] = "", ["CurrentTask"] = "x" }, signature: Guid.NewGuid().ToString());
            var ack = core.Next(m => (long)m["MetaData"]["SequenceNumber"] == 70);
            Assert.False((bool)ack["MessageHeader"]["Status"]);
            Assert.Equal(2553, (int)ack["MessageHeader"]["ErrorDetails"]["ErrorNumber"]);
            Assert.Null(ack["MessageHeader"]["Message"]["JobStatus"]);
        }

        [Fact]
        public void MessageWithoutAWorkerGetsTheErrorReply()
        {
            core.Send("New", 80, "Pairing", "Init", new JObject { ["Component"] = "Migration" }, ackRequired: false);
            var error = core.Next(m => Header(m, "MessageID") == "Error");
            Assert.Equal("Details", Header(error, "Command"));
            Assert.Equal(2468, (int)error["MessageHeader"]["Message"]["FailureCode"]);
            Assert.Equal("Migration", (string)error["MessageHeader"]["Message"]["Component"]);
        }

        [Fact]
        public void BatteryStatusOfThisMachineIsReportedOnSubscribe()
        {
            var expected = NetworkDBOperations.SelectBatteryStatus();
            var status = core.Next(m => Header(m, "MessageID") == "Battery");
            Assert.Equal("Status", Header(status, "Command"));
            Assert.Equal(expected.Item2, (int)status["MessageHeader"]["Message"]["FailureCode"]);
            Assert.True(core.Client.IsNetworkAndBatterSubscribe);
        }

        [Fact]
        public void TerminateWithoutATrustedPeerRunsTheCleanupAndResetsTheSession()
        {
            // No trusted peer: cleanup runs at once, without the 25 s wait for the other PC.
            var done = new System.Threading.ManualResetEventSlim();
            Action completed = () => done.Set();
            CdmEvents.ProcessEvents.CleanupCompleted += completed;
            MigrationState.Instance.IsConnectedToTrustedPC = false;
            MigrationState.Instance.IsPaired = true;
            MigrationState.Instance.MigrationJobId = "job";
            MigrationState.GotStopNewPCAck = true;
            ClientSettings.Instance.Tags.Add("CDM_Old_1");
            try
            {
                core.Send("New", 90, "Terminate", "CDM", new JObject { ["Component"] = "", ["Reason"] = "Docking" });
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "terminate cleanup did not complete");
            }
            finally
            {
                CdmEvents.ProcessEvents.CleanupCompleted -= completed;
            }
            Assert.True((bool)core.Next(m => (long)m["MetaData"]["SequenceNumber"] == 90)["MessageHeader"]["Status"]);
            Assert.False(MigrationState.Instance.IsPaired);
            Assert.Null(MigrationState.Instance.MigrationJobId);
            Assert.False(MigrationState.GotStopNewPCAck);
            Assert.Empty(ClientSettings.Instance.Tags);
            // The busy flag is cleared on the cleanup's thread after CleanupCompleted is raised.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => !MigrationState.Instance.IsCdmBusy, 20000), "the busy flag stays set after the cleanup");
            Assert.False(CdmController.Utils.OperationsHelper.FeatureVersionVerifyResult);
        }
    }
}
