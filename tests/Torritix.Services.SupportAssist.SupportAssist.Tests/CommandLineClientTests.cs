using System;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.SupportAssist;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Communications;
using Torritix.Services.SupportAssist.SupportAssistWebServer.Tests;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssist.Tests
{
    public class CommandLineClientTests
    {
        [Fact]
        public void InvokeWebApiCall_PrintsTheAgentsAnswer_ThroughItsPipeAndWebSocket()
        {
            GC.KeepAlive(Agent.Container);
            var pipe = new CommunicationPipeServer(new ApiMessageCommunicator(Agent.Sessions)); // the agent's pipe
            pipe.Start();
            try
            {
                OperationArgument argument = OperationAnalyser.Analyse(new[] { "InvokeWebAPICall", "App/Troubleshoot/index.html", "GET", "-" });
                string printed = new OperationExecutioner(null).Execute(argument);
                Assert.Contains("<h1>Troubleshoot</h1>", JsonConvert.DeserializeObject<string>(printed));
            }
            finally
            {
                pipe.Stop();
            }
        }

        [Fact]
        public void AgentNotRunning_GivesNoAnswer()
        {
            OperationArgument argument = OperationAnalyser.Analyse(new[] { "InvokeWebAPICall", "App/Troubleshoot/index.html", "GET", "-" });
            Assert.Equal(string.Empty, new OperationExecutioner(null).Execute(argument)); // no pipe: no launch arguments

            // the service check of Program (mono-service lock file under Mono) finds no agent, so Main stops before any work
            var isRunning = typeof(OperationExecutioner).Assembly.EntryPoint.DeclaringType.GetMethod("IsSupportAssistAgentServiceRunning", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.False((bool)isRunning.Invoke(null, null));
        }

        [Fact]
        public void OperationAnalyser_RefusesIncompleteOrUnknownArguments()
        {
            Assert.Equal(EOperation.None, OperationAnalyser.Analyse(new string[0]).OperationValue);
            Assert.Equal(EOperation.None, OperationAnalyser.Analyse(new[] { "InvokeWebAPICall" }).OperationValue);
            Assert.Equal(EOperation.None, OperationAnalyser.Analyse(new[] { "Scan", "a", "b", "c" }).OperationValue);
            Assert.Equal(EOperation.None, OperationAnalyser.Analyse(new[] { "RunDiags", "" }).OperationValue);

            OperationArgument full = OperationAnalyser.Analyse(new[] { "rundiags", "a", "b", "c" });
            Assert.Equal(EOperation.InvokeWebAPICall, full.OperationValue);
            Assert.Equal(new[] { "a", "b", "c" }, new[] { full.SecondArgumentValue, full.ThirdArgumentValue, full.FourthArgumentValue });
        }

        [Fact]
        public void OperationAnalyser_WithoutBodyOrVerb_SendsTheAddressAsSecondArgument()
        {
            OperationArgument noBody = OperationAnalyser.Analyse(new[] { "InvokeWebAPICall", "App/Troubleshoot/index.html", "GET" });
            Assert.Equal(new[] { "App/Troubleshoot/index.html", "GET", "" }, new[] { noBody.SecondArgumentValue, noBody.ThirdArgumentValue, noBody.FourthArgumentValue });
            Assert.Equal("App/Troubleshoot/index.html", OperationAnalyser.Analyse(new[] { "InvokeWebAPICall", "App/Troubleshoot/index.html" }).SecondArgumentValue);
        }
    }
}
