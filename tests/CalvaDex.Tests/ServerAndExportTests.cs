using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CalvaDex.Packets.FileMigration;
using CalvaDex.Packets.MigrationStop;
using Microsoft.Win32;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// The TCP listener's stop, the registry export of
    /// multi-strings and non-ASCII expandable strings, the port scan without a process watcher,
    /// a migration stop while the start-server command waits, the end of that wait when no certificate
    /// comes, and the user-data size.
    /// </summary>
    public sealed class ServerAndExportTests
    {
        public ServerAndExportTests()
        {
            Loggers.Ensure();
        }

        [Fact]
        public void ResetEndsTheAcceptLoop()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new TcpSocketServer();
            Task loop = server.SendAsync(port, CancellationToken.None, "127.0.0.1");
            server.Reset();

            Assert.True(loop.Wait(10000), "the accept loop ends once the listener is stopped");
        }

        [Fact]
        public void MultiStringAndNonAsciiExpandStringSurviveTheRegistryExport()
        {
            MigrationSettings.SharedSecret = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            string keyPath = @"Software\CalvaDexTest-" + Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("Paths", new[] { "one", "two" }, RegistryValueKind.MultiString);
                key.SetValue("Home", @"%SystemDrive%\Users\José", RegistryValueKind.ExpandString);
            }

            string file = Path.Combine(Path.GetTempPath(), "CalvaDexReg-" + Guid.NewGuid().ToString("N") + ".reg");
            var registry = new RegistryFileManager(new RegCommandRunner());
            byte[] hmac = null;
            Assert.True(registry.ValidateActivation(true, string.Empty, string.Empty, string.Empty, string.Empty, @"HKEY_CURRENT_USER\" + keyPath, file, ref hmac));
            Registry.CurrentUser.DeleteSubKeyTree(keyPath);

            Assert.True(registry.VerifyChecksums(file, new List<byte[]> { hmac }));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                Assert.Equal(new[] { "one", "two" }, (string[])key.GetValue("Paths"));
                Assert.Equal(@"%SystemDrive%\Users\José", key.GetValue("Home", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }

            Registry.CurrentUser.DeleteSubKeyTree(keyPath);
        }

        [Fact]
        public void PortScanWithoutWatcherListsTheProcessOnThePort()
        {
            Database.Ensure();
            using (Process other = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            {
                try
                {
                    // Until sleep has replaced the forked runtime, the system names the new process otherwise.
                    Assert.True(SpinWait.SpinUntil(() => Process.GetProcessById(other.Id).ProcessName == "sleep", 20000), "sleep did not start");
                    string netstat = "  TCP    0.0.0.0:5555           0.0.0.0:0              LISTENING       " + other.Id + "\r\n";

                    List<ProcessInfo> found = new PreCheckService().QueryRecords(5555, false, netstat, new AdminStatus { IsAdmin = true }, null);

                    Assert.Contains(found, p => p.ProcessId == other.Id && p.ProcessName == "sleep");
                }
                finally
                {
                    other.Kill();
                }
            }
        }

        [Fact]
        public void MigrationStopReleasesTheWaitingStartServerCommand()
        {
            FileMigrationController.CleanUpControlChannelResources();
            try
            {
                Task start = Task.Run(() => FileMigrationController.HandleControlPacket(new ServerCommandPacket(ServerCommandPacket.CommandKind.Value0)));
                Assert.False(start.Wait(500), "the start-server command waits for both certificates");

                FileMigrationController.HandleControlPacket(new MigrationStoppedPacket());

                Assert.True(start.Wait(10000), "a migration stop releases the start-server command");
            }
            finally
            {
                FileMigrationController.CleanUpControlChannelResources();
            }
        }

        [Fact]
        public void StartServerCommandWithoutACertificateFailsAfterTheWait()
        {
            // An old PC in a domain of its own, whose file channel counts as lost after one second.
            XDocument config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            config.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "FileChannelConnectivityLostInSeconds"), new XAttribute("value", "1")));
            string file = Path.Combine(Path.GetTempPath(), "CalvaDexWait-" + Guid.NewGuid().ToString("N") + ".config");
            config.Save(file);
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file };
            AppDomain domain = AppDomain.CreateDomain("CalvaDexWait", null, setup);
            var oldPc = (StartServerCommand)domain.CreateInstanceAndUnwrap(typeof(StartServerCommand).Assembly.FullName, typeof(StartServerCommand).FullName);

            Assert.Equal(nameof(Shared.CdmException), oldPc.Run(20000));
        }

        [Fact]
        public void UserDataSizeIsMeasuredAndAnEmptySettingCountsNothing()
        {
            Directory.CreateDirectory("/tmp/calvadex-drives/C/Users");
            var workspace = new UsersWorkspace { Setting = @"Users\alice" };
            var calculator = new FolderSizeCalculator(workspace);

            Assert.Equal(150L, calculator.SetUsersInclusionSizeAsync2("C:").Result);
            Assert.Equal(150L, calculator.SetUsersInclusionSizeAsync2("C:").Result);

            workspace.Setting = string.Empty;
            Assert.Equal(0L, calculator.SetUsersInclusionSizeAsync2("C:").Result);
        }

        /// <summary>The start-server command on an old PC that got no certificate.</summary>
        public sealed class StartServerCommand : MarshalByRefObject
        {
            /// <summary>The name of the exception the command ends with ("waiting" while it still waits).</summary>
            public string Run(int milliseconds)
            {
                Loggers.Ensure();
                new CalvaDex.Exceptions.MigrationErrorCodes();
                Task start = Task.Run(() => FileMigrationController.HandleControlPacket(new ServerCommandPacket(ServerCommandPacket.CommandKind.Value0)));
                try
                {
                    return start.Wait(milliseconds) ? "completed" : "waiting";
                }
                catch (AggregateException e)
                {
                    return e.InnerException.GetType().Name;
                }
            }
        }

        /// <summary>An OS drive C: whose Users folder holds alice (100 bytes, logged in) and bob (50); its root holds 1000 bytes.</summary>
        private sealed class UsersWorkspace : IWorkspace
        {
            public string Setting;

            public Task<List<FileRecord>> SearchFilesAsync(string path, bool matchCase, bool isFolderSearch, List<string> inclusions = null)
            {
                List<FileRecord> entries = path == @"C:\Users"
                    ? new List<FileRecord> { Folder("alice", 100), Folder("bob", 50) }
                    : new List<FileRecord> { Folder("Users", 150), Folder("Windows", 850) };
                return Task.FromResult(entries);
            }

            public string ReadSetting(string driveName, bool forFormulatingCommand = false)
            {
                return Setting;
            }

            public string GetRootPath()
            {
                return "C:";
            }

            public string GetCurrentUser()
            {
                return @"C:\Users\alice";
            }

            private static FileRecord Folder(string name, long size)
            {
                return new FileRecord { Name = name, Size = size, FileSystemObjectType = EntryKind.Folder };
            }
        }
    }
}
