using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistAgent;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using Xunit;

/// <summary>
/// The full package's first start on a machine without DMI data stores the device details (service tag from the
/// appSetting "ServiceTag", an InstallID of this install); the agent's web jobs carry them.
/// </summary>
public class DeviceDetailsTests : AgentTestBase
{
    // With the user's consent (IsEulaAccepted), an alert file in the archive folder goes out in the heartbeat with the
    // alerts that pass the alert policies: ENABLED and ANALYTIC ones, not the DISABLED one.
    private static void ArchiveAlertsReachTheHeartbeat(string ddvFolder, TssWebServices.TssRoutes routes, DeviceDetails stored)
    {
        string file = Path.Combine(ddvFolder, "alerts.tmp");
        File.WriteAllText(file, "<Alerts ServiceTag=\"" + stored.ServiceTag + "\"><Alert TrapId=\"HardDriveFailure\" EventId=\"1001\" Severity=\"Error\"/>" +
            "<Alert TrapId=\"BatteryHealth\" EventId=\"1002\" Severity=\"Warning\"/><Alert TrapId=\"FanSpeed\" EventId=\"1003\"/></Alerts>");
        for (int i = 0; i < 600 && !routes.Heartbeats.ContainsKey(stored.InstallID); i++)
        {
            Thread.Sleep(50); // the start's heartbeat first
        }
        File.Move(file, Path.ChangeExtension(file, ".xml"));
        Func<List<string>> alerts = () => routes.Heartbeats.TryGetValue(stored.InstallID, out JObject heartbeat)
            ? ((JObject)heartbeat["Information"]).Properties().Where(p => p.Value is JObject alert && alert["Source"] != null).Select(p => p.Name.Substring(p.Name.IndexOf('-') + 1)).OrderBy(n => n).ToList()
            : new List<string>();
        for (int i = 0; i < 600 && alerts().Count == 0; i++)
        {
            Thread.Sleep(50);
        }
        Assert.Equal(new[] { "BatteryHealth1002", "HardDriveFailure1001" }, alerts());
        Assert.Equal(stored.ServiceTag, (string)routes.Heartbeats[stored.InstallID].SelectToken("MetaData.ServiceTag"));
    }

    // MyAccount renewal asks for new tokens under the stored service tag.
    private static void RenewalRenewsTheTokens(IUnityContainer container)
    {
        var engine = container.Resolve<IWorkflowEngineManager>();
        var replies = new BlockingCollection<BaseModel>();
        engine.SendMessageToClient = (model, session) => replies.Add(model);
        Func<string, bool> send = command =>
        {
            engine.Execute(new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.SAClient, Target = ClientSource.SAClient, MessageType = MessageType.Request },
                MessageHeader = new MessageHeader { MessageID = "MyAccount", Command = command, Message = new Dictionary<string, object> { { "MyAccount", new { SessionHash = "renew@example.org" } } } }
            });
            Assert.True(replies.TryTake(out var reply, 30000), command);
            return reply.MessageHeader.Status;
        };
        var data = container.Resolve<IDataAccess>();
        Assert.True(send("GetTokens"));
        string first = data.GetTokens().RefereshToken;
        Assert.True(send("RenewRefreshToken"));
        Assert.NotEqual(first, data.GetTokens().RefereshToken);
    }

    [Fact]
    public void FirstStartStoresTheDeviceDetailsThatTheWebJobsCarry()
    {
        SetAgentValue("FullPackageInstalled", "True");
        SetAgentValue("FirstServiceStart", "True");
        SetAgentValue("IsEulaAccepted", "True");
        FullPackageStartTests.KeepTestConfiguration();
        string ddvFolder = Path.Combine(Path.GetTempPath(), "ddv-" + Guid.NewGuid().ToString("N"));
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix Inc.\TorritixDataVault"))
        {
            key.SetValue("ArchiveLocation", ddvFolder);
        }
        // details an earlier start stored: this first start stores the device's own and keeps the install's InstallID
        string installId = "install-" + Guid.NewGuid().ToString("N");
        new DataAccess(null).SaveDeviceDetails(new DeviceDetails { InstallID = installId, ServiceTag = "EARLIER" });
        var routes = new TssWebServices.TssRoutes();
        using var server = new TssWebServices.HttpsServer(TssWebServices.Program.LoadCertificate(), 44362, routes.Handle);
        server.Start();
        SupportAssistAgent agent = StartAgent();
        for (int i = 0; i < 600 && !Log().Contains("Bootstrapper - Service Initialization Completed"); i++)
        {
            Thread.Sleep(50);
        }

        IUnityContainer container = Torritix.Services.SupportAssist.UnityConfig.DependencyConfig.UnityContainer;
        DeviceDetails stored = container.Resolve<IDataAccess>().GetDeviceDetails();
        Assert.Equal(ConfigurationManager.AppSettings["ServiceTag"], stored.ServiceTag);
        Assert.Equal(installId, stored.InstallID);
        ArchiveAlertsReachTheHeartbeat(ddvFolder, routes, stored);
        RenewalRenewsTheTokens(container);
        agent.StopDebugMode();
    }
}
