using System;
using System.IO;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistWmiProvider;
using Xunit;

public class StaticMofTests
{
    static StaticMofTests()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "reg-wmi-tests-" + Guid.NewGuid().ToString("N")));
    }

    private sealed class Edition : IAppSettings
    {
        public bool IsCommercial { get; set; }
        public bool IsPromanage => false;
        public EEnvironmentType EnvironmentType => EEnvironmentType.LOCAL;
        public bool EnableWebRequestLogging => false;
        public int WorkflowJobFrequency => 0;
        public string AlertPolicyFile => null;
        public string DiagnosticPolicyFile => null;
        public string HeartBeatServer => null;
        public string PhoneHomeServer => null;
        public string PhoneHomeServerRest => null;
        public string PhoneHomeServerAssetRest => null;
        public string PhoneHomeServerSiteConfiguration => null;
        public string TechDirectServer => null;
        public string MyAccountServiceServer => null;
        public string FileUploadServer => null;
        public string ClickStreamFileUploadServer => null;
        public string FileUploadServerAzure => null;
        public string ConnectivityTestUrl => null;
        public string SupportAssistTechDirectServiceUrl => null;
        public IMyAccountSettings MyAccountSettings => null;
        public IDDVSettings DDVSettings => null;
        public IAutoUpdateSettings AutoUpdateSettings => null;
        public IRepository Repository => null;
    }

    [Fact]
    public void WmiPublishingRunsToItsErrorHandlingForBusinessEditions()
    {
        var store = new DataAccess(new SupportAssistKeyProvider(), new UnitOfWork(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db")));
        store.SaveDeviceDetails(new DeviceDetails { Name = "host-1" });
        store.SaveAppSettingValue(EAppSetting.RegistrationTime, "1700000000");
        var mof = new StaticMof { DataAccess = store, AppSettings = new Edition { IsCommercial = true } };

        // WMI is Windows-only: every publisher catches and logs the failure.
        mof.Registration();
        mof.SystemInformation();
        mof.CaseInformation();
        mof.AlertInformation();
        mof.CheckAndRestoreWmi(true);

        // The home edition publishes nothing and never reads the store.
        var consumer = new StaticMof { DataAccess = null, AppSettings = new Edition { IsCommercial = false } };
        consumer.Registration();
        consumer.SystemInformation();
    }
}
