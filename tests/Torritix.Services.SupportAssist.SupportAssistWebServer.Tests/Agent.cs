using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistHandlers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ClientApis;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using Torritix.Services.SupportAssist.SupportAssistWebServer;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Dispatcher;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using WebSocket4Net;

namespace Torritix.Services.SupportAssist.SupportAssistWebServer.Tests
{
    /// <summary>
    /// The agent's web-socket side as its container (011) registers it, started once per test run the way the
    /// agent's start does: StartServer, then the troubleshoot site on a free loopback port.
    /// </summary>
    public static class Agent
    {
        private static readonly Lazy<IUnityContainer> Lazy = new Lazy<IUnityContainer>(Start);

        public static IUnityContainer Container => Lazy.Value;

        public static int SitePort { get; private set; }

        public static RecordingQueue Queue { get; } = new RecordingQueue();

        public static IWorkflowSessionManager Sessions => Container.Resolve<IWorkflowSessionManager>();

        private static IUnityContainer Start()
        {
            GC.KeepAlive(typeof(ErrorHandler)); // ResolveHandler looks SupportAssistHandlers up among the loaded assemblies
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SitePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var container = new UnityContainer();
            container.RegisterType<IServiceWindowLauncher, ServiceWindowLauncher>(new ContainerControlledLifetimeManager());
            container.RegisterInstance<Torritix.Services.SupportAssist.Notification.IWebApiClient>(new Torritix.Services.SupportAssist.Notification.WebApiClient(null, "127.0.0.1", SitePort));
            container.RegisterType<IClientRequestHelper, ClientRequestHelper>();
            container.RegisterType<IWorkflowEngineManager, WorkflowEngineManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IResolveHandler, ResolveHandler>(new ContainerControlledLifetimeManager(), new InjectionConstructor(container));
            container.RegisterInstance<IQueueController<BaseQueueItem>>(Queue);
            container.RegisterType<IAckActionRequired, AckActionRequiredList>(new ContainerControlledLifetimeManager());
            container.RegisterType<IBaseHandlerApi, BaseHandlerApi>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILaunchCDMApi, LaunchCDMApi>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistRemoteCommandProcessor, FixedRemoteCommandProcessor>(new ContainerControlledLifetimeManager());
            container.RegisterType<IWorkflowSessionManager, WorkflowSessionManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDispatcher, UIDispatcher>(new ContainerControlledLifetimeManager());
            container.RegisterType<IWebSocketServerManager, WebSocketServerManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<ConsumerWorkerThread>(new ContainerControlledLifetimeManager(), new InjectionConstructor(container.Resolve<IQueueController<BaseQueueItem>>(), container.Resolve<IResolveHandler>()));
            container.RegisterInstance(container.Resolve<ConsumerWorkerThread>());
            SupportAssistWebServerUnityResolver.UnityContainer = container;

            container.Resolve<IWebSocketServerManager>().StartServer();
            Microsoft.Owin.Hosting.WebApp.Start<global::SupportAssistWebServer.Startup>("http://127.0.0.1:" + SitePort + "/");
            return container;
        }

        /// <summary>A client of the agent's web socket (WebSocket4Net, subprotocol "basic") that keeps what it receives.</summary>
        public sealed class Client : IDisposable
        {
            private readonly WebSocket socket;

            public BlockingCollection<BaseModel> Received { get; } = new BlockingCollection<BaseModel>();

            public System.Threading.ManualResetEventSlim Closed { get; } = new System.Threading.ManualResetEventSlim();

            public ClientSource Source { get; }

            public string Signature { get; set; }

            public Client(ClientSource source)
            {
                GC.KeepAlive(Container);
                Source = source;
                Signature = Sessions.GetSessionSignature(source); // what GetLaunchArguments hands the client
                string thumbprint = new X509Certificate2(CertificateUtility.GetCertificate(), "").Thumbprint;
                ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, errors) => new X509Certificate2(certificate).Thumbprint == thumbprint;
                socket = new WebSocket("wss://127.0.0.1:" + ApplicationConstant.WebSocketPort, "basic", null, null, "", "", WebSocketVersion.Rfc6455, null, System.Security.Authentication.SslProtocols.Tls12);
                var opened = new System.Threading.ManualResetEventSlim();
                socket.Opened += (s, e) => opened.Set();
                socket.Closed += (s, e) => Closed.Set();
                socket.MessageReceived += (s, e) => Received.Add(JsonConvert.DeserializeObject<BaseModel>(e.Message));
                socket.Open();
                if (!opened.Wait(TimeSpan.FromSeconds(20))) throw new TimeoutException("web socket not opened");
            }

            public BaseModel Send(string messageId, string command, MessageType type = MessageType.Request, long sequence = 0, object payload = null)
            {
                var model = new BaseModel
                {
                    MetaData = new MetaData { Source = Source, Target = ClientSource.SupportAssistServer, MessageType = type, Version = "1.0.0", SequenceNumber = sequence, AckRequired = type == MessageType.Request, SessionSignature = Signature },
                    MessageHeader = new MessageHeader { MessageID = messageId, Command = command, Status = true, Message = new System.Collections.Generic.Dictionary<string, object>() }
                };
                if (payload != null) model.MessageHeader.Message[messageId] = payload;
                socket.Send(JsonConvert.SerializeObject(model, new StringEnumConverter()));
                return model;
            }

            public BaseModel Next(int seconds = 15)
            {
                BaseModel model;
                return Received.TryTake(out model, TimeSpan.FromSeconds(seconds)) ? model : null;
            }

            public void Dispose()
            {
                socket.Close();
            }
        }

        /// <summary>The agent's queue, recording the items that Remove found.</summary>
        public class RecordingQueue : IQueueController<BaseQueueItem>
        {
            private readonly QueueController<BaseQueueItem> queue = new QueueController<BaseQueueItem>();

            public BlockingCollection<BaseQueueItem> Removed { get; } = new BlockingCollection<BaseQueueItem>();

            public void Enqueue(BaseQueueItem t) => queue.Enqueue(t);

            public bool Remove(BaseQueueItem t)
            {
                bool found = queue.Remove(t);
                if (found) Removed.Add(t);
                return found;
            }

            public void TerminateItem(ClientSource source) => queue.TerminateItem(source);

            public BaseQueueItem WaitForTheNewItem() => queue.WaitForTheNewItem();

            public void CleanUpItemFromQueue() => queue.CleanUpItemFromQueue();
        }

        /// <summary>Test double of the agent's remote-command processor (the troubleshoot site's data source).</summary>
        public class FixedRemoteCommandProcessor : ISupportAssistRemoteCommandProcessor
        {
            public DeviceOverviewAndServiceInformation GetDeviceOverviewAndServiceInformation()
            {
                return new DeviceOverviewAndServiceInformation { ServiceTag = "TAG1234", SystemName = Environment.MachineName, OperatingSystemLanguage = "en" };
            }

            /// <summary>What the first scan status request of a session gets.</summary>
            public static RemoteCommandExecutionStatus FirstStatus { get; set; } = RemoteCommandExecutionStatus.RemoteCommandQueryInProgress;

            public RemoteCommandExecutionStatus ProcessSupportAssistTechDirectRemoteCommands(RemoteCommandExecutionModeEnum mode)
            {
                return FirstStatus;
            }

            public ActiveTroubleshootSessionStatus GetActiveTroubleshootSessionRunStatus()
            {
                return new ActiveTroubleshootSessionStatus { RemoteCommandExecutionStatus = "RemoteCommandExecutionCompletedSuccessfully" };
            }
        }
    }
}
