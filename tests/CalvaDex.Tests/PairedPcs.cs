using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using App.DataTransfer;
using CalvaDex.Packets.MigrationInfo;
using Migration;

namespace CalvaDex.Tests
{
    /// <summary>
    /// An old PC and a new PC, each in its own application domain (035 keeps its state in statics:
    /// one control channel, one drive cache per process), joined by the control channel over TLS on
    /// loopback. Each has its own config: drive letters as folders under a temp folder.
    /// </summary>
    public sealed class PairedPcs : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "CalvaDexPcs-" + Guid.NewGuid().ToString("N"));
        private readonly AppDomain oldDomain;
        private readonly AppDomain newDomain;
        public readonly Pc OldPc;
        public readonly Pc NewPc;
        private readonly string homeDrive;
        private readonly string homePath;

        /// <param name="oldDrives">Drive letters of the old PC, e.g. "C", "D".</param>
        /// <param name="newDrives">Drive letters of the new PC, with a capacity in bytes (0 = the file system's).</param>
        public PairedPcs(string[] oldDrives, Dictionary<string, long> newDrives)
        {
            Loggers.Ensure();
            // The logged-in user's home, as Windows gives it (HOMEDRIVE + HOMEPATH): C:\Users\a of each PC.
            homeDrive = Environment.GetEnvironmentVariable("HOMEDRIVE");
            homePath = Environment.GetEnvironmentVariable("HOMEPATH");
            Environment.SetEnvironmentVariable("HOMEDRIVE", "C:");
            Environment.SetEnvironmentVariable("HOMEPATH", @"\Users\a");
            oldDomain = Create("old", oldDrives.ToDictionary(d => d, d => 0L), out OldPc);
            newDomain = Create("new", newDrives, out NewPc);
        }

        /// <summary>Joins the two PCs (TLS on a free loopback port); each then starts as the CDM does.</summary>
        public void Pair()
        {
            var generator = new SelfSignedCertificateGenerator();
            string oldPfx = generator.GenerateCertificates(Path.Combine(Root, "certs-old"), "127.0.0.1", "localhost", out string oldPassword, out string oldHash);
            string newPfx = generator.GenerateCertificates(Path.Combine(Root, "certs-new"), "127.0.0.1", "localhost", out string newPassword, out string newHash);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            OldPc.Listen(port, oldPfx, oldPassword, newHash);
            NewPc.Connect(port, newPfx, newPassword, oldHash);
            OldPc.Accept();
        }

        public string Drive(string pc, string letter) => Path.Combine(Root, pc, letter);

        public void Write(string pc, string windowsPath, int size)
        {
            string path = Path.Combine(Drive(pc, windowsPath.Substring(0, 1)), windowsPath.Substring(3).Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
        }

        private AppDomain Create(string pc, Dictionary<string, long> drives, out Pc instance)
        {
            foreach (string letter in drives.Keys)
            {
                Directory.CreateDirectory(Drive(pc, letter));
            }
            Directory.CreateDirectory(Path.Combine(Drive(pc, "C"), "Users", "a", "AppData"));

            string baseConfig = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            XDocument config = XDocument.Load(baseConfig);
            XElement settings = config.Root.Element("appSettings");
            Set(settings, "DriveLetterFolders", string.Join(";", drives.Keys.Select(d => d + "=" + Drive(pc, d))));
            Set(settings, "DriveLetterCapacities", string.Join(";", drives.Where(d => d.Value > 0).Select(d => d.Key + "=" + d.Value)));
            Set(settings, "FetchNetworkDrives", "false");
            string file = Path.Combine(Root, pc + ".config");
            Directory.CreateDirectory(Root);
            config.Save(file);

            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file };
            AppDomain domain = AppDomain.CreateDomain("CalvaDex-" + pc, null, setup);
            domain.SetData("LogDirectory", Path.Combine(Root, pc + "-logs"));
            instance = (Pc)domain.CreateInstanceAndUnwrap(typeof(Pc).Assembly.FullName, typeof(Pc).FullName);
            return domain;
        }

        private static void Set(XElement settings, string key, string value)
        {
            settings.Elements("add").Where(e => (string)e.Attribute("key") == key).Remove();
            settings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
        }

        public void Dispose()
        {
            // The domains stay loaded until the test process ends: unloading waits for every thread
            // of a domain, and handlers of a channel closed mid-job may still be waiting.
            OldPc.Stop();
            NewPc.Stop();
            Environment.SetEnvironmentVariable("HOMEDRIVE", homeDrive);
            Environment.SetEnvironmentVariable("HOMEPATH", homePath);
        }
    }

    /// <summary>One PC's side, living in its own application domain.</summary>
    public sealed class Pc : MarshalByRefObject
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly BlockingCollection<IConnectionSettings> accepted = new BlockingCollection<IConnectionSettings>();
        private TlsSocketServer listener;
        private SecureNetworkTransport transport;

        public Pc()
        {
            Loggers.Ensure();
            // The launcher creates the module's error texts once at start-up.
            new CalvaDex.Exceptions.MigrationErrorCodes();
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
            Join(false);
            // Once the CDM is initialized (025 OnCdmInitialized) the old PC gathers its drive data (not awaited).
            Task gather = DriveChecks.GatherDriveDataOldPC(true);
        }

        public void Connect(int port, string pfx, string password, string peerHash)
        {
            Database.Ensure();
            using (var repository = new MigrationHistoryRepository())
            {
                repository.GetList().ForEach(repository.Delete);
            }

            var client = new TlsTransport { ServerCertificateHashWhiteList = new List<string> { peerHash } };
            client.Connect("127.0.0.1", pfx, password, port);
            transport = new SecureNetworkTransport();
            transport.StartSession(null, client, "oldpc", AddressKind.IPAddress);
            Join(true);
        }

        /// <summary>As the CDM-initialized and device-paired events do (025 MigrationInfoWorker): file search, callbacks, role, duplicate check module.</summary>
        private void Join(bool isNewPc)
        {
            SecureNetworkTransport.Instance = transport;
            if (isNewPc)
            {
                // the new PC's migration entry, as 022's router makes it for the session
                MigrationStatusHelper.AddMigrationStatus("NewPC", Guid.NewGuid().ToString());
            }
            EverythingSearchService.Instance.OpenShell();
            MigrationEvents.RegisterCallbacks();
            MigrationEvents.SetNewPc(isNewPc);
        }

        /// <summary>
        /// The old PC clears its drive caches and reads its drive list, as a drive-info request without recalculation
        /// reads it, then gathers its drive data; whether that ended within a minute.
        /// </summary>
        public bool GatherDriveDataAfterReadingTheDriveList()
        {
            DriveChecks.ClearAllDrives();
            DriveChecks.FetchDriveInfoList(false);
            return DriveChecks.GatherDriveDataOldPC(true).Wait(TimeSpan.FromSeconds(60));
        }

        /// <summary>The new PC asks the old PC for its drive names and its drive information (025 OnDevicePaired).</summary>
        public void RequestDriveInformation()
        {
            transport.ShutDown(new DriveNameRequestPacket(), false);
            MigrationEvents.SendDriveInfoRequest(true, "MigrationInfo");
        }

        /// <summary>The new PC asks the old PC for its drive information only (no duplicate check).</summary>
        public void RequestDriveInfo()
        {
            MigrationEvents.SendDriveInfoRequest(true, "MigrationInfo");
        }

        /// <summary>The old PC's drives as the new PC keeps them ("letter=bytes to migrate"), once received (null on timeout).</summary>
        public string[] WaitForOldPcDriveSpace()
        {
            DateTime until = DateTime.UtcNow.AddSeconds(60);
            while (!DriveChecks.DrivesCached && DateTime.UtcNow < until)
            {
                Thread.Sleep(100);
            }

            return DriveChecks.DrivesCached
                ? DriveChecks.DriveSettingsInstance.IndividualDriveInfoOldPC.Select(d => d.DriveLetterOnOldPC + "=" + d.SpaceNeededForMigrationInBytes).ToArray()
                : null;
        }

        /// <summary>The saved drive mapping, "old letter=new path", once a row for each of the old PC's drives is written (null on timeout).</summary>
        public string[] WaitForDriveMapping(int drives)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < until)
            {
                using (var repository = new MigrationHistoryRepository())
                {
                    List<App.DataTransfer.DriveMapping> rows = repository.GetList();
                    if (rows.Count >= drives)
                    {
                        return rows.Select(r => r.OldPCDrive + "=" + r.NewPCDrive).OrderBy(r => r).ToArray();
                    }
                }

                Thread.Sleep(200);
            }

            return null;
        }

        /// <summary>The new PC asks the old PC for the folder tree of a folder; "path=size" of its entries once received (null on timeout).</summary>
        public string[] FolderTree(string folder)
        {
            FileNavigationHandler.RequestFolderInformation(new List<string> { folder });
            DateTime until = DateTime.UtcNow.AddSeconds(30);
            while (FileNavigationHandler.FolderTreeDetails.Count == 0 && DateTime.UtcNow < until)
            {
                Thread.Sleep(100);
            }

            FolderTreeInfo tree = FileNavigationHandler.FolderTreeDetails.FirstOrDefault();
            return tree == null ? null : new[] { tree.Path }.Concat(tree.FolderDetails.Select(e => e.Path + "=" + e.TotalFileSize)).ToArray();
        }

        private readonly ManualResetEventSlim prepared = new ManualResetEventSlim();

        /// <summary>Listens for the migration info prepared on the other PC (025 forwards it to the core).</summary>
        public void ListenForPreparedOnSource()
        {
            MigrationEvents.PreparedOnSource += preparedOnSource => prepared.Set();
        }

        public void SendMigrationInfoPrepared(string purpose)
        {
            transport.ShutDown(new MigrationInfoPrepared { Purpose = purpose }, false);
        }

        public bool WaitForPreparedOnSource(int seconds) => prepared.Wait(TimeSpan.FromSeconds(seconds));

        public Dictionary<string, long> DuplicateSizes()
        {
            return DriveChecks.GetDuplicateDrives().ToDictionary(d => d.Value.Item1.Item1 + "|" + d.Value.Item1.Item2, d => d.Value.Item2);
        }

        public void Stop()
        {
            SecureNetworkTransport.Instance = null;
            transport?.Dispose();
            cts.Cancel();
        }
    }
}
