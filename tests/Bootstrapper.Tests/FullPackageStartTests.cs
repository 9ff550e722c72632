using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.BaseUnityConfiguration;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgent;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using Xunit;

/// <summary>
/// The agent's start with the full package installed (Bootstrapper.dll loaded from the program folder -> 011 container),
/// in its own process: a service process runs either the minimal or the full agent.
/// </summary>
public class FullPackageStartTests : AgentTestBase
{
    // The heartbeat (keys loaded at start, stored device details, the stored date of the last warranty check) and the
    // remote-command run reach the stand-in servers.
    private static void WebJobsRunThroughTheAgentsContainer(IUnityContainer container, TssWebServices.TssRoutes routes)
    {
        container.Resolve<IDataAccess>().SaveDeviceDetails(new Torritix.Services.SupportAssist.DomainModel.DeviceDetails { InstallID = "joins-install", ServiceTag = "JOINS01" });
        container.Resolve<IDataAccess>().SaveTokens(null); // a sign-in of an earlier run: its key went with its registry
        container.Resolve<IDataAccess>().SaveAppSettingValue(EAppSetting.LastQueriedEntitlementDate, DateTime.UtcNow.ToString("yyyy-MM-dd"));
        var heartBeat = container.Resolve<Torritix.Services.SupportAssist.SupportAssistAgentCore.IProcessHeartBeat>().SendHeartBeat();
        Assert.True(heartBeat.Status);
        Assert.False(heartBeat.CallWarranty); // the server's entitlement date is not newer than the last check
        Assert.True(routes.Heartbeats.ContainsKey("joins-install"));

        var remote = container.Resolve<Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution.ISupportAssistRemoteCommandProcessor>();
        Assert.Equal(Torritix.Services.SupportAssist.DomainModel.RemoteCommandExecutionStatus.RemoteCommandExecutionCompletedSuccessfully,
            remote.ProcessSupportAssistTechDirectRemoteCommands(Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution.RemoteCommandExecutionModeEnum.Normal));
    }

