using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.SupportAssist;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Communications;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistWebServer.Tests;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebsocketConnection;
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

        /// <summary>A connected web-socket client that keeps what it sends; the test answers through the dispatcher.</summary>
        private sealed class RecordingSocket : IWebSocketClient
        {
            public readonly ConcurrentQueue<string> Sent = new ConcurrentQueue<string>();
            public event EventHandler<string> OnServerMessageReceived { add { } remove { } }
            public event EventHandler<WsClientConnectionState> OnConnected { add { } remove { } }
            public event EventHandler OnDisConnected { add { } remove { } }
            public event EventHandler<Exception> OnError { add { } remove { } }
            public WsClientConnectionState ConnectionState => WsClientConnectionState.CONNECTED;
            public void Connect(string url, string protocol, string certificatePath, byte maxConnectionTimeOutinSec = 30) { }
            public void SendMessage(string message) => Sent.Enqueue(message);
            public void Disconnect() { }
            public void Dispose() { }
        }

        private static bool WaitsOrEnded(Thread thread) => (thread.ThreadState & (ThreadState.WaitSleepJoin | ThreadState.Stopped)) != 0;

        private static Thread Request(string type, string[] answers, int index)
        {
            var thread = new Thread(() => answers[index] = WebSocketClientMessageWrapper.Instance.SendRequest(new ClientRequest { RequestType = type })) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>One request, answered once it was sent and its caller waits (or has returned).</summary>
        private static string RequestAnsweredByEcho(RecordingSocket socket, SAClientMessageDispatcher dispatcher, string type)
        {
            var answers = new string[1];
            var request = Request(type, answers, 0);
            Assert.True(SpinWait.SpinUntil(() => socket.Sent.Count == 1 && WaitsOrEnded(request), 20000));
            dispatcher.SetResponse(socket.Sent.Single()); // the server echoes the request
            Assert.True(request.Join(20000));
            return answers[0];
        }

        [Fact]
        public void SendRequest_WaitsForItsOwnReply_AfterALateReplyToAnEarlierRequest()
        {
            var socket = new RecordingSocket();
            var dispatcher = new SAClientMessageDispatcher();
            WebSocketClientMessageWrapper.Instance.Initialize(socket, dispatcher, ClientSource.RunDiagsClient, "signature");
            try
            {
                dispatcher.SetResponse("late reply"); // no request waits for it any more
                Assert.Contains("\"Scan\"", RequestAnsweredByEcho(socket, dispatcher, "Scan"));
            }
            finally
            {
                WebSocketClientMessageWrapper.Instance.Dispose();
            }
        }

        [Fact]
        public void SendRequest_WaitsForItsReply_AfterDisposeAndInitializeAgain()
        {
            var socket = new RecordingSocket();
            var dispatcher = new SAClientMessageDispatcher();
            // A call before, ended as each command-line call ends.
            WebSocketClientMessageWrapper.Instance.Initialize(new RecordingSocket(), new SAClientMessageDispatcher(), ClientSource.RunDiagsClient, "signature");
            WebSocketClientMessageWrapper.Instance.Dispose();
            WebSocketClientMessageWrapper.Instance.Initialize(socket, dispatcher, ClientSource.RunDiagsClient, "signature");
            try
            {
                Assert.Contains("\"Scan\"", RequestAnsweredByEcho(socket, dispatcher, "Scan"));
            }
            finally
            {
                WebSocketClientMessageWrapper.Instance.Dispose();
            }
        }

        [Fact]
        public void SendRequest_FromTwoThreads_SendsOneAtATimeAndEachGetsItsOwnReply()
        {
            var socket = new RecordingSocket();
            var dispatcher = new SAClientMessageDispatcher();
            WebSocketClientMessageWrapper.Instance.Initialize(socket, dispatcher, ClientSource.RunDiagsClient, "signature");
            try
            {
                var answers = new string[2];
                var requests = new[] { Request("First", answers, 0), Request("Second", answers, 1) };
                for (int replied = 0; replied < 2; replied++)
                {
                    // Both callers wait: one for its reply, the other for its turn to send.
                    Assert.True(SpinWait.SpinUntil(() => socket.Sent.Count > replied && requests.All(WaitsOrEnded), 20000));
                    Assert.Equal(replied + 1, socket.Sent.Count);
                    dispatcher.SetResponse(socket.Sent.ElementAt(replied)); // the server echoes the request
                }
                Assert.True(requests.All(r => r.Join(20000)));
                Assert.Contains("\"First\"", answers[0]);
                Assert.Contains("\"Second\"", answers[1]);
            }
            finally
            {
                WebSocketClientMessageWrapper.Instance.Dispose();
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
