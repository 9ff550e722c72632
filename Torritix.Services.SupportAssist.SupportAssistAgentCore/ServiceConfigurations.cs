using System;
using System.Configuration;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The minimal agent reads the first-start facts from the registry (FirstServiceStart, IsUpgrade); the full
    /// package's Bootstrapper reads them from the app-state store (EAppSetting.IsFirstServiceStart, IsUpgrade).
    /// The minimal configurations hand them on; the full package's configurations clear them once done.
    /// </summary>
    public abstract class ServiceStartFlags
    {
        protected ServiceStartFlags(IDataAccess dataAccess)
        {
            DataAccess = dataAccess;
        }

        protected IDataAccess DataAccess { get; private set; }

        protected ILogger Logger
        {
            get { return LogManager.GetLogger(GetType()); }
        }

        protected void SaveFlags(bool isFirstServiceStart, bool isUpgrade)
        {
            DataAccess.SaveAppSettingValue(EAppSetting.IsFirstServiceStart, isFirstServiceStart.ToString());
            DataAccess.SaveAppSettingValue(EAppSetting.IsUpgrade, isUpgrade.ToString());
            Logger.Info(string.Format("{0}: IsFirstServiceStart={1}, IsUpgrade={2}", GetType().Name, isFirstServiceStart, isUpgrade));
        }
    }

    public class FirstServiceConfigurationMin : ServiceStartFlags, IFirstServiceConfigurationMin
    {
        public FirstServiceConfigurationMin(IDataAccess dataAccess) : base(dataAccess)
        {
        }

        public void Initialization()
        {
            SaveFlags(true, false);
        }

        /// <summary>
        /// The DSD runs for the console user (WTS session through kernel32); appSetting "EnableDsdPort" (default true).
        /// </summary>
        public bool CanEnableDsdPort()
        {
            bool enabled;
            return !bool.TryParse(ConfigurationManager.AppSettings["EnableDsdPort"], out enabled) || enabled;
        }
    }

    public class UpgradeServiceConfigurationMin : ServiceStartFlags, IUpgradeServiceConfigurationMin
    {
        public UpgradeServiceConfigurationMin(IDataAccess dataAccess) : base(dataAccess)
        {
        }

        public void Initialization()
        {
            SaveFlags(true, true);
        }
    }

    /// <summary>
    /// The full package's first start stores the device details, which the agent's jobs read from then on; their
    /// InstallID names this install (the stored one when there is one, so it stays the same across starts).
    /// </summary>
    public class FirstServiceConfiguration : ServiceStartFlags, IFirstServiceConfiguration
    {
        public FirstServiceConfiguration(IDataAccess dataAccess) : base(dataAccess)
        {
        }

        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        public void Initialization()
        {
            DeviceDetails device = DeviceDetailsProvider.GetDeviceDetails();
            device.InstallID = DataAccess.GetDeviceDetails()?.InstallID ?? Guid.NewGuid().ToString();
            DataAccess.SaveDeviceDetails(device);
            SaveFlags(false, false);
        }
    }

    public class UpgradeServiceConfiguration : ServiceStartFlags, IUpgradeServiceConfiguration
    {
        public UpgradeServiceConfiguration(IDataAccess dataAccess) : base(dataAccess)
        {
        }

        public void Initialization()
        {
            SaveFlags(false, false);
        }
    }
}
