/*
 * Wraps a WCF client for a Service OS host and offers each operation three ways: a blocking call,
 * an async void call that reports through callbacks, and a Task-returning call. Every call first
 * runs Init, which checks platform support and, when no connection exists, builds and starts a
 * ServiceOSWcfClient held in wcfClient; every error path sets wcfClient back to null so the next
 * call reconnects. A plain communication failure or a null reply clears the connection through
 * MethodCommException, and the method then calls itself again. Fault and action-not-supported
 * exceptions are mapped by HandleOperationExceptions into SDK exceptions, which are thrown or
 * handed to an exception callback. Private helpers turn the service's data contracts into
 * Snapshot, SnapshotEvent and result objects, and the callback form of CreateSnapshot registers a
 * ClientCallback that ServiceOSCallbackReturn completes when the service sends a notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Torritix.ServiceOS.Exceptions;

namespace Torritix.ServiceOS
{
    /// <summary>
    /// One instance owns one shared connection in wcfClient. Dispose stops it, and any later call
    /// builds a new one through Init, so the object stays usable after disposal.
    /// </summary>
    public class ServiceOSSvc : IServiceOSSvc, IDisposable
    {
        /// <summary>
        /// Current connection, or null when none exists. Init builds and starts one when it is
        /// null. MethodCommException, InitHandledException, each exception mapper and Dispose all
        /// reset it to null, which is what makes the next call reconnect.
        /// </summary>
        private ServiceOSWcfClient wcfClient = null;
        /// <summary>
        /// Pending registrations from the callback form of CreateSnapshot, completed and removed by
        /// ServiceOSCallbackReturn. Every access locks the list itself.
        /// </summary>
        private List<ClientCallback> clientCallbacks = null;
        /// <summary>
        /// Set to a DefaultLogger by the constructor and replaced by Setup.
        /// </summary>
        private ISDKLogger _logger;

        /// <summary>
        /// Creates no connection. The first API call connects through Init.
        /// </summary>
        public ServiceOSSvc()
        {
            clientCallbacks = new List<ClientCallback>();
            _logger = new DefaultLogger();
        }

        /// <summary>
        /// Replaces the logger for all later calls, including the logging done by Init, the
        /// exception mappers and the parsers' callers.
        /// </summary>
        public void Setup(ISDKLogger logger)
        {
            _logger = logger;
        }

        #region Public User API

        /// <summary>
        /// Service OS SDK version
        /// </summary>
        private readonly string SERVICE_VERSION = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Messages for the SDK exceptions raised by Init and the mappers. EX_UNHANDLED_EXCEPTION
        /// is used both for unexpected errors while connecting and for unexpected errors during an
        /// operation.
        /// </summary>
        private readonly string EX_SERVICE_NOT_AVAILABLE = "Service OS service is not available";
        private readonly string EX_UNAUTHORIZE_ACCESS = "Application is not authorize to call Service OS service";
        private readonly string EX_SYSTEM_NOT_SUPPORTED = "Service OS is not supported in current system";
        private readonly string EX_INSTANT_RESTORE_NOT_AVAILABLE = "Instant Restore feature is not available";
        private readonly string EX_METHOD_NOT_AVAILABLE = "Method is not supported by Service OS service";
        private readonly string EX_UNHANDLED_EXCEPTION = "Service OS Service connection throw unhandled exception";
        private readonly string EX_SERVICE_CRITICAL_FAILURE = "Service OS Service throw critical failure";

        /// <summary>
        /// Codes compared against FaultException&lt;ServiceException&gt;.Detail.Message in
        /// HandleOperationExceptions. The comparison uses string equality, so case and spelling
        /// must match exactly.
        /// </summary>
        private readonly string FAULTEX_SERVICE_CRITICAL_FAILURE = "SERVICE_CRITICAL_FAILURE";
        private readonly string FAULTEX_INSTANT_RESTORE_NOT_AVAILABLE = "INSTANT_RESTORE_NOT_AVAILABLE";
        private readonly string FAULTEX_UNAUTHORIZE_ACCESS = "UNAUTHORIZE_ACCESS";

        #region Sync API's
        /// <summary>
        /// Needs no connection and never calls Init. It returns the executing assembly's version,
        /// which is the same string Init passes to Start when it connects.
        /// </summary>
        public string GetSDKVersion()
        {
            _logger.Debug("GetSDKVersion returns " + SERVICE_VERSION);
            return SERVICE_VERSION;
        }

        /// <summary>
        /// Shows the pattern every blocking call follows. Init either returns true or throws,
        /// because no exception callback is passed. If wcfClient is null, the ?. chain yields null,
        /// and a null reply becomes a CommunicationException, so both cases take the reconnect
        /// path. ActionNotSupportedException and FaultException derive from CommunicationException,
        /// so the when filter leaves them to the general catch.
        /// </summary>
        public string GetServiceVersion()
        {
            Init();
            string result = string.Empty;
            try
            {
                result = wcfClient?.OSRecoverySvc.GetHostVersion();
                // A null host version is treated as a lost connection, not as a value to return.
                if (result == null) throw new CommunicationException();
                _logger.Debug("GetServiceVersion returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                // Clears wcfClient before the retry so that Init inside the recursive call
                // connects again. The retry's return value becomes this call's result.
                MethodCommException();
                result = GetServiceVersion();
            }
            catch (Exception ex)
            {
                // With no exception callback this always throws a mapped SDK exception. The return
                // below therefore runs only after a successful call or a successful retry.
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Asks the OS recovery endpoint to apply an OS reset and returns the service's boolean
        /// reply. result is a bool? so that a missing client or a missing reply shows up as null
        /// and takes the reconnect path.
        /// </summary>
        public bool ApplyOSReset()
        {
            Init();
            bool? result = false;
            try
            {
                result = wcfClient?.OSRecoverySvc.ApplyOSReset();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"ApplyOSReset returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = ApplyOSReset();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            // Every route that leaves result null either retries or throws first, so this line
            // only reads a value that came from the service.
            return result.Value;
        }

        /// <summary>
        /// Passes snapshotId unchanged to the instant restore endpoint, whereas the OS reset calls
        /// go through OSRecoverySvc. A retry sends the same id again.
        /// </summary>
        public bool ApplySnapshot(int snapshotId)
        {
            Init();
            bool? result = false;
            try
            {
                result = wcfClient?.InstantRestoreSvc.ApplySnapshot(snapshotId);
                if (result == null) throw new CommunicationException();
                _logger.Debug($"ApplySnapshot returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = ApplySnapshot(snapshotId);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// bSet is forwarded as is to the OS recovery endpoint. The starting value false is always
        /// overwritten by a completed call or a retry before it is returned.
        /// </summary>
        public bool SetNextBootToServiceOS(bool bSet)
        {
            Init();
            bool? result = false;
            try
            {
                result = wcfClient?.OSRecoverySvc.SetNextBootToServiceOS(bSet);
                if (result == null) throw new CommunicationException();
                _logger.Debug($"SetNextBootToServiceOS returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = SetNextBootToServiceOS(bSet);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Forwards description, force and ifNeededOnly, in that order, to the instant restore
        /// endpoint and returns its string reply. Unlike the callback form further down, this form
        /// adds no entry to clientCallbacks.
        /// </summary>
        public string CreateSnapshot(string description, bool force, bool ifNeededOnly)
        {
            Init();
            string result = string.Empty;
            try
            {
                result = wcfClient?.InstantRestoreSvc.CreateSnapshot(description, force, ifNeededOnly);
                if (result == null) throw new CommunicationException();
                _logger.Debug("CreateSnapshot returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = CreateSnapshot(description, force, ifNeededOnly);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Takes no arguments and returns the service's bool reply unchanged.
        /// </summary>
        public bool RecordNewEvents()
        {
            Init();
            bool? result = false;
            try
            {
                result = wcfClient?.InstantRestoreSvc.RecordNewEvents();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"RecordNewEvents returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = RecordNewEvents();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Returns the service's string reply. An empty string is a valid reply and is returned as
        /// is; only null triggers a reconnect.
        /// </summary>
        public string DeleteLatestSnapshot()
        {
            Init();
            string result = string.Empty;
            try
            {
                result = wcfClient?.InstantRestoreSvc.DeleteLatestSnapshot();
                if (result == null) throw new CommunicationException();
                _logger.Debug("DeleteLatestSnapshot returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = DeleteLatestSnapshot();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// The same enable value is written to the log next to the reply and is reused on a retry.
        /// </summary>
        public bool EnableInstantRestore(bool enable)
        {
            Init();
            bool? result = false;
            try
            {
                result = wcfClient?.InstantRestoreSvc.EnableInstantRestore(enable);
                if (result == null) throw new CommunicationException();
                _logger.Debug($"EnableInstantRestore({enable}) returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = EnableInstantRestore(enable);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// A parameterless reset request to the instant restore endpoint. Its bool reply is passed
        /// back unchanged.
        /// </summary>
        public bool ResetInstantRestore()
        {
            Init();
            bool? result = false;
            try
            {
                result = wcfClient?.InstantRestoreSvc.ResetInstantRestore();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"ResetInstantRestore returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = ResetInstantRestore();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Tries the newer GetApplySnapshotCompleteResult operation first and falls back to the
        /// string-based GetApplySnapshotResult when the service rejects the action. The catch
        /// filter here excludes only FaultException, so an ActionNotSupportedException is handled
        /// in that block instead of becoming NotSupportedMethodException. The method may return
        /// null, which means no snapshot has been applied.
        /// </summary>
        public ApplySnapshotResult GetApplySnapshotResult()
        {
            Init();
            ApplySnapshotResult result = null;
            try
            {
                result = ParseApplySnapshotResultData(wcfClient?.InstantRestoreSvc.GetApplySnapshotCompleteResult());
                // Null with a live client means the service had no apply result, and that null is
                // returned. Null with no client means the call never happened, so it becomes a
                // CommunicationException and leads to a reconnect.
                if (result == null && wcfClient == null) throw new CommunicationException();
            }
            catch (CommunicationException e) when (!(e is FaultException))
            {
                if (e is ActionNotSupportedException)
                {
                    // Drops the client that rejected the action and builds a fresh one before
                    // calling the fallback operation.
                    wcfClient = null;
                    Init();
                    _logger.Warn("GetApplySnapshotCompleteResult not supported, will use GetApplySnapshotResult.");
                    // The fallback reply is a string that ProcessGetApplySnapshotResult parses. A
                    // null reply gives a null result.
                    result = ProcessGetApplySnapshotResult(wcfClient?.InstantRestoreSvc.GetApplySnapshotResult());
                }

                // A null here after a plain communication failure goes to reconnect and retry; a
                // null from the fallback means no snapshot was ever applied.
                if (result == null && !(e is ActionNotSupportedException))
                {
                    // Clears the connection so that the recursive call reconnects and tries the
                    // complete-result operation first again.
                    MethodCommException();
                    result = GetApplySnapshotResult();
                }
            }
            catch (Exception ex)
            {
                // Faults, and anything else not handled above, are mapped and thrown here.
                HandleOperationExceptions(ex);
            }
            // Runs for every returned value, including null, which is logged as no snapshot ever
            // applied.
            LogLatestApplySnapshotResult(result);
            return result;
        }

        /// <summary>
        /// Integer queries use int? so that a null from a missing client can be detected. The value
        /// returned always comes from a completed service call, so 0 is returned only when the
        /// service sends 0.
        /// </summary>
        public int GetMaximumSnapshotsSpaceQuota()
        {
            Init();
            int? result = 0;
            try
            {
                result = wcfClient?.InstantRestoreSvc.GetMaximumSnapshotsSpaceQuota();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetMaximumSnapshotsSpaceQuota returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = GetMaximumSnapshotsSpaceQuota();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Same int? handling as the maximum query. The quota is returned in whatever unit the
        /// service reports, without conversion.
        /// </summary>
        public int GetMinimumSnapshotsSpaceQuota()
        {
            Init();
            int? result = 0;
            try
            {
                result = wcfClient?.InstantRestoreSvc.GetMinimumSnapshotsSpaceQuota();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetMinimumSnapshotsSpaceQuota returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = GetMinimumSnapshotsSpaceQuota();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Returns the service's recommended quota without checking it against the minimum or
        /// maximum queries.
        /// </summary>
        public int GetRecommendedSnapshotsSpaceQuota()
        {
            Init();
            int? result = 0;
            try
            {
                result = wcfClient?.InstantRestoreSvc.GetRecommendedSnapshotsSpaceQuota();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetRecommendedSnapshotsSpaceQuota returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = GetRecommendedSnapshotsSpaceQuota();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// The count is a separate service call and is not derived from ListSnapshots.
        /// </summary>
        public int GetSnapshotsCount()
        {
            Init();
            int? result = 0;
            try
            {
                result = wcfClient?.InstantRestoreSvc.GetSnapshotsCount();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetSnapshotsCount returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = GetSnapshotsCount();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Used space is returned as the service's int, with no comparison against the quota
        /// values.
        /// </summary>
        public int GetSnapshotsUsedSpace()
        {
            Init();
            int? result = 0;
            try
            {
                result = wcfClient?.InstantRestoreSvc.GetSnapshotsUsedSpace();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetSnapshotsUsedSpace returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = GetSnapshotsUsedSpace();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Reads the enabled state that EnableInstantRestore changes.
        /// </summary>
        public bool IsInstantRestoreEnabled()
        {
            Init();
            bool? result = false;
            try
            {
                result = wcfClient?.InstantRestoreSvc.IsInstantRestoreEnabled();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"IsInstantRestoreEnabled returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = IsInstantRestoreEnabled();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Converts the reply through ParseSnapshotStatusResultData, which turns a null reply into
        /// a default result rather than null. The log line prints Status through the enum's
        /// ToString.
        /// </summary>
        public SnapshotCreationStatusResult SnapshotCreationFeatureStatus()
        {
            Init();
            SnapshotCreationStatusResult result = new SnapshotCreationStatusResult();
            try
            {
                result = ParseSnapshotStatusResultData(wcfClient?.InstantRestoreSvc.SnapshotCreationFeatureStatus());
                if (result == null) throw new CommunicationException();
                _logger.Debug("SnapshotCreationFeatureStatus returned " + result.Status.ToString());
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = SnapshotCreationFeatureStatus();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// The array reply is mapped element by element by ParseSnapshotData. A null array becomes
        /// an empty list, and a null element becomes a Snapshot with default fields.
        /// </summary>
        public List<Snapshot> ListSnapshots()
        {
            Init();
            List<Snapshot> result = new List<Snapshot>();
            try
            {
                result = ParseSnapshotData(wcfClient?.InstantRestoreSvc.ListSnapshots());
                if (result == null) throw new CommunicationException();
                _logger.Debug($"ListSnapshots returned {result.Count} snapshots");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = ListSnapshots();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Reads the current quota, which is the value SetSnapshotsSpaceQuota changes.
        /// </summary>
        public int GetSnapshotsSpaceQuota()
        {
            Init();
            int? result = 0;
            try
            {
                result = wcfClient?.InstantRestoreSvc.GetSnapshotsSpaceQuota();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetSnapshotsSpaceQuota returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = GetSnapshotsSpaceQuota();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// quota is sent without any range check here. The service's string reply is returned as
        /// is, so any validation message comes from the service.
        /// </summary>
        public string SetSnapshotsSpaceQuota(int quota)
        {
            Init();
            string result = string.Empty;
            try
            {
                result = wcfClient?.InstantRestoreSvc.SetSnapshotsSpaceQuota(quota);
                if (result == null) throw new CommunicationException();
                _logger.Debug("SetSnapshotsSpaceQuota returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = SetSnapshotsSpaceQuota(quota);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// The creation mode is returned as the raw string from the service and is not parsed
        /// further.
        /// </summary>
        public string GetSnapshotsCreationMode()
        {
            Init();
            string result = string.Empty;
            try
            {
                result = wcfClient?.InstantRestoreSvc.GetSnapshotsCreationMode();
                if (result == null) throw new CommunicationException();
                _logger.Debug("GetSnapshotsCreationMode returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = GetSnapshotsCreationMode();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }
        #endregion

        #region Async API's

        /// <summary>
        /// Callback form. Init receives the callback, so a connection failure is reported through
        /// exceptionCallback and the method returns without calling the service. Results go to
        /// resultCallback together with the caller's context. On a communication failure the method
        /// starts itself again as a new async void call, and this call ends without waiting for it.
        /// Callers cannot await this method and learn the outcome only through the callbacks.
        /// </summary>
        public async void GetServiceVersion(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.OSRecoverySvc.GetHostVersionAsync();
                    string result = await task;
                    // A null version string is treated as a communication failure and is not
                    // delivered.
                    if (result == null) throw new CommunicationException();
                    _logger.Debug("GetServiceVersion returned " + result);
                    // resultCallback is optional. When it is null the result is only logged.
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                       !(e is FaultException))
                {
                    MethodCommException();
                    // Not awaited: the retry is an independent async void call that delivers to
                    // the same callbacks and context.
                    GetServiceVersion(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of the blocking pattern. Because the method is async, exceptions from Init or
        /// the mappers are stored in the returned Task rather than thrown directly. The retry is
        /// awaited, so its value becomes this task's result.
        /// </summary>
        public async Task<string> GetServiceVersionAsync()
        {
            Init();
            string result = string.Empty;
            try
            {
                result = await wcfClient?.OSRecoverySvc.GetHostVersionAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug("GetServiceVersion returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await GetServiceVersionAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// The reply is unwrapped with .Value before the callback, so subscribers receive a plain
        /// bool.
        /// </summary>
        public async void ApplyOSReset(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.OSRecoverySvc.ApplyOSResetAsync();
                    bool? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"ApplyOSReset returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                  !(e is FaultException))
                {
                    MethodCommException();
                    ApplyOSReset(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of ApplyOSReset. The await is inside the try, so exceptions from the service
        /// call reach the same catch clauses as in the blocking form.
        /// </summary>
        public async Task<bool> ApplyOSResetAsync()
        {
            Init();
            bool? result = false;
            try
            {
                result = await wcfClient?.OSRecoverySvc.ApplyOSResetAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"ApplyOSReset returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await ApplyOSResetAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// snapshotId is kept for the retry call, which goes through Init again and sends the same
        /// id.
        /// </summary>
        public async void ApplySnapshot(int snapshotId, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.ApplySnapshotAsync(snapshotId);
                    bool? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"ApplySnapshot returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                 !(e is FaultException))
                {
                    MethodCommException();
                    ApplySnapshot(snapshotId, context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Returns the service's bool for applying snapshotId. Faults surface as the mapped SDK
        /// exception on the task.
        /// </summary>
        public async Task<bool> ApplySnapshotAsync(int snapshotId)
        {
            Init();
            bool? result = false;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.ApplySnapshotAsync(snapshotId);
                if (result == null) throw new CommunicationException();
                _logger.Debug($"ApplySnapshot returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await ApplySnapshotAsync(snapshotId);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Follows the shared callback flow. bSet is forwarded unchanged on a retry.
        /// </summary>
        public async void SetNextBootToServiceOS(bool bSet, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.OSRecoverySvc.SetNextBootToServiceOSAsync(bSet);
                    bool? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"SetNextBootToServiceOS returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                  !(e is FaultException))
                {
                    MethodCommException();
                    SetNextBootToServiceOS(bSet, context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Awaits SetNextBootToServiceOSAsync on the OS recovery endpoint and returns the unwrapped
        /// bool.
        /// </summary>
        public async Task<bool> SetNextBootToServiceOSAsync(bool bSet)
        {
            Init();
            bool? result = false;
            try
            {
                result = await wcfClient?.OSRecoverySvc.SetNextBootToServiceOSAsync(bSet);
                if (result == null) throw new CommunicationException();
                _logger.Debug($"SetNextBootToServiceOS returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await SetNextBootToServiceOSAsync(bSet);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Registers the caller's callbacks before sending the request, so a notification that
        /// arrives while the reply is still pending can already be matched. resultCallback can
        /// therefore be invoked twice for one call: once here with the immediate reply, and once
        /// more from ServiceOSCallbackReturn for the same context.
        /// </summary>
        public async void CreateSnapshot(string description, bool force, bool ifNeededOnly, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    // The service reports the finished snapshot later through OnServiceNotifyResult;
                    // ServiceOSCallbackReturn hands that to this entry.
                    lock (clientCallbacks) clientCallbacks.Add(new ClientCallback(context, resultCallback, exceptionCallback));
                    var task = wcfClient?.InstantRestoreSvc.CreateSnapshotAsync(description, force, ifNeededOnly);
                    string result = await task;
                    _logger.Debug("CreateSnapshot returned " + result);
                    // The immediate reply goes to the caller first. The entry in clientCallbacks
                    // stays until ServiceOSCallbackReturn finds it and removes it.
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                 !(e is FaultException))
                {
                    MethodCommException();
                    CreateSnapshot(description, force, ifNeededOnly, context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// The Task form adds no clientCallbacks entry and returns only the immediate string reply.
        /// </summary>
        public async Task<string> CreateSnapshotAsync(string description, bool force, bool ifNeededOnly)
        {
            Init();
            string result = string.Empty;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.CreateSnapshotAsync(description, force, ifNeededOnly);
                if (result == null) throw new CommunicationException();
                _logger.Debug("CreateSnapshot returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await CreateSnapshotAsync(description, force, ifNeededOnly);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Receives the service's bool for recording new events and passes it on through
        /// resultCallback.
        /// </summary>
        public async void RecordNewEvents(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.RecordNewEventsAsync();
                    bool? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"RecordNewEvents returned {result}");
                    // Passes the bool? itself rather than result.Value. Boxing a non-null bool?
                    // yields a boxed bool, so the callback still receives a bool object.
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    RecordNewEvents(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form. A retry reconnects through Init, and its value becomes the task's result.
        /// </summary>
        public async Task<bool> RecordNewEventsAsync()
        {
            Init();
            bool? result = false;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.RecordNewEventsAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"RecordNewEvents returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await RecordNewEventsAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// The string reply is delivered to resultCallback with the caller's context after it has
        /// been logged.
        /// </summary>
        public async void DeleteLatestSnapshot(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.DeleteLatestSnapshotAsync();
                    string result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug("DeleteLatestSnapshot returned " + result);
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    DeleteLatestSnapshot(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Awaits the deletion reply. An empty string is returned as is; only null triggers a
        /// reconnect.
        /// </summary>
        public async Task<string> DeleteLatestSnapshotAsync()
        {
            Init();
            string result = string.Empty;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.DeleteLatestSnapshotAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug("DeleteLatestSnapshot returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await DeleteLatestSnapshotAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Logs enable together with the reply before the callback, in the same way as the blocking
        /// form.
        /// </summary>
        public async void EnableInstantRestore(bool enable, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.EnableInstantRestoreAsync(enable);
                    bool? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"EnableInstantRestore({enable}) returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    EnableInstantRestore(enable, context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of EnableInstantRestore. The argument is reused when the call is retried.
        /// </summary>
        public async Task<bool> EnableInstantRestoreAsync(bool enable)
        {
            Init();
            bool? result = false;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.EnableInstantRestoreAsync(enable);
                if (result == null) throw new CommunicationException();
                _logger.Debug($"EnableInstantRestore({enable}) returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await EnableInstantRestoreAsync(enable);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Delivers the unwrapped bool of the reset request to resultCallback.
        /// </summary>
        public async void ResetInstantRestore(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.ResetInstantRestoreAsync();
                    bool? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"ResetInstantRestore returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    ResetInstantRestore(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of ResetInstantRestore. Mapped SDK exceptions surface on the returned task.
        /// </summary>
        public async Task<bool> ResetInstantRestoreAsync()
        {
            Init();
            bool? result = false;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.ResetInstantRestoreAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"ResetInstantRestore returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await ResetInstantRestoreAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Callback form of the two-operation lookup. The fallback call has its own try, so its
        /// errors are mapped and reported before the method returns. If Init fails while
        /// reconnecting for the fallback, that failure has already been sent to exceptionCallback
        /// and nothing else is delivered.
        /// </summary>
        public async void GetApplySnapshotResult(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                ApplySnapshotResult result = null;
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.GetApplySnapshotCompleteResultAsync();
                    result = ParseApplySnapshotResultData(await task);
                    // Same rule as the blocking form: null with no client means reconnect, and
                    // null with a client is a real absence of a result, which is delivered.
                    if (result == null && wcfClient == null) throw new CommunicationException();
                    LogLatestApplySnapshotResult(result);
                    // The delivered value may be null, meaning no snapshot has been applied.
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is FaultException))
                {
                    if (e is ActionNotSupportedException)
                    {
                        wcfClient = null;
                        if (!Init(context, exceptionCallback)) return;
                        _logger.Warn("GetApplySnapshotCompleteResultAsync not supported, will use GetApplySnapshotResultAsync.");
                        try
                        {
                            var task = wcfClient?.InstantRestoreSvc.GetApplySnapshotResultAsync();
                            result = ProcessGetApplySnapshotResult(await task);
                        }
                        catch (Exception ex)
                        {
                            HandleOperationExceptions(ex, context, exceptionCallback);
                            // Returning here keeps the shared code below from delivering a second
                            // outcome after the exception callback.
                            return;
                        }
                    }

                    // Reached after the fallback or after a plain communication failure. Null
                    // after a communication failure means retry; otherwise the result is delivered.
                    if (result == null && !(e is ActionNotSupportedException))
                    {
                        MethodCommException();
                        // The retry is started without awaiting it and delivers through the same
                        // callbacks.
                        GetApplySnapshotResult(context, resultCallback, exceptionCallback);
                    }
                    else
                    {
                        LogLatestApplySnapshotResult(result);
                        // Delivers the fallback result, or a null result after a reconnect that
                        // found nothing to report.
                        resultCallback?.Invoke(context, result);
                    }
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form that mirrors the blocking GetApplySnapshotResult. The fallback reply is
        /// awaited inside the catch block.
        /// </summary>
        public async Task<ApplySnapshotResult> GetApplySnapshotResultAsync()
        {
            Init();
            ApplySnapshotResult result = null;
            try
            {
                var task = wcfClient?.InstantRestoreSvc.GetApplySnapshotCompleteResultAsync();
                result = ParseApplySnapshotResultData(await task);
                // A null parse with a live client is kept as the result. With no client, the null
                // becomes a reconnect.
                if (result == null && wcfClient == null) throw new CommunicationException();
            }
            catch (CommunicationException e) when (!(e is FaultException))
            {
                if (e is ActionNotSupportedException)
                {
                    // Replaces the client that rejected the complete-result action before the
                    // string-based fallback is called.
                    wcfClient = null;
                    Init();
                    _logger.Warn("GetApplySnapshotCompleteResultAsync not supported, will use GetApplySnapshotResultAsync.");
                    var task = wcfClient?.InstantRestoreSvc.GetApplySnapshotResultAsync();
                    result = ProcessGetApplySnapshotResult(await task);
                }

                // After the fallback, the exception type stops any retry, so a null fallback
                // result is returned as is.
                if (result == null && !(e is ActionNotSupportedException))
                {
                    MethodCommException();
                    result = await GetApplySnapshotResultAsync();
                }
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            // Logs the outcome, including the null case, before the task completes.
            LogLatestApplySnapshotResult(result);
            return result;
        }

        /// <summary>
        /// Callback form of the maximum quota query. The int is unwrapped before it is delivered.
        /// </summary>
        public async void GetMaximumSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.GetMaximumSnapshotsSpaceQuotaAsync();
                    int? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"GetMaximumSnapshotsSpaceQuota returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                  !(e is FaultException))
                {
                    MethodCommException();
                    GetMaximumSnapshotsSpaceQuota(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form. The returned int always comes from a completed service call or from a retry.
        /// </summary>
        public async Task<int> GetMaximumSnapshotsSpaceQuotaAsync()
        {
            Init();
            int? result = 0;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.GetMaximumSnapshotsSpaceQuotaAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetMaximumSnapshotsSpaceQuota returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await GetMaximumSnapshotsSpaceQuotaAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Callback form of the minimum quota query. A null reply leads to a new call instead of a
        /// delivery.
        /// </summary>
        public async void GetMinimumSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.GetMinimumSnapshotsSpaceQuotaAsync();
                    int? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"GetMinimumSnapshotsSpaceQuota returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    GetMinimumSnapshotsSpaceQuota(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of the minimum quota query. Errors surface as mapped SDK exceptions on the
        /// task.
        /// </summary>
        public async Task<int> GetMinimumSnapshotsSpaceQuotaAsync()
        {
            Init();
            int? result = 0;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.GetMinimumSnapshotsSpaceQuotaAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetMinimumSnapshotsSpaceQuota returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await GetMinimumSnapshotsSpaceQuotaAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Callback form of the recommended quota query. The value is delivered unchanged.
        /// </summary>
        public async void GetRecommendedSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.GetRecommendedSnapshotsSpaceQuotaAsync();
                    int? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"GetRecommendedSnapshotsSpaceQuota returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                 !(e is FaultException))
                {
                    MethodCommException();
                    GetRecommendedSnapshotsSpaceQuota(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of the recommended quota query. A retry's value becomes the task's result.
        /// </summary>
        public async Task<int> GetRecommendedSnapshotsSpaceQuotaAsync()
        {
            Init();
            int? result = 0;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.GetRecommendedSnapshotsSpaceQuotaAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetRecommendedSnapshotsSpaceQuota returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await GetRecommendedSnapshotsSpaceQuotaAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Callback form of the snapshot count. The plain int goes to resultCallback.
        /// </summary>
        public async void GetSnapshotsCount(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.GetSnapshotsCountAsync();
                    int? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"GetSnapshotsCount returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    GetSnapshotsCount(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of the snapshot count. It uses the same int? null check as the blocking form.
        /// </summary>
        public async Task<int> GetSnapshotsCountAsync()
        {
            Init();
            int? result = 0;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.GetSnapshotsCountAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetSnapshotsCount returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await GetSnapshotsCountAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Callback form of the used-space query. A communication failure starts a new call that is
        /// not awaited.
        /// </summary>
        public async void GetSnapshotsUsedSpace(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.GetSnapshotsUsedSpaceAsync();
                    int? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"GetSnapshotsUsedSpace returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    GetSnapshotsUsedSpace(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of the used-space query.
        /// </summary>
        public async Task<int> GetSnapshotsUsedSpaceAsync()
        {
            Init();
            int? result = 0;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.GetSnapshotsUsedSpaceAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetSnapshotsUsedSpace returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await GetSnapshotsUsedSpaceAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Callback form of the enabled-state query. The bool is unwrapped before delivery.
        /// </summary>
        public async void IsInstantRestoreEnabled(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.IsInstantRestoreEnabledAsync();
                    bool? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"IsInstantRestoreEnabled returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    IsInstantRestoreEnabled(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of the enabled-state query.
        /// </summary>
        public async Task<bool> IsInstantRestoreEnabledAsync()
        {
            Init();
            bool? result = false;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.IsInstantRestoreEnabledAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"IsInstantRestoreEnabled returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await IsInstantRestoreEnabledAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Callback form. The parsed status object is delivered, not the raw data contract, and its
        /// Status is logged through the enum's ToString.
        /// </summary>
        public async void SnapshotCreationFeatureStatus(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.SnapshotCreationFeatureStatusAsync();
                    SnapshotCreationStatusResult result = ParseSnapshotStatusResultData(await task);
                    if (result == null) throw new CommunicationException();
                    _logger.Debug("SnapshotCreationFeatureStatus returned " + result.Status.ToString());
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    SnapshotCreationFeatureStatus(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of the status query. The raw reply is parsed after the await, so a missing
        /// reply becomes a default status object.
        /// </summary>
        public async Task<SnapshotCreationStatusResult> SnapshotCreationFeatureStatusAsync()
        {
            Init();
            SnapshotCreationStatusResult result = new SnapshotCreationStatusResult();
            try
            {
                var task = wcfClient?.InstantRestoreSvc.SnapshotCreationFeatureStatusAsync();
                result = ParseSnapshotStatusResultData(await task);
                if (result == null) throw new CommunicationException();
                _logger.Debug("SnapshotCreationFeatureStatus returned " + result.Status.ToString());
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await SnapshotCreationFeatureStatusAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Callback form. The delivered list holds converted Snapshot objects, and its Count is
        /// logged first.
        /// </summary>
        public async void ListSnapshots(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.ListSnapshotsAsync();
                    List<Snapshot> result = ParseSnapshotData(await task);
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"ListSnapshots returned {result.Count} snapshots");
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                !(e is FaultException))
                {
                    MethodCommException();
                    ListSnapshots(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of ListSnapshots. The starting empty list is replaced by the parsed reply.
        /// </summary>
        public async Task<List<Snapshot>> ListSnapshotsAsync()
        {
            Init();
            List<Snapshot> result = new List<Snapshot>();
            try
            {
                var task = wcfClient?.InstantRestoreSvc.ListSnapshotsAsync();
                result = ParseSnapshotData(await task);
                if (result == null) throw new CommunicationException();
                _logger.Debug($"ListSnapshots returned {result.Count} snapshots");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await ListSnapshotsAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Callback form of the current quota query.
        /// </summary>
        public async void GetSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.GetSnapshotsSpaceQuotaAsync();
                    int? result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug($"GetSnapshotsSpaceQuota returned {result}");
                    resultCallback?.Invoke(context, result.Value);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                 !(e is FaultException))
                {
                    MethodCommException();
                    GetSnapshotsSpaceQuota(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of the current quota query.
        /// </summary>
        public async Task<int> GetSnapshotsSpaceQuotaAsync()
        {
            Init();
            int? result = 0;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.GetSnapshotsSpaceQuotaAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug($"GetSnapshotsSpaceQuota returned {result}");
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await GetSnapshotsSpaceQuotaAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result.Value;
        }

        /// <summary>
        /// Callback form. quota is forwarded unchanged, and the service's reply text is delivered.
        /// </summary>
        public async void SetSnapshotsSpaceQuota(int quota, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.SetSnapshotsSpaceQuotaAsync(quota);
                    string result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug("SetSnapshotsSpaceQuota returned " + result);
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                 !(e is FaultException))
                {
                    MethodCommException();
                    SetSnapshotsSpaceQuota(quota, context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of SetSnapshotsSpaceQuota. A retry resends the same quota.
        /// </summary>
        public async Task<string> SetSnapshotsSpaceQuotaAsync(int quota)
        {
            Init();
            string result = string.Empty;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.SetSnapshotsSpaceQuotaAsync(quota);
                if (result == null) throw new CommunicationException();
                _logger.Debug("SetSnapshotsSpaceQuota returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await SetSnapshotsSpaceQuotaAsync(quota);
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Callback form. The raw mode string is delivered.
        /// </summary>
        public async void GetSnapshotsCreationMode(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            if (Init(context, exceptionCallback))
            {
                try
                {
                    var task = wcfClient?.InstantRestoreSvc.GetSnapshotsCreationModeAsync();
                    string result = await task;
                    if (result == null) throw new CommunicationException();
                    _logger.Debug("GetSnapshotsCreationMode returned " + result);
                    resultCallback?.Invoke(context, result);
                }
                catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                 !(e is FaultException))
                {
                    MethodCommException();
                    GetSnapshotsCreationMode(context, resultCallback, exceptionCallback);
                }
                catch (Exception ex)
                {
                    HandleOperationExceptions(ex, context, exceptionCallback);
                }
            }
        }

        /// <summary>
        /// Task form of GetSnapshotsCreationMode.
        /// </summary>
        public async Task<string> GetSnapshotsCreationModeAsync()
        {
            Init();
            string result = string.Empty;
            try
            {
                result = await wcfClient?.InstantRestoreSvc.GetSnapshotsCreationModeAsync();
                if (result == null) throw new CommunicationException();
                _logger.Debug("GetSnapshotsCreationMode returned " + result);
            }
            catch (CommunicationException e) when (!(e is ActionNotSupportedException) &&
                                                   !(e is FaultException))
            {
                MethodCommException();
                result = await GetSnapshotsCreationModeAsync();
            }
            catch (Exception ex)
            {
                HandleOperationExceptions(ex);
            }
            return result;
        }

        #endregion


        #endregion

        #region Dispose
        /// <summary>
        /// Stops the current connection if there is one. The instance stays usable, because the
        /// next API call finds wcfClient null and reconnects through Init. Pending entries in
        /// clientCallbacks are left in place.
        /// </summary>
        public void Dispose()
        {
            if (wcfClient != null)
            {
                wcfClient.Stop();
                wcfClient = null;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Serialises the body of Init, so two calls that both find wcfClient null do not both
        /// build and start a client.
        /// </summary>
        private readonly System.Object initLock = new System.Object();
        /// <summary>
        /// Returns true when a client already exists or was just started. Otherwise it reports the
        /// failure through InitHandledException, which throws when exceptionCallback is null, so
        /// only callers that pass a callback ever see false. The platform check runs on every call,
        /// before an existing client is reused.
        /// </summary>
        private bool Init(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            lock (initLock)
            {
                // An unsupported platform is reported with NotSupportedSystemException before any
                // connection is attempted.
                if (!Utils.IsServiceOSSupported())
                {
                    var ex = new NotSupportedSystemException(EX_SYSTEM_NOT_SUPPORTED);
                    InitHandledException(context, exceptionCallback, ex);
                    return false;
                }
                try
                {

                    if (wcfClient == null)
                    {
                        // The client gets ServiceOSCallbackReturn as its notification handler.
                        // This is how CreateSnapshot completions reach clientCallbacks.
                        wcfClient =
                            new ServiceOSWcfClient(
                                new ServiceOSWcfCallback.ServiceOSNotifyResultHandler(ServiceOSCallbackReturn));
                        // Start receives the SDK version string. If it throws, wcfClient already
                        // holds the new client, and the catch clauses below clear it through
                        // InitHandledException.
                        wcfClient?.Start(SERVICE_VERSION);
                    }
                    return true;
                }
                catch (EndpointNotFoundException)
                {
                    // Raised when WCF finds no endpoint to connect to.
                    var ex = new ServiceNotAvailableException(EX_SERVICE_NOT_AVAILABLE);
                    InitHandledException(context, exceptionCallback, ex);
                }
                catch (System.ServiceModel.Security.SecurityAccessDeniedException)
                {
                    // Fully qualified because the SDK's own UnauthorizedAccessException in the
                    // Exceptions namespace would otherwise clash with
                    // System.UnauthorizedAccessException, which using System brings into scope.
                    var ex = new Exceptions.UnauthorizedAccessException(EX_UNAUTHORIZE_ACCESS);
                    InitHandledException(context, exceptionCallback, ex);
                }
                catch (System.Exception ex)
                {
                    // Logs the original message and stack trace before replacing the exception
                    // with a generic ServiceNotAvailableException.
                    _logger.Fatal(ex.Message + ": " + ex.StackTrace);
                    var sdkEx = new ServiceNotAvailableException(EX_UNHANDLED_EXCEPTION);
                    InitHandledException(context, exceptionCallback, sdkEx);
                }
                // Reached only when a callback was given, since InitHandledException throws
                // otherwise.
                return false;
            }
        }

        /// <summary>
        /// The order of the checks matters. FaultException&lt;ServiceException&gt; derives from
        /// FaultException, so the detail-code checks must come first, or every typed fault would be
        /// reported as service-not-available. Example: a fault whose Detail.Message is
        /// INSTANT_RESTORE_NOT_AVAILABLE becomes InstantRestoreNotAvailableException, while a fault
        /// with any other code falls to the plain FaultException branch. Each branch clears
        /// wcfClient and then either throws or calls exceptionCallback.
        /// </summary>
        private void HandleOperationExceptions(Exception ex, object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            if (ex is FaultException<ServiceException> && ((FaultException<ServiceException>)ex).Detail.Message == FAULTEX_SERVICE_CRITICAL_FAILURE)
            {
                ServiceCriticalFailureException(context, exceptionCallback);
            }
            else if (ex is FaultException<ServiceException> && ((FaultException<ServiceException>)ex).Detail.Message == FAULTEX_INSTANT_RESTORE_NOT_AVAILABLE)
            {
                MethodInstantRestoreNotAvailableException(context, exceptionCallback);
            }
            else if (ex is FaultException)
            {
                // Any other fault, typed or untyped, is reported as the service not being
                // available.
                MethodServiceNotAvailableException(context, exceptionCallback);
            }
            else if (ex is ActionNotSupportedException)
            {
                // The service did not recognise the requested operation, and this is reported as
                // NotSupportedMethodException.
                MethodNotSupportedException(context, exceptionCallback);
            }
            else
            {
                // Everything else, such as a null reference or a timeout that is not a
                // CommunicationException, ends up here.
                MethodUnhandledException(ex, context, exceptionCallback);
            }
        }

        /// <summary>
        /// Clears wcfClient so a failed or half-started client is not reused, then logs. It throws
        /// sdkEx when there is no callback; with a callback it reports and returns normally, so
        /// that Init can return false.
        /// </summary>
        private void InitHandledException(object context, ServiceOSExceptionCallback exceptionCallback, Exception sdkEx)
        {
            wcfClient = null;
            _logger.Error("sdkEx: " + sdkEx.Message);
            if (exceptionCallback == null)
            {
                throw sdkEx;
            }
            exceptionCallback.Invoke(context, sdkEx);
        }

        /// <summary>
        /// Logs the original exception with its stack trace, then replaces it with an
        /// InstantRestoreNotAvailableException carrying the unhandled-exception message. The
        /// original type and message appear only in the log.
        /// </summary>
        private void MethodUnhandledException(Exception ex, object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Fatal(ex.Message + ": " + ex.StackTrace);
            wcfClient = null;
            var sdkEx = new InstantRestoreNotAvailableException(EX_UNHANDLED_EXCEPTION);
            if (exceptionCallback == null)
            {
                throw sdkEx;
            }
            exceptionCallback.Invoke(context, sdkEx);
        }

        /// <summary>
        /// Logs, clears the connection and raises NotSupportedMethodException, or passes it to the
        /// callback.
        /// </summary>
        private void MethodNotSupportedException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Error(EX_METHOD_NOT_AVAILABLE);
            wcfClient = null;
            var sdkEx = new NotSupportedMethodException(EX_METHOD_NOT_AVAILABLE);
            if (exceptionCallback == null)
            {
                throw sdkEx;
            }
            exceptionCallback.Invoke(context, sdkEx);
        }

        /// <summary>
        /// Same effect as the other mappers, with the callback check written the other way round: a
        /// callback receives the exception, otherwise it is thrown.
        /// </summary>
        private void MethodServiceNotAvailableException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Error(EX_SERVICE_NOT_AVAILABLE);
            wcfClient = null;
            var sdkEx = new ServiceNotAvailableException(EX_SERVICE_NOT_AVAILABLE);
            if (exceptionCallback != null)
            {
                exceptionCallback.Invoke(context, sdkEx);
            }
            else
            {
                throw sdkEx;
            }
        }

        /// <summary>
        /// Used for a typed fault carrying the instant-restore-not-available code. It raises
        /// InstantRestoreNotAvailableException.
        /// </summary>
        private void MethodInstantRestoreNotAvailableException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Error(EX_INSTANT_RESTORE_NOT_AVAILABLE);
            wcfClient = null;
            var sdkEx = new InstantRestoreNotAvailableException(EX_INSTANT_RESTORE_NOT_AVAILABLE);
            if (exceptionCallback == null)
            {
                throw sdkEx;
            }
            exceptionCallback.Invoke(context, sdkEx);
        }

        /// <summary>
        /// Used for a typed fault carrying the critical-failure code. It clears the connection and
        /// raises ServiceCriticalFailureException or passes it to the callback.
        /// </summary>
        private void ServiceCriticalFailureException(object context = null, ServiceOSExceptionCallback exceptionCallback = null)
        {
            _logger.Error(EX_SERVICE_CRITICAL_FAILURE);
            wcfClient = null;
            var sdkEx = new ServiceCriticalFailureException(EX_SERVICE_CRITICAL_FAILURE);
            if (exceptionCallback != null)
            {
                exceptionCallback.Invoke(context, sdkEx);
            }
            else
            {
                throw sdkEx;
            }
        }

        /// <summary>
        /// Only logs and clears the connection; no exception is raised. The caller then retries,
        /// and Init in that retry reconnects.
        /// </summary>
        private void MethodCommException()
        {
            _logger.Warn("Current connection not valid, will try to reconnect to server");
            wcfClient = null;
        }


        /// <summary>
        /// Runs when the service sends a notification. It finds the first registered entry whose
        /// Context has the same ToString text as the notified context, invokes that entry's result
        /// callback and removes it, so each registration is completed once. Example: after two
        /// CreateSnapshot calls whose contexts both print as "job1", the first notification for
        /// "job1" completes the earlier registration. A null context is ignored.
        /// </summary>
        private void ServiceOSCallbackReturn(object context, string result)
        {
            if (context != null)
            {
                lock (clientCallbacks)
                {
                    int index = clientCallbacks.FindIndex(c => c.Context.ToString() == context.ToString());
                    if (index >= 0)
                    {
                        clientCallbacks[index]?.ResultCallback?.Invoke(context, result);
                        // RemoveAt uses the index found above. This holds because the search and
                        // the removal happen under the same lock.
                        clientCallbacks.RemoveAt(index);
                    }
                }
                // Logged for every non-null context, whether or not a registration matched.
                _logger.Debug($"Service OS callback returned: {context} - {result}");
            }
        }

        /// <summary>
        /// Always returns a Snapshot: a null input gives one with default fields rather than null.
        /// </summary>
        private Snapshot ParseSnapshotData(SnapshotData _snapshot)
        {
            Snapshot snapshot = new Snapshot();
            if (_snapshot != null)
            {
                snapshot.ID = _snapshot.ID;
                snapshot.Description = _snapshot.Description;
                snapshot.Type = _snapshot.Type;
                snapshot.CreationTime = _snapshot.CreationTime;
                // Events are copied field by field, without the null filtering and empty-string
                // substitution that ParseSnapshotEventsData applies.
                if (_snapshot.Events.Length > 0)
                {
                    for (int i = 0; i < _snapshot.Events.Length; i++)
                    {
                        SnapshotEvent snapshotEvent = new SnapshotEvent
                        {
                            ID = _snapshot.Events[i].ID,
                            Description = _snapshot.Events[i].Description,
                            Type = _snapshot.Events[i].Type,
                            CreationTime = _snapshot.Events[i].CreationTime,
                            Version = _snapshot.Events[i].Version
                        };
                        snapshot.Events.Add(snapshotEvent);
                    }
                }
            }
            return snapshot;
        }

        /// <summary>
        /// Drops null entries and replaces a null Description or Version with an empty string.
        /// Example: an input of [e1, null, e2] yields two events. A null or empty input yields an
        /// empty list, never null.
        /// </summary>
        private List<SnapshotEvent> ParseSnapshotEventsData(SnapshotEventData[] eventsData)
        {
            List<SnapshotEvent> snapshotEvents = new List<SnapshotEvent>();
            var _eventsData = eventsData?.Where(e => e != null).ToArray();
            if (_eventsData != null && _eventsData.Length > 0)
            {
                foreach (var e in _eventsData)
                {
                    SnapshotEvent snapshotEvent = new SnapshotEvent
                    {
                        ID = e.ID,
                        Description = e.Description ?? String.Empty,
                        Type = e.Type,
                        CreationTime = e.CreationTime,
                        Version = e.Version ?? String.Empty
                    };
                    snapshotEvents.Add(snapshotEvent);
                }
            }
            return snapshotEvents;
        }

        /// <summary>
        /// Never returns null; a null input leaves Status and Details at their defaults.
        /// </summary>
        private SnapshotCreationStatusResult ParseSnapshotStatusResultData(SnapshotCreationStatusResultData _result)
        {
            SnapshotCreationStatusResult result = new SnapshotCreationStatusResult();
            if (_result != null)
            {
                // A numeric cast. A status value with no matching enum member is kept as its
                // number instead of failing.
                result.Status = (SnapshotCreationStatus)_result.Status;
                result.Details = _result.Details;
            }
            return result;
        }

        /// <summary>
        /// Produces a list the same length as the input array, in the same order. A null array
        /// gives an empty list.
        /// </summary>
        private List<Snapshot> ParseSnapshotData(SnapshotData[] _snapshots)
        {
            List<Snapshot> list = new List<Snapshot>();
            if (_snapshots != null)
            {
                for (int i = 0; i < _snapshots.Length; i++)
                {
                    list.Add(ParseSnapshotData(_snapshots[i]));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null for a null input, which callers read as no result. Otherwise Result is
        /// always copied.
        /// </summary>
        private ApplySnapshotResult ParseApplySnapshotResultData(ApplySnapshotResultData _applySnapshotResultData)
        {
            if (_applySnapshotResultData == null)
                return null;

            ApplySnapshotResult result = null;
            result = new ApplySnapshotResult
            {
                Result = _applySnapshotResultData.Result,
            };
            // AppliedTime, AppliedSnapshot and RolledBackEvents are filled in only when an applied
            // snapshot is present; otherwise they keep their defaults.
            if(_applySnapshotResultData.AppliedSnapshot != null)
            {
                result.AppliedTime = _applySnapshotResultData.AppliedTime;
                result.AppliedSnapshot = ParseSnapshotData(_applySnapshotResultData.AppliedSnapshot);
                result.RolledBackEvents = ParseSnapshotEventsData(_applySnapshotResultData.RolledBackEvents);
            }

            return result;
        }

        /// <summary>
        /// Parses the fallback reply, expected as two parts separated by ", ", each written as
        /// label:value. Example: "Id:5, Succeeded:true" splits into "Id:5" and "Succeeded:true";
        /// the second label is Succeeded, "5" parses to 5, so AppliedSnapshot.ID is 5 and Result is
        /// "Success". With "Id:5, ErrorCode:42", Result becomes "42". Any other shape keeps
        /// "NO_RESULT_AVAILABLE". The label of the first part is not checked.
        /// </summary>
        private ApplySnapshotResult ProcessGetApplySnapshotResult(string result)
        {
            if (result == null)
                return null;

            ApplySnapshotResult ret = new ApplySnapshotResult();
            ret.Result = "NO_RESULT_AVAILABLE";
            string[] delimiter = {", "};
            string[] parsedResult = result.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            if(parsedResult.Length == 2)
            {
                string[] idSplitString = parsedResult[0].Split(':');
                string[] resultSplitString = parsedResult[1].Split(':');
                if(resultSplitString.Length == 2)
                {
                    if(resultSplitString[0] == "Succeeded")
                    {
                        int id = 0;
                        // If the id text is not an integer, Result is still "Success" but
                        // AppliedSnapshot stays unset.
                        if(int.TryParse(idSplitString[1], out id))
                        {
                            ret.AppliedSnapshot = new Snapshot() { ID = id };
                        }
                        ret.Result = "Success";
                    }
                    else if(resultSplitString[0] == "ErrorCode")
                    {
                        ret.Result = resultSplitString[1];
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Null is logged as a warning that no snapshot has been applied. Anything else is logged
        /// at debug level.
        /// </summary>
        private void LogLatestApplySnapshotResult(ApplySnapshotResult latestApplySnapshotResult)
        {
            if (latestApplySnapshotResult == null)
            {
                _logger.Warn("No snapshot has ever been applied.");
            }
            else
            {
                // Doubled braces are literal braces in the interpolated string, so the line reads
                // as a JSON-like object. SnapshotID shows 0 and Description is empty when no
                // AppliedSnapshot is set, as with a fallback result that did not succeed.
                _logger.Debug(  $"The latest apply snapshot result: {{ " +
                                $"\"Result\": \"{latestApplySnapshotResult.Result ?? string.Empty}\"," +
                                $" \"SnapshotID\": \"{(latestApplySnapshotResult.AppliedSnapshot?.ID ?? 0)}\"," +
                                $" \"Description\": \"{(latestApplySnapshotResult.AppliedSnapshot?.Description ?? string.Empty)}\"," +
                                $" \"AppliedTimeUTC\": \"{latestApplySnapshotResult.AppliedTime}\" }}");
            }
        }

        #endregion
    }
}
