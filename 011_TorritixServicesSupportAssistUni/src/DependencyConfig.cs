/*
 * Builds the one Unity dependency-injection container for the SupportAssist service and publishes
 * it to the rest of the program. Configure registers the settings object and parts of it as fixed
 * instances, then maps interfaces to classes, either shared through
 * ContainerControlledLifetimeManager or created anew on each resolve. Some registrations pass
 * fixed constructor arguments, such as server URLs and named binding providers. A business-line
 * step adds the consumer, commercial or ProManage variants of a common set of interfaces. The
 * queue controller, resolve handler, notification manager and both worker threads are resolved
 * while registration is still running, so their dependencies must be registered above those
 * points. A lock and a static flag make the container get built once; UnConfigure clears the flag
 * so the next Configure builds a new one.
 */
namespace Torritix.Services.SupportAssist.UnityConfig
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using System.ServiceModel.Description;

    using ApplicationSettings;
    using AutoUpgradeHelper;
    using CommonUtilities;
    using CommunicationPipe;
    using DataAccessLayer;
    using DiagnosticDataProvider;
    using TorritixDataVaultProvider;
    using DownloadManager;
    using DriverManager;
    using pelveRex.Common.Client.Service;
    using pelveRex.Common.Client.Service.Core;
    using FileUpload;
    using HeartBeatService;
    using Logger;
    using Unity;
    using Unity.Injection;
    using Unity.Lifetime;
    using MyAccount;
    using Notification;
    using PhoneHomeServer;
    using PolicyManager;
    using Persistence.Helpers;
    using Repository;
    using SupportAssistAgentCore;
    using SupportAssistAgentCore.Communications;
    using SupportAssistAgentCore.Consumer;
    using SupportAssistAgentCore.Commercial;
    using SupportAssistAgentCore.HotKeys;
    using SupportAssistAgentCore.Hotkeys;
    using SupportAssistAgentCore.RemoteCommandExecution;
    using SupportAssistHandlers;
    using SupportAssistHandlers.CDM;
    using SupportAssistHandlers.CDM.API;
    using SupportAssistHandlers.ClientApis;
    using SupportAssistHandlers.DiagnosticManager;
    using SupportAssistHandlers.ErrorCodeHandler;
    using SupportAssistHandlers.Excalibur;
    using SupportAssistHandlers.PcDr;
    using SupportAssistHandlers.PcDr.PcDrHandlers;
    using SupportAssistHandlers.PcDr.ScanManager;
    using SupportAssistHandlers.PcDr.Settings;
    using SupportAssistHandlers.TechDirectScan;
    using SupportAssistHandlers.TechDirectScan.FlowRunners;
    using SupportAssistHandlers.ScanController;
    using DiagnosticScanStepGeneration = SupportAssistHandlers.DiagnosticManager.PcDrScanStepGenerator;
    using DiagnosticsManager = SupportAssistHandlers.ScanController.DiagnosticsManager;
    using IDiagnosticsManager = SupportAssistHandlers.ScanController.IDiagnosticsManager;
    using SupportAssistInfrastructure;
    using SupportAssistInfrastructure.RemoteCommandExecution;
    using SupportAssistTechDirectService;
    using SupportAssistTechDirectService.Interfaces;
    using SupportAssistUI.Interfaces;
    using SupportAssistUI.Utility;
    using SupportAssistUtilities.Utilities;
    using SupportAssistWmiProvider;
    using SystemDetailsProvider;
    using TechDirectServer;
    using UtilityFiles;
    using WebServiceInfrastructure;
    using WorkflowEngine;
    using WorkflowEngine.Dispatcher;
    using WorkflowEngine.Handler;
    using WorkflowEngine.WorkflowQueue;
    using SupportAssistWebServer;
    using WorkflowEngine.WorkFlowSession;

