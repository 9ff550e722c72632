using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistWebServer.Tests
{
    /// <summary>The agent as the CDM's core: the CDM handlers between a UI client and the CDM session.</summary>
    public class CdmRelayTests
    {
        private static bool WaitForCdmSession(int seconds)
        {
            for (int i = 0; i < seconds * 10 && Agent.Sessions.GetWebSocketSessionId(ClientSource.CDM) == null; i++) Thread.Sleep(100);
            return Agent.Sessions.GetWebSocketSessionId(ClientSource.CDM) != null;
        }

        /// <summary>Closes the clients and waits until the agent has renewed their signatures (the next client of that source gets the new one).</summary>
        private static void Close(params Agent.Client[] clients)
        {
            foreach (var client in clients)
            {
                client.Dispose();
                for (int i = 0; i < 100 && Agent.Sessions.GetSessionSignature(client.Source) == client.Signature; i++) Thread.Sleep(100);
            }
        }

        [Fact]
        public void UiRequestReachesTheCdmAsItsCoresMessage_AndTheCdmsAckGoesBackToTheUi()
        {
            var cdm = new Agent.Client(ClientSource.CDM);
            var ui = new Agent.Client(ClientSource.UIClient);
            try
            {
                cdm.Send("Init", "CDM", MessageType.New, 1); // the CDM's first message ties it to its session
                Assert.True(WaitForCdmSession(30));
                BaseModel init = cdm.Next(30); // the agent, its core, acks it with the CDM's secret
                Assert.Equal(MessageType.Ack, init.MetaData.MessageType);
                Assert.Equal(cdm.Signature, (string)init.MessageHeader.Message["CDMSecretGuid"]);

                ui.Send("PreCheckUI", "Migration", sequence: 11, payload: "check");
                BaseModel request = cdm.Next(30);
                Assert.NotNull(request);
                Assert.Equal("PreCheck", request.MessageHeader.MessageID);
                Assert.Equal("Migration", request.MessageHeader.Command);
                Assert.Equal(ClientSource.Core, request.MetaData.Source);
                Assert.Equal(MessageType.New, request.MetaData.MessageType);
                Assert.Equal(11, request.MetaData.SequenceNumber);
                Assert.Equal(cdm.Signature, request.MetaData.SessionSignature);
                Assert.Null(request.MetaData.Version);
                Assert.Equal("check", (string)request.MessageHeader.Message["PreCheckUI"]);

                cdm.Send("PreCheck", "Migration", MessageType.Ack, 11, "passed");
                BaseModel reply = ui.Next(30);
                Assert.NotNull(reply);
                Assert.Equal(MessageType.Ack, reply.MetaData.MessageType);
                Assert.Equal("PreCheck", reply.MessageHeader.MessageID);
                Assert.Equal(11, reply.MetaData.SequenceNumber);
                Assert.Equal("passed", (string)reply.MessageHeader.Message["PreCheck"]);
            }
            finally
            {
                Close(cdm, ui);
            }
        }

        [Fact]
        public void LaunchCdm_StartsTheCdm_WhichJoinsWithItsSessionSignature_AndAnswersTheUisRequestThroughTheAgent()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cdm-agent-" + Guid.NewGuid().ToString("N"));
            string app = Path.Combine(folder, "app");
            string source = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(app, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            CdmLauncher.Tests.Authenticode.Sign(Path.Combine(app, "log4net.dll"));
            var launcher = (LaunchCDMApi)Agent.Container.Resolve<ILaunchCDMApi>();
            launcher.CdmDirectory = app;
            launcher.DeviceLaunch = false;
            var data = new Dictionary<string, string> { { "XDG_DATA_HOME", Path.Combine(folder, "data") }, { "XDG_CONFIG_HOME", Path.Combine(folder, "config") } };
            var saved = data.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
            try
            {
                var ui = new Agent.Client(ClientSource.UIClient);
                try
                {
                    foreach (var pair in data) Environment.SetEnvironmentVariable(pair.Key, pair.Value); // the CDM's database in this test's folder
                    ui.Send("LaunchCDMUI", "Launch");
                    Assert.Equal(MessageType.Ack, ui.Next(30).MetaData.MessageType);
                    BaseModel response = ui.Next(30);
                    foreach (var pair in saved) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
                    Assert.True(response.MessageHeader.Status);

                    Assert.True(WaitForCdmSession(90), "the CDM's init did not reach the agent");

                    // a UI request through the agent to the CDM; the CDM acks it, then its worker answers with a second ack
                    ui.Send("CDMJobStatus", "Get", sequence: 21, payload: "job");
                    BaseModel status = ui.Next(60);
                    while (status != null && !(status.MessageHeader.MessageID == "CDMJobStatus" && status.MessageHeader.Message.ContainsKey("JobStatus"))) status = ui.Next(60);
                    Assert.NotNull(status);
                    Assert.Equal(MessageType.Ack, status.MetaData.MessageType);
                    Assert.Equal(21, status.MetaData.SequenceNumber);
                    Assert.Equal("NotRunning", (string)status.MessageHeader.Message["JobStatus"]);
                    Agent.Sessions.TerminateSession(ClientSource.CDM);
                }
                finally
                {
                    Close(ui);
                }
            }
            finally
            {
                foreach (var pair in saved) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
                foreach (var process in CdmProcesses(app))
                {
                    if (!process.WaitForExit(60000)) process.Kill();
                }
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        /// <summary>The CDM processes started from this test's folder.</summary>
        private static IEnumerable<Process> CdmProcesses(string app)
        {
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                string cmdline = null;
                if (!int.TryParse(Path.GetFileName(dir), out pid)) continue;
                try { cmdline = File.ReadAllText(Path.Combine(dir, "cmdline")); } catch (Exception) { }
                if (cmdline != null && cmdline.Contains(Path.Combine(app, "CdmLauncher.exe")))
                {
                    Process process = null;
                    try { process = Process.GetProcessById(pid); } catch (ArgumentException) { }
                    if (process != null) yield return process;
                }
            }
        }
    }
}
