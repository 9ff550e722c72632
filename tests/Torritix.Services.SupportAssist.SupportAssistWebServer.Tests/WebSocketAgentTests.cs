using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Dispatcher;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue;
using Unity;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistWebServer.Tests
{
    public class WebSocketAgentTests
    {
        private static ClientRequest SiteRequest(string url)
        {
            return new ClientRequest
            {
                RequestType = "InvokeWebApiCall",
                RequestArguments = new List<Arguments> { new Arguments { Key = "SecondArgument", Value = url }, new Arguments { Key = "ThiredArgument", Value = "GET" } }
            };
        }

        [Fact]
        public void ClientRequest_IsAcknowledgedAndAnsweredWithTheAgentsWebApiReply_AndItsAckRemovesIt()
        {
            using (var client = new Agent.Client(ClientSource.RunDiagsClient))
            {
                BaseModel request = client.Send("ClientRequest", "GetApiResponse", sequence: 7, payload: SiteRequest("App/Troubleshoot/index.html"));

                BaseModel ack = client.Next();
                Assert.Equal(MessageType.Ack, ack.MetaData.MessageType);
                Assert.Equal(7, ack.MetaData.SequenceNumber);
                BaseModel response = client.Next();
                Assert.Equal(MessageType.Response, response.MetaData.MessageType);
                Assert.Equal("GetApiResponse", response.MessageHeader.Command);
                Assert.True(response.MessageHeader.Status);
                Assert.Contains("<h1>Troubleshoot</h1>", (string)response.MessageHeader.Message["ClientRequest"]);

                // the client's ack of the answer takes its request out of the queue (other tests' removals may come first)
                client.Send("ClientRequest", "GetApiResponse", MessageType.Ack, 7);
                BaseQueueItem removed;
                do
                {
                    Assert.True(Agent.Queue.Removed.TryTake(out removed, TimeSpan.FromSeconds(10)));
                }
                while (((QueueItem)removed).Message.MetaData.SequenceNumber != request.MetaData.SequenceNumber);
                Assert.False(Agent.Queue.Remove(new QueueItem { Message = request }));
            }
        }

        [Fact]
        public void WrongSignature_IsRefused_AndClosingTheSessionRenewsItsSignature()
        {
            string issued;
            using (var client = new Agent.Client(ClientSource.UIClient))
            {
                issued = client.Signature;
                client.Signature = Guid.NewGuid().ToString();
                client.Send("ClientRequest", "GetApiResponse", payload: SiteRequest("App/Troubleshoot/index.html"));
                Assert.Null(client.Next(3));
                client.Signature = issued;
                client.Send("ClientRequest", "GetApiResponse", payload: SiteRequest("App/Troubleshoot/index.html"));
                Assert.Equal(MessageType.Ack, client.Next().MetaData.MessageType);
            }
            for (int i = 0; i < 300 && Agent.Sessions.GetSessionSignature(ClientSource.UIClient) == issued; i++) Thread.Sleep(100);
            Assert.NotEqual(issued, Agent.Sessions.GetSessionSignature(ClientSource.UIClient));
            Assert.Null(Agent.Sessions.GetWebSocketSessionId(ClientSource.UIClient));
        }

        [Fact]
        public void UnknownMessageId_SendsAnErrorToTheChatClient_AndTerminatesTheSendersSession()
        {
            using (var chat = new Agent.Client(ClientSource.ChatUIClient))
            using (var client = new Agent.Client(ClientSource.HardwareClient))
            {
                chat.Send("ClientRequest", "GetApiResponse", payload: SiteRequest("App/Troubleshoot/index.html")); // a first message ties the chat client to its session
                Assert.Equal(MessageType.Ack, chat.Next().MetaData.MessageType);
                Assert.Equal(MessageType.Response, chat.Next().MetaData.MessageType);
                string issued = client.Signature;
                client.Send("NoSuchMessage", "Run");

                BaseModel error = chat.Next();
                Assert.Equal("Error", error.MessageHeader.MessageID);
                Assert.Equal("HandleError", error.MessageHeader.Command);
                Assert.Equal("Unexpected", (string)error.MessageHeader.Message["ErrorNo"]);
                Assert.True(client.Closed.Wait(TimeSpan.FromSeconds(10)));
                // The agent renews the signature after it has closed the session.
                Assert.True(SpinWait.SpinUntil(() => Agent.Sessions.GetSessionSignature(ClientSource.HardwareClient) != issued, 30000));
            }
        }

        [Fact]
        public void UIDispatcher_HoldsMessagesWhileRegistrationIsPending_ThenReleasesThem()
        {
            var sent = new List<string>();
            var engine = Agent.Container.Resolve<IWorkflowEngineManager>(); // the agent's engine hands its sender to the dispatcher
            SendMessageToClient server = engine.SendMessageToClient;
            engine.SendMessageToClient = (model, session) => { lock (sent) sent.Add(model.MessageHeader.MessageID + "/" + model.MetaData.MessageType); };
            var dispatcher = Agent.Container.Resolve<IDispatcher>();
            Func<string, MessageType, BaseModel> message = (id, type) => new BaseModel { MetaData = new MetaData { MessageType = type, Target = ClientSource.UIClient }, MessageHeader = new MessageHeader { MessageID = id, Command = "Run" } };

            dispatcher.Send(message("Registration", MessageType.Request));
            dispatcher.Send(message("Home", MessageType.Request));
            Thread.Sleep(300);
            lock (sent) Assert.Equal(new[] { "Registration/Request" }, sent);

            dispatcher.Send(message("Registration", MessageType.Response));
            for (int i = 0; i < 300 && sent.Count < 3; i++) Thread.Sleep(100);
            engine.SendMessageToClient = server;
            lock (sent) Assert.Equal(new[] { "Registration/Request", "Registration/Response", "Home/Request" }, sent);
        }

        [Fact]
        public void TroubleshootSite_ServesPagesFilledFromTheRemoteCommandProcessor()
        {
            GC.KeepAlive(Agent.Container);
            using (var web = new WebClient())
            {
                string site = "http://127.0.0.1:" + Agent.SitePort + "/App/Troubleshoot/";
                Assert.Contains("<h1>Troubleshoot</h1>", web.DownloadString(site));
                Assert.Contains("TAG1234", web.DownloadString(site + "Home/View/systeminformation.html"));
                Assert.Contains("\"en\"", web.DownloadString(site + "fetchLanguage.js"));
                string status = web.DownloadString(site + "Home/View/ScanStatus.html");
                Assert.Contains("REMOTECOMMANDEXECUTIONCOMPLETEDSUCCESSFULLY", status);
                Assert.Contains("completedSuccessfully: true", status);
            }
        }

        [Fact]
        public void TroubleshootSite_ScanStatusFollowsTheRunWhileUpdatesAreChecked()
        {
            GC.KeepAlive(Agent.Container);
            Agent.FixedRemoteCommandProcessor.FirstStatus = RemoteCommandExecutionStatus.CheckForUpdatesInprogress;
            try
            {
                using (var web = new WebClient())
                {
                    string site = "http://127.0.0.1:" + Agent.SitePort + "/App/Troubleshoot/";
                    web.DownloadString(site);
                    Assert.Contains("REMOTECOMMANDEXECUTIONCOMPLETEDSUCCESSFULLY", web.DownloadString(site + "Home/View/ScanStatus.html"));
                }
            }
            finally
            {
                Agent.FixedRemoteCommandProcessor.FirstStatus = RemoteCommandExecutionStatus.RemoteCommandQueryInProgress;
            }
        }

        [Fact]
        public void Restart_KeepsOneResponseSender()
        {
            var engine = Agent.Container.Resolve<IWorkflowEngineManager>();
            Assert.True(Agent.Container.Resolve<IWebSocketServerManager>().Restart("test"));
            Assert.Single(engine.SendMessageToClient.GetInvocationList());
        }
    }
}
