using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Threading;

namespace App.DataTransfer
{
    /// <summary>Names the database logger (the same name FileRecordRepository uses).</summary>
    internal static class TemplateBank
    {
        public const string Title = "CdmDatabase";
    }

    /// <summary>Connection strings and location of the CDM database, set by DatabaseInitializer.</summary>
    public static class CdmDB
    {
        public static string stringCdmDB;
        public static string stringCdmDBWithoutRefCount;

        /// <summary>The database file named by the connection string.</summary>
        public static string NAME => new SQLiteConnectionStringBuilder(stringCdmDB).DataSource;

        /// <summary>The folder of the database file.</summary>
        public static string PATH => Path.GetDirectoryName(NAME);
    }

    public static class SystemHelper
    {
        public static string GetUserRoamingAppDataPath() =>
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public static string GetLocalAppDataPath() =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static bool PathExists(string path) => File.Exists(path) || Directory.Exists(path);

        public static DirectoryInfo DirectoryCreateDirectory(string path) => Directory.CreateDirectory(path);

        public static void FileCreate(string path) => File.Create(path).Dispose();
    }

    public static class StorageHelper
    {
        public static void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }

    /// <summary>User-facing texts of the database layer, by key.</summary>
    public static class TranslateContext
    {
        public static readonly IDictionary<string, string> UserMessageMap = new Dictionary<string, string>
        {
            { "TranslateMessageBrokenDBError", "The migration database is damaged. Please restart the application." },
        };
    }

    public static class TranslateStrings
    {
        public static string Get(string key, IDictionary<string, string> map) =>
            map != null && map.TryGetValue(key, out var text) ? text : key;
    }

    public enum SpecialActionType
    {
        TriggerAnonymous
    }

    public enum MigrationState
    {
        Init
    }

    public enum MigrationRoles
    {
        NewPC,
        OldPC
    }

    public static class AuditSources
    {
        public const string Default = "Default";
    }

    public static class ErrorCodes
    {
        public const int DB_ERROR_FAILED_TO_ADD_MIGRATIONSTATUS = 2601;
        public const int DB_ERROR_FAILED_AUDIT_MIGRATIONSTATUS = 2602;
        public const int DB_ERROR_FAILED_UPDATE_MIGRATIONSTATUS = 2603;
    }

    /// <summary>A database failure reported to the caller by its error code.</summary>
    public class CdmCoreAPIException : Exception
    {
        public CdmCoreAPIException(int errorCode, bool isRecoverable)
            : base("CDM database error " + errorCode)
        {
            ErrorCode = errorCode;
            IsRecoverable = isRecoverable;
        }

        public int ErrorCode { get; }

        public bool IsRecoverable { get; }
    }

    /// <summary>Repository of the migration status rows.</summary>
    public sealed class MigrationDataAccess : Repository<MigrationStatus>
    {
        public MigrationDataAccess()
        {
            Context = new MigrationContext();
            Set = Context.MigrationStatus;
        }
    }

    internal static class RecordSet
    {
        public static DbSet<DriveSpaceInfo> GetDriveSpaceInfos(MigrationContext context) => context.DriveSpaceInfo;
    }

    /// <summary>
    /// The migration of this CDM process (one at a time), read by the workers and by the handlers of the other PC's
    /// packets, which run on the control channel's threads.
    /// </summary>
    public sealed class MigrationInfo
    {
        public static MigrationInfo Current { get; set; } = new MigrationInfo();

        public long MigrationId { get; set; }

        public string SessionId { get; set; }
    }

    /// <summary>
    /// Code-based Entity Framework set-up for System.Data.SQLite (no app.config provider section).
    /// </summary>
    public sealed class SQLiteDbConfiguration : DbConfiguration
    {
        public SQLiteDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new FactoryResolver());
        }

        private sealed class FactoryResolver : IDbProviderFactoryResolver
        {
            public System.Data.Common.DbProviderFactory ResolveProviderFactory(System.Data.Common.DbConnection connection)
            {
                if (connection is SQLiteConnection)
                    return SQLiteFactory.Instance;
                if (connection is EntityConnection)
                    return EntityProviderFactory.Instance;
                return null;
            }
        }
    }
}
