namespace Torritix.Services.SupportAssist.SupportAssistAgent
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Eventing.Reader;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Security.Principal;
    using System.Threading;
    using System.Timers;
    using Torritix.Services.SupportAssist.ApplicationSettings;
    using Torritix.Services.SupportAssist.BaseUnityConfiguration;
    using Torritix.Services.SupportAssist.CommonUtilities;
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
    using Torritix.Services.SupportAssist.SecurityUtility;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using pelveRex.Common.Client.Service;
    using Unity;
    using Microsoft.Win32;
    using Torritix.Services.SupportAssist.FactoryHelper;
    using Torritix.Services.SupportAssist.Repository;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// BootStrapperMinimized can initialize the application service configurations. This will be the entry point of the application. Required dependency will be configured here.
    /// </summary>
    public class BootStrapperMinimized
    {
        /// <summary>
        /// Timer for setting up DSD process.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Timer to monitor whether full package is installed.
        /// </summary>
        private Timer CheckPatchUpgradeTaskTimer;

        /// <summary>
        /// Type of the full package bootstrapper.
        /// </summary>
        private Type _objType;

        /// <summary>
        /// Registry watcher to watch for Full Package install
        /// </summary>
        private ManagementEventWatcher watcher;

        /// <summary>
        /// Lock object to concurrent access and dynamic loading of Full-Package Assmebly
        /// </summary>
        private readonly object dynamicLoadingLock = new object();

        /// <summary>
        /// Secure characters to be used to create secure port.
        /// </summary>
        private const string valid = "abcd0efgh1ijkl2mnop3qrstu4vwxyz5ABCD6EFGHI7JKLMN8OPQR9STUVWXYZ";

        /// <summary>
        /// Event watcher (an EventLogWatcher) to watch for Full Package install; held as IDisposable because a
        /// runtime without EventLogWatcher cannot load a class with a field of that type.
        /// </summary>
        private IDisposable eventWatcher;

        /// <summary>
        /// Timer to trigger loading the Bootstrapper.dll if the file is locked by msiexec.exe process.
        /// </summary>
        private System.Timers.Timer dynamicLoadingtimer;

        /// <summary>
        /// Timer to trigger loading the BootStrapper.dll after a minute in case registry event is triggered to avoid triple loading of BootStrapper.dll
        /// </summary>
        private System.Timers.Timer registryEventTriggeredtimer;

        /// <summary>
        /// To identify whether the timer has triggered.
        /// </summary>
        private bool istimerTriggered;

        private ILogger _logger;

        /// <summary>
        /// Start fetching active session id
        /// </summary>
        /// <returns>Returns the session id of the current session</returns>
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Gets or sets DSD thread.
        /// </summary>
        public Thread ThDSD { get; set; }

        /// <summary>
        /// Gets or sets the identity of currently DSD is running.
        /// </summary>
        internal string IdentityName { get; set; }

        /// <summary>
        /// Gets or sets the instance of service configuration.
        /// </summary>
        public object ServiceInstance { get; set; }

        /// <summary>
        /// Logger Object
        /// </summary>
        private ILogger Logger
        {
            get
            {
                // The logger is created on first use and then reused.
                return _logger ?? (_logger = LogManager.GetLogger(typeof(BootStrapperMinimized), string.Empty));
            }
        }

        /// <summary>
        /// Start the Process on separate thread
        /// </summary>
        public void Start()
        {
            // The work runs on a background thread so OnStart returns at once, and this thread
            // does not keep the process alive on exit.
            new Thread(OnThreadStart) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Logger.Info("Stop Service Triggered");
            // The stop call is handed to the full package only once its BootStrapper type has been
            // loaded and the registry flag says it is installed.
            if (_objType != null && ApplicationConstant.IsFullPackageInstalled)
            {
                _objType.GetMethod("SupportAssistAgentServiceStop").Invoke(ServiceInstance, null);
            }

            // Only helper processes whose parent is this service process are killed.
            CloseChildProcessForHTTPS();
            Logger.Info("Service stopped");

            // Shutdown log file before exiting
            log4net.LogManager.GetRepository().Shutdown();
        }

        /// <summary>
        /// Handle service session change. Usually trapped when user logs on, logs off, locks the session etc ..
        /// </summary>
        /// <param name="changeDescription">Container for the parameters of session change.</param>
        public void SessionChangeAction(SessionChangeDescription changeDescription)
        {
            // Session changes are forwarded only after the full package has been loaded. Before
            // that they are ignored.
            if (_objType != null && ApplicationConstant.IsFullPackageInstalled)
            {
                MethodInfo serviceStopMethod = _objType.GetMethod("SessionChangeAction");
                if (serviceStopMethod == null)
                {
                    return;
                }

                if (ServiceInstance == null)
                {
                    Logger.Info("Service instance is null");
                    return;
                }

                Logger.Info("Calling SessionChangeAction after full package is installed");
                object[] parameterList = new object[] { changeDescription };
                serviceStopMethod.Invoke(ServiceInstance, parameterList);
            }
        }

        /// <summary>
        /// Thread execution method for service.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any type of exception is caught so that the service doesn't die.")]
        private void OnThreadStart()
        {
            Logger.Info("Thread Activities  for service Initialization Started");
            // The handler only logs. The runtime still ends the process after an unhandled
            // exception on any thread.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try
            {
                bool isFirstServiceStart = false;
                bool isUpgrade = false;

                // The flags are read from the registry before the container is configured. A
                // missing or unreadable value leaves the flag false.
                CheckFirstTimeStartAndFullPackage(out isFirstServiceStart, out isUpgrade);

                // Configure dependency configuration
                DependencyConfiguration.Configure(ApplicationConfiguration.AppSettings);

                // Registry changes are applied before the upgrade or first-start initialization
                // below, so that initialization sees them.
                if (isFirstServiceStart)
                {
                    BootstrapperUtility.RegistryChangesOnFirstServiceStart(FactoryConstant.RegistrySAAKey, FactoryConstant.RegistrySAASecureKey, Is10SMode());
                }

                if (isFirstServiceStart)
                {
                    // isUpgrade only matters on a first service start. Otherwise it is ignored.
                    if (isUpgrade)
                    {
                        this.UpgradeServiceConfiguration(DependencyConfiguration.Container.Resolve<IUpgradeServiceConfigurationMin>());
                    }
                    else
                    {
                        this.FirstServiceStartConfiguration(DependencyConfiguration.Container.Resolve<IFirstServiceConfigurationMin>());
                    }
                }

                // This is resolved on every start, not only the first, so the port decision is
                // re-evaluated on each run.
                if (DependencyConfiguration.Container.Resolve<IFirstServiceConfigurationMin>().CanEnableDsdPort())
                {
                    this.StartDsd();
                }

                // The package is loaded at once if it is already present. The watchers are set up
                // only when that load does not succeed.
                if (!IsFullPackageAvailable())
                {
                    SetUpBootStrapperRegistryWatcher();
                    SubscribeToMSPPackage();
                }

                // This always runs. It creates the install timer only when the registry flag says
                // the full package is absent.
                FullPackageInstallationWithTimer();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occured during service start {0}", ex));
            }

            Logger.Info("Thread Activities  for service Initialization Completed");
        }

        private void FirstServiceStartConfiguration(IFirstServiceConfigurationMin FirstServiceConfigurationMin)
        {
            FirstServiceConfigurationMin.Initialization();
        }

        private void UpgradeServiceConfiguration(IUpgradeServiceConfigurationMin UpgradeServiceConfigurationMin)
        {
            UpgradeServiceConfigurationMin.Initialization();
        }

        /// <summary>
        /// Start the Debug Session Dispatcher
        /// </summary>
        private void StartDsd()
        {
            Thread logMonitorThread = new Thread(() => DSDLogger.Instance.LoggerMonitor());
            logMonitorThread.Start();
            this.InitializeDSD();

            // An empty IdentityName means no user identity was found. One retry follows after 5 s,
            // and the elapsed handler disposes the timer after that single attempt.
            if (string.IsNullOrEmpty(IdentityName))
            {
                _timer = new Timer();
                _timer.Interval = 5000;
                _timer.Elapsed += InitializeDSDOnTimerElapsed;
                _timer.Start();
            }
        }

        private void SetUpBootStrapperRegistryWatcher()
        {
            RegistryKey baseKey = BootstrapperUtility.GetBaseRegistryValue();

            try
            {
                // The hive comes from the base key. Each backslash in KeyPath is doubled because
                // WQL string literals escape backslashes.
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = '" + baseKey.Name + "' AND KeyPath = 'SOFTWARE\\\\Torritix\\\\SupportAssistAgent' AND ValueName='FullPackageInstalled'");


                if (ApplicationConfiguration.AppSettings.IsCommercial)
                {
                    query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' AND KeyPath = 'SOFTWARE\\\\Torritix\\\\SupportAssistBusinessClient' AND ValueName='FullPackageInstalled'");
                }
                // When both flags are set, the ProManage query wins because it is assigned last.
                if (ApplicationConfiguration.AppSettings.IsPromanage)
                {
                    query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' AND KeyPath = 'SOFTWARE\\\\Torritix\\\\SupportAssist ProManage' AND ValueName='FullPackageInstalled'");
                }

                watcher = new ManagementEventWatcher(query);

                Logger.Info("Initilaizing Registry Watcher for Full Package Installed Key");
                // Set the event handler 
                watcher.EventArrived += new EventArrivedEventHandler(HandleEvent);

                // Start listening for events
                watcher.Start();
            }
            catch (ManagementException ex)
            {
                // If the watcher fails, the event-log subscription and the periodic install timer
                // remain as the other ways to detect the package.
                Logger.Error("Management Exception occured during SetUpBootStrapperRegistryWatcher: " + ex);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured during SetUpBootStrapperRegistryWatcher: " + ex);
            }
        }

        /// <summary>
        /// Event triggered when registry change is detected
        /// wait for a minute before triggering loading the BootStrapper.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e"> event arguments</param>
        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            // The watcher is stopped on the first event, so later registry changes cannot schedule
            // more delayed loads.
            Logger.Info("Registry Watcher Event triggered");
            if (this.watcher != null)
            {
                // Stop listening for events
                this.watcher.Stop();
                this.watcher.Dispose();
                this.watcher = null;
            }

            // The load is delayed by 60000 ms (1 minute) because the installer can hold the DLL
            // for some seconds.
            this.registryEventTriggeredtimer = new Timer(60000);
            this.registryEventTriggeredtimer.Elapsed += new ElapsedEventHandler(LoadBootstrapperOnTimerCallback);
            this.registryEventTriggeredtimer.Start();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any type of exception is caught so that the service doesn't die.")]
        public void SubscribeToMSPPackage()
        {
            Logger.Info("Subscribing to the MSP Package Installation");

            try
            {
                eventWatcher = CreateMspEventWatcher();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An error occurred while subscribing to the event for MSP installation: {0}", ex));
            }
        }

        /// <summary>
        /// The event-log watcher lives in its own method: where the runtime lacks EventLogWatcher, calling this
        /// method throws inside the caller's try.
        /// </summary>
        private IDisposable CreateMspEventWatcher()
        {
            EventLogQuery query = new EventLogQuery("Application", PathType.LogName, "*[System/EventID=1022]");
            EventLogWatcher logWatcher = new EventLogWatcher(query);
            logWatcher.EventRecordWritten += this.Watcher_EventRecordWritten;
            logWatcher.Enabled = true;
            return logWatcher;
        }

        /// <summary>
        /// Event triggered when an application event for a product installation is written;
        /// loads the BootStrapper if the event refers to SupportAssist.
        /// </summary>        
        /// <param name="sender">sender object</param>
        /// <param name="e">Event arguments</param>
        private void Watcher_EventRecordWritten(object sender, EventRecordWrittenEventArgs e)
        {
            Logger.Info("Event recieved from EventWatcher");
            if (e == null)
            {
                Logger.Error("Event recieved from EventWatcher Watcher_EventRecordWritten is null - bootsrapper not loaded");
                return;
            }

            // Only records whose first property contains "supportassist", in any case, trigger a
            // load. Other records leave the subscription running.
            if (e.EventRecord.Properties.ElementAtOrDefault(0) != null && e.EventRecord.Properties[0].Value != null && e.EventRecord.Properties[0].Value.ToString().ToLower().Contains("supportassist"))
            {
                // Both watchers are torn down before loading, so neither can start another load.
                if (eventWatcher != null)
                {
                    ((EventLogWatcher)eventWatcher).Enabled = false;
                    eventWatcher.Dispose();
                    eventWatcher = null;
                }

                if (this.watcher != null)
                {
                    this.watcher.Stop();
                    this.watcher.Dispose();
                    this.watcher = null;
                }

                // Passing the registry-event timer stops the delayed load that HandleEvent may
                // have scheduled.
                LoadBootstrapper(registryEventTriggeredtimer);
            }
        }

        /// <summary>
        /// Load full package application if installed.
        /// </summary>
        /// <returns>Boolean value based on the full package status.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any type of exception is caught so that the service doesn't die.")]
        [ExcludeFromCodeCoverage]
        private bool IsFullPackageAvailable()
        {
            // Bootstrapper.dll is expected in the same folder as this service's assembly.
            string pathFullPackage = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Bootstrapper.dll");
            // The registry watcher, the event-log watcher and the retry timers call this from
            // different threads. The lock keeps their loads from overlapping.
            lock (dynamicLoadingLock)
            {
                try
                {
                    // All three must hold: the registry flag is set, the file exists, and the
                    // minimal container is initialized.
                    if (BootstrapperUtility.IsFullPackageInstalled() && File.Exists(pathFullPackage) && DependencyConfiguration.IsInitialized)
                    {
                        // Validate Torritix Certificate Signature and Subject for the full package DLL before loading it
                        if (!CertificateUtility.ValidateCertificateSignatureAndSubject(pathFullPackage, null))
                        {
                            // The signature and subject are checked before LoadFile, so no code
                            // from an unverified file runs.
                            return false;
                        }

                        var assembly = Assembly.LoadFile(pathFullPackage);
                        if (assembly == null)
                        {
                            return false;
                        }

                        // The type is matched by simple name in any namespace, and the first match
                        // wins. GetTypes can throw if a type fails to load, and that is handled by
                        // the general catch.
                        _objType = assembly.GetTypes().FirstOrDefault(x => x.Name == "BootStrapper");
                        if (_objType == null)
                        {
                            return false;
                        }

                        // ServiceInstance is the target later passed to Stop and
                        // SessionChangeAction through reflection.
                        ServiceInstance = Activator.CreateInstance(_objType);
                        MethodInfo serviceStartMethod = _objType.GetMethod("SupportAssistAgentServiceStart");
                        if (serviceStartMethod == null)
                        {
                            return false;
                        }

                        // The minimal container is released only after every check has passed,
                        // just before control passes to the full package.
                        DependencyConfiguration.UnConfigure();
                        serviceStartMethod.Invoke(ServiceInstance, null);
                        return true;
                    }

                    Logger.Info("Managed assembly is not found, Full package is yet to be installed");
                    return false;
                }
                catch (FileLoadException ex)
                {
                    // At most one retry comes from this path. The retry callback sets
                    // istimerTriggered, so a second FileLoadException schedules nothing more.
                    Logger.Error("Managed assembly is found but cannot be loaded " + ex);
                    if (istimerTriggered == false)
                    {
                        // The retry runs after 30000 ms (30 s).
                        dynamicLoadingtimer = new Timer(30000);
                        dynamicLoadingtimer.Elapsed += new ElapsedEventHandler(LoadBootstrapperOnCallback);
                        dynamicLoadingtimer.Start();
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception occured during loading assembly: " + ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Start a new thread to launch Debug Session Dispatcher running in user account
        /// </summary>
        private void InitializeDSD()
        {
            Logger.Info("Initiliazing Http Server");

            // If there is an active session, start the UI and create DSD for the user
            if (WTSGetActiveConsoleSessionId() != uint.MaxValue)
            {
                ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                WindowsIdentity identity = launcher.GetImpersonatedIdentity(true);
                if (identity != null)
                {
                    // Master.Main runs under the user's identity. IdentityName records which user
                    // owns it, and the session-change handler compares against it.
                    ThDSD = new Thread(() => { Master.Main(identity); });
                    ThDSD.Start();
                    IdentityName = identity.Name;
                }
            }
        }

        /// <summary>
        /// Handling of DSD initialization timer event. The timer to enable initialization is used to cover for the case
        /// when the service is started up when there was no user log in or when the screen was locked e.g. the user has logged in
        /// but still on the welcome or lock screen.
        /// </summary>
        /// <param name="o">Source object of the timer event.</param>
        /// <param name="e">Eevnt arguments of the timer event.</param>
        private void InitializeDSDOnTimerElapsed(object o, ElapsedEventArgs e)
        {
            // This is a single retry. The timer is disposed after the first elapse whatever the
            // outcome.
            this.InitializeDSD();
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

        /// <summary>
        /// Timer callback on timer handling BootStrapper DLL load.
        /// </summary>
        /// <param name="o"> sender object</param>
        /// <param name="e">Event arguments</param>
        private void LoadBootstrapperOnCallback(object o, ElapsedEventArgs e)
        {
            Logger.Info("Load Bootstrapper OnTimer Callback - Retry Triggered");
            // The flag is set before loading, so a further FileLoadException does not schedule
            // another retry.
            istimerTriggered = true;
            LoadBootstrapper(dynamicLoadingtimer);
        }

        /// <summary>
        /// Event based timer callback when an event is either triggered for a registry value change or an MSP application completion event is triggered
        /// We wait for a minute after the event is triggered because when SASTART=YE is passed on msiexec, the actions on bootstrapper are executed twice because the installer can lock the dll for some seconds.
        /// </summary>
        /// <param name="o"> sender object</param>
        /// <param name="e">Event arguments</param>
        private void LoadBootstrapperOnTimerCallback(object o, ElapsedEventArgs e)
        {
            Logger.Info("Load Bootstrapper OnTimer Callback - Registry event");

            // The event-log subscription is disabled so an install event cannot start a second
            // load.
            if (eventWatcher != null)
            {
                ((EventLogWatcher)eventWatcher).Enabled = false;
                eventWatcher.Dispose();
                eventWatcher = null;
            }

            LoadBootstrapper(registryEventTriggeredtimer);
        }

        /// <summary>
        /// Start loading bootstrapper 
        /// </summary>
        private void LoadBootstrapper(Timer timer)
        {
            // System.Timers.Timer repeats by default. Stopping and disposing it here makes each
            // load timer fire only once.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }

            this.IsFullPackageAvailable();
        }

        /// <summary>
        /// To check whether the service start is intial and full package installation status and the nature of the first service start from installation (pre-upgrade etc)
        /// </summary>
        /// <param name="isFirstServiceStart">is first service start value</param>
        /// <param name="isUpgrade">is Upgrade value</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any type of exception is caught so that the service doesn't die.")]
        [ExcludeFromCodeCoverage]
        private void CheckFirstTimeStartAndFullPackage(out bool isFirstServiceStart, out bool isUpgrade)
        {
            // Both outputs default to false. Convert.ToBoolean throws for anything other than
            // "True" or "False". The catch then leaves the values not yet read at their defaults.
            isFirstServiceStart = false;
            isUpgrade = false;

            try
            {
                string firstServcieStart = BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAAKey, "FirstServiceStart");
                if (!string.IsNullOrEmpty(firstServcieStart))
                {
                    isFirstServiceStart = Convert.ToBoolean(firstServcieStart);
                }

                string isUpgradeValue = BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAAKey, "IsUpgrade");
                if (!string.IsNullOrEmpty(isUpgradeValue))
                {
                    isUpgrade = Convert.ToBoolean(isUpgradeValue);
                }

                string isFullPackageInstalled = BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAAKey, "FullPackageInstalled"); ;
                if (!string.IsNullOrEmpty(isFullPackageInstalled))
                {
                    // The shared flag changes only when the value is present. Otherwise it keeps
                    // its current value.
                    ApplicationConstant.IsFullPackageInstalled = Convert.ToBoolean(isFullPackageInstalled);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error occured while reading intial Registry value: " + ex.Message);
            }

            this.Logger.Info(string.Format("First time service start value return as:  {0}, Full Package Installed: {1} , IsUpgarde returned as:{2}", isFirstServiceStart, ApplicationConstant.IsFullPackageInstalled, isUpgrade));
        }

        /// <summary>
        /// It will capture the global exception and do the logging.
        /// </summary>
        /// <param name="sender">represents the sender object</param>
        /// <param name="e">represents event arguement of type UnhandledExceptionEventArgs</param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This only logs the message.
            this.Logger.Error(string.Format("Unhandled exception caught with exception details {0}", Convert.ToString((e.ExceptionObject as Exception).Message)));
        }

        /// <summary>
        /// Close child Process launched for HTTPS communication to communicate with browser.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any type of exception is caught")]
        [ExcludeFromCodeCoverage]
        private void CloseChildProcessForHTTPS()
        {
            Logger.Info("Close ChildProcess For HTTPS triggered");
            try
            {
                ProcessUtil processUtil = new ProcessUtil();

                // GetProcessesByName expects the name without ".exe".
                Process[] processesByName = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension("SupportAssistBrowserHelper.exe"));

                foreach (Process process in processesByName)
                {
                    // Helpers started by other processes are left running. An exception here, such
                    // as access denied on Handle, ends the loop for the remaining processes.
                    if (processUtil.GetParentProcess(process.Handle).Id == Process.GetCurrentProcess().Id)
                    {
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An error occurred while stopping the HTTPS process:{0}", ex));
            }
        }

        /// <summary>
        ///Setup a timer and check full package installation status based on the timer
        /// </summary>
        private void FullPackageInstallationWithTimer()
        {
            try
            {
                if (!ApplicationConstant.IsFullPackageInstalled)
                {
                    // WorkflowJobFrequency is in minutes. For example, 5 gives 300000 ms. A value
                    // of 0 or less makes the Timer constructor throw, which is logged, and then no
                    // timer exists.
                    double interval = ApplicationConfiguration.AppSettings.WorkflowJobFrequency * 60000;
                    CheckPatchUpgradeTaskTimer = new System.Timers.Timer(interval);
                    CheckPatchUpgradeTaskTimer.Elapsed += FullPackageInstallation;
                    // The timer repeats until InstallFullpackage stops it once the flag is set.
                    CheckPatchUpgradeTaskTimer.Enabled = true;
                }
                else if (CheckPatchUpgradeTaskTimer != null)
                {
                    CheckPatchUpgradeTaskTimer.Stop();
                    CheckPatchUpgradeTaskTimer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurrd while executing workflow task." + ex.Message);
            }
        }

        /// <summary>
        /// Timer elapsed function to install the full package
        /// </summary>
        /// <param name="source"> source object</param>
        /// <param name="e">event arguments</param>
        private void FullPackageInstallation(object source, ElapsedEventArgs e)
        {
            InstallFullpackage();
        }

        /// <summary>
        /// Full package installation
        /// </summary>
        private void InstallFullpackage()
        {
            try
            {
                if (!ApplicationConstant.IsFullPackageInstalled)
                {
                    Logger.Info("Full Package Installation Initiated");
                    IDataAccess dataAccess = DependencyConfiguration.Container.Resolve<IDataAccess>();
                    string installationDir = dataAccess.GetInstallationDir();
                    string assemblyPath = Path.Combine(installationDir, "SupportAssistInstaller.exe");
                    // The installer is launched only when its signature and subject validate.
                    // Otherwise this tick does nothing and the next tick tries again.
                    if (CertificateUtility.ValidateCertificateSignatureAndSubject(assemblyPath, null))
                    {
                        ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                        launcher.StartProcess(installationDir, "SupportAssistInstaller.exe", "silent", false, null);
                    }
                }
                else if (CheckPatchUpgradeTaskTimer != null)
                {
                    CheckPatchUpgradeTaskTimer.Stop();
                    CheckPatchUpgradeTaskTimer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurrd while installing the full package." + ex.Message);
            }
        }

        /// <summary>
        /// To check whether the device is in 10S mode
        /// </summary>
        /// <returns>is Device Product Mode 10S</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any type of exception is caught")]
        private bool Is10SMode()
        {
            try
            {
                RegistryRepository registryRepository = new RegistryRepository();
                string productMode = registryRepository.GetValue<string>(RegistryEnum.RegistrySchemaSAAClientSecureKeys, "Type");
                // The comparison ignores case. A missing value, or any error, counts as not 10S
                // mode.
                return productMode != null && productMode.ToLower().Equals("consumer10s");
            }
            catch (Exception ex)
            {
                this.Logger.Error("Errror occurred while checking for 10S Mode" + ex.StackTrace);
            }

            return false;
        }
    }
}
