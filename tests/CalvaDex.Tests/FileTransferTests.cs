using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using App.DataTransfer;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// File transfer through the transfer tool (rclone) between an old PC and a new PC, each in its
    /// own application domain (035 keeps one control channel and one file channel per process),
    /// paired over TLS on loopback. Old PC drive D and new PC drive E are folders of a temp folder.
    /// The domains live as long as the test class (Mono does not survive unloading them with the
    /// transfer's threads); each test starts a new session of the file channel.
    /// </summary>
    public sealed class FileTransferTests : IClassFixture<TransferPcs>, IDisposable
    {
        private readonly string root;
        private readonly TransferPc oldPc;
        private readonly TransferPc newPc;

        public FileTransferTests(TransferPcs pcs)
        {
            root = pcs.Root;
            oldPc = pcs.OldPc;
            newPc = pcs.NewPc;
            Assert.True(newPc.ExchangeCertificates(), "the PCs exchange the file channel's certificates");
        }

        private string Write(string windowsPath, int size)
        {
            string path = Path.Combine(root, "old", windowsPath.Substring(0, 1), windowsPath.Substring(3).Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private string Copied(string relativePath) => Path.Combine(root, "new", "E", relativePath.Replace('\\', '/'));

        [Fact]
        public void OldPcServesTheDriveOnRequestAndStopsIt()
        {
            Assert.True(newPc.StartServer('D'), "the new PC asks the old PC for a server of drive D");
            Assert.Contains(RunningTools(), line => line.Contains("serve http") && line.Contains("--client-ca"));

            Assert.True(newPc.StopServer(), "the old PC stops the server");
            Assert.DoesNotContain(RunningTools(), line => line.Contains("serve http"));
        }

        [Fact]
        public void NewPcCopiesTheSelectedFoldersByteForByte()
        {
            // The selection comes in upper case (FileChannelClient groups paths upper-cased, as Windows
            // paths compare), so the selected folders are named so on this machine.
            string a = Write(@"D:\DATA\a.txt", 1000);
            string b = Write(@"D:\DATA\sub\b.bin", 300000);
            Write(@"D:\DATA\SKIP\c.txt", 10);

            newPc.Transfer(new[] { @"D:\DATA\" }, new[] { @"D:\DATA\SKIP\" }, "DATA");

            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Copied(@"DATA\a.txt")));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Copied(@"DATA\sub\b.bin")));
            Assert.False(File.Exists(Copied(@"DATA\SKIP\c.txt")), "unselected folders stay on the old PC");
            Assert.Equal(2, newPc.CopiedFilesInDatabase());
            Assert.Equal(300000 + 1000, newPc.CompletedBytesInDatabase("D:/"));
        }

        [Fact]
        public void CancelledTransferStopsTheToolAndRemovesThePartialFile()
        {
            Write(@"D:\BIG\big.bin", 20 * 1024 * 1024);
            Task transfer = Task.Run(() => newPc.Transfer(new[] { @"D:\BIG\" }, new string[0], "BIG"));
            string partial = Copied(@"BIG\big.bin");
            DateTime until = DateTime.UtcNow.AddSeconds(60);
            // The tool reports the files it copies every second (bandwidth limit 2 MB/s).
            while (!(File.Exists(partial) && new FileInfo(partial).Length > 4 * 1024 * 1024) && DateTime.UtcNow < until)
            {
                Thread.Sleep(100);
            }

            Assert.True(File.Exists(partial), "the copy runs");
            newPc.Cancel();

            Assert.True(transfer.Wait(60000), "the transfer ends after the cancel");
            Assert.False(File.Exists(partial), "the partially copied file is removed");
            Assert.DoesNotContain(RunningTools(), line => line.Contains(" copy "));
        }

        [Fact]
        public void FileChannelIsResetWithoutAConnection()
        {
            Assert.Null(Record.Exception(() => newPc.ResetWithoutConnection()));
        }

        [Fact]
        public void FailedStartOfTheCopyIsReportedByStartServer()
        {
            Assert.False(newPc.StartServerWithoutConfiguration('D'), "the copy's configuration cannot be written");
        }

        [Fact]
        public void FilterFileInAFolderWithASpaceFiltersTheCopy()
        {
            string a = Write(@"D:\KEEP\a.txt", 100);
            Write(@"D:\KEEP\SKIP\b.txt", 10);
            string filter = Path.Combine(root, "filter files", "filter.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(filter));
            File.WriteAllText(filter, "- SKIP/**\n");

            newPc.CopyFolder(@"D:\", "KEEP", @"E:\KEEP", filter);

            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Copied(@"KEEP\a.txt")));
            Assert.False(File.Exists(Copied(@"KEEP\SKIP\b.txt")), "the filter file leaves SKIP out");
        }

        /// <summary>The old PC keeps a test file it finds (else it writes one of 500 MiB).</summary>
        private void WriteTestFile(int size)
        {
            string testFile = Path.Combine(root, "old", "C", "ProgramData", "DDA", "MigrationInfo", "TestFile", "TestFile.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(testFile));
            File.WriteAllBytes(testFile, new byte[size]);
        }

        [Fact]
        public void TransferSpeedIsEstimatedFromACopyOfTheOldPcTestFile()
        {
            WriteTestFile(20 * 1024 * 1024);

            long[] estimate = newPc.EstimateTransferSpeed();

            Assert.True(estimate[1] > 0, "a speed is measured from the copy's progress lines");
            Assert.Equal(estimate[2], estimate[1]);
            Assert.Equal(Math.Max(estimate[1], 512 * 1024), estimate[0]);
        }

        [Fact]
        public void CopyWithoutASpeedGivesTheDefaultSpeed()
        {
            WriteTestFile(0);

            Assert.Equal(new[] { TransferSpeedEstimator.DefaultSpeedBytes, 0, 0 }, newPc.EstimateTransferSpeed());
        }

        /// <summary>The session's file channel ends (its tool processes, folder and registration).</summary>
        public void Dispose()
        {
            newPc.EndSession();
        }

        private static string[] RunningTools()
        {
            using (var ps = Process.Start(new ProcessStartInfo("ps", "-eo args") { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                string[] lines = ps.StandardOutput.ReadToEnd().Split('\n');
                ps.WaitForExit();
                return lines.Where(l => l.StartsWith("/usr/bin/rclone", StringComparison.Ordinal)).ToArray();
            }
        }
    }

    /// <summary>The old PC and the new PC of the file transfer tests, paired once.</summary>
    public sealed class TransferPcs : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "CalvaDexTransfer-" + Guid.NewGuid().ToString("N"));
        public readonly TransferPc OldPc;
        public readonly TransferPc NewPc;

        public TransferPcs()
        {
            Loggers.Ensure();
            // The old PC's user home (its Windows variables; WMI is not there), with the AppData folder
            // every Windows profile has.
            Directory.CreateDirectory(Path.Combine(Root, "old", "C", "Users", "user", "AppData"));
            Environment.SetEnvironmentVariable("HOMEDRIVE", "");
            Environment.SetEnvironmentVariable("HOMEPATH", Path.Combine(Root, "old", "C", "Users", "user"));
            Create("old", "C=" + Path.Combine(Root, "old", "C") + ";D=" + Path.Combine(Root, "old", "D"), out OldPc);
            Create("new", "C=" + Path.Combine(Root, "new", "C") + ";E=" + Path.Combine(Root, "new", "E"), out NewPc);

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

        private void Create(string pc, string drives, out TransferPc instance)
        {
            XDocument config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            XElement settings = config.Root.Element("appSettings");
            foreach (var setting in new Dictionary<string, string>
            {
                { "DriveLetterFolders", drives },
                { "FileTransferWorkFolder", Path.Combine(Root, pc, "work folder") },
                { "ProgramDataFolder", @"C:\ProgramData" },
                { "TestFileTransferTime", "5" },
            })
            {
                settings.Elements("add").Where(e => (string)e.Attribute("key") == setting.Key).Remove();
                settings.Add(new XElement("add", new XAttribute("key", setting.Key), new XAttribute("value", setting.Value)));
            }

            string file = Path.Combine(Root, pc + ".config");
            Directory.CreateDirectory(Root);
            config.Save(file);
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file };
            AppDomain domain = AppDomain.CreateDomain("CalvaDexTransfer-" + pc, null, setup);
            instance = (TransferPc)domain.CreateInstanceAndUnwrap(typeof(TransferPc).Assembly.FullName, typeof(TransferPc).FullName);
        }

        public void Dispose()
        {
            OldPc.Stop();
            NewPc.Stop();
        }
    }

    /// <summary>One PC of the file transfer, in its own application domain.</summary>
    public sealed class TransferPc : MarshalByRefObject
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly BlockingCollection<IConnectionSettings> accepted = new BlockingCollection<IConnectionSettings>();
        private TlsSocketServer listener;
        private SecureNetworkTransport transport;
        private bool isNewPc;

        public TransferPc()
        {
            Loggers.Ensure();
            new CalvaDex.Exceptions.MigrationErrorCodes();
        }

        public override object InitializeLifetimeService() => null;

        public void Listen(int port, string pfx, string password, string peerHash)
        {
            listener = new TlsSocketServer { Names = new List<string> { peerHash } };
            listener.StatusChanged += connection => accepted.Add(connection);
            listener.SendAsync(port, pfx, password, cts.Token, "127.0.0.1").Wait();
        }

        /// <summary>The old PC takes the new PC's connection and registers its file migration module.</summary>
        public void Accept()
        {
            Assert.True(accepted.TryTake(out IConnectionSettings serverSide, 30000), "the old PC accepts the new PC");
            transport = new SecureNetworkTransport();
            transport.StartSession(listener, (IPeerSession)serverSide, "newpc", AddressKind.IPAddress);
            SecureNetworkTransport.Instance = transport;
            FileMigrationController.RegisterControlChannel();
            MigrationInfoHandler.RegisterCallback();
        }

        public void Connect(int port, string pfx, string password, string peerHash)
        {
            isNewPc = true;
            Database.Ensure();
            var client = new TlsTransport { ServerCertificateHashWhiteList = new List<string> { peerHash } };
            client.Connect("127.0.0.1", pfx, password, port);
            transport = new SecureNetworkTransport();
            transport.StartSession(null, client, "oldpc", AddressKind.IPAddress);
            SecureNetworkTransport.Instance = transport;
            MigrationInfoHandler.RegisterCallback();
        }

        /// <summary>The new PC resets its file channel, which sends the addresses; certificates come back.</summary>
        public bool ExchangeCertificates()
        {
            try
            {
                FileChannelClient.Instance.SetUpFileChannel();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(e.ToString());
            }
            return FileMigrationController.FileChannelReadyOnNewPCEvent.WaitOne(60000);
        }

        public bool StartServer(char drive) => FileChannelClient.Instance.StartServerIfRequired(drive, @"E:\", "2s");

        public bool StopServer() => FileChannelClient.Instance.StopServer();

        /// <summary>The new PC resets its file channel while it has no control channel.</summary>
        public void ResetWithoutConnection()
        {
            FileMigrationController.DeregisterControlChannel();
            SecureNetworkTransport.Instance = null;
            try
            {
                FileChannelClient.Instance.SetUpFileChannel();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(e.ToString());
            }
            finally
            {
                SecureNetworkTransport.Instance = transport;
            }
        }

        /// <summary>Asks for a server of the drive while a folder stands where the copy's configuration goes.</summary>
        public bool StartServerWithoutConfiguration(char drive)
        {
            Directory.CreateDirectory(RcloneSettings.ConfigPath);
            try
            {
                return StartServer(drive);
            }
            finally
            {
                Directory.Delete(RcloneSettings.ConfigPath);
            }
        }

        /// <summary>Copies a first-level folder of an old PC drive to the given new PC folder through a filter file.</summary>
        public void CopyFolder(string drive, string folder, string destination, string filterFile) =>
            FileChannelClient.Instance.CopyFolderWithRetry(drive, drive.Substring(0, 2), folder, destination, 0, filterFile, destination.Substring(0, 3));

        /// <summary>Copies the selected paths of old drive D (first-level folder given) to new drive E.</summary>
        public void Transfer(string[] selected, string[] unselected, string folder)
        {
            MigrationStatusHelper.AddMigrationStatus("NewPC", Guid.NewGuid().ToString());
            MigrationSettings.DrivesLevel1Contents = new Dictionary<string, List<FileRecord>>
            {
                { @"D:\", new List<FileRecord> { new FileRecord { Name = folder, Path = @"D:\" + folder, FileSystemObjectType = EntryKind.Directory } } },
            };
            var mapping = new App.DataTransfer.DriveMapping { Id = 1, OldPCDrive = "D", NewPCDrive = @"E:\", Selected = true, MigrationId = MigrationInfo.Current.MigrationId };
            FileChannelClient.Instance.InitiateFileTransfer(selected.ToList(), unselected.ToList(), new List<App.DataTransfer.DriveMapping> { mapping });
        }

        public void Cancel() => FileChannelClient.CancelFileTransfer();

        /// <summary>
        /// The new PC estimates the transfer speed (the old PC names its test file); once done: the
        /// estimate, the measured speed and the highest speed in the copy's log lines.
        /// </summary>
        public long[] EstimateTransferSpeed()
        {
            // A copy on loopback ends before the tool reports a speed: its bandwidth limit makes it a network's.
            Environment.SetEnvironmentVariable("RCLONE_BWLIMIT", "4M");
            TransferSpeedEstimator.StartEstimateTransferSpeed();
            DateTime until = DateTime.UtcNow.AddSeconds(120);
            while (TransferSpeedEstimator.EstimatedTransferTime == -1 && DateTime.UtcNow < until)
            {
                Thread.Sleep(200);
            }

            Environment.SetEnvironmentVariable("RCLONE_BWLIMIT", null);

            long logged = File.ReadAllLines(Path.Combine(RcloneSettings.ClientFolder, "MetaDataTransferResult.txt"))
                .Where(line => line.Contains(FileStatusReporter.EtaSeparator)).Select(FileStatusReporter.ParseBytesPerSecond).DefaultIfEmpty().Max();
            return new[] { TransferSpeedEstimator.EstimatedTransferTime, TransferSpeedEstimator.LastTransferSpeed, logged };
        }

        public void EndSession() => FileChannelClient.Instance.TerminateFileChannel();

        public long CopiedFilesInDatabase()
        {
            using (var files = new FileRecordRepository())
            {
                return files.FindByMigrationId(MigrationInfo.Current.MigrationId).SuccessFilesCount;
            }
        }

        public long CompletedBytesInDatabase(string drive)
        {
            using (var statistics = new TransferSizeCalculator())
            {
                long migrationId = MigrationInfo.Current.MigrationId;
                return statistics.GetAll(s => s.MigrationId == migrationId && s.Drive == drive).Single().CompletedTransferSizePerDrive;
            }
        }

        public void Stop()
        {
            try
            {
                if (isNewPc)
                {
                    FileChannelClient.Instance.TerminateFileChannel();
                }
                else
                {
                    FileChannelServer.Instance.Terminate();
                }
            }
            finally
            {
                SecureNetworkTransport.Instance = null;
                transport?.Dispose();
                cts.Cancel();
            }
        }
    }
}
