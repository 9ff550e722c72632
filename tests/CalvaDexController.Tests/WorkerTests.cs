using System;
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
        public void PairingInitShowsTheCodeThatPairsTheOtherPc()
        {
            // The other PC: 035's pairing manager as initiator (its discovery start is named Cancel).
            var initiator = (PairingManager)Activator.CreateInstance(typeof(PairingManager), true);
            var requested = new ManualResetEventSlim();
            var paired = new TaskCompletionSource<IPeerConnection>();
            initiator.VerificationCodeRequested += () => requested.Set();
            initiator.PairingFinished += (connection, attempts, delay, kind, lost, entered) => { if (connection != null) paired.TrySetResult(connection); };
            using (var cts = new CancellationTokenSource())
            {
                core.Send("New", 301, "Pairing", "Init", Migration(new JObject { ["IsReconnect"] = false }));
                initiator.Cancel(cts.Token);
                var display = Reply("Pairing", "VerificationCodeDisplay");
                string code = (string)display["MessageHeader"]["Message"]["VerificationCode"];
                Assert.Matches("^[0-9]{6}$", code);
                Assert.Equal("Migration", (string)display["MessageHeader"]["Message"]["Component"]);

                Assert.True(requested.Wait(TimeSpan.FromSeconds(30)), "the other PC asks for the code");
                initiator.SetPriority(uint.Parse(code));
                Assert.True(paired.Task.Wait(TimeSpan.FromSeconds(30)), "the other PC pairs with the shown code");
                for (var until = DateTime.UtcNow.AddSeconds(30); SecureNetworkTransport.Instance == null && DateTime.UtcNow < until;)
                    Thread.Sleep(50);
                Assert.NotNull(SecureNetworkTransport.Instance);
                cts.Cancel();
                paired.Task.Result.Dispose();
            }
            // A stop ends the pairing worker's discovery and control channel.
            AppEvents.SetMigrationAborted(true);
            SecureNetworkTransport.Instance = null;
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
            using (var oldPc = new PairedOldPc(core.Folder))
            {
                oldPc.Pc.MigrationInfoPaired();
                new MigrationInfoWorker();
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
