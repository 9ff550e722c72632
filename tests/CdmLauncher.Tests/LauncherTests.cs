using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;
using Xunit;

namespace CdmLauncher.Tests
{
    /// <summary>
    /// The launcher started as its own process (a copy of its folder whose log4net.dll carries an
    /// Authenticode signature made here) against a test core: a TLS web-socket server on loopback
    /// with the launch certificate (CN = this host).
    /// </summary>
    public sealed class LauncherTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cdmlaunch-" + Guid.NewGuid().ToString("N"));
        private readonly WebSocketServer server = new WebSocketServer();
        private readonly List<JObject> received = new List<JObject>();
        private readonly int port;
        private readonly string pfx;
        private WebSocketSession session;

        public LauncherTests()
        {
            var app = Path.Combine(folder, "app");
            Directory.CreateDirectory(app);
            var source = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(app, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            Authenticode.Sign(Path.Combine(app, "log4net.dll"));
            pfx = Path.Combine(folder, "launch.pfx");
            LaunchCertificate.Write(pfx, Dns.GetHostName());
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Setup(new ServerConfig { Ip = "127.0.0.1", Port = port, Security = "Tls12", Certificate = new CertificateConfig { FilePath = pfx, Password = "" } });
            server.NewSessionConnected += s => session = s;
            server.NewMessageReceived += (s, m) => { lock (received) { received.Add(JObject.Parse(m)); System.Threading.Monitor.PulseAll(received); } };
            Assert.True(server.Start());
        }

        private Process Launch(string endpoint, string guid, string certificate = null)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", "\"" + Path.Combine(folder, "app", "CdmLauncher.exe") + "\"", "en-US", "\"" + (certificate ?? pfx) + "\"", endpoint, guid, "0", "false"))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = folder,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(folder, "data");
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(folder, "config");
            return Process.Start(start);
        }

        private JObject Next(Func<JObject, bool> match, int seconds = 60)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (received)
            {
                while (true)
                {
                    var m = received.FirstOrDefault(match);
                    if (m != null)
                    {
                        return m;
                    }

                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !System.Threading.Monitor.Wait(received, left))
                    {
                        throw new TimeoutException("no matching message from the CDM");
                    }
                }
            }
        }

        private void Send(string type, long sequence, string messageId, string command, JObject message, string secret)
        {
            var envelope = new JObject
            {
                ["MetaData"] = new JObject { ["SequenceNumber"] = sequence, ["Source"] = "Core", ["Target"] = "CDM", ["Version"] = "1.0.0.0", ["MessageType"] = type, ["AckRequired"] = true, ["SessionSignature"] = secret },
                ["MessageHeader"] = new JObject { ["MessageID"] = messageId, ["Command"] = command, ["Message"] = message },
            };
            session.Send(envelope.ToString(Formatting.None));
        }

        [Fact]
        public void LauncherConnectsSendsInitIsAckedAndEndsWhenTheCoreCloses()
        {
            var secret = Guid.NewGuid().ToString();
            using (var cdm = Launch("127.0.0.1:" + port, secret))
            {
                try
                {
                    var init = Next(m => (string)m["MessageHeader"]["MessageID"] == "Init");
                    Assert.Equal("CDM", (string)init["MessageHeader"]["Command"]);
                    Assert.Equal(secret, (string)init["MetaData"]["SessionSignature"]);

                    // The core acks the init; a request then reaches the worker the launcher registered.
                    Send("Ack", 1, "Init", "CDM", new JObject { ["Component"] = "", ["Context"] = "ctx", ["Locale"] = "en-US", ["CDMSecretGuid"] = secret }, secret);
                    Send("New", 2, "CDMJobStatus", "Get", new JObject { ["Component"] = "", ["CurrentTask"] = "CDM_CDMJobStatus_2" }, secret);
                    var reply = Next(m => (long?)m["MetaData"]["SequenceNumber"] == 2 && m["MessageHeader"]["Message"]?["JobStatus"] != null);
                    Assert.Equal("Running", (string)reply["MessageHeader"]["Message"]["JobStatus"]);
                    Assert.False(cdm.HasExited);

                    // App close: the core drops the link, the CDM raises "terminate" and ends its process.
                    session.Close();
                    Assert.True(cdm.WaitForExit(60000), "the CDM did not end after the core closed the link");
                    Assert.Equal(0, cdm.ExitCode);
                }
                finally
                {
                    if (!cdm.HasExited)
                    {
                        cdm.Kill();
                    }
                }
            }
        }

        [Theory]
        [InlineData("127.0.0.1:{0}", "not-a-guid")]
        [InlineData("10.0.0.1:{0}", "6f1c1b0e-6a43-4a5e-9a51-0d5b1c0f7a11")]
        [InlineData("127.0.0.1", "6f1c1b0e-6a43-4a5e-9a51-0d5b1c0f7a11")]
        [InlineData("127.0.0.1:{0}", "6f1c1b0e-6a43-4a5e-9a51-0d5b1c0f7a11", "missing.pfx")]
        public void BadArgumentEndsTheLaunchWithoutConnecting(string endpoint, string guid, string certificate = null)
        {
            using (var cdm = Launch(string.Format(endpoint, port), guid, certificate == null ? null : Path.Combine(folder, certificate)))
            {
                Assert.True(cdm.WaitForExit(60000), "the CDM did not end on a bad argument");
                Assert.True(cdm.ExitCode == 0, cdm.StandardError.ReadToEnd());
                Assert.Null(session);
            }
        }

        public void Dispose()
        {
            server.Stop();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
