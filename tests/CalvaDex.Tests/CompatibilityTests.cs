using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.DataTransfer;
using Microsoft.Win32;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// The compatibility check between an old PC and a new PC, each in its own application domain
    /// (035 keeps one control channel and one CompatibilityMigrator per process), paired over TLS on loopback.
    /// </summary>
    public sealed class CompatibilityTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "CalvaDexCompat-" + Guid.NewGuid().ToString("N"));
        private readonly AppDomain oldDomain;
        private readonly AppDomain newDomain;
        private readonly PeerPc oldPc;
        private readonly PeerPc newPc;

        public CompatibilityTests()
        {
            Loggers.Ensure();
            Database.Ensure();
            // The machine keys Windows always has: the registered application paths (browser check).
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths").Dispose();
            oldDomain = Create("old", out oldPc);
            newDomain = Create("new", out newPc);

            var generator = new SelfSignedCertificateGenerator();
            string oldPfx = generator.GenerateCertificates(Path.Combine(root, "old"), "127.0.0.1", "localhost", out string oldPassword, out string oldHash);
            string newPfx = generator.GenerateCertificates(Path.Combine(root, "new"), "127.0.0.1", "localhost", out string newPassword, out string newHash);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            oldPc.Listen(port, oldPfx, oldPassword, newHash);
            newPc.Connect(port, newPfx, newPassword, oldHash);
            oldPc.Accept();
        }

        private static AppDomain Create(string name, out PeerPc pc)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            AppDomain domain = AppDomain.CreateDomain("CalvaDexCompat-" + name, null, setup);
            pc = (PeerPc)domain.CreateInstanceAndUnwrap(typeof(PeerPc).Assembly.FullName, typeof(PeerPc).FullName);
            return domain;
        }

        [Fact]
        public void NewPcChecksLocaleAndUserOfTheOldPc()
        {
            oldPc.StartCompatibility(false);
            newPc.StartCompatibility(true);

            string response = newPc.WaitForResponse();

            // Same machine, same user and locale on both sides.
            Assert.NotNull(response);
            Assert.Contains("CompatibilityStatus: True", response);
            Assert.Contains("ProfileCompatibilityStatus: True", response);
            Assert.Equal("PreparingOnSource " + Environment.MachineName, oldPc.WaitForPreparingOnSource());
        }

        public void Dispose()
        {
            oldPc.Stop();
            newPc.Stop();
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

        public string WaitForPreparingOnSource()
        {
            return WaitForResponse();
        }

        public void Stop()
        {
            SecureNetworkTransport.Instance = null;
            transport?.Dispose();
            cts.Cancel();
        }
    }
}
