using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Communications;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Xunit;

/// <summary>
/// The agent's answers on its pipe (the communicator the full package's service start puts behind the pipe server).
/// </summary>
public class PipeRequestTests
{
    private static string Ask(string pipeName, ClientRequest request)
    {
        var client = new CommunicationPipeClientHelper(new CommunicationPipeClient(pipeName));
        try
        {
            return client.SendRequest(JsonConvert.SerializeObject(request));
        }
        finally
        {
            client.ClosePipe();
        }
    }

    [Fact]
    public void LaunchArgumentsCarryTheAskingClientsSessionSignature()
    {
        var sessions = new WorkflowSessionManager();
        string pipeName = "agent-tests-" + Guid.NewGuid().ToString("N");
        var server = new CommunicationPipeServer(new ApiMessageCommunicator(sessions), pipeName);
        server.Start();
        try
        {
            ApplicationConstant.WebSocketPort = 9345;
            LaunchArgs args = JsonConvert.DeserializeObject<LaunchArgs>(Ask(pipeName, new ClientRequest
            {
                RequestType = "GetLaunchArguments",
                RequestArguments = new List<Arguments> { new Arguments { Key = "ClientSource", Value = "RunDiagsClient" } }
            }));
            Assert.Equal(9345, args.WSPort);
            Assert.Equal(sessions.GetSessionSignature(ClientSource.RunDiagsClient), args.SessionSignature);
            Assert.NotEqual(sessions.GetSessionSignature(ClientSource.UIClient), args.SessionSignature);
            Assert.True(System.IO.File.Exists(args.CertificatePath));
            // The Excalibur helper answers under Source = Core, so it is handed Core's signature.
            LaunchArgs excalibur = JsonConvert.DeserializeObject<LaunchArgs>(Ask(pipeName, new ClientRequest
            {
                RequestType = "GetLaunchArguments",
                RequestArguments = new List<Arguments> { new Arguments { Key = "ClientSource", Value = "SupportAssistExcalibur" } }
            }));
            Assert.Equal(sessions.GetSessionSignature(ClientSource.Core), excalibur.SessionSignature);

            // Unknown requests and unknown clients are answered with an error text (the clients treat it as no answer).
            Assert.StartsWith("Error", Ask(pipeName, new ClientRequest { RequestType = "Other" }));
            Assert.StartsWith("Error", Ask(pipeName, new ClientRequest
            {
                RequestType = "GetLaunchArguments",
                RequestArguments = new List<Arguments> { new Arguments { Key = "ClientSource", Value = "Nobody" } }
            }));
        }
        finally
        {
            server.Stop();
        }
    }
}
