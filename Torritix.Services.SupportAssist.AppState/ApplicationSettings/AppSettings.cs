using System;
using System.Configuration;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.Repository;

namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Server environment; the upper-case names are the same values under the spelling some callers use.
    /// </summary>
    public enum EEnvironmentType
    {
        LOCAL = 0,
        Sit = 1,
        SIT = Sit,
        Uat = 2,
        UAT = Uat,
        Prod = 3,
        PROD = Prod,
        Performance = 4,
        PERF = Performance
    }

    public interface IMyAccountSettings
    {
        string Url { get; }
        string Server { get; }
        string ConnectionId { get; }
        string ResponseUrl { get; }
        string Secret { get; }
        string NewSecret { get; }
        string IotSecret { get; }
    }

    public interface IDDVSettings
    {
    }

    public interface IAutoUpdateSettings
    {
    }

    /// <summary>
    /// Settings of the agent: server addresses, edition and environment, files and the registry repository.
    /// </summary>
    public interface IAppSettings
    {
        bool IsCommercial { get; }
        bool IsPromanage { get; }
        EEnvironmentType EnvironmentType { get; }
        bool EnableWebRequestLogging { get; }
        int WorkflowJobFrequency { get; }
        string AlertPolicyFile { get; }
        string DiagnosticPolicyFile { get; }
        string HeartBeatServer { get; }
        string PhoneHomeServer { get; }
        string PhoneHomeServerRest { get; }
        string PhoneHomeServerAssetRest { get; }
        string PhoneHomeServerSiteConfiguration { get; }
        string TechDirectServer { get; }
        string MyAccountServiceServer { get; }
        string FileUploadServer { get; }
        string ClickStreamFileUploadServer { get; }
        string FileUploadServerAzure { get; }
        string ConnectivityTestUrl { get; }
        string SupportAssistTechDirectServiceUrl { get; }
        IMyAccountSettings MyAccountSettings { get; }
        IDDVSettings DDVSettings { get; }
        IAutoUpdateSettings AutoUpdateSettings { get; }
        IRepository Repository { get; }
    }

    /// <summary>
    /// IAppSettings read from the program's configuration file (appSettings); the host and port of the local web API are static.
    /// </summary>
    public class AppSettings : IAppSettings, IMyAccountSettings, IDDVSettings, IAutoUpdateSettings
    {
        private readonly Lazy<IRepository> _repository = new Lazy<IRepository>(() => new RegistryRepository
        {
            SupportAssistKeyProvider = new SupportAssistKeyProvider(),
            EncryptionDecryption = new EncryptionDecryption()
        });

        public static string HostName
        {
            get { return Read("HostName", "127.0.0.1"); }
        }

        public static int KatanaPort
        {
            get { return int.Parse(Read("KatanaPort", "8883")); }
        }

        public bool IsCommercial => bool.Parse(Read("IsCommercial", "false"));
        public bool IsPromanage => bool.Parse(Read("IsPromanage", "false"));
        public EEnvironmentType EnvironmentType => (EEnvironmentType)Enum.Parse(typeof(EEnvironmentType), Read("Environment", "LOCAL"), true);
        public bool EnableWebRequestLogging => bool.Parse(Read("EnableWebRequestLogging", "false"));
        public int WorkflowJobFrequency => int.Parse(Read("WorkflowJobFrequency", "60"));
        public string AlertPolicyFile => Read("AlertPolicyFile");
        public string DiagnosticPolicyFile => Read("DiagnosticPolicyFile");
        public string HeartBeatServer => Read("HeartBeatServer");
        public string PhoneHomeServer => Read("PhoneHomeServer");
        public string PhoneHomeServerRest => Read("PhoneHomeServerRest");
        public string PhoneHomeServerAssetRest => Read("PhoneHomeServerAssetRest");
        public string PhoneHomeServerSiteConfiguration => Read("PhoneHomeServerSiteConfiguration");
        public string TechDirectServer => Read("TechDirectServer");
        public string MyAccountServiceServer => Read("MyAccountServiceServer");
        public string FileUploadServer => Read("FileUploadServer");
        public string ClickStreamFileUploadServer => Read("ClickStreamFileUploadServer");
        public string FileUploadServerAzure => Read("FileUploadServerAzure");
        public string ConnectivityTestUrl => Read("ConnectivityTestUrl");
        public string SupportAssistTechDirectServiceUrl => Read("SupportAssistTechDirectServiceUrl");

        public IMyAccountSettings MyAccountSettings => this;
        public IDDVSettings DDVSettings => this;
        public IAutoUpdateSettings AutoUpdateSettings => this;
        public IRepository Repository => _repository.Value;

        string IMyAccountSettings.Url => Read("MyAccountUrl");
        string IMyAccountSettings.Server => Read("MyAccountServer");
        string IMyAccountSettings.ConnectionId => Read("MyAccountConnectionId");
        string IMyAccountSettings.ResponseUrl => Read("MyAccountResponseUrl");
        string IMyAccountSettings.Secret => Read("MyAccountSecret");
        string IMyAccountSettings.NewSecret => Read("MyAccountNewSecret");
        string IMyAccountSettings.IotSecret => Read("MyAccountIotSecret");

        private static string Read(string key, string defaultValue = null)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }

    /// <summary>
    /// The program's settings.
    /// </summary>
    public static class ApplicationConfiguration
    {
        private static readonly Lazy<IAppSettings> Settings = new Lazy<IAppSettings>(() => new AppSettings());

        public static IAppSettings AppSettings
        {
            get { return Settings.Value; }
        }
    }
}
