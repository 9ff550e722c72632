using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Stubs.ServiceOS;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;
using Torritix.ServiceOS;
using Torritix.ServiceOS.Exceptions;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistExcalibur;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace SupportAssistExcalibur.Tests
{
    /// <summary>
    /// The Excalibur helper (029) against a test double of the agent (its pipe answering GetLaunchArguments and its TLS
    /// web socket on the SuperSocket stand-in) and the ServiceOS stand-in on the port App.config's ServiceOSAddress names.
    /// 029 keeps its state in statics, so the tests of this class run one after another.
    /// </summary>
    public class ExcaliburTests : IDisposable
    {
        private readonly ServiceOSStandInHost serviceOS = new ServiceOSStandInHost(47361);
        private readonly CommunicationPipeServer pipe;
        private readonly WebSocketServer agentSocket = new WebSocketServer();
        private readonly BlockingCollection<BaseModel> replies = new BlockingCollection<BaseModel>();
        private readonly ExcaliburWebsocketConnection helper = new ExcaliburWebsocketConnection();
        private WebSocketSession session;

        public ExcaliburTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string pfx = CertificateUtility.GetCertificate();
            agentSocket.Setup(new ServerConfig { Ip = "127.0.0.1", Port = port, Security = "Tls12", Certificate = new CertificateConfig { FilePath = pfx, Password = "" } });
            agentSocket.NewSessionConnected += s => session = s;
            agentSocket.NewMessageReceived += (s, text) => replies.Add(JsonConvert.DeserializeObject<BaseModel>(text));
            Assert.True(agentSocket.Start());
            Directory.CreateDirectory(Path.GetTempPath()); // the run's own temp folder (tests/Directory.Build.props) holds the pipe
            pipe = new CommunicationPipeServer(new LaunchArgumentsAnswer(port, Path.ChangeExtension(pfx, ".cer")));
            pipe.Start();
            ApplicationInfo.isExcaliburSupported = true;
        }

        public void Dispose()
        {
            helper.CloseWebsocketClientConnection();
            pipe.Stop();
            agentSocket.Stop();
            serviceOS.Dispose();
        }

        /// <summary>The agent's pipe answer: the web-socket port, its certificate and a session signature naming the asking client.</summary>
        private sealed class LaunchArgumentsAnswer : IApiMessageCommunicator
        {
            private readonly int port;
            private readonly string certificate;

            public LaunchArgumentsAnswer(int port, string certificate)
            {
                this.port = port;
                this.certificate = certificate;
            }

            public bool ExecuteRequest(ICommunicationPipeServer pipeServer, string requestMessage)
            {
                var request = JsonConvert.DeserializeObject<ClientRequest>(requestMessage);
                string source = request.RequestArguments.Single(a => a.Key == "ClientSource").Value;
                pipeServer.SendMessage(JsonConvert.SerializeObject(new LaunchArgs { WSPort = port, CertificatePath = certificate, SessionSignature = "sig-" + source })).Wait();
                return true;
            }
        }

        private BaseModel Connect()
        {
            Assert.True(helper.SetWebsocketClientConnection());
            return Reply();
        }

        private BaseModel Reply()
        {
            Assert.True(replies.TryTake(out BaseModel reply, TimeSpan.FromSeconds(20)), "no reply from the helper");
            return reply;
        }

        private void Request(string command, MessageType type, params (string Key, object Value)[] message)
        {
            var model = new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.SupportAssistServer, Target = ClientSource.SupportAssistExcalibur, MessageType = type, SessionSignature = "sig-SupportAssistExcalibur" },
                MessageHeader = new MessageHeader { MessageID = "Excalibur", Command = command, Status = true, Message = message.ToDictionary(m => m.Key, m => m.Value) }
            };
            session.Send(JsonConvert.SerializeObject(model));
        }

        [Fact]
        public void HelperStart_GetsLaunchArgumentsOverThePipe_AndHandshakesOverTheAgentsWebSocket()
        {
            BaseModel handshake = Connect();

            Assert.Equal("ExcaliburHandShake", handshake.MessageHeader.Command);
            Assert.Equal("Excalibur", handshake.MessageHeader.MessageID);
            Assert.Equal(MessageType.Response, handshake.MetaData.MessageType);
            Assert.Equal("sig-SupportAssistExcalibur", handshake.MetaData.SessionSignature);
            Assert.Equal("Excalibur_Service_1", (string)handshake.MessageHeader.Message[EExcaliburMessage.MessageID.ToString()]);
            Assert.True(handshake.MessageHeader.Message.ContainsKey(EExcaliburMessage.IsInstantRestoreEnabled.ToString()));
        }

        [Fact]
        public void AgentRequest_IsAnsweredUnderItsMessageId_WithTheCommandsKeys_AndStopsAtTheWindowsVersionCheckHere()
        {
            Connect();

            Request("ExcaliburInitialization", MessageType.Response); // the agent's own replies are not acted on
            Request("ExcaliburInitialization", MessageType.Request, ("MessageID", "UI-7"));
            BaseModel reply = Reply();

            Assert.Equal("ExcaliburInitialization", reply.MessageHeader.Command);
            Assert.Equal("UI-7", (string)reply.MessageHeader.Message[EExcaliburMessage.MessageID.ToString()]);
            foreach (var key in new[] { EExcaliburMessage.IsExcaliburSupported, EExcaliburMessage.SnapshotsSpaceQuota, EExcaliburMessage.SnapshotsUsedSpace, EExcaliburMessage.MinimumSnapshotsSpaceQuota, EExcaliburMessage.RecommendedSnapshotsSpaceQuota, EExcaliburMessage.MaximumSnapshotsSpaceQuota })
            {
                Assert.True(reply.MessageHeader.Message.ContainsKey(key.ToString()), key + " missing");
            }
            Assert.False(Utils.IsServiceOSSupported());
            // 007 refuses every call before Windows 10: the first call of the queue fails and the reply goes out at once.
            Assert.False(reply.MessageHeader.Status);
            Assert.Contains(nameof(NotSupportedSystemException), (string)reply.MessageHeader.ErrorDetails.ErrorNumber);
            Assert.False((bool)reply.MessageHeader.Message[EExcaliburMessage.IsExcaliburSupported.ToString()]);
            Assert.True(ApplicationInfo.isExcaliburSupported);
        }

        [Fact]
        public void RequestsWithoutTheirArguments_AreRefusedBeforeServiceOS_AndUnknownCommandsAnsweredAtOnce()
        {
            Connect();

            Request("ExcaliburApplySnapshot", MessageType.Request, ("Action", "Restart"));
            BaseModel apply = Reply();
            Assert.False(apply.MessageHeader.Status);
            Assert.Equal("Action key not Sent or invalid", (string)apply.MessageHeader.ErrorDetails.ErrorNumber);
            Assert.False((bool)apply.MessageHeader.Message[EExcaliburMessage.SnapshotAppliedWithError.ToString()]);

            Request("ExcaliburSaveSettings", MessageType.Request, ("UserOptedSpace", 10));
            BaseModel save = Reply();
            Assert.False(save.MessageHeader.Status);
            Assert.Equal("IsEnable key not found", (string)save.MessageHeader.ErrorDetails.ErrorNumber);

            Request("ExcaliburSomethingElse", MessageType.Request);
            BaseModel other = Reply();
            Assert.Equal("ExcaliburSomethingElse", other.MessageHeader.Command);
            Assert.True(other.MessageHeader.Status);
            Assert.Null(other.MessageHeader.ErrorDetails);
        }

        [Fact]
        public void ServiceOSNotAvailable_AnswersNotSupported_AndTurnsExcaliburOffForTheProcess()
        {
            Connect();
            serviceOS.Dispose();

            ExcaliburApiCommunication.ExceptionCallback("IsInstantRestoreEnabled", new ServiceNotAvailableException("ServiceOS is not available"));
            BaseModel reply = Reply();

            Assert.False(reply.MessageHeader.Status);
            Assert.False((bool)reply.MessageHeader.Message[EExcaliburMessage.IsExcaliburSupported.ToString()]);
            Assert.Contains(nameof(ServiceNotAvailableException), (string)reply.MessageHeader.ErrorDetails.ErrorNumber);
            Assert.False(ApplicationInfo.isExcaliburSupported);
        }
    }
}
