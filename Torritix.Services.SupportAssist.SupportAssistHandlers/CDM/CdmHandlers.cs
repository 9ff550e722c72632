using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

// The agent as the CDM's core: the UI handlers (MessageID "...UI") hand the UI's requests to the CDM session, the
// others hand the CDM's messages to the UI session; acks pass both ways. The methods are the commands of the CDM's
// messages (017/047: MessageID.In.Command reaches the CDM, MessageID.Out.Command comes from it).
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    /// <summary>LaunchCDMUI/Launch: the UI has the agent start the CDM; acknowledged and answered with the start's outcome in Status.</summary>
    public class LaunchCDMUIHandler : IRequestHandler
    {
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public ILaunchCDMApi LaunchCDMApi { get; set; }

        public void Launch(BaseModel message)
        {
            if (message.MetaData.AckRequired)
            {
                WorkflowEngineManager.SendAcknowledgementAsync(message);
            }
            bool started = LaunchCDMApi.Launch();
            WorkflowEngineManager.SendResponse(new BaseModel
            {
                MetaData = new MetaData { Source = message.MetaData.Target, Target = message.MetaData.Source, MessageType = UtilityFiles.MessageType.Response, Version = message.MetaData.Version, SequenceNumber = message.MetaData.SequenceNumber },
                MessageHeader = new MessageHeader { MessageID = message.MessageHeader.MessageID, Command = message.MessageHeader.Command, Status = started, Message = new Dictionary<string, object>() }
            });
        }
    }

    /// <summary>Init/CDM: the CDM's first message; the agent, its core, acks it with the client settings and the CDM's secret (its session signature).</summary>
    public class InitHandler : IRequestHandler
    {
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        public void CDM(BaseModel message)
        {
            string secret = WorkflowEngineManager.SessionManager.GetSessionSignature(UtilityFiles.ClientSource.CDM);
            WorkflowEngineManager.SendResponse(new BaseModel
            {
                MetaData = new MetaData { Source = message.MetaData.Target, Target = message.MetaData.Source, MessageType = UtilityFiles.MessageType.Ack, Version = message.MetaData.Version, SequenceNumber = message.MetaData.SequenceNumber, SessionSignature = secret },
                MessageHeader = new MessageHeader { MessageID = message.MessageHeader.MessageID, Command = message.MessageHeader.Command, Status = true, Message = new Dictionary<string, object> { { "Component", "" }, { "Locale", System.Globalization.CultureInfo.CurrentUICulture.Name }, { "CDMSecretGuid", secret } } }
            });
        }
    }

    /// <summary>Relay of one CDM MessageID (the class name does not end in "Handler": no message resolves to it).</summary>
    public abstract class CdmRelay : IRequestHandler
    {
        private readonly string cdmMessageId;

        protected CdmRelay(string cdmMessageId)
        {
            this.cdmMessageId = cdmMessageId;
        }

        [Dependency]
        public IBaseHandlerApi BaseHandlerApi { get; set; }

        public void Ack(BaseModel message) => Relay(message);

        protected void Relay(BaseModel message) => BaseHandlerApi.Relay(message, cdmMessageId);
    }

    public class PreCheckHandler : CdmRelay
    {
        public PreCheckHandler() : base("PreCheck") { }
        public void CloseApplicationsResponse(BaseModel message) => Relay(message);
        public void FirewallApplicationsResponse(BaseModel message) => Relay(message);
        public void MigrationResponse(BaseModel message) => Relay(message);
    }

    public class PreCheckUIHandler : CdmRelay
    {
        public PreCheckUIHandler() : base("PreCheck") { }
        public void Migration(BaseModel message) => Relay(message);
        public void CloseApplications(BaseModel message) => Relay(message);
        public void FirewallApplications(BaseModel message) => Relay(message);
    }

    public class PairingHandler : CdmRelay
    {
        public PairingHandler() : base("Pairing") { }
        public void Confirmation(BaseModel message) => Relay(message);
        public void VerificationCodeDisplay(BaseModel message) => Relay(message);
        public void VerificationCodeRequest(BaseModel message) => Relay(message);
    }

    public class PairingUIHandler : CdmRelay
    {
        public PairingUIHandler() : base("Pairing") { }
        public void Init(BaseModel message) => Relay(message);
        public void RegenerateVerificationCode(BaseModel message) => Relay(message);
        public void VerificationCodeResponse(BaseModel message) => Relay(message);
    }

    public class CompatibilityHandler : CdmRelay
    {
        public CompatibilityHandler() : base("Compatibility") { }
        public void MigrationResponse(BaseModel message) => Relay(message);
    }

    public class CompatibilityUIHandler : CdmRelay
    {
        public CompatibilityUIHandler() : base("Compatibility") { }
        public void Migration(BaseModel message) => Relay(message);
    }

    /// <summary>The UI's Get goes to the CDM, the CDM's ack (the job status) back to the UI.</summary>
    public class CDMJobStatusHandler : CdmRelay
    {
        public CDMJobStatusHandler() : base("CDMJobStatus") { }
        public void Get(BaseModel message) => Relay(message);
    }

    public class MigrationInfoUIHandler : CdmRelay
    {
        public MigrationInfoUIHandler() : base("MigrationInfo") { }
        public void Init(BaseModel message) => Relay(message);
        public void Status(BaseModel message) => Relay(message);
        public void FolderTreeDetails(BaseModel message) => Relay(message);
        public void RecalculateSpaceInformation(BaseModel message) => Relay(message);
        public void SetDriveMapping(BaseModel message) => Relay(message);
    }

    public class MigrationInfoHandler : CdmRelay
    {
        public MigrationInfoHandler() : base("MigrationInfo") { }
        public void Details(BaseModel message) => Relay(message);
        public void Status(BaseModel message) => Relay(message);
        public void FolderTreeDetailsResponse(BaseModel message) => Relay(message);
        public void PreparingOnSource(BaseModel message) => Relay(message);
        public void PreparedOnSource(BaseModel message) => Relay(message);
        public void RecalculateSpaceInformationResponse(BaseModel message) => Relay(message);
    }

    public class MigrationHandler : CdmRelay
    {
        public MigrationHandler() : base("Migration") { }
        public void StartOnSource(BaseModel message) => Relay(message);
        public void Status(BaseModel message) => Relay(message);
        public void Pause(BaseModel message) => Relay(message);
        public void Resume(BaseModel message) => Relay(message);
        public void CompleteOnSource(BaseModel message) => Relay(message);
        public void CompleteOnTarget(BaseModel message) => Relay(message);
        public void EstimatedTimeResponse(BaseModel message) => Relay(message);
        public void ReportResponse(BaseModel message) => Relay(message);
        public void DetailedReportResponse(BaseModel message) => Relay(message);
    }

    public class NetworkHandler : CdmRelay
    {
        public NetworkHandler() : base("Network") { }
        public void Status(BaseModel message) => Relay(message);
    }

    public class BatteryHandler : CdmRelay
    {
        public BatteryHandler() : base("Battery") { }
        public void Status(BaseModel message) => Relay(message);
    }

    /// <summary>The UI's app close: Terminate/CDM to the CDM.</summary>
    public class TerminateUIHandler : CdmRelay
    {
        public TerminateUIHandler() : base("Terminate") { }
        public void CDM(BaseModel message) => Relay(message);
    }

    /// <summary>The UI's migration commands, to the CDM as Migration messages.</summary>
    public class MigrationEventUIHandler : CdmRelay
    {
        public MigrationEventUIHandler() : base("Migration") { }
        public void Start(BaseModel message) => Relay(message);
        public void Pause(BaseModel message) => Relay(message);
        public void Resume(BaseModel message) => Relay(message);
        public void Stop(BaseModel message) => Relay(message);
        public void Cancel(BaseModel message) => Relay(message);
        public void Retry(BaseModel message) => Relay(message);
        public void EstimatedTime(BaseModel message) => Relay(message);
        public void Report(BaseModel message) => Relay(message);
        public void DetailedReport(BaseModel message) => Relay(message);
    }
}
