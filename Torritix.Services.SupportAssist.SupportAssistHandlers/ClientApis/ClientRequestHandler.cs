using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ClientApis
{
    /// <summary>
    /// MessageID "ClientRequest" (sent by the local clients through 003's WebSocketClientMessageWrapper): the
    /// ClientRequest under Message["ClientRequest"] is acknowledged, run, and answered with
    /// ClientRequest/GetApiResponse carrying the result under Message["ClientRequest"].
    /// </summary>
    public class ClientRequestHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ClientRequestHandler));

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IClientRequestHelper ClientRequestHelper { get; set; }

        public void GetApiResponse(BaseModel message)
        {
            if (message.MetaData.AckRequired)
            {
                WorkflowEngineManager.SendAcknowledgementAsync(message);
            }
            bool status = true;
            object result;
            try
            {
                ClientRequest request = JToken.FromObject(message.MessageHeader.Message["ClientRequest"]).ToObject<ClientRequest>();
                result = ClientRequestHelper.Execute(request);
            }
            catch (Exception ex)
            {
                Logger.Error("Client request failed: " + ex.Message);
                status = false;
                result = "ERROR: " + ex.Message;
            }
            WorkflowEngineManager.SendResponse(new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = message.MetaData.Target,
                    Target = message.MetaData.Source,
                    MessageType = MessageType.Response,
                    Version = message.MetaData.Version,
                    SequenceNumber = message.MetaData.SequenceNumber,
                    SessionSignature = message.MetaData.SessionSignature
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = message.MessageHeader.MessageID,
                    Command = message.MessageHeader.Command,
                    Status = status,
                    Message = new Dictionary<string, object> { { "ClientRequest", result } }
                }
            });
        }
    }
}