    // MyAccount messages go through the agent's engine to MyAccountHandler and 032's client; the tokens are stored.
    private static void MyAccountRunsThroughTheAgentsEngine(IUnityContainer container)
    {
        var engine = container.Resolve<IWorkflowEngineManager>();
        var replies = new BlockingCollection<BaseModel>();
        engine.SendMessageToClient = (model, session) => replies.Add(model);
        Func<string, string, MessageHeader> send = (command, sessionHash) =>
        {
            engine.Execute(new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.SAClient, Target = ClientSource.SAClient, MessageType = MessageType.Request },
                MessageHeader = new MessageHeader { MessageID = "MyAccount", Command = command, Message = new Dictionary<string, object> { { "MyAccount", new { SessionHash = sessionHash } } } }
            });
            Assert.True(replies.TryTake(out var reply, 30000), command);
            Assert.Equal(command, reply.MessageHeader.Command);
            return reply.MessageHeader;
        };
        var data = container.Resolve<IDataAccess>();

        Assert.True(send("GetTokens", "eve@example.org").Status);
        Assert.False(string.IsNullOrEmpty(data.GetTokens().AccessToken));
        Assert.Equal("eve@example.org", ((CustomerContact)send("GetUserDetails", null).Message["MyAccount"]).Email);
        Assert.True(send("Logout", null).Status);
        Assert.Null(data.GetTokens());
        Assert.False(send("GetAccessToken", null).Status);
    }

    // An alert file the data vault writes to its archive folder goes through the alert policies (the disabled policy's
    // alert stays out) into a heartbeat.
    private void DataVaultAlertsGoThroughThePoliciesIntoAHeartbeat(string ddvFolder)
    {
        string file = Path.Combine(ddvFolder, "alerts.tmp");
        File.WriteAllText(file, "<Alerts ServiceTag=\"JOINS01\"><Alert TrapId=\"HardDriveFailure\" EventId=\"1001\" Severity=\"Error\"/>" +
            "<Alert TrapId=\"FanSpeed\" EventId=\"1003\"/></Alerts>");
        File.Move(file, Path.ChangeExtension(file, ".xml"));
        string filtered = Path.ChangeExtension(file, ".xml") + ": 1 alerts after the alert policies";
        Func<bool> sent = () => Log().Contains(filtered) && Log().Substring(Log().IndexOf(filtered)).Contains("Inside SendHeartBeat");
        for (int i = 0; i < 600 && !sent(); i++)
        {
            Thread.Sleep(50);
        }
        Assert.Contains(filtered, Log());
        Assert.Contains("Inside SendHeartBeat", Log().Substring(Log().IndexOf(filtered)));
    }

    // Under Mono, System.Web's first URL encoding swaps the configuration system for its web one, which in a test
    // AppDomain no longer reads this project's App.config: keep the original.
    internal static void KeepTestConfiguration()
    {
        var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        object original = configSystem?.GetValue(null);
        System.Web.HttpUtility.UrlEncode("+");
        configSystem?.SetValue(null, original);
    }

    [Fact]
    public void FullPackageStartReachesTheFullContainerAndGetsTheSessionChanges()
    {
        SetAgentValue("FullPackageInstalled", "True");
        KeepTestConfiguration();
        string ddvFolder = Path.Combine(Path.GetTempPath(), "ddv-" + Guid.NewGuid().ToString("N"));
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix Inc.\TorritixDataVault"))
        {
            key.SetValue("ArchiveLocation", ddvFolder);
        }
        var routes = new TssWebServices.TssRoutes();
        using var server = new TssWebServices.HttpsServer(TssWebServices.Program.LoadCertificate(), 44362, routes.Handle);
        server.Start();
        SupportAssistAgent agent = StartAgent();
        for (int i = 0; i < 600 && !Log().Contains("Bootstrapper - Service Initialization Completed"); i++)
        {
            Thread.Sleep(50);
        }
        Assert.Contains("Bootstrapper - Service Initialization Completed", Log());

        // The minimal container is released; the full one resolves every registration.
        Assert.False(DependencyConfiguration.IsInitialized);
        IUnityContainer container = Torritix.Services.SupportAssist.UnityConfig.DependencyConfig.UnityContainer;
        var failed = new System.Collections.Generic.List<string>();
        foreach (var registration in container.Registrations)
        {
            try { container.Resolve(registration.RegisteredType, registration.Name); }
            catch (Exception ex) { failed.Add(registration.RegisteredType + " " + ex.GetBaseException().Message); }
        }
        Assert.True(failed.Count == 0, string.Join("\n", failed));
        // A single handler stays single when ResolveHandler resolves it by its class.
        Assert.Same(container.Resolve<Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.InitHandler>(), container.Resolve<Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.InitHandler>());
        Assert.Contains("Service start initialization", Log());

        // A session change reaches the full package's processor, which re-shows the queued notifications.
        using (var connection = new Torritix.Services.SupportAssist.Persistence.Helpers.UnitOfWork().OpenConnection())
        using (var command = new System.Data.SQLite.SQLiteCommand("INSERT OR REPLACE INTO Feature (Name, IsAvailable, AdminOnly) VALUES ('ScanDownloadInstallNotification', 1, 0)", connection))
        {
            command.ExecuteNonQuery();
        }
        var data = container.Resolve<IDataAccess>();
        data.DeleteNotificationFromQueue((int)data.GetNotificationQueueIdByName("ScanDownloadInstall"));
        long queued = data.SaveNotificationQueue("ScanDownloadInstall", false).QueueId;
        Assert.False(data.GetNotificationQueueById(queued).IsShownToUser);
        var change = (System.ServiceProcess.SessionChangeDescription)Activator.CreateInstance(
            typeof(System.ServiceProcess.SessionChangeDescription), BindingFlags.Instance | BindingFlags.NonPublic, null,
            new object[] { System.ServiceProcess.SessionChangeReason.SessionLogon, 1 }, null);
        ((BootStrapperMinimized)BootStrapperOf(agent)).SessionChangeAction(change);
        Assert.Contains("Session change received: SessionLogon", Log());
        Assert.True(data.GetNotificationQueueById(queued).IsShownToUser);
        DataVaultAlertsGoThroughThePoliciesIntoAHeartbeat(ddvFolder);
        WebJobsRunThroughTheAgentsContainer(container, routes);
        MyAccountRunsThroughTheAgentsEngine(container);

        // The uninstaller's deregistration over the agent's pipe removes the notifications; the phone-home stand-in does
        // not know the device (its heartbeats went out in the opt-out form, without the service tag).
        var pipe = new Torritix.Services.SupportAssist.CommunicationPipe.CommunicationPipeClientHelper(new Torritix.Services.SupportAssist.CommunicationPipe.CommunicationPipeClient());
        string answer = pipe.SendRequest("{\"RequestType\":\"DeRegisterWithPhomeServer\"}");
        pipe.ClosePipe();
        Assert.Equal("Failure", answer);
        Assert.Contains("DeleteNotificationWhileUninstall", Log());

        agent.StopDebugMode();
        Assert.Contains("SupportAssistAgent Service Stop Initiated", Log());
        Assert.Contains("Service stop", Log());
    }
}
