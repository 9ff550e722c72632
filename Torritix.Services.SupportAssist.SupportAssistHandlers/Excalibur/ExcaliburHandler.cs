using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Excalibur
{
    public interface IExcaliburHandler { }

    /// <summary>
    /// MessageID "Excalibur" (consumer edition). A UI client's request is acknowledged and forwarded to the Excalibur
    /// helper (SupportAssistExcalibur.exe beside the agent, started when it is not connected), which joins the web
    /// socket as Core (the agent's pipe hands it Core's signature) and answers each request under the same
    /// MessageID/Command with Source = Core, echoing Message["MessageID"]; that reply goes back to the asking client.
    /// </summary>
    public class ExcaliburHandler : IExcaliburHandler, IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ExcaliburHandler));
        private const string HelperFileName = "SupportAssistExcalibur.exe";
        private static readonly TimeSpan HelperStartTimeout = TimeSpan.FromSeconds(60);

        // ResolveHandler resolves a new handler per message, so what joins a request and its reply is static.
        private static readonly ConcurrentDictionary<string, BaseModel> PendingRequests = new ConcurrentDictionary<string, BaseModel>();
        private static readonly ManualResetEventSlim HelperConnected = new ManualResetEventSlim();
        private static readonly object HelperStartLock = new object();

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IWorkflowSessionManager SessionManager { get; set; }

        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        public void ExcaliburInitialization(BaseModel message) => Relay(message);

        public void ExcaliburSaveSettings(BaseModel message) => Relay(message);

        public void ExcaliburApplySnapshot(BaseModel message) => Relay(message);

        public void ExcaliburGetSnapshotResult(BaseModel message) => Relay(message);

        public void ExcaliburHasBackupCreated(BaseModel message) => Relay(message);

        public void ExcaliburTroubleShoot(BaseModel message) => Relay(message);

        public void ExcaliburFreeBackUpSpace(BaseModel message) => Relay(message);

        /// <summary>The helper's own handshake after it connected, or a client's handshake request.</summary>
        public void ExcaliburHandShake(BaseModel message)
        {
            if (message.MetaData.Source == ClientSource.Core)
            {
                HelperConnected.Set();
            }
            Relay(message);
        }

        private void Relay(BaseModel message)
        {
            if (message.MetaData.Source == ClientSource.Core)
            {
                ReplyToClient(message);
                return;
            }
            if (message.MetaData.AckRequired)
            {
                WorkflowEngineManager.SendAcknowledgementAsync(message);
            }
            if (!StartHelper())
            {
                Logger.Error("Excalibur helper not connected, " + message.MessageHeader.Command + " not forwarded");
                WorkflowEngineManager.SendResponse(Response(message, false, new Dictionary<string, object> { { EExcaliburMessage.IsExcaliburSupported.ToString(), false } }));
                return;
            }
            string key = Guid.NewGuid().ToString();
            PendingRequests[key] = message;
            var forwarded = new Dictionary<string, object>(message.MessageHeader.Message ?? new Dictionary<string, object>());
            forwarded[EExcaliburMessage.MessageID.ToString()] = key;
            WorkflowEngineManager.SendResponse(new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.Excalibur, Target = ClientSource.Core, MessageType = MessageType.Request, Version = message.MetaData.Version },
                MessageHeader = new MessageHeader { MessageID = message.MessageHeader.MessageID, Command = message.MessageHeader.Command, Status = true, Message = forwarded }
            });
        }

        /// <summary>Starts the helper unless it is connected and waits for its handshake; false when it did not come.</summary>
        private bool StartHelper()
        {
            lock (HelperStartLock)
            {
                if (SessionManager.IsClientConnected(ClientSource.Core))
                {
                    return true;
                }
                HelperConnected.Reset();
                Logger.Info("Starting the Excalibur helper");
                return ServiceWindowLauncher.StartProcess(AppDomain.CurrentDomain.BaseDirectory, HelperFileName, null, false, null)
                    && HelperConnected.Wait(HelperStartTimeout);
            }
        }

        /// <summary>The helper's reply goes to the client whose request carried the echoed MessageID.</summary>
        private void ReplyToClient(BaseModel reply)
        {
            object key;
            BaseModel request;
            if (reply.MessageHeader.Message == null || !reply.MessageHeader.Message.TryGetValue(EExcaliburMessage.MessageID.ToString(), out key)
                || !PendingRequests.TryRemove(Convert.ToString(key), out request))
            {
                return;
            }
            var message = new Dictionary<string, object>(reply.MessageHeader.Message);
            object clientMessageId;
            if (request.MessageHeader.Message != null && request.MessageHeader.Message.TryGetValue(EExcaliburMessage.MessageID.ToString(), out clientMessageId))
            {
                message[EExcaliburMessage.MessageID.ToString()] = clientMessageId;
            }
            else
            {
                message.Remove(EExcaliburMessage.MessageID.ToString());
            }
            BaseModel response = Response(request, reply.MessageHeader.Status, message);
            response.MessageHeader.ErrorDetails = reply.MessageHeader.ErrorDetails;
            WorkflowEngineManager.SendResponse(response);
        }

        private static BaseModel Response(BaseModel request, bool status, Dictionary<string, object> message)
        {
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = request.MetaData.Target,
                    Target = request.MetaData.Source,
                    MessageType = MessageType.Response,
                    Version = request.MetaData.Version,
                    SequenceNumber = request.MetaData.SequenceNumber,
                    SessionSignature = request.MetaData.SessionSignature
                },
                MessageHeader = new MessageHeader { MessageID = request.MessageHeader.MessageID, Command = request.MessageHeader.Command, Status = status, Message = message }
            };
        }
    }
}
