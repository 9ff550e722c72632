/*
 * Builds the process-wide Unity dependency container once and hands it to every component that
 * resolves services through it. Configure takes the application settings object and registers its
 * sub-settings and repository services as existing instances. It then maps interfaces to concrete
 * classes, mostly as per-container singletons, and adds one set of types chosen by the business
 * line. The finished container is stored in Container and in three resolver holders, and the
 * initialized flag is set. The flag and a shared lock make repeated or concurrent calls build only
 * one container until UnConfigure clears it.
 */
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DriverManager;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using System;
using System.Reflection;
using System.Threading;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.ApplicationSettings;
using System.Net;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;
using pelveRex.Common.Client.Service;

namespace Torritix.Services.SupportAssist.BaseUnityConfiguration
{
    /// <summary>
    /// This class helps to configure Unity
    /// </summary>
    public sealed class DependencyConfiguration
    {
        /// <summary>
        /// Lock instance
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Logger object
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DependencyConfiguration), Assembly.GetExecutingAssembly().GetName().Version.ToString());

        /// <summary>
        /// Flag to check if the method is initialized
        /// </summary>
        private static bool _isInitialized = false;

        /// <summary>
        /// Returns the unity container
        /// </summary>
        public static IUnityContainer Container { get; set; }

        /// <summary>
        /// Read-only view of the flag that Configure sets and UnConfigure clears; it is true only
        /// once a container has been built and published.
        /// </summary>
        public static bool IsInitialized
        {
            get { return _isInitialized; }
        }

        /// <summary>
        /// Configures the DependencyConfiguration 
        /// </summary>
        /// <param name="appSettings">application Settings object</param>
        public static void Configure(IAppSettings appSettings)
        {
            // The settings object is checked before the initialized test, so a null argument
            // throws even when a container already exists.
            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            // Return if already instantiated.
            if (_isInitialized)
            {
                // Fast path without taking the lock; the flag is checked again inside the lock.
                return;
            }

            // Poodle Solution 
            Logger.Info("Unity Configuration : Initialization Started for DataBase & Poodle Solution : Enabling TLS 1.2 protocol");
           
            // This assignment replaces the process-wide protocol set for ServicePointManager
            // connections with TLS 1.2 alone. It runs before the lock, so it repeats on every call
            // made while the flag is still false.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;          

            // Only one thread at a time can build a container; others wait here and then take the
            // return below.
            lock (Lock)
            {
                // Thread may be waiting here when one thread does AppDetails.Configure(), 2nd thread might get the lock and do Configure but now the 1st thread also gets the lock and will create a new instance. To make this as a singleton we need to check again.
                if (_isInitialized)
                {
                    // A thread that waited on the lock while another finished the build leaves
                    // here, so the second container is never created.
                    return;
                }

                // Everything is registered on this local container and only published afterwards,
                // so Container never holds a partly filled container.
                UnityContainer _container = new UnityContainer();

                _container.RegisterType<WorkflowEngine.IWorkflowEngineManager, WorkflowEngine.WorkflowEngineManager>(new ContainerControlledLifetimeManager());
                // The caller's settings object and the sub-objects taken from it are registered as
                // existing instances. Every resolve of these interfaces returns those same objects
                // rather than new ones.
                _container.RegisterInstance<IAppSettings>(appSettings, new ContainerControlledLifetimeManager());
                _container.RegisterInstance<IMyAccountSettings>(appSettings.MyAccountSettings, new ContainerControlledLifetimeManager());
                _container.RegisterInstance<IDDVSettings>(appSettings.DDVSettings, new ContainerControlledLifetimeManager());
                _container.RegisterInstance<IAutoUpdateSettings>(appSettings.AutoUpdateSettings, new ContainerControlledLifetimeManager());
                _container.RegisterInstance<IRepository>(appSettings.Repository, new ContainerControlledLifetimeManager());
                // Registered under the name "SupportAssist" only, so a resolve of IKeyProvider by
                // that name gets this instance (the repository's own key provider).
                _container.RegisterInstance<IKeyProvider>("SupportAssist", appSettings.Repository.SupportAssistKeyProvider, new ContainerControlledLifetimeManager());
                // Taken from the repository, like the "SupportAssist" key provider registered just
                // above.
                _container.RegisterInstance<IEncryptionDecryption>(appSettings.Repository.EncryptionDecryption, new ContainerControlledLifetimeManager());
                _container.RegisterType<SystemDetailsProvider.IDeviceDetailsProvider, SystemDetailsProvider.DeviceDetailsProvider>(new ContainerControlledLifetimeManager());
                _container.RegisterType<SystemDetailsProvider.ISystemServiceController, SystemDetailsProvider.SystemServiceController>(new ContainerControlledLifetimeManager());                
                _container.RegisterType<IScheduler, Scheduler>(new ContainerControlledLifetimeManager());
                _container.RegisterType<ISupportAssistHelper, SupportAssistAgentCore.SupportAssistHelper>(new ContainerControlledLifetimeManager());
                // A second, transient key provider under the name "Deployment"; a resolve of
                // IKeyProvider by that name builds a new DeploymentKeyProvider each time.
                _container.RegisterType<IKeyProvider, DeploymentKeyProvider>("Deployment");
                _container.RegisterType<Persistence.Helpers.IUnitOfWork, Persistence.Helpers.UnitOfWork>(new ContainerControlledLifetimeManager());
                _container.RegisterType<WorkflowEngine.WorkflowQueue.IQueueController<WorkflowEngine.WorkflowQueue.BaseQueueItem>, WorkflowEngine.WorkflowQueue.QueueController<WorkflowEngine.WorkflowQueue.BaseQueueItem>>(new ContainerControlledLifetimeManager());
                // DataAccess is built through the constructor that takes one IKeyProvider, and it
                // gets the repository's "SupportAssist" key provider, not the "Deployment" one.
                _container.RegisterType<IDataAccess, DataAccess>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist")));
                _container.RegisterType<Notification.INotificationManager, Notification.NotificationManager>(new ContainerControlledLifetimeManager());
                _container.RegisterType<WorkflowEngine.WorkFlowSession.IWorkflowSessionManager, WorkflowEngine.WorkFlowSession.WorkflowSessionManager>(new ContainerControlledLifetimeManager());
                _container.RegisterType<WorkflowEngine.Handler.IAckActionRequired, SupportAssistHandlers.AckActionRequiredList>(new ContainerControlledLifetimeManager());
                _container.RegisterType<WorkflowEngine.Dispatcher.IDispatcher, WorkflowEngine.Dispatcher.UIDispatcher>(new ContainerControlledLifetimeManager());
                // Registered without a lifetime manager, so these are transient: each resolve
                // creates a new object.
                _container.RegisterType<UtilityFiles.ILaunchProcessArguments, LaunchProcessArguments>();
                _container.RegisterType<UtilityFiles.IServiceWindowLauncher, ServiceWindowLauncher>();
                // The notification command takes the local web API client from this container too (as from 011's).
                _container.RegisterType<Notification.IWebApiClient, Notification.WebApiClient>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist"), AppSettings.HostName, AppSettings.KatanaPort));
                // Unity keeps the last mapping for a given interface, so the identical
                // registration a few lines below leaves the same transient CsvReader mapping in
                // place.
                _container.RegisterType<DriverManager.ICsvReader, DriverManager.CsvReader>();
                _container.RegisterType<DriverManager.IDriverManager, DriverManager.DriverManager>();
                _container.RegisterType<DriverManager.ICsvReader, DriverManager.CsvReader>();
                _container.RegisterType<DriverManager.IDnDOperation, DriverManager.DnDOperation>();
                _container.RegisterType<DriverManager.IBradburyOperation, DriverManager.BradburyOperation>();
                // The driver filter is a singleton, while the driver manager and its operations
                // registered above are transient.
                _container.RegisterType<DriverManager.IDriverFilter, DriverManager.DriverFilter>(new ContainerControlledLifetimeManager());
                _container.RegisterType<SupportAssistHandlers.ClientApis.IClientRequestHelper, SupportAssistHandlers.ClientApis.ClientRequestHelper>();
                // The notification manager is resolved right now, at registration time, and that
                // single instance becomes the constructor argument. This line therefore needs the
                // INotificationManager registration above it to be in place first.
                _container.RegisterType<DriverManager.IDriversDownloadUtility, DriverManager.DriversDownloadUtility>(new ContainerControlledLifetimeManager(), new InjectionConstructor(_container.Resolve<Notification.INotificationManager>()));
                
                // Adds the processor and configuration types that differ by business line; it runs
                // before publishing so the published container is complete.
                ConfigureBusinessLineSpecificTypes(appSettings, ref _container);

                // Load the unity containers.
                Container = _container;
                // The same container object is shared with the common client service resolver, so
                // both resolve the same singletons.
                pelveRex.Common.Client.Service.Core.DependencyResolver.Container = _container;
                
                // Load the container in the dependency resolver.
                DriverManagerUnityResolver.UnityContainer = _container;
                // Each of these holders gets the same container, so every resolver sees one set of
                // singletons.
                Notification.NotificationUnityResolver.UnityContainer = _container;

                // Set last, after the container is published in all four holders.
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Resets the class so that a later Configure builds a fresh container. Only Container and
        /// the flag are cleared here; the other holders keep the old container until Configure
        /// assigns them again.
        /// </summary>
        public static void UnConfigure()
        {
            // Same two-step check as in Configure: a cheap test outside the lock, then a repeat
            // inside it.
            if (_isInitialized)
            {
                lock (Lock)
                {
                    if (_isInitialized)
                    {
                        // Only this property is reset here; the container object itself is not
                        // disposed.
                        Container = null;
                        _isInitialized = false;
                    }
                }
            }
        }

        /// <summary>
        /// Setup Unity Container based on the business line
        /// </summary>
        /// <param name="appDetails">App instance that contains information about the app</param>
        /// <param name="container">Unity container instance</param>
        private static void ConfigureBusinessLineSpecificTypes (IAppSettings appDetails, ref UnityContainer container)
        {
            // The checks run in order, so settings that report both commercial and ProManage get
            // the commercial types. Settings that report neither get the consumer types.
            if (appDetails.IsCommercial)
            {
                RegisterCommercialTypes(ref container);
            }
            else if (appDetails.IsPromanage)
            {
                RegisterProManageTypes(ref container);
            }
            else
            {
                RegisterConsumerTypes(ref container);
            }            
        }

        /// <summary>
        /// Registers the consumer types
        /// </summary>
        /// <param name="container"></param>
        private static void RegisterConsumerTypes (ref UnityContainer container)
        {
            // Of the three branches, only this one also registers the configuration reader/writer,
            // service start and detect helper types.
            container.RegisterType<SupportAssistAgentCore.ISupportAssistProcessor, SupportAssistAgentCore.ConsumerSupportAssistProcessor>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist")));
            container.RegisterType<SupportAssistInfrastructure.IFirstServiceConfigurationMin, SupportAssistAgentCore.Consumer.ConsumerFirstServiceConfigurationMin>(new ContainerControlledLifetimeManager());
            container.RegisterType<SupportAssistInfrastructure.IUpgradeServiceConfigurationMin, SupportAssistAgentCore.Consumer.ConsumerUpgradeServiceConfigurationMin>(new ContainerControlledLifetimeManager());
            container.RegisterType<IConfigurationReaderWriter, ConfigurationReaderWriter>(new ContainerControlledLifetimeManager());
            container.RegisterType<SupportAssistInfrastructure.IServiceStart, SupportAssistAgentCore.Consumer.ConsumerServiceStart>(new ContainerControlledLifetimeManager());
            // Like the other consumer registrations, this is a per-container singleton.
            container.RegisterType<ISupportAssistDetectHelper, pelveRex.Common.Client.Service.Consumer.ConsumerSupportAssistDetectHelper>(new ContainerControlledLifetimeManager());            
        }

        /// <summary>
        /// Registers the commercial types 
        /// </summary>
        /// <param name="container"></param>
        private static void RegisterCommercialTypes(ref UnityContainer container)
        {
            // As in the other branches, the processor gets the repository's "SupportAssist" key
            // provider through its one-argument constructor.
            container.RegisterType<SupportAssistAgentCore.ISupportAssistProcessor, SupportAssistAgentCore.CommercialSupportAssistProcessor>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist")));         
            container.RegisterType<SupportAssistInfrastructure.IFirstServiceConfigurationMin, SupportAssistAgentCore.Commercial.CommercialFirstServiceConfigurationMin>(new ContainerControlledLifetimeManager());
            container.RegisterType<SupportAssistInfrastructure.IUpgradeServiceConfigurationMin, SupportAssistAgentCore.Commercial.CommercialUpgradeServiceConfigurationMin>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Registers the pro manage types
        /// </summary>
        /// <param name="container"></param>
        private static void RegisterProManageTypes(ref UnityContainer container)
        {
            // ProManage reuses the commercial processor class. Only its first-service and upgrade
            // configuration classes differ from the commercial branch.
            container.RegisterType<SupportAssistAgentCore.ISupportAssistProcessor, SupportAssistAgentCore.CommercialSupportAssistProcessor>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IKeyProvider>("SupportAssist")));
            container.RegisterType<SupportAssistInfrastructure.IFirstServiceConfigurationMin, SupportAssistAgentCore.ProManage.PromanageFirstServiceConfigurationMin>(new ContainerControlledLifetimeManager());
            container.RegisterType<SupportAssistInfrastructure.IUpgradeServiceConfigurationMin, SupportAssistAgentCore.ProManage.PromanageUpgradeServiceConfigurationMin>(new ContainerControlledLifetimeManager());
        }
    }
}