/// <summary>
/// All members are static and share the container property, the flag and the lock below.
/// </summary>
public sealed class DependencyConfig
    {
        #region Private Members

        /// <summary>
        /// Becomes true only as the last step of a Configure that completes, and false again
        /// through UnConfigure. It is read both outside and inside the lock, so calls made after
        /// initialization skip locking.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Serializes Configure and UnConfigure, so only one thread at a time builds or clears the
        /// container.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// Records the start and end of configuration and which business-line registration set was
        /// chosen.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DependencyConfig), "");

        #endregion Private Members

        #region Private Methods / Properties

        /// <summary>
        /// Container for Unity
        /// </summary>
        public static IUnityContainer UnityContainer
        {
            // Null until Configure has finished its registrations, and null again after
            // UnConfigure. The setter is private, so only those two methods change it.
            get; private set;
        }

        #endregion Private Methods / Properties

        #region Configure

        /// <summary>
        /// Configure Unity and resolve the required dependencies
        /// </summary>
        /// <param name="appSettings">Application settings object</param>
        [ExcludeFromCodeCoverage]
        public static void Configure(IAppSettings appSettings)
        {
            // Checked before the lock, so a null argument fails at once, even when the container
            // already exists and the rest of the call would do nothing.
            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            // Fast path: once initialized, later calls return without taking the lock. The second
            // check inside the lock covers two threads that both saw false; the thread that enters
            // second finds true and does nothing.
            if (_isInitialized != true)
            {
                lock (Lock)
                {
                    if (_isInitialized != true)
                    {
                        Logger.Info("Unity Configuration : Initialization Started and Enabling TLS 1.2 protocol");
                        // Sets the process-wide ServicePointManager protocol to TLS 1.2 only,
                        // replacing any other protocol flags. This happens before any web-service
                        // client below is constructed.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        // Built in a local variable and assigned to UnityContainer only near the
                        // end, so readers of the property never get a container that is still
                        // being filled.
                        UnityContainer container = new UnityContainer();

                        // These objects come from the settings and are registered as existing
                        // instances, so every constructor that asks for these interfaces gets the
                        // same objects. appSettings.Repository is dereferenced for the key
                        // provider and the encryption object, so a null Repository throws a
                        // NullReferenceException here.
                        container.RegisterInstance<IAppSettings>(appSettings, new ContainerControlledLifetimeManager());
                        container.RegisterInstance<IMyAccountSettings>(appSettings.MyAccountSettings, new ContainerControlledLifetimeManager());
                        container.RegisterInstance<IDDVSettings>(appSettings.DDVSettings, new ContainerControlledLifetimeManager());
                        container.RegisterInstance<IAutoUpdateSettings>(appSettings.AutoUpdateSettings, new ContainerControlledLifetimeManager());
                        container.RegisterInstance<IRepository>(appSettings.Repository, new ContainerControlledLifetimeManager());
                        // Registered under the name "SupportAssist". DataAccess, WebApiClient, the
                        // commercial processor and each business line's ISupportAssistProcessor
                        // ask for it by that name through ResolvedParameter<IKeyProvider>.
                        container.RegisterInstance<IKeyProvider>("SupportAssist", appSettings.Repository.SupportAssistKeyProvider, new ContainerControlledLifetimeManager());
                        container.RegisterInstance<IEncryptionDecryption>(appSettings.Repository.EncryptionDecryption, new ContainerControlledLifetimeManager());

                        // A mapping with no lifetime manager is transient: each resolve builds a
                        // new object, so these three diagnostic helpers are never shared.
                        container.RegisterType<IDiagnosticDataReader, DiagnosticDataReader>();
                        container.RegisterType<IDiagnosticDataTransformer, DiagnosticDataTransformer>();
                        container.RegisterType<IDiagnosticExecution, DiagnosticExecution>();

                        // Five binding providers share one interface and differ only by name.
                        // Web-service clients below pick one through ResolvedParameter: MyAccount
                        // and HeartBeatService take "WebHttp", while PhoneHomeServer,
                        // PhoneHomeServerRest, TechDirectServer and MyAccountService take
                        // "SecureBasic".
                        container.RegisterType<IBindingProvider, BasicHttpBindingProvider>("Basic");
                        container.RegisterType<IBindingProvider, WebHttpBindingProvider>("WebHttp");
                        container.RegisterType<IBindingProvider, WsHttpBindingProvider>("WsHttp");
                        container.RegisterType<IBindingProvider, SecureBasicHttpBindingProvider>("SecureBasic");
                        container.RegisterType<IBindingProvider, NetNamedPipeBindingProvider>("NetNamedPipe");
                        container.RegisterType<IETorritixApiKeyProvider, ETorritixApiKeyProvider>();
                        container.RegisterType<IWebServiceChannelFactory, WebServiceChannelFactory>();
                        // Named and shared, so every resolve of IEndpointBehavior by this name
                        // returns the same WebServiceMessageBehavior object.
                        container.RegisterType<IEndpointBehavior, WebServiceMessageBehavior>("WebServiceMessageBehavior", new ContainerControlledLifetimeManager());
                        // InjectionConstructor fixes the constructor and its arguments: the
                        // "WebHttp" binding, the channel factory resolved when MyAccount is first
                        // built, and the URL string read from the settings now. A later change to
                        // MyAccountSettings.Url does not reach this singleton.
                        container.RegisterType<IMyAccount, MyAccount>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("WebHttp"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.MyAccountSettings.Url));
                        // PhoneHomeServer and PhoneHomeServerRest below get the same six arguments
                        // in the same order: the "SecureBasic" binding, the channel factory, and
                        // four endpoint settings captured at this moment.
                        container.RegisterType<IPhoneHomeServer, PhoneHomeServer>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("SecureBasic"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.PhoneHomeServer, appSettings.PhoneHomeServerAssetRest, appSettings.PhoneHomeServerRest, appSettings.PhoneHomeServerSiteConfiguration));
                        // This key provider and the file-upload one below are shared and take no
                        // fixed arguments, so Unity chooses their constructors.
                        container.RegisterType<IPhoneHomeServerKeyProvider, PhoneHomeServerKeyProvider>(new ContainerControlledLifetimeManager());
                        // Fully qualified because two IRestClient interfaces and two RestClient
                        // classes are in scope. This pair is the WebServiceInfrastructure one; the
                        // TechDirect pair is registered further down.
                        container.RegisterType<Torritix.Services.SupportAssist.WebServiceInfrastructure.IRestClient, Torritix.Services.SupportAssist.PhoneHomeServer.RestClient>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IPhoneHomeServerRest, PhoneHomeServerRest>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("SecureBasic"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.PhoneHomeServer, appSettings.PhoneHomeServerAssetRest, appSettings.PhoneHomeServerRest, appSettings.PhoneHomeServerSiteConfiguration));

                        container.RegisterType<IMyAccount, MyAccount>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("WebHttp"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.MyAccountSettings.Url));
                        container.RegisterType<ITechDirectServer, TechDirectServer>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("SecureBasic"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.TechDirectServer));
                        container.RegisterType<IMyAccountService, MyAccountService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("SecureBasic"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.MyAccountServiceServer));
                        container.RegisterType<IFileUpload, FileUpload>(new ContainerControlledLifetimeManager(), new InjectionConstructor(appSettings.FileUploadServer, appSettings.ClickStreamFileUploadServer)); // Resolving the FileUpload to a Instance Returning Type

                        // Azure uploads have a separate singleton that gets a single server
                        // setting, apart from the two-server FileUpload above.
                        container.RegisterType<IAzureFileUpload, AzureFileUpload>(new ContainerControlledLifetimeManager(), new InjectionConstructor(appSettings.FileUploadServerAzure));
                        container.RegisterType<IFileUpoloadKeyProvider, FileUploadKeyProvider>(new ContainerControlledLifetimeManager());

                        // The DDV alert reader, data transformer and file watcher are shared,
                        // while summary info and performance mode are created anew on each
                        // resolve.
                        container.RegisterType<IDDVAlertReader, DDVAlertReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IDDVDataTransformer, DDVDataTransformer>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IDDVFileWatcher, DDVFileWatcher>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IDDVSummaryInfo, DDVSummaryInfo>();
                        container.RegisterType<IDDVPerformanceMode, DDVPerformanceMode>();

                        // The device-details implementation is chosen once, at configuration time,
                        // from Environment.OSVersion.Platform. The empty InjectionConstructor
                        // makes Unity use the stub's parameterless constructor.
                        if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
                        {
                            // WMI is Windows-only: on Linux the device facts come from /sys, /proc and /etc.
                            container.RegisterType<IDeviceDetailsProvider, Torritix.Services.SupportAssist.SystemDetailsProvider.Stubs.ProcDeviceDetailsProvider>(new ContainerControlledLifetimeManager(), new InjectionConstructor());
                        }
                        else
                        {
                            // On any platform other than Unix, the WMI-based DeviceDetailsProvider
                            // is shared, and Unity chooses its constructor.
                            container.RegisterType<IDeviceDetailsProvider, DeviceDetailsProvider>(new ContainerControlledLifetimeManager());
                        }
                        container.RegisterType<ISystemServiceController, SystemServiceController>(new ContainerControlledLifetimeManager());

                        container.RegisterType<ILanguageProvider, LanguageProvider>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IScheduler, Scheduler>(new ContainerControlledLifetimeManager());

                        container.RegisterType<IAlertPolicyReader, AlertPolicyReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IAlertPolicyManager, AlertPolicyManager>(new ContainerControlledLifetimeManager());

                        // A second IKeyProvider, named "Deployment" and transient, unlike the
                        // shared "SupportAssist" instance. In this container only the commercial
                        // processor registration asks for it.
                        container.RegisterType<IKeyProvider, DeploymentKeyProvider>("Deployment");
                        container.RegisterType<IUnitOfWork, UnitOfWork>(new ContainerControlledLifetimeManager());

                        // The one injected value is the named "SupportAssist" key provider, so
                        // Unity must find a DataAccess constructor that takes a single
                        // IKeyProvider.
                        container.RegisterType<IDataAccess, DataAccessLayer.DataAccess>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist")));

                        container.RegisterType<IStaticMof, StaticMof>(new ContainerControlledLifetimeManager());

                        container.RegisterType<IEncryptionDecryption, EncryptionDecryption>(new ContainerControlledLifetimeManager());

                        // The connectivity test URL is read from the settings once and stays a
                        // constant argument of this singleton.
                        container.RegisterType<INetworkConnectivityProcessor, NetworkConnectivityProcessor>(new ContainerControlledLifetimeManager(), new InjectionConstructor(appSettings.ConnectivityTestUrl));

                        // Fully qualified because DownloadManager is also the name of an imported
                        // namespace. It is transient, so each class that depends on it gets its
                        // own download manager.
                        container.RegisterType<IDownloadManager, Torritix.Services.SupportAssist.SupportAssistDownloadManager.DownloadManager>();

                        // The catalog, installer-package, hash-database and common-configuration
                        // readers are shared, while IAutoUpdate and IAutoUpdatePeriodicConfig are
                        // built anew on each resolve.
                        container.RegisterType<ISupportAssistAgentCatalogFileReader, SupportAssistAgentCatalogFileReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<ISupportAssistInstallerPackage, SupportAssistInstallerPackage>(new ContainerControlledLifetimeManager());
                        container.RegisterType<ISupportAssistAgentHashDbFileReader, SupportAssistAgentHashDbFileReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<ISupportAssistAgentCommonConfigurationReader, SupportAssistAgentCommonConfigurationReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IAutoUpdate, AutoUpdate>();
                        container.RegisterType<IAutoUpdatePeriodicConfig, AutoUpdatePeriodicConfig>();
                        container.RegisterType<IConfigurationReaderWriter, ConfigurationReaderWriter>(new ContainerControlledLifetimeManager());

                        // Each of these mapping-file readers and the state XML reader-writer has
                        // one object for the life of the container.
                        container.RegisterType<IWarrantyFeatureMappingFileReader, WarrantyFeatureMappingFileReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IFeatureMappingFileReader, FeatureMappingFileReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IConstantsMappingFileReader, ConstantsMappingFileReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IBehaviourMappingFileReader, BehaviourMappingFileReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IPCDRScriptMappingFileReader, PCDRScriptMappingFileReader>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IStateManagementXMLReaderWriter, StateManagementXMLReaderWriter>(new ContainerControlledLifetimeManager());

                        container.RegisterType<IServiceStatusProvider, ServiceStatusProvider>();

                        container.RegisterType<ILaunchProcessArguments, LaunchProcessArguments>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IServiceWindowLauncher, ServiceWindowLauncher>(new ContainerControlledLifetimeManager());

                        // The host name and port come from static members of AppSettings, not from
                        // the appSettings argument, and are read once at this point. The first
                        // argument is the named "SupportAssist" key provider.
                        container.RegisterType<IWebApiClient, WebApiClient>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist"), AppSettings.HostName, AppSettings.KatanaPort));

                        // Shared notification manager; each business-line method resolves it
                        // during configuration, so its own dependencies must be registered before
                        // that call.
                        container.RegisterType<INotificationManager, NotificationManager>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IDriverFilter, DriverFilter>(new ContainerControlledLifetimeManager());
                        // Fully qualified because DriverManager is also an imported namespace
                        // name; transient, as are the CSV reader and the two operation classes
                        // below.
                        container.RegisterType<IDriverManager, Torritix.Services.SupportAssist.DriverManager.DriverManager>();
                        container.RegisterType<ICsvReader, CsvReader>();
                        container.RegisterType<IDnDOperation, DnDOperation>();
                        container.RegisterType<IBradburyOperation, BradburyOperation>();
                        // Uses the "WebHttp" binding and the heartbeat server setting captured
                        // now. It is qualified because the class and its namespace have the same
                        // name.
                        container.RegisterType<IHeartBeatService, Torritix.Services.SupportAssist.HeartBeatService.HeartBeatService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IBindingProvider>("WebHttp"), new ResolvedParameter<IWebServiceChannelFactory>(), appSettings.HeartBeatServer));
                        container.RegisterType<ISupportAssistTechDirectService, SupportAssistTechDirectService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(appSettings.SupportAssistTechDirectServiceUrl));
                        // The TechDirect-side IRestClient, put on its parameterless constructor;
                        // it is separate from the WebServiceInfrastructure IRestClient mapped
                        // earlier.
                        container.RegisterType<Torritix.Services.SupportAssist.SupportAssistTechDirectService.Interfaces.IRestClient, Torritix.Services.SupportAssist.SupportAssistTechDirectService.RestClient>(new ContainerControlledLifetimeManager(), new InjectionConstructor());

                        // The empty InjectionConstructor selects the parameterless constructor, so
                        // Unity injects nothing into ValidationProcess.
                        container.RegisterType<IValidationProcess, ValidationProcess>(new ContainerControlledLifetimeManager(), new InjectionConstructor());
                        // The order of the two ResolvedParameters sets the order of the
                        // constructor arguments: the "SupportAssist" key provider first and the
                        // "Deployment" key provider second.
                        container.RegisterType<ISupportAssistCommercialProcessor, SupportAssistCommercialProcessor>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist"), new ResolvedParameter<IKeyProvider>("Deployment")));
                        container.RegisterType<IPrivacySettingsCheck, PrivacySettingsCheck>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IAnonymousRegistration, AnonymousRegistration>(new ContainerControlledLifetimeManager());
                        container.RegisterType<ISupportAssistProcessorUtility, SupportAssistProcessorUtility>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IProcessHeartBeat, ProcessHeartBeat>(new ContainerControlledLifetimeManager());
                        // NotificationProcessor is transient, unlike the shared processors and
                        // helpers around it.
                        container.RegisterType<INotificationProcessor, NotificationProcessor>();
                        container.RegisterType<IAppxHelper, AppxHelper>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IApiMessageCommunicator, ApiMessageCommunicator>(new ContainerControlledLifetimeManager());

                        // The hotkey wrapper gets a fixed string argument rather than a resolved
                        // dependency.
                        container.RegisterType<IHotkeyWrapper, HotKeyWrapper>(new ContainerControlledLifetimeManager(),
                            new InjectionConstructor("AgentToolKit2.0"));

                        container.RegisterType<IWorkflowEngineManager, WorkflowEngineManager>(new ContainerControlledLifetimeManager());

                        // ResolveHandler gets this container object itself. Registrations made
                        // after this line, such as the handler classes, the business-line types
                        // and the WebSocket server, are therefore visible when it resolves at run
                        // time.
                        container.RegisterType<IResolveHandler, ResolveHandler>(new ContainerControlledLifetimeManager(), new InjectionConstructor(container));
                        // A single shared queue of BaseQueueItem; the consumer worker thread below
                        // receives this same instance.
                        container.RegisterType<IQueueController<BaseQueueItem>, QueueController<BaseQueueItem>>(new ContainerControlledLifetimeManager());

                        container.RegisterType<IFeatureMappingHelper, FeatureMappingHelper>(new ContainerControlledLifetimeManager());

                        container.RegisterType<IAckActionRequired, AckActionRequiredList>(new ContainerControlledLifetimeManager());

                        //Register Handlers
                        container.RegisterType<IAckActionRequired, AckActionRequiredList>(new ContainerControlledLifetimeManager());
                        // Handlers registered without a lifetime manager are built anew each time
                        // they are resolved. Only the classes listed in the loop below keep one
                        // shared instance.
                        container.RegisterType<IRequestHandler, CleanFilesHandler>();
                        container.RegisterType<IRequestHandler, TorritixConnectHandler>();
                        container.RegisterType<IRequestHandler, DIY1Handler>();
                        container.RegisterType<IRequestHandler, DIY13Handler>();
                        container.RegisterType<IRequestHandler, DIY3Handler>();
                        container.RegisterType<IRequestHandler, DIY4Handler>();
                        container.RegisterType<IRequestHandler, DIY5Handler>();
                        container.RegisterType<IRequestHandler, DIY6Handler>();
                        container.RegisterType<IRequestHandler, UIHomePageHandler>();
                        container.RegisterType<IRequestHandler, HwRemediationHandler>();
                        container.RegisterType<IRequestHandler, InitHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, InternetHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, LaunchPcDrHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, MyAccountHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, OptimizeNetworkHandler>();
                        container.RegisterType<IRequestHandler, PrepStepHandler>();
                        container.RegisterType<IRequestHandler, RegistrationHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, SettingsHandler>();
                        container.RegisterType<IRequestHandler, SoftwareScanHandler>();
                        container.RegisterType<IRequestHandler, TunePerformanceHandler>();
                        container.RegisterType<IRequestHandler, UIInstanceHandler>();
                        container.RegisterType<IRequestHandler, Torritix.Services.SupportAssist.SupportAssistHandlers.TerminateHandler.TerminateHandler>(
                            new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, SetupMyPCHandler>();
                        container.RegisterType<IRequestHandler, ErrorHandler>();
                        container.RegisterType<IRequestHandler, SAASettingsHandler>();

                        // Unity 5 keeps a lifetime given on an interface mapping to that mapping only, and ResolveHandler
                        // resolves each handler by its class: the single handlers are registered by class as well.
                        foreach (Type handler in new[] { typeof(InitHandler), typeof(InternetHandler), typeof(LaunchPcDrHandler), typeof(MyAccountHandler), typeof(RegistrationHandler), typeof(Torritix.Services.SupportAssist.SupportAssistHandlers.TerminateHandler.TerminateHandler), typeof(LaunchCDMUIHandler), typeof(PreCheckHandler), typeof(PreCheckUIHandler), typeof(PairingHandler), typeof(PairingUIHandler), typeof(CompatibilityHandler), typeof(CompatibilityUIHandler), typeof(CDMJobStatusHandler), typeof(MigrationInfoUIHandler), typeof(MigrationInfoHandler), typeof(MigrationHandler), typeof(NetworkHandler), typeof(BatteryHandler), typeof(MigrationEventUIHandler) })
                        {
                            // Maps each class to itself with a new lifetime manager for each
                            // registration, because Unity ties each lifetime manager to one
                            // registration. The list also names CDM handlers whose interface
                            // mappings come further down; the order of these registrations does
                            // not matter.
                            container.RegisterType(handler, new ContainerControlledLifetimeManager());
                        }

                        // The scan and fix flows are transient, so each use gets a fresh flow
                        // object.
                        container.RegisterType<ILaunchSREFlow, LaunchSREFlow>();
                        container.RegisterType<IPrepStepFlow, PrepStepFlow>();
                        container.RegisterType<ICleanFilesScanFlow, CleanFilesScanFlow>();
                        container.RegisterType<ICleanFilesFixFlow, CleanFilesFixFlow>();
                        container.RegisterType<ITunePerformanceScanFlow, TunePerformanceScanFlow>();
                        container.RegisterType<ITunePerformanceFixFlow, TunePerformanceFixFlow>();
                        container.RegisterType<IOptimizeNetworkScanFlow, OptimizeNetworkScanFlow>();
                        container.RegisterType<IOptimizeNetworkFixFlow, OptimizeNetworkFixFlow>();
                        container.RegisterType<IScanFactory, ScanFactory>();
                        container.RegisterType<IDIYTroubleShootFlow, DIYTroubleShootFlow>();
                        container.RegisterType<ISecurityScanFlow, SecurityScanFlow>();
                        // The entitlement checker is the only shared object in this group of
                        // flows.
                        container.RegisterType<IEntitlementChecker, EntitlementChecker>(new ContainerControlledLifetimeManager());

                        container.RegisterType<IRequestHandler, CleanFilesHandler>();
                        container.RegisterType<IRequestHandler, PrepStepHandler>();

                        // DiagnosticsManager and IDiagnosticsManager refer to the ScanController
                        // types chosen by the using aliases at the top. The DiagnosticManager
                        // namespace is imported as well, which would make the names ambiguous
                        // without the aliases.
                        container.RegisterType<IDiagnosticsManager, DiagnosticsManager>(new ContainerControlledLifetimeManager());

                        container.RegisterType<IBaseScnFlowInfo, BaseScnFlowInfo>();
                        container.RegisterType<IScanFlowInformation, ScanFlowInformation>(new ContainerControlledLifetimeManager());

                        // DiagnosticScanStepGeneration is a using alias for PcDrScanStepGenerator
                        // in the DiagnosticManager namespace; it is transient.
                        container.RegisterType<IPcDrScanStepGenerator, DiagnosticScanStepGeneration>();

                        container.RegisterType<IScanFactoryInfo, ScanFactoryInfo>();
                        container.RegisterType<IScanFactoryInfoList, FactoryInfoList>();
                        container.RegisterType<IPcdrCertificateValidation, PcdrCertificateValidation>();

                        container.RegisterType<ITechDirectAntivirusCommandScanFlow, TechDirectAntivirusCommandScanFlow>();
                        container.RegisterType<ITechDirectSpywareCommandScanFlow, TechDirectSpywareCommandScanFlow>();

                        // The PcDr named-pipe client, connection manager and blocking-job handler
                        // are singletons, so every flow runner that takes them shares the same
                        // objects, while the flow runners themselves are transient.
                        container.RegisterType<IPcDrNamePipeClient, PcDrNamePipeClient>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IApplicationErrorHandler, ApplicationErrorHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IHardwareScanResponseHelper, HardwareScanResponseHelper>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, SystemHistoryHandler>();

                        container.RegisterType<IClientRequestHelper, ClientRequestHelper>();
                        container.RegisterType<INamePipeClientFlowRunner, NamePipeClientFlowRunner>();
                        container.RegisterType<IEnumerationFlowRunner, EnumerationFlowRunner>();
                        container.RegisterType<IHardwareTestFlowRunner, HardwareTestFlowRunner>();
                        container.RegisterType<IForceEnumerationFlowRunner, ForceEnumerationFlowRunner>();
                        container.RegisterType<IPcDrConnectionManager, PcDrConnectionManager>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestedDiagnosticsInfo, RequestedDiagnosticsInfo>();
                        container.RegisterType<INotificationHelper, NotificationHelper>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IPcDrBlockingJobHandler, PcDrBlockingJobHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IDriversAndDownloadFlowRunner, DriversAndDownloadFlowRunner>();
                        container.RegisterType<ITerminatePcDrFlowRunner, TerminatePcDrFlowRunner>();
                        container.RegisterType<IDataMigrationInfo, DataMigrationInfo>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IInitMessageStructure, InitMessageStructure>(new ContainerControlledLifetimeManager());

                        //Register supportAssist cdm handlers
                        container.RegisterType<IRequestHandler, LaunchCDMUIHandler>(new ContainerControlledLifetimeManager());
                        // The CDM launch API, the handler APIs below and the message tracker are
                        // all singletons, like the CDM handlers mapped around them.
                        container.RegisterType<ILaunchCDMApi, LaunchCDMApi>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, PreCheckHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, PreCheckUIHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, PairingHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, PairingUIHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, CompatibilityHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, CompatibilityUIHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, CDMJobStatusHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, MigrationInfoUIHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, MigrationInfoHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, MigrationHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, NetworkHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, BatteryHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IRequestHandler, MigrationEventUIHandler>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IBaseHandlerApi, BaseHandlerApi>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IPreCheckHandlerApi, PreCheckHandlerApi>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IPairingHandlerApi, PairingHandlerApi>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IMigrationInfoHandlerApi, MigrationInfoHandlerApi>(new ContainerControlledLifetimeManager());
                        container.RegisterType<ICompatibilityHandlerApi, CompatibilityHandlerApi>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IMigrationHandlerApi, MigrationHandlerApi>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IErrorHandlerApi, ErrorHandlerApi>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IMessageTracker, MessageTracker>(new ContainerControlledLifetimeManager());

                        // The TechDirect flow runners, error and success handlers are transient.
                        container.RegisterType<ISystemReadinessFlowRunner, SystemReadinessFlowRunner>();
                        container.RegisterType<ITechDirectResponseFlowRunner, TechDirectResponseFlowRunner>();
                        container.RegisterType<ITechDirectScanAntiVirusPreConditionsMetFlowRunner, TechDirectScanAntiVirusPreConditionsMetFlowRunner>();
                        container.RegisterType<ITerminateSREFlowRunner, TerminateSREFlowRunner>();

                        // The TechDirect scan handler is not in the shared-handler list above, so
                        // each resolve by class builds a new one.
                        container.RegisterType<IRequestHandler, TechDirectScanHandler>();
                        container.RegisterType<ITechDirectScanErrorHandler, TechDirectScanErrorHandler>();
                        container.RegisterType<ITechDirectScanSuccessHandler, TechDirectScanSuccessHandler>();
                        container.RegisterType<ITechDirectDriverScanFlowRunner, TechDirectDriverScanFlowRunner>();
                        container.RegisterType<ITechDirectDriverFixFlowRunner, TechDirectDriverFixFlowRunner>();

                        container.RegisterType<ISupportAssistHelper, SupportAssistHelper>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IHandlerUtilityWrapper, HandlerUtilityWrapper>(new ContainerControlledLifetimeManager());

                        // Active, passive and combined remote command processors each have one
                        // shared instance.
                        container.RegisterType<IActiveRemoteCommandProcessor, ActiveRemoteCommandProcessor>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IPassiveRemoteCommandProcessor, PassiveRemoteCommandProcessor>(new ContainerControlledLifetimeManager());
                        container.RegisterType<ISupportAssistRemoteCommandProcessor, SupportAssistRemoteCommandProcessor>(new ContainerControlledLifetimeManager());

                        container.RegisterType<IPassiveMaintenanceScanManager, PassiveMaintenanceScanManager>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IPassiveDriverScanNotificationManager, PassiveDriverScanNotificationManager>(new ContainerControlledLifetimeManager());

                        // The broadcast listener and publisher are singletons, so every part of
                        // the program that asks for them uses the same pair.
                        container.RegisterType<ISupportAssistBroadCastListener, SupportAssistBroadCastListener>(new ContainerControlledLifetimeManager());
                        container.RegisterType<ISupportAssistBroadCastPublisher, SupportAssistBroadCastPublisher>(new ContainerControlledLifetimeManager());

                        container.RegisterType<ISreProcessStatusChecker, SreProcessStatusChecker>(new ContainerControlledLifetimeManager());
                        // Runs after the common registrations because each business-line method
                        // resolves INotificationManager, whose dependencies must already be
                        // mapped. Its types are added before the session manager, the dispatcher
                        // and the worker threads below.
                        ConfigureBusinessLineSpecificTypes(appSettings, ref container);

                        container.RegisterType<IWorkflowSessionManager, WorkflowSessionManager>(new ContainerControlledLifetimeManager());
                        container.RegisterType<IDispatcher, UIDispatcher>(
                            new ContainerControlledLifetimeManager());

                        container.RegisterType<IWebSocketServerManager, WebSocketServerManager>(
                            new ContainerControlledLifetimeManager());

                        // Resolves the queue controller and resolve handler now and passes those
                        // objects as fixed constructor arguments. This singleton therefore always
                        // uses the instances created at this point.
                        container.RegisterType<ConsumerWorkerThread>(new ContainerControlledLifetimeManager(), new InjectionConstructor(container.Resolve<IQueueController<BaseQueueItem>>(), container.Resolve<IResolveHandler>()));
                        container.RegisterType<CleanUpWorkerThread>(new ContainerControlledLifetimeManager());

                        // Resolving here builds both worker threads during configuration and
                        // registers the results as instances, so later resolves return these
                        // objects. Every dependency CleanUpWorkerThread's constructor takes must
                        // already be registered above this line.
                        container.RegisterInstance<ConsumerWorkerThread>(container.Resolve<ConsumerWorkerThread>());
                        container.RegisterInstance<CleanUpWorkerThread>(container.Resolve<CleanUpWorkerThread>());

                        // A transient process utility, registered after the worker threads were
                        // built.
                        container.RegisterType<IProcessUtil, ProcessUtil>();

                        // Published here; the WebSocket server registered later is still visible
                        // through this property because the property refers to the same container
                        // object.
                        UnityContainer = container;

                        // Set the Unity instance to the Service Provider
                        UnityResolver.Container = container;
                        // Other parts of the program read the container through their own static
                        // resolvers. Each one is pointed at this same object, so resolves anywhere
                        // share the same singletons.
                        NotificationUnityResolver.UnityContainer = container;
                        DriverManagerUnityResolver.UnityContainer = container;
                        DependencyResolver.Container = container;
                        SupportAssistWebServerUnityResolver.UnityContainer = container;

                        // Register Web Socket Server
                        container.RegisterType<SuperSocket.WebSocket.IWebSocketServer, SuperSocket.WebSocket.WebSocketServer>(new ContainerControlledLifetimeManager(), new InjectionConstructor());

                        // Set last: if any registration or resolve above throws, the flag stays
                        // false and the next call starts over with a new container.
                        _isInitialized = true;

                        Logger.Info("Unity Configuration : Initialization Completed");
                    }
                }
            }
        }

        /// <summary>
        /// Clears the property and the flag under the same lock, so it cannot interleave with a
        /// Configure in progress. The static resolvers set in Configure keep their reference until
        /// the next Configure reassigns them.
        /// </summary>
        public static void UnConfigure()
        {
            if (_isInitialized)
            {
                lock (Lock)
                {
                    if (_isInitialized)
                    {
                        UnityContainer = null;
                        _isInitialized = false;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses exactly one registration set. IsCommercial is checked first, so settings with
        /// both IsCommercial and IsPromanage true get the commercial set. With both false, the
        /// consumer set is used.
        /// </summary>
        private static void ConfigureBusinessLineSpecificTypes(IAppSettings appSettings, ref UnityContainer container)
        {
            if (appSettings.IsCommercial)
            {
                RegisterCommercialTypes(ref container);
            }
            else if (appSettings.IsPromanage)
            {
                RegisterProManageTypes(ref container);
            }
            else
            {
                RegisterConsumerTypes(ref container);
            }
        }

        /// <summary>
        /// This method is to register consumer specific implementation for dependency injection
        /// </summary>
        /// <param name="container"></param>
        private static void RegisterConsumerTypes(ref UnityContainer container)
        {
            // Of the three sets, only this one maps IExcaliburHandler. It uses the plain
            // DriversDownloadUtility and its own upgrade configuration.
            Logger.Debug("Registering consumer dependency types");
            container.RegisterType<IFirstServiceConfiguration, ConsumerFirstServiceConfiguration>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUpgradeServiceConfiguration, ConsumerUpgradeServiceConfiguration>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceStart, ConsumerServiceStart>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICommunication, ConsumerCommunication>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistPackage, ConsumerSupportAssistPackage>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistWorkflowTasks, ConsumerSupportAssistWorkFlowTasks>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDailyWorkflowTask, ConsumerDailyWorkflowTask>(new ContainerControlledLifetimeManager());
            container.RegisterType<IScheduledWorkflowTask, ConsumerScheduledWorkflowTask>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistAlertProcessor, ConsumerSupportAssistAlertProcessor>(new ContainerControlledLifetimeManager());
            container.RegisterType<IClickFeedPath, ConsumerClickFeedPath>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUILabel, UILabelConsumer>(new ContainerControlledLifetimeManager());
            // In each business line, ISupportAssistProcessor gets the "SupportAssist" key provider
            // by name.
            container.RegisterType<ISupportAssistProcessor, ConsumerSupportAssistProcessor>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist")));
            container.RegisterType<IKeyCodeConverter, ConsumerKeyCodeConverter>();
            container.RegisterType<IHandlerUtilityHelper, ConsumerHandlerUtilityHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IHandlerHelper, ConsumerHandlerHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IScheduleScanHandler, ConsumerScheduleScanHandler>(new ContainerControlledLifetimeManager());
            container.RegisterType<IExcaliburHandler, ExcaliburHandler>(new ContainerControlledLifetimeManager());
            // Resolving INotificationManager here creates that singleton during configuration and
            // fixes it as the download utility's constructor argument.
            container.RegisterType<IDriversDownloadUtility, DriversDownloadUtility>(new ContainerControlledLifetimeManager(), new InjectionConstructor(container.Resolve<INotificationManager>()));
            container.RegisterType<ISupportAssistDetectHelper, pelveRex.Common.Client.Service.Consumer.ConsumerSupportAssistDetectHelper>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// This method is to register commercial specific implementation for dependency injection
        /// </summary>
        /// <param name="container"></param>
        private static void RegisterCommercialTypes(ref UnityContainer container)
        {
            // Commercial shares UpgradeServiceConfiguration with ProManage and is the only set
            // that uses CommercialDriversDownloadUtility.
            Logger.Debug("Registering commercial dependency types");
            container.RegisterType<IFirstServiceConfiguration, CommercialFirstServiceConfiguration>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUpgradeServiceConfiguration, UpgradeServiceConfiguration>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceStart, CommercialServiceStart>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICommunication, CommercialCommunication>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistPackage, CommercialSupportAssistPackage>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistWorkflowTasks, CommercialSupportAssistWorkflowTasks>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDailyWorkflowTask, CommercialDailyWorkflowTask>(new ContainerControlledLifetimeManager());
            container.RegisterType<IScheduledWorkflowTask, CommercialScheduledWorkflowTask>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistAlertProcessor, CommercialSupportAssistAlertProcessor>(new ContainerControlledLifetimeManager());
            container.RegisterType<IClickFeedPath, CommercialClickFeedPath>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUILabel, UILabelCommercial>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistProcessor, CommercialSupportAssistProcessor>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist")));
            container.RegisterType<IKeyCodeConverter, CommercialKeyCodeConverter>();
            container.RegisterType<IHandlerUtilityHelper, CommercialHandlerUtilityHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IHandlerHelper, CommercialHandlerHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IScheduleScanHandler, CommercialScheduleScanHandler>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDriversDownloadUtility, CommercialDriversDownloadUtility>(new ContainerControlledLifetimeManager(), new InjectionConstructor(container.Resolve<INotificationManager>()));
            container.RegisterType<ISupportAssistDetectHelper, pelveRex.Common.Client.Service.Commercial.CommercialSupportAssistDetectHelper>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// This method is used to register promanage specific implementation for dependency injection
        /// </summary>
        /// <param name="container"></param>
        private static void RegisterProManageTypes(ref UnityContainer container)
        {
            // ProManage reuses the commercial first-service configuration, upgrade configuration
            // and service start. It maps neither IClickFeedPath nor IUILabel.
            Logger.Debug("Registering Promanage dependency types");
            container.RegisterType<IFirstServiceConfiguration, CommercialFirstServiceConfiguration>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUpgradeServiceConfiguration, UpgradeServiceConfiguration>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceStart, CommercialServiceStart>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICommunication, PromanageCommunication>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistPackage, PromanageSupportAssistPackage>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistWorkflowTasks, PromanageSupportAssistWorkFlow>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDailyWorkflowTask, PromanageDailyWorkflowTask>(new ContainerControlledLifetimeManager());
            container.RegisterType<IScheduledWorkflowTask, PromanageScheduledWorkflowTask>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistAlertProcessor, PromanageSupportAssistAlertProcessor>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportAssistProcessor, PromanageSupportAssistProcessor>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist")));
            // In every business line IKeyCodeConverter is transient, while each other type in
            // these sets is shared.
            container.RegisterType<IKeyCodeConverter, PromanageKeyCodeConverter>();
            container.RegisterType<IHandlerUtilityHelper, PromanageHandlerUtilityHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IHandlerHelper, ProManageHandlerHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IScheduleScanHandler, ProManageScheduleScanHandler>(new ContainerControlledLifetimeManager());
            // ProManage uses the same DriversDownloadUtility class as consumer mode, with the
            // notification manager resolved at this point.
            container.RegisterType<IDriversDownloadUtility, DriversDownloadUtility>(new ContainerControlledLifetimeManager(), new InjectionConstructor(container.Resolve<INotificationManager>()));
            container.RegisterType<ISupportAssistDetectHelper, pelveRex.Common.Client.Service.ProManage.ProManageSupportAssistDetectHelper>(new ContainerControlledLifetimeManager());
        }
        #endregion Configure
    }
}
