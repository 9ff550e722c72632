using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Communications
{
    /// <summary>
    /// Answers the requests that local clients send over the agent's pipe (ClientRequest JSON):
    /// GetLaunchArguments gives the web-socket port, the agent's certificate and the session signature of the asking client.
    /// DeRegisterWithPhomeServer (the uninstaller) removes the notifications and deregisters the device ("Success"/"Failure").
    /// Any other request, or a failing one, is answered with a text starting with "Error".
    /// </summary>
    public class ApiMessageCommunicator : IApiMessageCommunicator
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ApiMessageCommunicator));
        private readonly IWorkflowSessionManager _sessionManager;

        public ApiMessageCommunicator(IWorkflowSessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        [Unity.OptionalDependency]
        public INotificationProcessor NotificationProcessor { get; set; }

        [Unity.OptionalDependency]
        public Torritix.Services.SupportAssist.WebServiceInfrastructure.IPhoneHomeServer PhoneHomeServer { get; set; }

        [Unity.OptionalDependency]
        public Torritix.Services.SupportAssist.DataAccessLayer.IDataAccess DataAccess { get; set; }

        public bool ExecuteRequest(ICommunicationPipeServer pipeServer, string requestMessage)
        {
            string answer;
            bool executed = false;
            try
            {
                ClientRequest request = JsonConvert.DeserializeObject<ClientRequest>(requestMessage);
                Logger.Info("Pipe request: " + request?.RequestType);
                switch (request?.RequestType)
                {
                    case "GetLaunchArguments":
                        answer = JsonConvert.SerializeObject(GetLaunchArguments(request));
                        executed = true;
                        break;
                    case "DeRegisterWithPhomeServer":
                        // The uninstaller's request: notifications go first, then the device leaves the phone-home server.
                        NotificationProcessor.DeleteNotificationWhileUninstall();
                        answer = PhoneHomeServer.DeRegister(null, null, DataAccess.GetDeviceDetails()) ? "Success" : "Failure";
                        executed = true;
                        break;
                    default:
                        answer = "Error: unknown request " + request?.RequestType;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Pipe request failed", ex);
                answer = "Error: " + ex.Message;
                executed = false;
            }

            pipeServer.SendMessage(answer).Wait();
            return executed;
        }

        private LaunchArgs GetLaunchArguments(ClientRequest request)
        {
            string source = request.RequestArguments?.FirstOrDefault(a => a.Key == "ClientSource")?.Value;
            ClientSource clientSource = (ClientSource)Enum.Parse(typeof(ClientSource), source);
            return new LaunchArgs
            {
                WSPort = ApplicationConstant.WebSocketPort,
                CertificatePath = Path.ChangeExtension(CertificateUtility.GetCertificate(), ".cer"),
                // The Excalibur helper answers the agent's requests under Source = Core (its response model), so it gets Core's signature.
                SessionSignature = _sessionManager.GetSessionSignature(clientSource == ClientSource.SupportAssistExcalibur ? ClientSource.Core : clientSource)
            };
        }
    }
}
