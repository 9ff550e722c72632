using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Defines all the operations that will be performed via SAV Service API 
    /// used for SupportAssist in TechDirect
    /// </summary>
    public interface ISupportAssistTechDirectService
    {
        /// <summary>
        /// Gets the remote command to execute.
        /// </summary>
        /// <param name="requestCriteria">Request Criteria to get the remote command to be executed.</param>
        RemoteCommandResponse GetRemoteCommandToExecute(RemoteCommandRequestCriteria requestCriteria);

        /// <summary>
        /// Reports the outcome of a remote command and returns the server's next response.
        /// </summary>
        RemoteCommandResponse SendCommandRunStatus(RemoteCommandStatus remoteCommandStatus);

        /// <summary>
        /// Returns the service tag list to register in Service endpoint discovery service.
        /// </summary>
        ServiceTagCollection GetServiceTagList();
    }
}
