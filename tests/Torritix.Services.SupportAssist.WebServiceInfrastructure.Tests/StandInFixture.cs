using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.ServiceModel.Description;
using Newtonsoft.Json;
using TssWebServices;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.FileUpload;
using Torritix.Services.SupportAssist.MyAccount;
using Torritix.Services.SupportAssist.SupportAssistTechDirectService;
using Torritix.Services.SupportAssist.SupportAssistTechDirectService.Interfaces;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Xunit;

/// <summary>
/// The stand-in web services on loopback, the access entries loaded the way the agent loads them, and a container
/// with the clients registered as the agent's DependencyConfig registers them.
/// </summary>
public class StandInFixture : IDisposable
{
    public const int Port = 44361;
    public TssRoutes Routes { get; } = new TssRoutes();
    public IUnityContainer Container { get; } = new UnityContainer();
    private readonly HttpsServer _server;

    public StandInFixture()
    {
        // Under Mono, System.Web's first URL encoding swaps the configuration system for its web one, which in a test
        // AppDomain (config file given by the runner) no longer reads this project's App.config: keep the original.
        var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        object original = configSystem?.GetValue(null);
        System.Web.HttpUtility.UrlEncode("+");
        if (configSystem != null) configSystem.SetValue(null, original);

        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "reg-webclients-tests-" + Guid.NewGuid().ToString("N")));
        _server = new HttpsServer(Program.LoadCertificate(), Port, Routes.Handle);
        _server.Start();

        string keys = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerAccessKeys.json");
        TorritixServerAccessProvider.Instance.InjectValues(JsonConvert.DeserializeObject<KeyValueMapperInfo>(File.ReadAllText(keys)));

        IAppSettings appSettings = ApplicationConfiguration.AppSettings;
        var c = Container;
        c.RegisterInstance<IAppSettings>(appSettings, new ContainerControlledLifetimeManager());
        c.RegisterInstance<IMyAccountSettings>(appSettings.MyAccountSettings, new ContainerControlledLifetimeManager());
        c.RegisterInstance<IDDVSettings>(appSettings.DDVSettings, new ContainerControlledLifetimeManager());
        c.RegisterType<IBindingProvider, BasicHttpBindingProvider>("Basic");
        c.RegisterType<IBindingProvider, WebHttpBindingProvider>("WebHttp");
        c.RegisterType<IBindingProvider, SecureBasicHttpBindingProvider>("SecureBasic");
        c.RegisterType<IETorritixApiKeyProvider, ETorritixApiKeyProvider>();
        c.RegisterType<IWebServiceChannelFactory, WebServiceChannelFactory>();
        c.RegisterType<IEndpointBehavior, WebServiceMessageBehavior>("WebServiceMessageBehavior", new ContainerControlledLifetimeManager());
        c.RegisterType<IMyAccount, MyAccount>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("WebHttp"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.MyAccountSettings.Url));
        c.RegisterType<IMyAccountService, MyAccountService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("SecureBasic"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.MyAccountServiceServer));
        c.RegisterType<IFileUpload, FileUpload>(new ContainerControlledLifetimeManager(), new InjectionConstructor(appSettings.FileUploadServer, appSettings.ClickStreamFileUploadServer));
        c.RegisterType<IAzureFileUpload, AzureFileUpload>(new ContainerControlledLifetimeManager(), new InjectionConstructor(appSettings.FileUploadServerAzure));
        c.RegisterType<IFileUpoloadKeyProvider, FileUploadKeyProvider>(new ContainerControlledLifetimeManager());
        c.RegisterType<IDDVSummaryInfo, DDVSummaryInfo>();
        c.RegisterType<IHeartBeatService, Torritix.Services.SupportAssist.HeartBeatService.HeartBeatService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("WebHttp"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.HeartBeatServer));
        c.RegisterType<ISupportAssistTechDirectService, SupportAssistTechDirectService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(appSettings.SupportAssistTechDirectServiceUrl));
        c.RegisterType<Torritix.Services.SupportAssist.SupportAssistTechDirectService.Interfaces.IRestClient, RestClient>(new ContainerControlledLifetimeManager(), new InjectionConstructor());
        // Implemented by the agent's own projects (PhoneHomeServer, system details); only present here.
        c.RegisterInstance<IPhoneHomeServerKeyProvider>(new NoProManageKeys());
        c.RegisterInstance<IDeviceDetailsProvider>(new FixedDevice());
        c.RegisterInstance<ILanguageProvider>(new NoLanguage());
    }

    public void Dispose()
    {
        _server.Dispose();
    }

    private class NoProManageKeys : IPhoneHomeServerKeyProvider
    {
        public string GetProManageClientServicesSACKey() => throw new NotSupportedException();
        public string GetProManageClientServicesEApiKey() => throw new NotSupportedException();
        public string GetProManageWarrantyServicesSACKey() => throw new NotSupportedException();
        public string GetProManageWarrantyServicesEApiKey() => throw new NotSupportedException();
        public string GetProManageRecommendationServicesSACKey() => throw new NotSupportedException();
        public string GetProManageRecommendationServicesEApiKey() => throw new NotSupportedException();
        public string GetProManageCaseServicesSACKey() => throw new NotSupportedException();
        public string GetProManageCaseServicesEApiKey() => throw new NotSupportedException();
        public string GetProManageHBServicesEApiKey() => throw new NotSupportedException();
    }

    private class NoLanguage : ILanguageProvider
    {
    }

    private class FixedDevice : IDeviceDetailsProvider
    {
        public DeviceDetails GetDeviceDetails() => new DeviceDetails { ServiceTag = "TAG0001" };
        public string GetIpAddress() => "127.0.0.1";
    }
}

[CollectionDefinition("StandIn")]
public class StandInCollection : ICollectionFixture<StandInFixture>
{
}
