using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Stubs.ObviriaCatalog;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Xunit;

namespace Torritix.Obviria.Update.Tests
{
    public class UpdateServiceTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _Fixture;
        private readonly IUpdate _Update;
        private static readonly ApplicationInfo App = new ApplicationInfo { Name = "UpdateTests", Version = "1.0" };

        public UpdateServiceTests(HostFixture fixture)
        {
            _Fixture = fixture;
            _Update = fixture.Update;
        }

        private string[] Ids(OperationResult result)
        {
            Assert.True(result.Error == null, result.Error + "\n" + string.Join("\n", _Fixture.HostLog.Split('\n').Reverse().Take(25).Reverse()));
            return ((UpdatesResult) result).Updates.Select(u => u.PackageId).OrderBy(i => i).ToArray();
        }

        private static XDocument Read(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.Unicode))
                return XDocument.Parse(reader.ReadToEnd());
        }

        [Fact]
        public void ActivityLogHistoryAndLastCheckComeFromTheLog()
        {
            _Fixture.Wait(_Update.GetApplicableUpdatesData(App));
            Assert.Equal(DateTime.Today, _Update.GetLastCheck(App).Date);

            var log = Read(_Update.GetActivityLog(App, new TimeRange(), Language.English));
            Assert.Contains(log.Root.Elements("LogEntry"), e => (string) e.Element("message") == "Checking for updates");
            Assert.All(log.Root.Elements("LogEntry"), e => Assert.Equal(App.Name, (string) e.Element("appname")));
            var empty = Read(_Update.GetActivityLog(App, new TimeRange { To = DateTime.Now.AddDays(-1) }, Language.English));
            Assert.Empty(empty.Root.Elements("LogEntry"));

            Assert.Equal("LogEntries", Read(_Update.GetUpdateHistory(App)).Root.Name.LocalName);
            var refused = Assert.ThrowsAny<FaultException>(() =>
                _Update.GetActivityLog(App, new TimeRange(), new Language { Name = "German" }).Dispose());
            Assert.Contains("not supported", refused.Message);
        }

        [Fact]
        public void ScansMatchTheSignedCatalogsAgainstThisMachine()
        {
            _Update.UnlockAllISVComponents();
            var inventory = (InventoryResult) _Fixture.Wait(_Update.GetInventoryData(App));
            Assert.Equal(HostFixture.SystemId, (string) XElement.Parse(inventory.InventoryXml).Element("System").Attribute("systemID"));

            Assert.Equal(new[] { "DRV-0001", "DRV-0002" }, Ids(_Fixture.Wait(_Update.GetApplicableUpdatesData(App))));
            Assert.Equal(new[] { "DRV-0001" }, Ids(_Fixture.Wait(_Update.GetMandatoryUpdatesData(App))));
            Assert.Equal(new[] { "DRV-0001", "DRV-0002", "ISV-0001" }, Ids(_Fixture.Wait(_Update.GetApplicableUpdatesIncludeIsvIgnoreData(App))));
            Assert.Equal(new[] { "ISV-0001" }, Ids(_Fixture.Wait(_Update.GetApplicableISVUpdatesData(App))));
            Assert.True(((CatalogSupportResult) _Fixture.Wait(_Update.IsTorritixCatalogSupported(App, null))).IsSupported);
        }

        [Fact]
        public void CatalogSignedByAnUntrustedKeyIsRefused()
        {
            var index = Path.Combine(_Fixture.CatalogFolder, "CatalogIndexPC.cab");
            var original = File.ReadAllBytes(index);
            var foreign = new CatalogBuilder(Path.Combine(_Fixture.Root, "foreign"));
            _Fixture.Build(foreign);
            File.Copy(Path.Combine(_Fixture.Root, "foreign", "CatalogIndexPC.cab"), index, true);
            try
            {
                Assert.NotNull(_Fixture.Wait(_Update.GetApplicableUpdatesData(App)).Error);
                Assert.False(((CatalogSupportResult) _Fixture.Wait(_Update.IsTorritixCatalogSupported(App, null))).IsSupported);
            }
            finally
            {
                File.WriteAllBytes(index, original);
            }
        }

        [Fact]
        public void DownloadsAreRealAndInstalledUpdatesAreNoLongerOffered()
        {
            _Update.UnlockAllISVComponents();
            var offered = ((UpdatesResult) _Fixture.Wait(_Update.GetApplicableUpdatesIncludeIsvIgnoreData(App))).Updates;
            var packages = offered.Where(u => u.PackageId == "DRV-0002").ToList();
            Assert.Null(_Fixture.Wait(_Update.DownloadUpdates(App, packages)).Error);
            var downloads = Path.Combine(_Fixture.Root, "data", "Temp", "Downloads");
            Assert.True(File.Exists(Path.Combine(downloads, "DRV-0002_DRV-0002.exe")));
            var located = packages.Select(p => new TorritixUpdatePackageInfo { PackageId = "LOC", Name = p.Name, Path = p.Path, HashMD5 = p.HashMD5 }).ToList();
            Assert.Null(_Fixture.Wait(_Update.DownloadUpdates(App, located, null, new Uri(_Fixture.CatalogUrl + "CatalogPC.cab"))).Error);

            try
            {
                // The two drivers' installers run; the ISV update's cannot run here.
                var applied = (ApplyOperationResult) _Fixture.Wait(_Update.ApplyUpdates(App, offered));
                Assert.Equal(new[] { "DRV-0001", "DRV-0002" }, applied.Installed.Select(p => p.PackageId).ToArray());
                Assert.Equal("ISV-0001", Assert.Single(applied.Failed).PackageId);
                Assert.StartsWith("Audio was not installed", applied.Error);
                Assert.All(applied.Installed, p => Assert.True(File.Exists(Path.Combine(downloads, $"{p.PackageId}_{p.PackageId}.log"))));

                var inventory = XElement.Parse(((InventoryResult) _Fixture.Wait(_Update.GetInventoryData(App))).InventoryXml);
                Assert.Equal(new[] { "DRV-0001 2.1", "DRV-0002 1.4" },
                    inventory.Elements("Package").Select(p => p.Attribute("packageID").Value + " " + p.Attribute("version").Value).OrderBy(p => p).ToArray());
                Assert.Equal(new[] { "ISV-0001" }, Ids(_Fixture.Wait(_Update.GetApplicableUpdatesIncludeIsvIgnoreData(App))));
            }
            finally
            {
                File.Delete(Path.Combine(_Fixture.Root, "data", "InstalledPackages.xml"));
            }
            Assert.NotNull(_Fixture.Wait(_Update.ApplyDriverRestore(App)).Error);

            var corrupt = packages.Select(p => new TorritixUpdatePackageInfo
                { PackageId = "BAD", Name = "Corrupt", Path = p.Path, BaseLocation = p.BaseLocation, HashMD5 = "00" }).ToList();
            Assert.Contains("hash", _Fixture.Wait(_Update.DownloadUpdates(App, corrupt)).Error);
        }

        [Fact]
        public void OneOperationAtATimeAndTheOwnerCanCancelIt()
        {
            // Sent 16 bytes every 100 ms, this file takes minutes: the download runs until it is canceled.
            File.WriteAllBytes(Path.Combine(_Fixture.CatalogFolder, "slow.bin"), new byte[65536]);
            var slow = new TorritixUpdatePackageInfo { PackageId = "SLOW", Name = "Slow", Path = "slow.bin", BaseLocation = _Fixture.CatalogUrl };
            var id = _Update.DownloadUpdates(App, new[] { slow }.ToList());

            Assert.Equal(id, _Update.GetCurrentOperationProgress().OperationId);
            Assert.Equal("DownloadOperation", _Update.GetCurrentOperationRequest().OperationName);
            var busy = Assert.ThrowsAny<FaultException>(() => _Update.GetInventoryData(App));
            Assert.Contains("while an update operation is running", busy.Message);
            Assert.ThrowsAny<FaultException>(() => _Update.CancelCurrentOperation(new ApplicationInfo { Name = "Other" }));

            _Update.CancelCurrentOperation(App);
            _Fixture.Wait(id);
            var progress = _Update.GetOperationProgress(id);
            Assert.True(progress.IsCanceled);
            Assert.True(progress.IsCancellationRequested);
        }

        [Fact]
        public void IsvUpdatesAreLockedUntilUnlockedAndNothingIsPending()
        {
            var isv = ((UpdatesResult) _Fixture.Wait(_Update.GetApplicableISVUpdatesData(App))).Updates.Single();
            _Fixture.Wait(_Update.ApplyAndLockISVUpdates(App, new[] { new IsvDevice { Id = "audio0", Description = "Audio", Package = isv } }.ToList()));

            var locked = Assert.Single(_Update.GetISVLocks());
            Assert.Equal("ISV-0001", locked.Id);
            Assert.DoesNotContain("ISV-0001", Ids(_Fixture.Wait(_Update.GetApplicableUpdatesIncludeIsvIgnoreData(App))));
            _Update.UnlockISVComponent(locked);
            Assert.Empty(_Update.GetISVLocks());

            _Fixture.Wait(_Update.ApplyAndLockISVUpdates(App, new[] { new IsvDevice { Id = "audio0", Description = "Audio", Package = isv } }.ToList()));
            _Update.UnlockAllISVComponents();
            Assert.Empty(_Update.GetISVLocks());
            Assert.Null(_Update.GetPendingInstallUpdates(App));
        }

        [Fact]
        public void TelemetryPingsAreSentOncePerClient()
        {
            var app = new ApplicationInfo { Name = "TelemetryClient", Version = "3.0", TelemetryConsent = true };
            _Update.GetLastCheck(app);
            _Update.GetLastCheck(app);
            _Update.GetLastCheck(new ApplicationInfo { Name = "NoConsent", Version = "1.0", TelemetryConsent = false });
            // Each call has posted its events when it returns, and the stand-in prints them in order:
            // a last client's ping shows that the events of the calls before it are printed.
            _Update.GetLastCheck(new ApplicationInfo { Name = "LastClient", Version = "1.0", TelemetryConsent = true });

            var until = DateTime.UtcNow.AddSeconds(30);
            while (!_Fixture.TelemetryPosts.Any(p => p.Contains("LastClient")) && DateTime.UtcNow < until)
                Thread.Sleep(50);
            var posts = _Fixture.TelemetryPosts.ToArray();
            Assert.Single(posts, p => p.Contains("ApplicationOneTimePing") && p.Contains("TelemetryClient"));
            Assert.Single(posts, p => p.Contains("RingIdAssigned"));
            Assert.DoesNotContain(posts, p => p.Contains("NoConsent"));
        }
    }
}
