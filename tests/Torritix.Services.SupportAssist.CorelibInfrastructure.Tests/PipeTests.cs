using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Xunit;

public class PipeTests
{
    /// <summary>
    /// Answers GetLaunchArguments with launch arguments naming the asking client; anything else is refused.
    /// </summary>
    private sealed class LaunchArgumentsCommunicator : IApiMessageCommunicator
    {
        public bool ExecuteRequest(ICommunicationPipeServer pipeServer, string requestMessage)
        {
            var request = JsonConvert.DeserializeObject<ClientRequest>(requestMessage);
            if (request.RequestType != "GetLaunchArguments")
            {
                pipeServer.SendMessage("Error: unknown request " + request.RequestType).Wait();
                return false;
            }
            string source = request.RequestArguments.Single(a => a.Key == "ClientSource").Value;
            pipeServer.SendMessage(JsonConvert.SerializeObject(new LaunchArgs { WSPort = 9012, SessionSignature = "sig-" + source })).Wait();
            return true;
        }
    }

    [Fact]
    public void ClientRequestGetsTheAgentsAnswerOverThePipe()
    {
        string name = "tss-pipe-" + Guid.NewGuid().ToString("N");
        var server = new CommunicationPipeServer(new LaunchArgumentsCommunicator(), name);
        server.Start();
        try
        {
            var helper = new CommunicationPipeClientHelper(new CommunicationPipeClient(name));
            string answer = helper.SendRequest(JsonConvert.SerializeObject(new ClientRequest
            {
                RequestType = "GetLaunchArguments",
                RequestArguments = new System.Collections.Generic.List<Arguments> { new Arguments { Key = "ClientSource", Value = "RunDiagsClient" } }
            }));
            LaunchArgs args = JsonConvert.DeserializeObject<LaunchArgs>(answer);
            Assert.Equal("sig-RunDiagsClient", args.SessionSignature);
            Assert.Equal(answer, helper.GetRecentResponse);

            string refused = helper.SendRequest(JsonConvert.SerializeObject(new ClientRequest { RequestType = "Other" }));
            Assert.StartsWith("error", refused.ToLower());
            helper.ClosePipe();

            // The server takes the next client after the first one left.
            var second = new CommunicationPipeClientHelper(new CommunicationPipeClient(name));
            Assert.Contains("sig-UIClient", second.SendRequest(JsonConvert.SerializeObject(new ClientRequest
            {
                RequestType = "GetLaunchArguments",
                RequestArguments = new System.Collections.Generic.List<Arguments> { new Arguments { Key = "ClientSource", Value = "UIClient" } }
            })));
            second.ClosePipe();
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void NoAgentMeansTheHelperCannotConnect()
    {
        Assert.ThrowsAny<Exception>(() => new CommunicationPipeClientHelper(new CommunicationPipeClient("tss-pipe-none-" + Guid.NewGuid().ToString("N"))));
    }
}
