namespace App.DataTransfer
{
    using System;
    using Shared;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Linq.Expressions;

    public sealed class FileRecordRepository : Repository<MigrationFileCount>
    {
        public FileRecordRepository()
        {
            Context = new MigrationContext();
            Set = Context.Set<MigrationFileCount>();
        }

        private static readonly ILogger Logger = LogManager.Instance.GetLogger("CdmDatabase");

        private static readonly Type LogType = typeof(FileRecordRepository);

        /// <summary>
        /// Since the DbContext.Database.SqlQuery hangs on the production Oracle DB, we need another way getting the length of the sessionized files
        /// As the result containing pdf files may be large, we want to avoid materializing it to objects, we use Queryable.Select.FirstOrDefault as a workaround
        /// </summary>
        public MigrationFileCount GetFilesCount2(string sessionId)
        {
            Logger.Info(LogType, "Start Implementation: GetFilesCount(sessionId={0})", sessionId);
            // Only the id is projected, so the status row itself is never loaded.
            long migrationId = Context.Set<MigrationStatus>().Where(x => x.SessionId == sessionId).Select(status => status.Id).FirstOrDefault();
            Logger.Info(LogType, "MigrationId={0}", migrationId);
            // When several count rows share a migration id, only the first one returned is used.
            var file = Context.Set<MigrationFileCount>().Where(ftr => ftr.MigrationId == migrationId).FirstOrDefault();
            Logger.Info(LogType, "End Implementation: GetFilesCount(sessionId={0})", sessionId);
            return file;
        }

        public MigrationFileCount FindByMigrationId(long migrationId)
        {
            return Context.Set<MigrationFileCount>().Where(ftr => ftr.MigrationId == migrationId).FirstOrDefault();
        }
    }

    public sealed class MigrationHistoryRepository : Repository<DriveMapping>
    {

        public MigrationHistoryRepository()
        {
            Context = new MigrationContext();
            Set = Context.Set<DriveMapping>();
        }

        /// <summary>
        /// Filters on the migration running at the moment of the call, so results change when the
        /// current migration changes.
        /// </summary>
        public List<DriveMapping> GetHistoryByContext()
        {
            return Context.Set<DriveMapping>()
                .Where(dm => dm.MigrationId == MigrationInfo.Current.MigrationId)
                .ToList();
        }

    }
}
