using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using Stubs.ServiceOS;
using Torritix.ServiceOS;
using Torritix.ServiceOS.Exceptions;
using Xunit;

namespace Torritix.ServiceOS.Tests
{
    [CollectionDefinition("ServiceOS port", DisableParallelization = true)]
    public class ServiceOSPortCollection { }

    /// <summary>
    /// 007's client (ServiceOSWcfClient and its two duplex proxies) against the ServiceOS stand-in
    /// on the loopback port that App.config's ServiceOSAddress names.
    /// </summary>
    [Collection("ServiceOS port")]
    public class ServiceOSClientTests : IDisposable
    {
        private const int Port = 47351;
        private readonly ServiceOSStandInHost _host = new ServiceOSStandInHost(Port);
        private readonly BlockingCollection<string> _notified = new BlockingCollection<string>();
        private readonly ServiceOSWcfClient _client;

        public ServiceOSClientTests()
        {
            _client = new ServiceOSWcfClient((context, result) => _notified.Add(context + "|" + result));
            try { _client.Start("1.0.0.0"); }
            catch { _host.Dispose(); throw; }
        }

        public void Dispose()
        {
            try { _client.Stop(); } finally { _host.Dispose(); }
        }

        [Fact]
        public void CreateListAndDeleteSnapshots_AndCreationIsNotified()
        {
            // A reconnect builds another ServiceOSWcfClient, adding a handler to the shared callback.
            new ServiceOSWcfClient((context, result) => { });
            var ir = _client.InstantRestoreSvc;
            Assert.True(ir.EnableInstantRestore(true));
            string first = ir.CreateSnapshot("before update", false, false);
            Assert.Equal("NotNeeded", ir.CreateSnapshot("again", false, true));
            string second = ir.CreateSnapshot("forced", true, false);

            Assert.Equal(new[] { first, second }, ir.ListSnapshots().Select(s => s.ID.ToString()));
            Assert.Equal(2, ir.GetSnapshotsCount());
            // Each creation is notified from a thread of its own: the second one may come first.
            string note = null;
            while (note != $"CreateSnapshot|ID:{first}, Succeeded:0" && _notified.TryTake(out note, 30000)) { }
            Assert.Equal($"CreateSnapshot|ID:{first}, Succeeded:0", note);

            Assert.Equal($"ID:{second}, Succeeded:0", ir.DeleteLatestSnapshot());
            Assert.Equal(first, ir.ListSnapshots().Single().ID.ToString());
        }

        [Fact]
        public void SnapshotsSpaceQuota_SetWithinRange_IsKept_OutOfRange_IsRefused()
        {
            var ir = _client.InstantRestoreSvc;
            Assert.Equal(ServiceOSStandIn.RecommendedQuotaMB, ir.GetSnapshotsSpaceQuota());
            Assert.Equal("Success", ir.SetSnapshotsSpaceQuota(2048));
            Assert.Equal(2048, ir.GetSnapshotsSpaceQuota());

            Assert.StartsWith("ErrorCode", ir.SetSnapshotsSpaceQuota(ir.GetMaximumSnapshotsSpaceQuota() + 1));
            Assert.Equal(2048, ir.GetSnapshotsSpaceQuota());
        }

        [Fact]
        public void ApplySnapshot_RecordsCompleteAndTextResult()
        {
            var ir = _client.InstantRestoreSvc;
            Assert.Equal("NO_RESULT_AVAILABLE", ir.GetApplySnapshotCompleteResult().Result);
            ir.EnableInstantRestore(true);
            int id = int.Parse(ir.CreateSnapshot("base", false, false));
            Assert.True(ir.RecordNewEvents());

            Assert.True(ir.ApplySnapshot(0));

            ApplySnapshotResultData result = ir.GetApplySnapshotCompleteResult();
            Assert.Equal("Success", result.Result);
            Assert.Equal(id, result.AppliedSnapshot.ID);
            Assert.Single(result.RolledBackEvents);
            Assert.Equal($"ID:{id}, Succeeded:0", ir.GetApplySnapshotResult());
        }

        [Fact]
        public void InstantRestore_OnOffAndStatus_AndDisabledFaultCarriesCode()
        {
            var ir = _client.InstantRestoreSvc;
            ir.EnableInstantRestore(true);
            Assert.True(ir.IsInstantRestoreEnabled());
            Assert.Equal(SnapshotCreationStatusData.RUNNING, ir.SnapshotCreationFeatureStatus().Status);

            ir.EnableInstantRestore(false);
            Assert.False(ir.IsInstantRestoreEnabled());
            Assert.Equal(SnapshotCreationStatusData.DISABLE, ir.SnapshotCreationFeatureStatus().Status);
            var fault = Assert.Throws<FaultException<ServiceException>>(() => ir.CreateSnapshot("x", false, false));
            Assert.Equal("INSTANT_RESTORE_NOT_AVAILABLE", fault.Detail.Message);
        }

        [Fact]
        public void ServiceVersion_ComesFromTheOSRecoveryService()
        {
            Assert.Equal("5.2.0.0", _client.OSRecoverySvc.GetHostVersion());
        }
    }

    [Collection("ServiceOS port")]
    public class ServiceOSUnavailableTests
    {
        [Fact]
        public void NoService_CallbackForm_ReportsThroughExceptionCallback()
        {
            var done = new System.Threading.ManualResetEventSlim();
            object reported = null, gotContext = null, result = null;
            new ServiceOSSvc().GetServiceVersion("GetServiceVersion",
                (c, r) => { result = r; done.Set(); },
                (c, e) => { gotContext = c; reported = e; done.Set(); });

            Assert.True(done.Wait(10000));
            Assert.Null(result);
            Assert.Equal("GetServiceVersion", gotContext);
            // Below Windows 10 (and under Mono) Utils.IsServiceOSSupported stops the call first.
            Assert.IsType(Utils.IsServiceOSSupported() ? typeof(ServiceNotAvailableException) : typeof(NotSupportedSystemException), reported);
        }
    }
}
