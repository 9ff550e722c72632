using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using App.DataTransfer;
using Shared;
using Xunit;

/// <summary>Points the roaming app-data folder at a temp folder and sets the database up once.</summary>
public sealed class DatabaseFixture
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "cdmdb-" + Guid.NewGuid().ToString("N"));

    public DatabaseFixture()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "roaming"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "local"));
        if (!LogManager.Instance.Loggers.ContainsKey("CdmDatabase"))
            LogManager.Instance.Loggers.Add("CdmDatabase", new ConfiguredLogger(new LoggerSettings { FileName = "CdmDatabase", LogDirectory = Home, FolderName = "Db" }));
        DatabaseInitializer.Initialize(true);
    }
}

[CollectionDefinition("db")]
public sealed class DbCollection : ICollectionFixture<DatabaseFixture> { }

[Collection("db")]
public class CdmDatabaseTests
{
    static long NewMigration(bool isNewPc)
    {
        MigrationInfo.Current = new MigrationInfo();
        DatabaseInitializer.ApplySetting("TriggerAnonymous", isNewPc);
        return MigrationInfo.Current.MigrationId;
    }

    [Fact]
    public void DatabaseIsCreatedFromScriptOneAndUpgradedByTheLaterScripts()
    {
        string file = Path.Combine(DatabaseFixture.Home, "roaming", "CDM.db");
        Assert.Equal(file, CdmDB.NAME);
        using (var store = new VersionMigrationStore())
            Assert.Equal(3L, Convert.ToInt64(store.GetList().Single()));
        using (var cnn = new SQLiteConnection("Data Source=" + file))
        {
            cnn.Open();
            var columns = new SQLiteCommand("PRAGMA table_info(MigrationStatus)", cnn).ExecuteReader();
            var names = Enumerable.Range(0, 100).TakeWhile(_ => columns.Read()).Select(_ => columns.GetString(1)).ToList();
            Assert.Contains("auditStatus", names);
        }
    }

    [Fact]
    public void StatusEntriesAreAddedUpdatedAuditedAndClaimedByOneSession()
    {
        DatabaseInitializer.ApplySetting("SomethingElse", true);
        long newPc = NewMigration(true);
        Assert.NotEqual(0L, newPc);
        var entry = MigrationStatusHelper.GetCurrentMigrationStatus();
        Assert.Equal("NewPC", entry.Role);
        Assert.Equal("Init", entry.MigrationState);
        Assert.Equal(MigrationInfo.Current.SessionId, entry.SessionId);

        MigrationStatusHelper.UpdateMigrationStatus("Pairing");
        MigrationStatusHelper.AuditMigrationStatus("Paired");
        entry = MigrationStatusHelper.GetMigrationStatusById(newPc);
        Assert.Equal("Pairing", entry.MigrationState);
        Assert.Equal("Paired", entry.AuditStatus);
        Assert.Equal(newPc, MigrationStatusHelper.GetMigrationStatusBySessionId(entry.SessionId).Id);

        long oldPc = NewMigration(false);
        Assert.NotEqual(newPc, oldPc);
        MigrationStatusHelper.SetSessionIdInOldPC("session-1");
        MigrationStatusHelper.SetSessionIdInOldPC("session-1");
        Assert.Throws<Exception>(() => MigrationStatusHelper.SetSessionIdInOldPC("session-2"));
        Assert.Equal("session-1", MigrationStatusHelper.GetMigrationStatusById(oldPc).SessionId);
    }

    [Fact]
    public void MigrationQueriesReadTheCurrentMigrationsRows()
    {
        long id = NewMigration(true);
        string session = MigrationInfo.Current.SessionId;
        using (var spaces = new MigrationQueryRepository())
        {
            spaces.Insert(new DriveSpaceInfo { NewPCDrive = "C", NewPCDriveOccupiedSize = 120, NewPCDriveTotalSize = 500, MigrationId = id });
            spaces.Insert(new DriveSpaceInfo { NewPCDrive = "D", NewPCDriveOccupiedSize = 1, NewPCDriveTotalSize = 2, MigrationId = id + 1000 });
            Assert.Equal("C", spaces.GetEntriesForMigration().Single().NewPCDrive);
        }
        using (var history = new MigrationHistoryRepository())
        {
            history.Insert(new DriveMapping { OldPCDrive = "C", NewPCDrive = "D", OldPCDriveType = "Fixed", NewPCDriveType = "Fixed", Selected = true, MigrationId = id });
            Assert.Equal("D", history.GetHistoryByContext().Single().NewPCDrive);
        }
        using (var counts = new FileRecordRepository())
        {
            counts.Insert(new MigrationFileCount { MigrationId = id, SuccessFilesCount = 7 });
            Assert.Equal(7, counts.GetFilesCount2(session).SuccessFilesCount);
        }
        using (var results = new MigrationHistoryContext())
        {
            var folder = results.Insert(new FileTransferResult { MigrationId = id, Path = "C:/Users/a", Entity = "Folder", Parent = 0 });
            results.Insert(new FileTransferResult { MigrationId = id, Path = "C:/Users/a/x.txt", Entity = "File", Parent = folder.Id, IsReplaced = true, ReplacedSize = 5 });
            results.Insert(new FileTransferResult { MigrationId = id, Path = "C:/Users/a/y.txt", Entity = "File", Parent = folder.Id, IsSkipped = true, SkippedSize = 3 });
            Assert.Equal(folder.Id, results.FindIdByPath("C:/Users/a"));
            Assert.Equal("C:/Users/a/x.txt", results.GetRecordsForParent(folder.Id, session).Single().Path);
            Assert.Equal("C:/Users/a/y.txt", results.GetActiveRecordsForParent(folder.Id, session).Single().Path);
        }
        using (var settings = new SettingsImportContext())
        {
            settings.Insert(new SettingMigrationStatusEntry { MigrationId = id, SettingName = "Wallpaper", Status = "Import", Result = "Success" });
            settings.Insert(new SettingMigrationStatusEntry { MigrationId = id, SettingName = "Mouse", Status = "Import", Result = "Failed", ErrorCode = 42 });
            Assert.Equal(1, settings.CountSessionImports(session));
            Assert.Equal("Failed", settings.ResolveSessionStatus(session, "Mouse", out int code, out string status));
            Assert.Equal(42, code);
            Assert.Equal("Import", status);
        }
        using (var sizes = new TransferSizeCalculator())
        {
            Assert.Equal(0, sizes.GetDataTransferedSize2(session));
            sizes.Insert(new RealTimeTransferStatistic { MigrationId = id, Drive = "C", CompletedTransferSizePerDrive = 40, AlreadyExistingSizePerDrive = 1 });
            sizes.Insert(new RealTimeTransferStatistic { MigrationId = id, Drive = "D", CompletedTransferSizePerDrive = 60, AlreadyExistingSizePerDrive = 2 });
            Assert.Equal(100, sizes.GetDataTransferedSize2(session));
            Assert.Equal(3, sizes.GetAlreadyExistingDataSize2(session));
        }
    }
}
