using System;
using System.IO;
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
        public void AgentNotRunning_NothingIsPrinted()
        {
            OperationArgument argument = OperationAnalyser.Analyse(new[] { "InvokeWebAPICall", "App/Troubleshoot/index.html", "GET", "-" });
            Assert.Equal(string.Empty, new OperationExecutioner(null).Execute(argument)); // no pipe: no launch arguments

            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                typeof(OperationExecutioner).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "InvokeWebAPICall", "a", "b", "c" } });
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(string.Empty, output.ToString()); // the service check (mono-service lock file) finds no agent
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
    }
}
