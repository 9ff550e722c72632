using System;
using System.Configuration;
using System.Threading;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgent;
using Xunit;

/// <summary>
/// The agent's phone-home requests against the stand-in: the warranty check that the start's heartbeat asks for, and
/// the uninstaller's deregistration over the agent's pipe.
/// </summary>
public class PhoneHomeTests : AgentTestBase
{
    // The server's entitlement date is newer than the last check (none): the stand-in's warranty for the stored
    // service tag is stored with the date of the check.
    private static void HeartbeatStoresTheWarranty(IDataAccess data, JArray given)
    {
        for (int i = 0; i < 600 && data.GetWarranty() == null; i++)
        {
            Thread.Sleep(50);
        }
        Warranty stored = data.GetWarranty();
        Assert.Equal((string)given[0]["DisplayName"], stored?.DisplayName);
        Assert.Equal((DateTime)given[0]["ExpiryDate"], stored.ExpiryDate);
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), data.GetAppSettingValue(EAppSetting.LastQueriedEntitlementDate));
    }

    // The device the stand-in knows (its heartbeat carried the service tag) is deregistered, and is unknown then.
    private static void DeregistrationAnswersTheUninstaller(TssWebServices.TssRoutes routes, string serviceTag)
    {
        Func<string> deRegister = () =>
        {
            var pipe = new CommunicationPipeClientHelper(new CommunicationPipeClient());
            try { return pipe.SendRequest("{\"RequestType\":\"DeRegisterWithPhomeServer\"}"); }
            finally { pipe.ClosePipe(); }
        };
        Assert.True(routes.Devices.ContainsKey(serviceTag));
        Assert.Equal("Success", deRegister());
        Assert.False(routes.Devices.ContainsKey(serviceTag));
        Assert.Equal("Failure", deRegister());
    }

    [Fact]
    public void HeartbeatWarrantyCheckAndDeregistrationReachThePhoneHomeService()
    {
        SetAgentValue("FullPackageInstalled", "True");
        SetAgentValue("FirstServiceStart", "True");
        SetAgentValue("IsEulaAccepted", "True");
        FullPackageStartTests.KeepTestConfiguration();
        var data = new DataAccess(null);
        data.SaveWarranty(null); // what earlier runs stored
        data.SaveAppSettingValue(EAppSetting.LastQueriedEntitlementDate, null);
        string serviceTag = ConfigurationManager.AppSettings["ServiceTag"];
        var routes = new TssWebServices.TssRoutes();
        routes.Warranties[serviceTag] = JArray.Parse("[{\"Status\":\"InWarranty\",\"ExpiryDate\":\"2031-05-31\",\"DisplayName\":\"Premium Support\"}]");
        using var server = new TssWebServices.HttpsServer(TssWebServices.Program.LoadCertificate(), 44362, routes.Handle);
        server.Start();
        SupportAssistAgent agent = StartAgent();

        HeartbeatStoresTheWarranty(data, routes.Warranties[serviceTag]);
        DeregistrationAnswersTheUninstaller(routes, serviceTag);
        agent.StopDebugMode();
    }
}
