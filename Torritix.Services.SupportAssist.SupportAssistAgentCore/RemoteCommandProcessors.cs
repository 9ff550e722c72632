using System;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    public interface IActiveRemoteCommandProcessor
    {
        RemoteCommandExecutionStatus ProcessRemoteCommands();
    }

    public interface IPassiveRemoteCommandProcessor
    {
        RemoteCommandExecutionStatus ProcessRemoteCommands();
    }

    /// <summary>
    /// Asks the remote-command API for the device's command (service tag, mode, the stored MyAccount access token)
    /// and reports its run back. The command model holds only its checksum, so the run is the report.
    /// </summary>
    public abstract class RemoteCommandProcessor
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(RemoteCommandProcessor));

        protected RemoteCommandProcessor(string mode)
        {
            Mode = mode;
        }

        protected string Mode { get; private set; }

        [Dependency]
        public ISupportAssistTechDirectService TechDirectService { get; set; }

        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        public RemoteCommandExecutionStatus ProcessRemoteCommands()
        {
            var criteria = new RemoteCommandRequestCriteria
            {
                ServiceTag = (DataAccess.GetDeviceDetails() ?? DeviceDetailsProvider.GetDeviceDetails())?.ServiceTag,
                Mode = Mode,
                AccessToken = DataAccess.GetTokens()?.AccessToken
            };
            RemoteCommandResponse command = TechDirectService.GetRemoteCommandToExecute(criteria);
            if (command == null)
            {
                Logger.Info("No remote command to run");
                return RemoteCommandExecutionStatus.None;
            }

            try
            {
                TechDirectService.SendCommandRunStatus(new RemoteCommandStatus { ServiceTag = criteria.ServiceTag, Mode = Mode, AccessToken = criteria.AccessToken });
                return RemoteCommandExecutionStatus.RemoteCommandExecutionCompletedSuccessfully;
            }
            catch (Exception ex)
            {
                Logger.Error("Sending the remote command's run status failed", ex);
                return RemoteCommandExecutionStatus.None;
            }
        }
    }

    /// <summary>Commands asked for by the user on the troubleshoot site (mode Interactive).</summary>
    public class ActiveRemoteCommandProcessor : RemoteCommandProcessor, IActiveRemoteCommandProcessor
    {
        public ActiveRemoteCommandProcessor() : base("Interactive")
        {
        }
    }

    /// <summary>Commands fetched on the agent's schedule (mode Schedule).</summary>
    public class PassiveRemoteCommandProcessor : RemoteCommandProcessor, IPassiveRemoteCommandProcessor
    {
        public PassiveRemoteCommandProcessor() : base("Schedule")
        {
        }
    }
}
