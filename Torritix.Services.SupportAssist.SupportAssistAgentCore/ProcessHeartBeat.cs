using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public interface IProcessHeartBeat
    {
        HBResponseDetails SendHeartBeat(List<Alert> alerts = null);
    }

    /// <summary>
    /// Builds the heartbeat request from the stored device details (their InstallID names the install; the device's own
    /// details when none are stored), the stored registration, the user's consent to upload (registry value IsEulaAccepted in
    /// the edition's key; without it the heartbeat goes out in its opt-out form), the date of the last warranty check and the
    /// alerts given, sends it through the heartbeat client, and runs the warranty check when the server says the entitlement
    /// changed since then.
    /// </summary>
    public class ProcessHeartBeat : IProcessHeartBeat
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ProcessHeartBeat));

        [Dependency]
        public IHeartBeatService HeartBeatService { get; set; }

        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IPhoneHomeServer PhoneHomeServer { get; set; }

        public HBResponseDetails SendHeartBeat(List<Alert> alerts = null)
        {
            bool isEulaAccepted;
            bool.TryParse(BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAAKey, RegistryConstants.IsEulaAccepted), out isEulaAccepted);
            var details = new HBRequestDetails
            {
                DeviceDetails = DataAccess.GetDeviceDetails() ?? DeviceDetailsProvider.GetDeviceDetails(),
                IsRegistered = !string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.RegistrationTime)),
                UploadSetting = isEulaAccepted,
                LastQueriedEntitlementDate = DataAccess.GetAppSettingValue(EAppSetting.LastQueriedEntitlementDate),
                Alerts = alerts
            };
            HBResponseDetails response = HeartBeatService.SendHeartBeat(details, null);
            if (response != null && response.Status && response.CallWarranty)
            {
                try
                {
                    DataAccess.SaveWarranty(PhoneHomeServer.WarrantyCheck()?.Find(w => w != null));
                    DataAccess.SaveAppSettingValue(EAppSetting.LastQueriedEntitlementDate, DateTime.Now.ToString("yyyy-MM-dd"));
                }
                catch (Exception ex)
                {
                    Logger.Error("Warranty check after heartbeat failed", ex);
                }
            }

            return response;
        }
    }
}
