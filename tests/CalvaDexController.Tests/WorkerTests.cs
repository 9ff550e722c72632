using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalvaDexController.Workers;
using MessageRouting;
using Migration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalvaDexController.Tests
{
    /// <summary>025's jobs: each a message of the core, routed by 022 to 025's worker.</summary>
    [Collection("core link")]
    public sealed class WorkerTests
    {
        private readonly CoreLink core;

        public WorkerTests(CoreLink core)
        {
            this.core = core;
        }

        private static string Header(JObject m, string name) => (string)m["MessageHeader"][name];

        private JObject Reply(string messageId, string command) => core.Next(m => Header(m, "MessageID") == messageId && Header(m, "Command") == command);

        private static JObject Migration(JObject message)
        {
            message["Component"] = "Migration";
            return message;
        }

        [Fact]
        public void PairingInitOnBothPcsPairsTheNewPcThatEntersTheShownCode()
        {
            // The other PC's CDM, driven by its own core; this CDM is the old PC.
            var newPc = OtherCdm.Start();
            try
            {
                core.Send("New", 301, "Pairing", "Init", Migration(new JObject { ["IsReconnect"] = false, ["NewPC"] = false }));
                newPc.Send(301, "Pairing", "Init", Migration(new JObject { ["IsReconnect"] = false, ["NewPC"] = true }).ToString());
                string code = (string)Reply("Pairing", "VerificationCodeDisplay")["MessageHeader"]["Message"]["VerificationCode"];
                Assert.Matches("^[0-9]{6}$", code);

                Assert.Equal(6, (int)JObject.Parse(newPc.Next("Pairing", "VerificationCodeRequest"))["MessageHeader"]["Message"]["VerificationCodeLength"]);
                newPc.Send(302, "Pairing", "VerificationCodeResponse", Migration(new JObject { ["JobID"] = "7", ["VerificationCode"] = code }).ToString());

                Assert.True((bool)JObject.Parse(newPc.Next("Pairing", "Confirmation"))["MessageHeader"]["Message"]["PairingStatus"]);
                Assert.True((bool)Reply("Pairing", "Confirmation")["MessageHeader"]["Message"]["PairingStatus"]);
                Assert.True(newPc.PairedAsNewPc(), "the PC that entered the code is the new PC");
                Assert.True(SpinWait.SpinUntil(() => MigrationState.Instance.IsPaired, 30000), "the PC that showed it is paired");
                Assert.False(MigrationState.Instance.IsNewPC, "the PC that showed it is the old PC");
            }
            finally
            {
                // A stop ends each pairing worker's discovery and control channel.
                newPc.Stop();
                AppEvents.SetMigrationAborted(true);
                SecureNetworkTransport.Instance = null;
                MigrationState.Instance.IsPaired = false;
            }
        }

        [Fact]
        public void VerificationCodeWithAJobIdThatIsNoUintIsRefused()
        {
            core.Send("New", 302, "Pairing", "VerificationCodeResponse", Migration(new JObject { ["JobID"] = "job-1", ["VerificationCode"] = "123456" }));
            var ack = core.Next(m => (long)m["MetaData"]["SequenceNumber"] == 302 && (string)m["MetaData"]["MessageType"] == "Ack");
            Assert.False((bool)ack["MessageHeader"]["Status"]);
            Assert.Equal(2469, (int)ack["MessageHeader"]["ErrorDetails"]["ErrorNumber"]);
        }

        [Fact]
        public void PreCheckAnswersMigrationFirewallAndCloseApplications()
        {
            // A new session: its migration is recorded fresh (pre-check starts a migration).
            string session = Guid.NewGuid().ToString();
            core.Send("New", 311, "PreCheck", "Migration", Migration(new JObject { ["SessionId"] = session }));
            var response = Reply("PreCheck", "MigrationResponse");
            Assert.NotNull(response["MessageHeader"]["Message"]["Precheck"]["OS"]);

            core.Send("New", 312, "PreCheck", "FirewallApplications", Migration(new JObject { ["SessionId"] = session }));
            Assert.True((bool)Reply("PreCheck", "FirewallApplicationsResponse")["MessageHeader"]["Message"]["Success"]);

            // No application of this machine holds the CDM's port.
            core.Send("New", 313, "PreCheck", "CloseApplications", Migration(new JObject { ["SessionId"] = session, ["Applications"] = new JArray("Other") }));
            var closed = (JObject)Reply("PreCheck", "CloseApplicationsResponse")["MessageHeader"]["Message"];
            Assert.True((bool)closed["Success"]);
            Assert.Empty((JArray)closed["Applications"]);
        }

        [Fact]
        public void CompatibilityOfThePairedPcsIsAnswered()
        {
            // The machine key Windows always has: the registered application paths (the old PC's browser check).
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths").Dispose();
            using (var oldPc = new PairedOldPc(core.Folder))
            {
                oldPc.Pc.Paired();
                core.Send("New", 321, "Compatibility", "Migration", Migration(new JObject { ["autoPerform"] = true }));
                var response = (JObject)Reply("Compatibility", "MigrationResponse")["MessageHeader"]["Message"];
                // Both PCs are this machine: one locale.
                Assert.True((bool)response["CompatibilityStatus"]);
                Assert.True((bool)response["LocaleCompatibility"]["LocaleCompatibilityStatus"]);
            }
        }

        [Fact]
        public void NetworkGetAnswersThisMachinesNetwork()
        {
            core.Send("New", 331, "Network", "Get", Migration(new JObject()));
            var detail = (JObject)Reply("Network", "DetailResponse")["MessageHeader"]["Message"];
            Assert.Equal(DetailResponseFactory.CreateDetailResponse().NetworkStatus, (bool)detail["NetworkStatus"]);
        }

        [Fact]
        public void MigrationInfoInitAnswersTheDrivesOfThePairedPcs()
        {
            // The old PC's drive C: a folder of its own, with no file that this PC's drive C has too
            // (the space needed does not depend on how far the duplicate check got).
            string oldC = Path.Combine(core.Folder, "info", "C");
            Write(Path.Combine(oldC, "INFO", "notes.txt"), 100);
            using (var oldPc = new PairedOldPc(core.Folder, "C=" + oldC))
            {
                oldPc.Pc.MigrationInfoPaired();
                core.EnsureMigrationWorkers();
                try
                {
                    // Paired as the new PC: it asks the old PC for its drive names and drives.
                    AppEvents.RaisePairingCompleted(true);
                    core.Send("New", 341, "MigrationInfo", "Init", Migration(new JObject { ["Details"] = new JArray("DriveSpaceInfo", "DriveMapping") }));
                    var details = (JObject)Reply("MigrationInfo", "Details")["MessageHeader"]["Message"];
                    Assert.Equal("C", (string)details["DriveSpaceInfo"]["IndividualDriveInfoOldPC"][0]["DriveLetterOnOldPC"]);
                    Assert.Equal(100, (long)details["DriveSpaceInfo"]["IndividualDriveInfoOldPC"][0]["SpaceNeededForMigrationInBytes"]);
                    Assert.NotEmpty((JArray)details["DriveMapping"]);
                }
                finally
                {
                    MigrationState.Instance.IsPaired = false;
                    MigrationState.Instance.IsNewPC = false;
                }
            }
        }

        [Fact]
        public void MigrationInfoInitAskingForUserSettingsEndsInTheMissingSettingsDefinitions()
        {
            using (var oldPc = new PairedOldPc(core.Folder))
            {
                oldPc.Pc.MigrationInfoPaired();
                core.EnsureMigrationWorkers();
                try
                {
                    AppEvents.RaisePairingCompleted(true);
                    core.Send("New", 345, "MigrationInfo", "Init", Migration(new JObject { ["Details"] = new JArray("UserSettings") }));
                    // The logged-in user's profile is named; its settings definitions are not in the tree.
                    var details = Reply("MigrationInfo", "Details");
                    Assert.Equal(2600, (int)details["MessageHeader"]["ErrorDetails"]["ErrorNumber"]);
                }
                finally
                {
                    MigrationState.Instance.IsPaired = false;
                    MigrationState.Instance.IsNewPC = false;
                }
            }
        }

        [Fact]
        public void MigrationStartCopiesTheSelectedFoldersAndReportsThem()
        {
            // The old PC's drive C: a folder of its own (the upper-case names as Windows paths compare).
            string oldC = Path.Combine(core.Folder, "old", "C");
            byte[] a = Write(Path.Combine(oldC, "MIGDATA", "a.txt"), 1000);
            byte[] b = Write(Path.Combine(oldC, "MIGDATA", "sub", "b.bin"), 300000);
            Write(Path.Combine(oldC, "MIGDATA", "SKIP", "c.txt"), 10);
            string copied = Path.Combine(core.Folder, "C", "MIGDATA");
            using (var oldPc = new PairedOldPc(core.Folder, "C=" + oldC))
            {
                oldPc.Pc.MigrationPaired();
                core.EnsureMigrationWorkers();
                try
                {
                    // Paired as the new PC: it sets up the file channel with the old PC.
                    AppEvents.RaisePairingCompleted(true);
                    string session = Guid.NewGuid().ToString();
                    core.Send("New", 351, "MigrationInfo", "Init", Migration(new JObject { ["SessionId"] = session, ["Details"] = new JArray("DriveSpaceInfo", "DriveMapping") }));
                    // The core selects the old PC's drive C of the proposed mapping.
                    var details = (JObject)Reply("MigrationInfo", "Details")["MessageHeader"]["Message"];
                    var mapping = (JArray)details["DriveMapping"];
                    mapping[0]["Selected"] = true;
                    core.Send("New", 352, "MigrationInfo", "SetDriveMapping", Migration(new JObject { ["SessionId"] = session, ["DriveMapping"] = mapping }));
                    core.Send("New", 353, "Migration", "Start", Migration(new JObject
                    {
                        ["SessionId"] = session,
                        ["DriveMapping"] = mapping,
                        ["UserSettings"] = new JArray(new JObject { ["ProfileId"] = "user", ["Settings"] = new JArray() }),
                        ["CommonFolder"] = new JObject { ["SelectedPath"] = new JArray(@"C:\MIGDATA\"), ["UnselectedPath"] = new JArray(@"C:\MIGDATA\SKIP\") },
                    }));

                    Reply("Migration", "CompleteOnTarget");
                    Assert.Equal(a, File.ReadAllBytes(Path.Combine(copied, "a.txt")));
                    Assert.Equal(b, File.ReadAllBytes(Path.Combine(copied, "sub", "b.bin")));
                    Assert.False(Directory.Exists(Path.Combine(copied, "SKIP")), "unselected folders stay on the old PC");
                    Assert.True((bool)JObject.Parse(oldPc.Pc.Sent("CompleteOnSource"))["MessageHeader"]["Message"]["MigrationCompleted"]);

                    // Without an id the report names the migration; with it, its files.
                    core.Send("New", 354, "Migration", "Report", Migration(new JObject { ["SessionId"] = session }));
                    string id = (string)Reply("Migration", "ReportResponse")["MessageHeader"]["Message"]["MigrationId"];
                    core.Send("New", 355, "Migration", "Report", Migration(new JObject { ["SessionId"] = session, ["MigrationId"] = id }));
                    var report = (JObject)Reply("Migration", "ReportResponse")["MessageHeader"]["Message"];
                    Assert.Equal(2, (long)report["CommonFiles"]["SuccessFileCount"]);
                    Assert.Equal(100, (int)report["PercentComplete"]);

                    core.Send("New", 356, "Migration", "DetailedReport", Migration(new JObject { ["SessionId"] = session, ["MigrationId"] = id, ["Details"] = new JArray("UserSettings"), ["ReportFolderTreeDetails"] = new JObject { ["RootDirectory"] = new JArray(@"C:\MIGDATA\") } }));
                    var detailed = (JObject)Reply("Migration", "DetailedReportResponse")["MessageHeader"]["Message"];
                    Assert.Equal(id, (string)detailed["MigrationId"]);

                    core.Send("New", 357, "Migration", "EstimatedTime", Migration(new JObject { ["SessionId"] = session }));
                    // The size the migration-info step measured of old drive C.
                    Assert.Equal((long)details["DriveSpaceInfo"]["IndividualDriveInfoOldPC"][0]["SpaceNeededForMigrationInBytes"], (long)Reply("Migration", "EstimatedTimeResponse")["MessageHeader"]["Message"]["TotalSize"]);
                }
                finally
                {
                    // This PC's drive C is the other tests' old PC drive.
                    if (Directory.Exists(copied))
                    {
                        Directory.Delete(copied, true);
                    }
                    MigrationState.Instance.IsPaired = false;
                    MigrationState.Instance.IsNewPC = false;
                }
            }
        }

        [Fact]
        public void MigrationStopIsAcknowledgedAndEndsTheMigrationOnTheOldPc()
        {
            using (var oldPc = new PairedOldPc(core.Folder, "C=" + Path.Combine(core.Folder, "old", "C")))
            {
                oldPc.Pc.MigrationPaired();
                core.EnsureMigrationWorkers();
                try
                {
                    AppEvents.RaisePairingCompleted(true);
                    core.Send("New", 361, "Migration", "Stop", Migration(new JObject { ["SessionId"] = Guid.NewGuid().ToString() }));
                    // The router acknowledges the message, the worker the completed stop.
                    for (int i = 0; i < 2; i++)
                    {
                        var ack = core.Next(m => (long)m["MetaData"]["SequenceNumber"] == 361 && (string)m["MetaData"]["MessageType"] == "Ack" && Header(m, "Command") == "Stop");
                        Assert.True((bool)ack["MessageHeader"]["Status"]);
                    }
                    // The old PC hears of the stop: the migration ended there without completing.
                    Assert.False((bool)JObject.Parse(oldPc.Pc.Sent("CompleteOnSource"))["MessageHeader"]["Message"]["MigrationCompleted"]);
                }
                finally
                {
                    MigrationState.Instance.IsPaired = false;
                    MigrationState.Instance.IsNewPC = false;
                }
            }
        }

        private static byte[] Write(string path, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return bytes;
        }

        [Fact]
        public void InitializerFollowsPairingAndStop()
        {
            // The pairing is recorded in this thread's migration.
            App.DataTransfer.MigrationStatusHelper.AddMigrationStatus("OldPC", string.Empty);
            AppEvents.RaisePairingCompleted(false);
            Assert.True(MigrationServiceHost.Instance.IsPaired);
            AppEvents.SetMigrationAborted(true);
            Assert.False(MigrationServiceHost.Instance.IsPaired);
            MigrationState.Instance.IsPaired = false;
        }
    }
}
