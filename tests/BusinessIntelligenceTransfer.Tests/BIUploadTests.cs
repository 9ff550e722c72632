using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using BusinessIntelligence.ProtoBuf;
using BusinessIntelligenceTransfer;
using BusinessIntelligenceTransfer.Statistics;
using BusinessIntelligenceTransfer.Uploader;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using SQLitePCL;
using TellaVik.Statistics.ControlConfig;
using Xunit;

namespace BusinessIntelligenceTransfer.Tests
{
    public sealed class BIServerFixture : IDisposable
    {
        public const string SN = "TEST0SN00001";
        public const string UUID = "test-uuid-044";
        public Stubs.BIServer.BIServer Server { get; }

        public BIServerFixture()
        {
            Uri url = new Uri(ConfigurationManager.AppSettings["BIServerUrl"]);
            Server = new Stubs.BIServer.BIServer(url.Port);
            Server.Start();
            BusinessIntelligenceUploader.Context.Init(string.Empty, UUID, SN, "TX100", 10, new DateTime(2024, 1, 1));
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class BIUploadTests : IClassFixture<BIServerFixture>, IDisposable
    {
        private const string BIConfigKey = @"SOFTWARE\BRIVERIA\BIConfig";
        private readonly BIServerFixture _fixture;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bi-tests-" + Guid.NewGuid().ToString("N"));

        public BIUploadTests(BIServerFixture fixture)
        {
            _fixture = fixture;
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static BIEventData Event(DateTime clientTime, string osVersion = "10.0.19045", string sn = BIServerFixture.SN)
        {
            var evt = new BIEventData
            {
                GUID = Guid.NewGuid().ToString(), ClientTime = clientTime, Subject = 104, Page = 501, Action = 5, AppId = 3,
                Category = "main", Label = "launch", Count = 1, Lang = "en-US", CallerAppVer = "1.0", CallerOSVer = osVersion, CallerServiceVer = "2.0"
            };
            evt.Hash = new AesDesktopEncryptDecrypt(sn).Encrypt(string.Join(";", evt.Subject, evt.Page, evt.Action, evt.AppId, evt.Category, evt.Label,
                clientTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), evt.CallerAppVer) + ";");
            return evt;
        }

        private static void WriteAbi(string path, DateTime lastWrite)
        {
            var report = new BITrackingClientReportData(1);
            report.BITrackingEventGroups.Add(new BITrackingEventConfigSet
            {
                Service_Version = "2.0", CallerOSVersion = "10.0", UI_Language = "en-US", UAP_Version = "1.0",
                Client_Events = { new BITrackingEventDataSet { EventSubject = 104, EventPage = 501, EventAction = 5, EventAppID = 3, EventCategory = "main", EventCount = 1, GUID = Guid.NewGuid().ToString() } }
            });
            File.WriteAllBytes(path, ProtobufSerializer.PBSerialize(report));
            File.SetLastWriteTimeUtc(path, lastWrite);
        }

        private static List<BIEventData> Rows(string dbPath)
        {
            raw.SetProvider(new SQLite3Provider_e_sqlite3());
            using (var connection = new SqliteConnection("data source=" + dbPath))
            {
                return connection.Query<BIEventData>("SELECT * FROM BIData").ToList();
            }
        }

        /// <summary>Waits until the upload task's last step, the control config's save, has written a config that loads.</summary>
        private static void WaitFor(string file)
        {
            Assert.True(SpinWait.SpinUntil(() => new ConfigUtils().LoadConfig(Path.GetDirectoryName(file), BIServerFixture.SN), 60000), file);
        }

        [Fact]
        public void CheckCode_JoinsMakerDeviceUuidAndSerialPrefix()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BRIVERIA\Config"))
            {
                object old = key.GetValue("RandomUUID");
                key.SetValue("RandomUUID", BIServerFixture.UUID);
                try
                {
                    // The maker comes from WMI, which throws under Mono: not a BRIVERIA device.
                    Assert.Equal("0;1;ABCD", CommonUtils.BuildCheckCode("ABCD1234", BIServerFixture.UUID, out int isBriveria));
                    Assert.Equal(0, isBriveria);
                    Assert.Equal("0;0;ABCD", CommonUtils.BuildCheckCode("ABCD1234", "other-uuid", out _));
                    Assert.Equal(string.Empty, CommonUtils.BuildCheckCode("AB", BIServerFixture.UUID, out _));
                }
                finally
                {
                    if (old == null) key.DeleteValue("RandomUUID"); else key.SetValue("RandomUUID", old);
                }
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task SendReport_ScansMergesAndStopsAtTheHiddenSigningKey()
        {
            string uap = Path.Combine(_dir, "uap"), desktop = Path.Combine(_dir, "desktop");
            Directory.CreateDirectory(uap);
            Directory.CreateDirectory(desktop);
            WriteAbi(Path.Combine(uap, "old.rcd"), DateTime.UtcNow.AddDays(-2));
            WriteAbi(Path.Combine(uap, "new.rcd"), DateTime.UtcNow);
            WriteAbi(Path.Combine(uap, "aged.abi"), DateTime.UtcNow.AddDays(-200));
            string db = Path.Combine(desktop, "events.bidb"), abnormalDb = Path.Combine(desktop, "abnormal.bidb");
            BIEventData valid = Event(DateTime.UtcNow.AddMinutes(-30)), tooOld = Event(DateTime.UtcNow.AddDays(-100)), forged = Event(DateTime.UtcNow.AddHours(-1));
            forged.Category = "changed";
            Assert.True(SqliteHelper.WriteEventItemListSqlite(new List<BIEventData> { valid, tooOld, forged }, db));
            Assert.True(SqliteHelper.WriteEventItemListSqlite(new List<BIEventData> { Event(DateTime.UtcNow, osVersion: "") }, abnormalDb));

            BIUploadManager manager = BusinessIntelligenceUploader.Context.CreateBIUploadManager(true);
            await manager.SendBIReportAsync(uap, desktop);
            WaitFor(Path.Combine(uap, ConfigUtils.ConfigFileName));

            // Old .rcd renamed and kept (the upload failed at signing), fresh .rcd left, aged .abi deleted.
            Assert.True(File.Exists(Path.Combine(uap, "old.abi")));
            Assert.True(File.Exists(Path.Combine(uap, "new.rcd")));
            Assert.False(File.Exists(Path.Combine(uap, "aged.abi")));
            // Expired and forged rows deleted by the merge; the valid one waits for the next run.
            Assert.Equal(new[] { valid.GUID }, Rows(db).Select(r => r.GUID));
            // A group with no OS version is dropped before sending: nothing is left, so its rows go.
            Assert.Empty(Rows(abnormalDb));
            // The RSA key is an encrypted literal that does not open here: nothing reaches the server.
            Assert.Empty(_fixture.Server.Received);
            Assert.True(new ConfigUtils().LoadConfig(uap, BIServerFixture.SN));
            Assert.False(new ConfigUtils().LoadConfig(uap, "OTHER0SN"));
        }

        [Fact]
        public async System.Threading.Tasks.Task SendAll_UploadsEachRegisteredTrackAndDropsRecordsOfABadTrackId()
        {
            string good = Path.Combine(_dir, "good"), bad = Path.Combine(_dir, "bad");
            Directory.CreateDirectory(good);
            Directory.CreateDirectory(bad);
            WriteAbi(Path.Combine(good, "a.abi"), DateTime.UtcNow);
            WriteAbi(Path.Combine(bad, "b.abi"), DateTime.UtcNow);
            using (RegistryKey config = Registry.LocalMachine.CreateSubKey(BIConfigKey))
            {
                // "D0" is the checksum of the id that follows it; "00" is not.
                using (RegistryKey t = config.CreateSubKey("test044good")) { t.SetValue("folder", good); t.SetValue("trackid", "D0aE4fD9irzT5axpKKonTo2SMWiEndFhMz5/6zrD68qaQ="); }
                using (RegistryKey t = config.CreateSubKey("test044bad")) { t.SetValue("folder", bad); t.SetValue("trackid", "00aE4fD9irzT5axpKKonTo2SMWiEndFhMz5/6zrD68qaQ="); }
                try
                {
                    BIUploadManager manager = BusinessIntelligenceUploader.Context.CreateBIUploadManager();
                    Assert.Equal(good, manager.GetAllTrackIdAndPath()["D0aE4fD9irzT5axpKKonTo2SMWiEndFhMz5/6zrD68qaQ="]);
                    await manager.SendBIAllReportAsync();
                    WaitFor(Path.Combine(good, ConfigUtils.ConfigFileName));
                    WaitFor(Path.Combine(bad, ConfigUtils.ConfigFileName));

                    Assert.True(File.Exists(Path.Combine(good, "a.abi")));
                    Assert.False(File.Exists(Path.Combine(bad, "b.abi")));
                    Assert.Empty(_fixture.Server.Received);
                }
                finally
                {
                    config.DeleteSubKeyTree("test044good");
                    config.DeleteSubKeyTree("test044bad");
                }
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task ControlConfig_PeriodHoldsUploadsAndABlockedModelDropsRecords()
        {
            string uap = Path.Combine(_dir, "uap"), desktop = Path.Combine(_dir, "desktop");
            Directory.CreateDirectory(uap);
            string record = Path.Combine(uap, "a.abi"), cfg = Path.Combine(uap, ConfigUtils.ConfigFileName);
            WriteAbi(record, DateTime.UtcNow);
            BIUploadManager manager = BusinessIntelligenceUploader.Context.CreateBIUploadManager();

            foreach (bool periodPassed in new[] { false, true })
            {
                var config = new ConfigUtils();
                config.UpdateConfig(new ControlCodeDto { ConfigVersion = 2, UploadPeriodHours = 24, BlockedModels = new List<string> { "TX100" } });
                config.ControlConfig.LastUploadTicks = DateTime.UtcNow.AddHours(periodPassed ? -25 : -1).Ticks;
                Assert.True(config.SaveConfig(uap, BIServerFixture.SN));
                File.SetLastWriteTimeUtc(cfg, DateTime.UtcNow.AddMinutes(-5));
                DateTime start = DateTime.UtcNow.AddSeconds(-1);

                // The returned status is the scan's, or the upload's when that ends first (shared variable).
                await manager.SendBIReportAsync(uap, desktop);
                Assert.True(SpinWait.SpinUntil(() => File.GetLastWriteTimeUtc(cfg) >= start && new ConfigUtils().LoadConfig(uap, BIServerFixture.SN), 60000), cfg);
                // Within the period nothing is sent; after it, this device's model is refused and its record dropped.
                Assert.Equal(!periodPassed, File.Exists(record));
            }

            Assert.Empty(_fixture.Server.Received);
        }

        [Fact]
        public void EventStore_MergesSameEventWithinTenMinutesAndWritesListsOnce()
        {
            string db = Path.Combine(_dir, "store.bidb");
            DateTime t0 = new DateTime(2026, 1, 1, 10, 0, 0);
            BIEventData first = Event(t0);
            Assert.Equal(BIUploadStatus.Success, SqliteHelper.WriteEventItemSqliteAsync(first, db));
            BIEventData again = Event(t0.AddMinutes(5));
            Assert.Equal(BIUploadStatus.Success, SqliteHelper.WriteEventItemSqliteAsync(again, db));
            BIEventData later = Event(t0.AddMinutes(15));
            Assert.Equal(BIUploadStatus.Success, SqliteHelper.WriteEventItemSqliteAsync(later, db));
            List<BIEventData> rows = Rows(db);
            Assert.Equal(2, rows.Count);
            Assert.Equal(2, rows.Single(r => r.GUID == first.GUID).Count);

            BIEventData other = Event(t0);
            Assert.True(SqliteHelper.WriteEventItemListSqlite(new List<BIEventData> { first, other }, db));
            Assert.Equal(3, Rows(db).Count);
            Assert.True(SqliteHelper.DeleteEventItemListSqlite(new List<BIEventData> { first, other }, db));
            Assert.Equal(new[] { later.GUID }, Rows(db).Select(r => r.GUID));
        }

        [Fact]
        public void LastServer_IsRememberedAndUnknownTypesIgnored()
        {
            using (RegistryKey config = Registry.LocalMachine.CreateSubKey(BIConfigKey))
            {
                object old = config.GetValue("biregionrecord");
                try
                {
                    CommonUtils.RecordLastBIServer(1);
                    Assert.Equal("CN", config.GetValue("biregionrecord"));
                    Assert.Equal(1, CommonUtils.GetLastBIServer());
                    CommonUtils.RecordLastBIServer(7);
                    Assert.Equal(1, CommonUtils.GetLastBIServer());
                    CommonUtils.RecordLastBIServer(0);
                    Assert.Equal(0, CommonUtils.GetLastBIServer());
                }
                finally
                {
                    if (old == null) config.DeleteValue("biregionrecord", false); else config.SetValue("biregionrecord", old);
                }
            }
        }

        [Fact]
        public void DataCollection_ZipsPastMonthsDropsOldZipsAndCapsTheCurrentMonth()
        {
            DateTime now = DateTime.UtcNow;
            string thisMonth = now.ToString("yyyyMM");
            string current = Path.Combine(_dir, "bidata_" + thisMonth + "_5.db");
            string past = Path.Combine(_dir, "bidata_" + now.AddMonths(-1).ToString("yyyyMM") + "_5.db");
            string oldZip = Path.Combine(_dir, "bidata_" + now.AddYears(-4).ToString("yyyyMM") + "_5.zip");
            string recentZip = Path.Combine(_dir, "bidata_" + now.AddYears(-1).ToString("yyyyMM") + "_5.zip");
            File.WriteAllBytes(current, new byte[CommonUtils.DataCollectionSizeLimit]);
            File.WriteAllBytes(past, new byte[CommonUtils.DataCollectionSizeLimit * 2]);
            File.WriteAllText(oldZip, "z");
            File.WriteAllText(recentZip, "z");

            CommonUtils.CompressOldDbFile(_dir, thisMonth);
            CommonUtils.DeleteExpiredZipFile(_dir);

            Assert.True(File.Exists(current));
            Assert.False(File.Exists(past));
            Assert.True(File.Exists(Path.ChangeExtension(past, ".zip")));
            Assert.False(File.Exists(oldZip));
            Assert.True(File.Exists(recentZip));
            // At the cap still uploads; one byte over (this month only) turns upload off.
            Assert.True(CommonUtils.CheckCollectionSize(_dir));
            File.WriteAllBytes(Path.Combine(_dir, "bidata_" + thisMonth + "_3.db"), new byte[1]);
            Assert.False(CommonUtils.CheckCollectionSize(_dir));
        }

        [Fact]
        public async System.Threading.Tasks.Task SendReport_AfterAnotherManagerIsDisposed_ReturnsWhenTheUploadHasEnded()
        {
            string uap = Path.Combine(_dir, "uap"), desktop = Path.Combine(_dir, "desktop");
            Directory.CreateDirectory(uap);
            WriteAbi(Path.Combine(uap, "a.abi"), DateTime.UtcNow);
            BusinessIntelligenceUploader.Context.CreateBIUploadManager().Dispose();

            await BusinessIntelligenceUploader.Context.CreateBIUploadManager().SendBIReportAsync(uap, desktop);

            // The upload's last step saves the control config, so it is there when the call returns.
            Assert.True(new ConfigUtils().LoadConfig(uap, BIServerFixture.SN));
        }

        [Fact]
        public void DataCollection_APastMonthThatCannotBeZippedIsKept()
        {
            string past = Path.Combine(_dir, "bidata_" + DateTime.UtcNow.AddMonths(-2).ToString("yyyyMM") + "_5.db");
            File.WriteAllText(past, "collected");
            // Its writer still holds it open, so it cannot be read into the zip.
            using (new FileStream(past, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                CommonUtils.CompressOldDbFile(_dir, DateTime.UtcNow.ToString("yyyyMM"));
            }

            Assert.True(File.Exists(past));
        }
    }
}
