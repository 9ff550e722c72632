using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Xml;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Update.Operations;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Serialize.Linq.Nodes;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.Update
{
    // Since there is one, and only one, instance of this service, we can use Single.Instance mode
    // We base our operation on a resetted state after the AppDomain has been reset; therefore how
    // things are allocated doesn't matter.
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public sealed class Update : IUpdate, IDisposable
    {
        #region private members

        private static readonly ILog _Logger = LogManager.GetLogger(typeof (Update));
        private readonly PluginManager _GlobalPluginManager;
        private readonly Task _GlobalPluginLoadTask;
        private readonly OperationContainer _OperationContainer;

        #endregion private members

        #region constructor and dispose

        /// <summary>
        /// Single instance: fields are shared by every client call, so the plugin load task and the
        /// operation container last for the service's lifetime.
        /// </summary>
        public Update()
        {
            var monitor = StateMonitorFactory.CreateServiceInstance();
            monitor.ServiceVersion = typeof (Update).Assembly.GetName().Version;
            monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Starting;

            // A plugin load failure is only logged, so the service still starts;
            // _GlobalPluginManager and _GlobalPluginLoadTask can then stay null, and operations
            // that take the plugin manager receive null.
            try // prepare the plugin manager
            {
                using (var md5Provider = System.Security.Cryptography.MD5.Create())
                {
                    _GlobalPluginManager = new PluginManager(PluginGroup.Global);
                    // Loading runs in the background with no cancellation; the constructor returns
                    // before plugins are ready, and Dispose waits for this task before unloading.
                    _GlobalPluginLoadTask = _GlobalPluginManager.LoadAsync(CancellationToken.None);
                }
            }
            catch (Exception e)
            {
                _Logger.Debug(string.Format("A plugin manager was not created because {0}", e.Message));
            }

            // Created outside the try block, so the operation container always exists even when
            // the plugin manager does not.
            _OperationContainer = new OperationContainer();
        }

        public void Dispose()
        {
            // Unloading is chained after the load task so plugins are never unloaded while still
            // loading. Wait blocks until UnloadAsync has been started, not until it finishes; if
            // the load task is null, nothing is unloaded.
            _GlobalPluginLoadTask?.ContinueWith(task => _GlobalPluginManager?.UnloadAsync()).Wait();
        }

        #endregion constructor and dispose

        #region public members

        /// <summary>
        ///     Gets a standardized XML formatted collection of all Activity Logs that is limited by
        ///     the requested timeRange, translated into the language of the requested language and
        ///     formatted as requested in logFormat.
        /// </summary>
        /// <param name="applicationInfo"></param>
        /// <param name="timeRange"></param>
        /// <param name="language"></param>
        /// <param name="logFormat"></param>
        /// <param name="packageType"></param>
        /// <returns></returns>
        public Stream GetActivityLog(ApplicationInfo applicationInfo, TimeRange timeRange, Language language,
            LogFormat logFormat = LogFormat.Torritix, PackageType packageType = default(PackageType))
        {
            // Passing true lets the log be read while the service state is blocked, but it still
            // throws while an operation in the container is unfinished.
            ThrowIfOperationRunning(true);

            _Logger.Debug("Getting activity log. " +
                          string.Format(
                              "application name = '{0}', time range = '{1} - {2}', ",
                              applicationInfo.Name, timeRange.From, timeRange.To) +
                          string.Format(
                              "language = '{0}', log format = '{1}', package type = '{2}'",
                              language.Name, logFormat, packageType));
            _Logger.ActivityNormal(applicationInfo.Name, "Getting activity log...");

            // Every public entry point with an ApplicationInfo runs this before its work, so the
            // first call from a new client triggers the one-time ping whichever method it uses.
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            var logPath = ServiceCfg.ApplicationData.ActivityLogPathName;
            var service = new ActivityLog();
            return service.ActivityLogGetStream(logPath, applicationInfo.Name, timeRange, language, logFormat, packageType);
        }

        /// <summary>
        ///     Get the inventory data
        /// </summary>
        /// <param name="applicationInfo">Requesting client application</param>
        /// <returns>Operation Id</returns>
        public Guid GetInventoryData(ApplicationInfo applicationInfo)
        {
            ThrowIfOperationRunning();

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            _Logger.Debug("Getting inventory data...");
            _Logger.ActivityNormal(applicationInfo.Name, "Getting inventory data...");

            return _OperationContainer.Start(new GetInventoryDataOperation(applicationInfo));
        }

        /// <summary>
        ///     Gets a standardized XML formatted collection of all successfully applied updates in the past.
        /// </summary>
        /// <param name="applicationInfo"></param>
        /// <returns></returns>
        public Stream GetUpdateHistory(ApplicationInfo applicationInfo)
        {
            // No busy check here, so update history can be read while an operation is running.
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            _Logger.Debug(string.Format("Getting update history. application name = '{0}'", applicationInfo.Name));
            _Logger.ActivityNormal(applicationInfo.Name, "Getting update history...");
            var logPath = ServiceCfg.ApplicationData.ActivityLogPathName;
            var service = new ActivityLog();
            return service.UpdateHistoryGetStream(logPath, applicationInfo.Name);
        }

        /// <summary>
        ///     Return the date and time of the last time the service checked for updates.
        /// </summary>
        /// <returns></returns>
        public DateTime GetLastCheck(ApplicationInfo applicationInfo)
        {
            // No busy check here either; this only reads the activity log file.
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            _Logger.Debug("Checking last update...");
            _Logger.ActivityNormal(applicationInfo.Name, "Checking last update...");

            // DateTime.MinValue is returned when no matching entry exists or the log cannot be
            // read or parsed.
            var lastCheck = DateTime.MinValue;
            try
            {
                // The match on appname is a prefix match, so an app named "Foo" also matches
                // entries written by "FooBar". A LogEntry without level, appname or message throws
                // NullReferenceException, and the catch below treats that like a missing log.
                var r =
                    XDocument.Load(TolerantXmlTextReader.Create(ServiceCfg.ApplicationData.ActivityLogPathName))
                        .Descendants("LogEntry")
                        .Where(n => n.Element("level").Value.Equals("Normal"))
                        .Where(n => n.Element("appname").Value.StartsWith(applicationInfo.Name))
                        .Where(n => n.Element("message").Value.Equals("Checking for updates"))
                        .Select(n => n.Descendants("timestamp"));
                // Each matching entry yields its timestamp descendants; the last timestamp of the
                // last match in document order is taken as the most recent check.
                if (r.Any()) // found at least one valid log entry for last check
                {
                    // Parsing uses the current culture, so the stored timestamp format must be
                    // readable under the service's culture.
                    lastCheck = DateTime.Parse(r.Last().Last().Value);
                }
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message);
                _Logger.ActivityNormal(applicationInfo.Name, "No entry found for Application Name: " + applicationInfo.Name);
            }
            _Logger.Debug("Last update check time: " + lastCheck);
            _Logger.ActivityNormal(applicationInfo.Name, "Last update check time: " + lastCheck);

            return lastCheck;
        }

        /// <summary>
        ///     Gets the returnable updates data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="proxyInfo">The proxyInfo</param>
        /// <param name="catalogLocation">The location of the update catalog.</param>
        /// <returns>Operation id</returns>
        public Guid GetApplicableUpdatesData(ApplicationInfo applicationInfo, ExpressionNode filter = null,
            ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            // Busy check comes before telemetry, so a rejected call sends no ping.
            ThrowIfOperationRunning();
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new GetPdkUpdates(_GlobalPluginManager, applicationInfo, catalogLocation, filter, proxyInfo));
        }

        /// <summary>
        ///     Gets the mandatory updates data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <returns>Operation id</returns>
        public Guid GetMandatoryUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            // Unlike the other Get*Updates calls, this one has no busy or reboot check, so it can
            // be started while another operation runs; the container decides what happens then.
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new GetPrescribedUpdates(applicationInfo, proxyInfo));
        }

        /// <summary>
        ///     Gets the applicable updates data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="proxyInfo">The proxyInfo.</param>
        /// <param name="catalogLocation">The location of the update catalog.</param>
        /// <returns>Operation id</returns>
        public Guid GetApplicableUpdatesIncludeIsvIgnoreData(ApplicationInfo applicationInfo, ExpressionNode filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            ThrowIfOperationRunning();
            // Passing false means a pending reboot raises RebootPendingException rather than
            // WaitingForRebootException.
            ThrowIfRebootPending(false);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return
                _OperationContainer.Start(new GetUpdatesIncludingIsvIgnore(_GlobalPluginManager,
                    applicationInfo,
                    catalogLocation, filter, proxyInfo));
        }

        /// <summary>
        /// Gets the applicable ISV updates data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">Proxy info</param>
        /// <returns>Operation id</returns>
        public Guid GetApplicableISVUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending(false);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new GetIsvUpdates(applicationInfo, proxyInfo));
        }

        /// <summary>
        ///     Downloads the updates data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The update components.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="catalogLocation">The location of the update catalog</param>
        /// <returns>Operation id</returns>
        public Guid DownloadUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents,
            ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            // No busy or reboot check; catalogLocation locates packages that name no base location.
            _Logger.ActivityNormal(applicationInfo.Name, "Downloading updates...");

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new DownloadOperation(applicationInfo, updateComponents, proxyInfo, catalogLocation));
        }

        /// <summary>
        ///     Applies the updates data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The update components.</param>
        /// <param name="rebootConsent">The reboot consent.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The location of the update catalog</param>
        /// <param name="extendedParameters">The extended parameters</param>
        /// <returns>Operation id </returns>
        public Guid ApplyUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents,
            bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null, bool overrideState = false)
        {
            _Logger.ActivityNormal(applicationInfo.Name, string.Format("Applying updates with reboot consent = {0}...",rebootConsent));
            // With overrideState true the call proceeds while the service is blocked, and the
            // container is also told to override; an unfinished operation still blocks it.
            ThrowIfOperationRunning(overrideState);
            // With reboot consent, a pending reboot raises WaitingForRebootException; without it,
            // RebootPendingException.
            ThrowIfRebootPending(rebootConsent);

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return
                _OperationContainer.Start(new ApplyUpdateOperation(applicationInfo, updateComponents, _GlobalPluginManager,
                    rebootConsent, proxyInfo, extendedParameters), overrideState);
        }

        /// <summary>
        ///     Applies a driver restore set.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="rebootConsent">The reboot consent.</param>
        /// <param name="proxyInfo">The proxy info</param>
        /// <param name="cabFilePath">Path to the cab file.</param>
        /// <returns>Operation id </returns>
        public Guid ApplyDriverRestore(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri cabFilePath = null)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending(rebootConsent);

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new AdrOperation(applicationInfo, rebootConsent, proxyInfo, cabFilePath));
        }

        /// <summary>
        ///     Applies a driver restore set.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="rebootConsent">The reboot consent.</param>
        /// <param name="proxyInfo">The proxy info</param>
        /// <param name="cabFilePath">Path to the cab file.</param>
        /// <param name="extendedParameters">The extended parameters</param>
        /// <returns>Operation id </returns>
        public Guid ApplyDriverRestoreExtParams(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri cabFilePath = null, Dictionary<string, object> extendedParameters = null)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending(rebootConsent);

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new AdrOperation(applicationInfo, rebootConsent, extendedParameters, proxyInfo, cabFilePath));
        }


        /// <summary>
        /// Applies ISV update data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The update components.</param>
        /// <param name="rebootConsent">if set to <c>true</c> [reboot consent].</param>
        /// <param name="proxyInfo">The proxy info</param>
        /// <returns>Operation id</returns>
        public Guid ApplyAndLockISVUpdates(ApplicationInfo applicationInfo, List<IsvDevice> updateComponents,
            bool rebootConsent = false, ProxyInfo proxyInfo = null)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending(rebootConsent);

            _Logger.ActivityNormal(applicationInfo.Name, "Applying and locking ISV updates...");

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return
                _OperationContainer.Start(new ApplyIsvUpdateOperation(applicationInfo, updateComponents, proxyInfo));
        }

        /// <summary>
        ///     Gets the pending install updates.
        /// </summary>
        /// <returns>Operation id id</returns>
        public PendingInstallUpdatesData GetPendingInstallUpdates(ApplicationInfo applicationInfo)
        {
            // Reads persisted data only, so a blocked service state is allowed.
            ThrowIfOperationRunning(true);
            ThrowIfRebootPending(false);

            PendingInstallUpdatesData pendingInstallUpdates;

            const string logMessage = "Get pending install updates";
            _Logger.ActivityNormal(applicationInfo.Name, logMessage);
            _Logger.Info(logMessage);

            pendingInstallUpdates = PersistentPendingInstallUpdate.Get();


            // The result of Get may be null; the count then logs as 0, and null is returned to the
            // caller.
            var resultLog = string.Format("found [{0}] updates",
                pendingInstallUpdates?.PendingInstallUpdates.Count ?? 0);
            _Logger.ActivityNormal(applicationInfo.Name, resultLog);
            _Logger.Info(resultLog);

            return pendingInstallUpdates;
        }

        /// <summary>
        ///     Gets the ISV components that should be ignored by the applicable or recommended updates.
        /// </summary>
        /// <returns>Operation id</returns>
        public List<ISVComponent> GetISVLocks()
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending(false);

            _Logger.Info(string.Format("Get ISV Locks [{0}", IgnoreList.IsvLocks.ToListString(", ")));

            return IgnoreList.IsvLocks;
        }

        /// <summary>
        ///     Unlocks an ISV component so it is no longer ignored by applicable and recommended updates.
        /// </summary>
        /// <param name="isvComponent">The ISV component that is being unlocked.</param>
        public void UnlockISVComponent(ISVComponent isvComponent)
        {
            ThrowIfOperationRunning();

            // The busy check runs first, so a busy service throws ServiceBusyException even for a
            // null argument.
            if (isvComponent == null)
            {
                throw new ArgumentNullException("isvComponent");
            }

            _Logger.Info(string.Format("Unlock ISV Component [{0}-{1}]", isvComponent.Description, isvComponent.Id));

            IgnoreList.RemoveIsvLock(isvComponent.Id);
        }

        /// <summary>
        ///     Unlocks ALL ISV components so none are ignored by applicable and recommended updates.
        /// </summary>
        public void UnlockAllISVComponents()
        {
            _Logger.Info("Unlock all ISV Locks");

            IgnoreList.RemoveAllIsvLocks();
        }

        public Guid IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo)
        {
            ThrowIfOperationRunning();

            _Logger.Info("Checking for Torritix Catalog Support.");

            return _OperationContainer.Start(new IsTorritixCatalogSupported(applicationInfo, proxyInfo));
        }

        #region operations

        /// <summary>
        ///     Gets the progress information for the currently running operation.
        /// </summary>
        /// <returns>Current operation progress</returns>
        public OperationProgress GetCurrentOperationProgress()
        {
            return _OperationContainer.GetProgress();
        }

        /// <summary>
        ///     Gets the progress information for the specified operation.
        /// </summary>
        /// <returns>Queried operation's progress</returns>
        public OperationProgress GetOperationProgress(Guid operationId)
        {
            return _OperationContainer.GetProgress(operationId);
        }

        /// <summary>
        ///     Gets the request information for the currently running operation.
        /// </summary>
        /// <returns>Current operation request</returns>
        public OperationRequest GetCurrentOperationRequest()
        {
            return _OperationContainer.GetRequest();
        }

        /// <summary>
        ///     Gets the results for the specified operation.
        /// </summary>
        /// <returns>Queried operation's result</returns>
        public OperationResult GetOperationResult(Guid operationId)
        {
            return _OperationContainer.GetResult(operationId);
        }

        /// <summary>
        ///     Cancels the operation currently running on the service.
        /// </summary>
        public void CancelCurrentOperation(ApplicationInfo applicationInfo)
        {
            _Logger.Info(string.Format("Operation canceled by {0}", applicationInfo.Name));
            _Logger.ActivityNormal(applicationInfo.Name, "Operation canceled");
            // Cancellation is requested by name; whether another client's operation can be
            // cancelled is decided by the container.
            _OperationContainer.Cancel(applicationInfo.Name);
        }

        #endregion operations

        #endregion public members

        #region helper methods

        private void ThrowIfOperationRunning(bool overrideState = false, [CallerMemberName] string methodName = null)
        {
            var serviceState = StateMonitorFactory.GetInstance();
            // A blocked service state is checked first; when it is blocked, the running-operation
            // check is skipped entirely, so overrideState only bypasses the blocked state.
            if (serviceState.IsBlocked)
            {
                if (!overrideState)
                {
                    throw new ServiceBusyException(
                        string.Format("Unable to execute method '{0}' while the service state is {1}", methodName,
                            serviceState.CurrentServiceState));
                }
            }
            else if (_OperationContainer.IsCompleted == false)
            {
                _Logger.Warn(string.Format("Unable to execute method '{0}' while an update operation is running", methodName));
                throw new ServiceBusyException(string.Format("Unable to execute method '{0}' while an update operation is running", methodName));
            }
        }

        private void ThrowIfRebootPending(bool rebootConsent, [CallerMemberName] string methodName = null)
        {
            // Compared with true so that a null IsRebootRequired counts as no pending reboot.
            if (_OperationContainer.IsRebootRequired == true)
            {
                if (rebootConsent)
                {
                    _Logger.Warn(string.Format("Unable to execute method '{0}' while waiting for reboot", methodName));
                    throw new WaitingForRebootException(
                        string.Format("Unable to execute method '{0}' while waiting for reboot", methodName));
                }
                else
                {
                    _Logger.Warn(string.Format("Unable to execute method '{0}' while there is a pending reboot", methodName));
                    throw new RebootPendingException(
                        string.Format("Unable to execute method '{0}' while there is a pending reboot", methodName));
                }
            }
        }

        private static void CheckAndSendOneTimeEventsIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            // Telemetry is only sent when the user has explicitly allowed it.
            if (!(applicationInfo.TelemetryConsent ?? false)) return;

            // The app ping runs before the ring check, so both can be sent on the same first call.
            CheckAndSendApplicationOneTimePingIfNeeded(applicationInfo, proxyInfo);
            CheckAndSendRingIdIfNeeded(applicationInfo, proxyInfo);
        }

        private static void CheckAndSendRingIdIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            // Ring Id has already been assigned
            var ringId = ServiceCfg.Eventing.RingId;
            // Any value of 0 or more means a ring was assigned before, so the ring event is sent
            // at most once per installation.
            if (ringId >= 0) return;

            var installDelayInDays = ServiceCfg.Settings.InstallDelayInDays;
            // A negative delay leaves the ring unassigned, so the check runs again on every call.
            if (installDelayInDays < 0) return;

            // Assign ring Id == 0 if installer delay is 0 else Id == 1
            ringId = (ConfigValue<int>) ((int) installDelayInDays == 0 ? 0 : 1);
            // The ring is stored before the event is sent, so if sending throws, it is never
            // retried.
            ServiceCfg.Eventing.RingId = ringId;

            // Send message to Platinum with ring Id
            var cacheLogPath = (string) Settings.General.TelemetryHoldingDirectory;
            WebProxy proxyHandler = ProxySelector.GetAutoSelectedWebProxy(new Uri("https://telemetry.example"),
                proxyInfo);

            using (var eventing = new PlatinumEventing(applicationInfo.Name, applicationInfo.Version, cacheLogPath,
                proxyHandler))
            {
                eventing.SendRingIdAssignedEvent(ringId.ToString());
            }

            _Logger.Info(string.Format("Ring ID {0} assigned.", ringId));
        }

        private static void CheckAndSendApplicationOneTimePingIfNeeded(ApplicationInfo applicationInfo,
            ProxyInfo proxyInfo = null)
        {
            // Deserialize the stored application info list and see if new app
            var appInfoList = new List<ApplicationInfo>();
            var serializedAppInfoList = ServiceCfg.Eventing.ClientApps;

            if (!string.IsNullOrWhiteSpace(serializedAppInfoList))
            {
                appInfoList = DeserializeApplicationInfoList(serializedAppInfoList);
            }

            // Contains uses ApplicationInfo's equality; the stored list is reloaded on every call.
            if (appInfoList.Contains(applicationInfo)) return;

            // New ApplicationInfo detected, so send one time ping and cache application name and version for future checks
            appInfoList.Add(applicationInfo);
            // The list is saved before the ping, so a failed send is not repeated for this client.
            ServiceCfg.Eventing.ClientApps = SerializeApplicationInfoList(appInfoList);

            var cacheLogPath = (string) Settings.General.TelemetryHoldingDirectory;
            var proxyHandler = ProxySelector.GetAutoSelectedWebProxy(new Uri("https://telemetry.example"), proxyInfo);

            using (var eventing = new PlatinumEventing(applicationInfo.Name, applicationInfo.Version, cacheLogPath, proxyHandler))
            {
                eventing.SendApplicationOneTimePing();
            }
            _Logger.Info(string.Format("New client detected: {0} {1}", applicationInfo.Name, applicationInfo.Version));
        }

        private static string SerializeApplicationInfoList(List<ApplicationInfo> applicationInfoList)
        {
            using (var memoryStream = new MemoryStream())
            {
                var dataContractJsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<ApplicationInfo>));

                dataContractJsonSerializer.WriteObject(memoryStream, applicationInfoList);
                var json = memoryStream.ToArray();

                // Written as UTF-8 text.
                return System.Text.Encoding.UTF8.GetString(json, 0, json.Length);
            }
        }

        private static List<ApplicationInfo> DeserializeApplicationInfoList(string jsonString)
        {
            // Read back as UTF-16 bytes, while SerializeApplicationInfoList writes UTF-8;
            // DataContractJsonSerializer detects either encoding.
            using (var memoryStream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(jsonString)))
            {
                var dataContractJsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<ApplicationInfo>));

                return (List<ApplicationInfo>)dataContractJsonSerializer.ReadObject(memoryStream);
            }
        }
        #endregion helper methods
    }
}
