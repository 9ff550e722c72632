using System;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    /// <summary>
    /// What the troubleshoot site shows: the device overview from the app-state store and the run status of the
    /// remote-command session (None until a run is started; the run itself goes through the active remote-command processor).
    /// </summary>
    public class SupportAssistRemoteCommandProcessor : ISupportAssistRemoteCommandProcessor
    {
        private readonly IDataAccess _dataAccess;
        private RemoteCommandExecutionStatus _status = RemoteCommandExecutionStatus.None;

        public SupportAssistRemoteCommandProcessor(IDataAccess dataAccess)
        {
            _dataAccess = dataAccess;
        }

        public DeviceOverviewAndServiceInformation GetDeviceOverviewAndServiceInformation()
        {
            DeviceDetails device = _dataAccess.GetDeviceDetails() ?? new DeviceDetails();
            Warranty warranty = _dataAccess.GetWarranty();
            return new DeviceOverviewAndServiceInformation
            {
                ServiceTag = device.ServiceTag,
                DeviceModelType = device.Model,
                SystemName = device.Name,
                OperatingSystem = device.OperatingSystem,
                BiosVersion = device.biosVersion,
                Entitlement = warranty?.DisplayName,
                WarrantyExpiration = warranty?.ExpiryDate.ToShortDateString(),
                SupportAssistVersion = _dataAccess.GetInstalledVersion()
            };
        }

        [Unity.OptionalDependency]
        public IActiveRemoteCommandProcessor ActiveRemoteCommandProcessor { get; set; }

        public RemoteCommandExecutionStatus ProcessSupportAssistTechDirectRemoteCommands(RemoteCommandExecutionModeEnum mode)
        {
            if (ActiveRemoteCommandProcessor != null)
            {
                _status = RemoteCommandExecutionStatus.RemoteCommandQueryInProgress;
                _status = ActiveRemoteCommandProcessor.ProcessRemoteCommands();
            }

            return _status;
        }

        public ActiveTroubleshootSessionStatus GetActiveTroubleshootSessionRunStatus()
        {
            return new ActiveTroubleshootSessionStatus { RemoteCommandExecutionStatus = _status.ToString() };
        }
    }
}
