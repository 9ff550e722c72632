// Stand-in for the ServiceOS Windows service (net.pipe://localhost/Torritix/ServiceOS/), which is
// not available here: serves 007's contracts IInstantRestoreWcfService and IOSRecoveryWcfService
// (their Action strings as written in 007) over net.tcp on 127.0.0.1, keeps snapshots, events,
// quota and the last apply result in memory, and notifies registered clients through
// OnServiceNotifyResult when a snapshot is created or applied or the OS is reset (the context
// of a notification is the name of the operation, e.g. "CreateSnapshot", which is how 007's
// ServiceOSSvc matches it to the caller's pending entry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Torritix.ServiceOS;

namespace Stubs.ServiceOS
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ServiceOSStandIn : IInstantRestoreWcfService, IOSRecoveryWcfService
    {
        public const int MinimumQuotaMB = 1024;
        public const int RecommendedQuotaMB = 4096;
        public const int MaximumQuotaMB = 16384;
        /// <summary>Space one snapshot takes in the quota.</summary>
        public const int SnapshotSizeMB = 512;

        private readonly object _lock = new object();
        private readonly string _hostVersion;
        private readonly List<SnapshotData> _snapshots = new List<SnapshotData>();
        private readonly List<SnapshotEventData> _newEvents = new List<SnapshotEventData>();
        private readonly List<IInstantRestoreWcfServiceCallback> _irClients = new List<IInstantRestoreWcfServiceCallback>();
        private readonly List<IOSRecoveryWcfServiceCallback> _osrClients = new List<IOSRecoveryWcfServiceCallback>();
        private ApplySnapshotResultData _lastApply;
        private string _lastApplyText;
        private bool _enabled;
        private int _quotaMB = RecommendedQuotaMB;
        private int _nextSnapshotId = 1;
        private int _nextEventId = 1;

        public ServiceOSStandIn(string hostVersion)
        {
            _hostVersion = hostVersion;
        }

        public bool NextBootToServiceOS { get; private set; }
        public bool OSResetApplied { get; private set; }

        // ---- registration ----
        public bool RegisterInstantRestoreClient(string name, string version)
        {
            var cb = OperationContext.Current.GetCallbackChannel<IInstantRestoreWcfServiceCallback>();
            lock (_lock) if (!_irClients.Contains(cb)) _irClients.Add(cb);
            Console.WriteLine($"InstantRestore client registered: {name} {version}");
            return true;
        }

        public bool UnregisterInstantRestoreClient()
        {
            var cb = OperationContext.Current.GetCallbackChannel<IInstantRestoreWcfServiceCallback>();
            lock (_lock) return _irClients.Remove(cb);
        }

        public bool RegisterOSRecoveryClient(string name, string version)
        {
            var cb = OperationContext.Current.GetCallbackChannel<IOSRecoveryWcfServiceCallback>();
            lock (_lock) if (!_osrClients.Contains(cb)) _osrClients.Add(cb);
            Console.WriteLine($"OSRecovery client registered: {name} {version}");
            return true;
        }

        public bool UnregisterOSRecoveryClient()
        {
            var cb = OperationContext.Current.GetCallbackChannel<IOSRecoveryWcfServiceCallback>();
            lock (_lock) return _osrClients.Remove(cb);
        }

        // ---- Instant Restore ----
        public bool EnableInstantRestore(bool enable)
        {
            lock (_lock) _enabled = enable;
            return true;
        }

        public bool ResetInstantRestore()
        {
            lock (_lock)
            {
                _snapshots.Clear();
                _newEvents.Clear();
                _lastApply = null;
                _lastApplyText = null;
                _quotaMB = RecommendedQuotaMB;
            }
            return true;
        }

        public bool IsInstantRestoreInstalled() => true;

        public bool IsInstantRestoreEnabled()
        {
            lock (_lock) return _enabled;
        }

        public SnapshotCreationStatusResultData SnapshotCreationFeatureStatus()
        {
            lock (_lock)
                return new SnapshotCreationStatusResultData
                {
                    Status = _enabled ? SnapshotCreationStatusData.RUNNING : SnapshotCreationStatusData.DISABLE,
                    Details = $"{_snapshots.Count} snapshot(s), {UsedSpace()} of {_quotaMB} MB used"
                };
        }

        public string GetSnapshotsCreationMode()
        {
            lock (_lock) return (_enabled ? SnapshotCreationStatusData.RUNNING : SnapshotCreationStatusData.DISABLE).ToString();
        }

        // ---- quota ----
        public string SetSnapshotsSpaceQuota(int volumeTotalSpaceMB)
        {
            lock (_lock)
            {
                if (volumeTotalSpaceMB < MinimumQuotaMB || volumeTotalSpaceMB > MaximumQuotaMB)
                    return $"ErrorCode:QUOTA_OUT_OF_RANGE ({MinimumQuotaMB}..{MaximumQuotaMB} MB)";
                _quotaMB = volumeTotalSpaceMB;
                // Oldest snapshots give way when the new quota is smaller than the space they use.
                while (UsedSpace() > _quotaMB) _snapshots.RemoveAt(0);
                return "Success";
            }
        }

        public int GetSnapshotsSpaceQuota() { lock (_lock) return _quotaMB; }
        public int GetMinimumSnapshotsSpaceQuota() => MinimumQuotaMB;
        public int GetRecommendedSnapshotsSpaceQuota() => RecommendedQuotaMB;
        public int GetMaximumSnapshotsSpaceQuota() => MaximumQuotaMB;
        public int GetSnapshotsUsedSpace() { lock (_lock) return UsedSpace(); }
        public int GetSnapshotsCount() { lock (_lock) return _snapshots.Count; }

        private int UsedSpace() => _snapshots.Count * SnapshotSizeMB;

        // ---- snapshots ----
        public SnapshotData[] ListSnapshots()
        {
            lock (_lock) return _snapshots.ToArray();
        }

        public string CreateSnapshot(string description, bool force, bool ifNeededOnly)
        {
            SnapshotData snapshot;
            lock (_lock)
            {
                if (!_enabled) throw Fault("INSTANT_RESTORE_NOT_AVAILABLE");
                if (ifNeededOnly && !force && _snapshots.Count > 0 && _newEvents.Count == 0)
                    return "NotNeeded";
                if (UsedSpace() + SnapshotSizeMB > _quotaMB)
                {
                    if (!force || SnapshotSizeMB > _quotaMB) return "ErrorCode:QUOTA_EXCEEDED";
                    while (UsedSpace() + SnapshotSizeMB > _quotaMB) _snapshots.RemoveAt(0);
                }
                snapshot = new SnapshotData
                {
                    ID = _nextSnapshotId++,
                    CreationTime = DateTime.UtcNow,
                    Description = description,
                    Type = force ? 1 : 0,
                    Events = _newEvents.ToArray()
                };
                _newEvents.Clear();
                _snapshots.Add(snapshot);
            }
            NotifyInstantRestore("CreateSnapshot", $"ID:{snapshot.ID}, Succeeded:0");
            return snapshot.ID.ToString();
        }

        public bool RecordNewEvents()
        {
            lock (_lock)
            {
                if (!_enabled) return false;
                _newEvents.Add(new SnapshotEventData
                {
                    ID = _nextEventId++,
                    Type = 0,
                    CreationTime = DateTime.UtcNow,
                    Version = _hostVersion,
                    Description = "System change recorded"
                });
                return true;
            }
        }

        public string DeleteLatestSnapshot()
        {
            lock (_lock)
            {
                if (_snapshots.Count == 0) return "ErrorCode:NO_SNAPSHOT";
                var latest = _snapshots[_snapshots.Count - 1];
                _snapshots.RemoveAt(_snapshots.Count - 1);
                return $"ID:{latest.ID}, Succeeded:0";
            }
        }

        /// <summary>Snapshot 0 stands for the latest snapshot.</summary>
        public bool ApplySnapshot(int snapshotId)
        {
            string text;
            bool applied;
            lock (_lock)
            {
                if (!_enabled) throw Fault("INSTANT_RESTORE_NOT_AVAILABLE");
                var snapshot = snapshotId == 0 ? _snapshots.LastOrDefault() : _snapshots.FirstOrDefault(s => s.ID == snapshotId);
                applied = snapshot != null;
                if (applied)
                {
                    // Rolled back: the events recorded after the applied snapshot was taken.
                    var rolledBack = _snapshots.Where(s => s.ID > snapshot.ID).SelectMany(s => s.Events ?? new SnapshotEventData[0])
                        .Concat(_newEvents).ToArray();
                    _newEvents.Clear();
                    _lastApply = new ApplySnapshotResultData { Result = "Success", AppliedTime = DateTime.UtcNow, AppliedSnapshot = snapshot, RolledBackEvents = rolledBack };
                    text = $"ID:{snapshot.ID}, Succeeded:0";
                }
                else
                {
                    _lastApply = new ApplySnapshotResultData { Result = "SNAPSHOT_NOT_FOUND" };
                    text = $"ID:{snapshotId}, ErrorCode:SNAPSHOT_NOT_FOUND";
                }
                _lastApplyText = text;
            }
            NotifyInstantRestore("ApplySnapshot", text);
            return applied;
        }

        public string GetApplySnapshotResult()
        {
            lock (_lock) return _lastApplyText ?? "NO_RESULT_AVAILABLE";
        }

        public ApplySnapshotResultData GetApplySnapshotCompleteResult()
        {
            lock (_lock) return _lastApply ?? new ApplySnapshotResultData { Result = "NO_RESULT_AVAILABLE" };
        }

        // ---- OS recovery ----
        public string GetHostVersion() => _hostVersion;

        public bool ApplyOSReset()
        {
            lock (_lock)
            {
                OSResetApplied = true;
                _snapshots.Clear();
                _newEvents.Clear();
            }
            NotifyOSRecovery("ApplyOSReset", "Succeeded:0");
            return true;
        }

        public bool SetNextBootToServiceOS(bool bSet)
        {
            lock (_lock) NextBootToServiceOS = bSet;
            return true;
        }

        // ---- helpers ----
        private static FaultException<ServiceException> Fault(string code) =>
            new FaultException<ServiceException>(new ServiceException { Message = code }, code);

        // Notifications go out after the reply, on another thread, as a finished background job would.
        private void NotifyInstantRestore(string context, string result)
        {
            IInstantRestoreWcfServiceCallback[] clients;
            lock (_lock) clients = _irClients.ToArray();
            Send(() => { foreach (var c in clients) Notify(() => c.OnServiceNotifyResult(context, result)); });
        }

        private void NotifyOSRecovery(string context, string result)
        {
            IOSRecoveryWcfServiceCallback[] clients;
            lock (_lock) clients = _osrClients.ToArray();
            Send(() => { foreach (var c in clients) Notify(() => c.OnServiceNotifyResult(context, result)); });
        }

        // A thread of its own: Mono's channels keep pool threads blocked, so pooled work can wait long.
        private static void Send(Action notifyAll) => new System.Threading.Thread(() => notifyAll()) { IsBackground = true }.Start();

        private static void Notify(Action send)
        {
            try { send(); }
            catch (Exception ex) { Console.WriteLine("Notify failed: " + ex.Message); }
        }

        // The Task-based operations of 007's contracts share the Action of their blocking twin;
        // these serve them when the host dispatches to them.
        public Task<bool> RegisterInstantRestoreClientAsync(string name, string version) => Task.FromResult(RegisterInstantRestoreClient(name, version));
        public Task<bool> UnregisterInstantRestoreClientAsync() => Task.FromResult(UnregisterInstantRestoreClient());
        public Task<bool> EnableInstantRestoreAsync(bool enable) => Task.FromResult(EnableInstantRestore(enable));
        public Task<bool> ResetInstantRestoreAsync() => Task.FromResult(ResetInstantRestore());
        public Task<bool> IsInstantRestoreInstalledAsync() => Task.FromResult(IsInstantRestoreInstalled());
        public Task<bool> IsInstantRestoreEnabledAsync() => Task.FromResult(IsInstantRestoreEnabled());
        public Task<SnapshotCreationStatusResultData> SnapshotCreationFeatureStatusAsync() => Task.FromResult(SnapshotCreationFeatureStatus());
        public Task<string> SetSnapshotsSpaceQuotaAsync(int volumeTotalSpaceMB) => Task.FromResult(SetSnapshotsSpaceQuota(volumeTotalSpaceMB));
        public Task<int> GetSnapshotsSpaceQuotaAsync() => Task.FromResult(GetSnapshotsSpaceQuota());
        public Task<int> GetMinimumSnapshotsSpaceQuotaAsync() => Task.FromResult(GetMinimumSnapshotsSpaceQuota());
        public Task<int> GetRecommendedSnapshotsSpaceQuotaAsync() => Task.FromResult(GetRecommendedSnapshotsSpaceQuota());
        public Task<int> GetMaximumSnapshotsSpaceQuotaAsync() => Task.FromResult(GetMaximumSnapshotsSpaceQuota());
        public Task<int> GetSnapshotsUsedSpaceAsync() => Task.FromResult(GetSnapshotsUsedSpace());
        public Task<int> GetSnapshotsCountAsync() => Task.FromResult(GetSnapshotsCount());
        public Task<SnapshotData[]> ListSnapshotsAsync() => Task.FromResult(ListSnapshots());
        public Task<string> CreateSnapshotAsync(string description, bool force, bool ifNeededOnly) => Task.FromResult(CreateSnapshot(description, force, ifNeededOnly));
        public Task<bool> RecordNewEventsAsync() => Task.FromResult(RecordNewEvents());
        public Task<bool> ApplySnapshotAsync(int snapshotId) => Task.FromResult(ApplySnapshot(snapshotId));
        public Task<string> GetApplySnapshotResultAsync() => Task.FromResult(GetApplySnapshotResult());
        public Task<ApplySnapshotResultData> GetApplySnapshotCompleteResultAsync() => Task.FromResult(GetApplySnapshotCompleteResult());
        public Task<string> DeleteLatestSnapshotAsync() => Task.FromResult(DeleteLatestSnapshot());
        public Task<string> GetSnapshotsCreationModeAsync() => Task.FromResult(GetSnapshotsCreationMode());
        public Task<bool> RegisterOSRecoveryClientAsync(string name, string version) => Task.FromResult(RegisterOSRecoveryClient(name, version));
        public Task<bool> UnregisterOSRecoveryClientAsync() => Task.FromResult(UnregisterOSRecoveryClient());
        public Task<string> GetHostVersionAsync() => Task.FromResult(GetHostVersion());
        public Task<bool> ApplyOSResetAsync() => Task.FromResult(ApplyOSReset());
        public Task<bool> SetNextBootToServiceOSAsync(bool bSet) => Task.FromResult(SetNextBootToServiceOS(bSet));
    }
}
