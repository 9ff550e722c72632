/*
 * Reads per-setting migration status rows through a MigrationContext, either for the highest
 * migration id or for the migration record tied to a session id. Each session-based method first
 * maps the session id to a record id in MigrationStatus, then filters SettingMigrationStatus rows
 * whose MigrationId equals that id. Status and result strings are matched exactly with
 * invariant-culture comparison.
 */
using System.Linq;

namespace App.DataTransfer
{
    public sealed class SettingsImportContext : Repository<SettingMigrationStatusEntry>
    {
        public SettingsImportContext()
        {
            // Fills the inherited Context and Set so base repository operations work on the
            // SettingMigrationStatus rows of this same context.
            Context = new MigrationContext();
            Set = Context.SettingMigrationStatus;
        }

        public System.Collections.Generic.List<SettingMigrationStatusEntry> GetLatestSuccessfulImports()
        {
            // With an empty table FirstOrDefault yields 0, so the filter below then matches only
            // rows whose MigrationId is 0.
            long latestMigrationId = Context.SettingMigrationStatus.OrderByDescending(c => c.MigrationId).Select(c => c.MigrationId).FirstOrDefault();
            return Context.SettingMigrationStatus.Where(
                    c => c.MigrationId == latestMigrationId &&
                        (c.Result.Equals("Success", System.StringComparison.InvariantCulture) ||
                        c.Result.Equals("Warning", System.StringComparison.InvariantCulture))).ToList();
        }

        public System.Collections.Generic.List<SettingMigrationStatusEntry> GetLatestImports()
        {
            long latestMigrationId = Context.SettingMigrationStatus.OrderByDescending(c => c.MigrationId).Select(c => c.MigrationId).FirstOrDefault();
            // Same lookup as above, but every row of that migration is returned whatever its
            // result.
            return Context.SettingMigrationStatus.Where(c => c.MigrationId == latestMigrationId).ToList();
        }

        public long CountSessionImports(string sessionId)
        {
            // An unknown session id gives recordId 0.
            long recordId = Context.MigrationStatus.Where(x => x.SessionId == sessionId).Select(status => status.Id).FirstOrDefault();
            // Counts import rows that ended in Success or Warning, including their export-warning
            // variants; Failed and Cancelled rows are left out.
            return Context.SettingMigrationStatus.Where(
                x => x.Status.Equals("Import", System.StringComparison.InvariantCulture) &&
                    (x.Result.Equals("Success", System.StringComparison.InvariantCulture) ||
                    x.Result.Equals("Warning", System.StringComparison.InvariantCulture) ||
                    x.Result.Equals("Success_Export_Warning", System.StringComparison.InvariantCulture) ||
                    x.Result.Equals("Warning_Export_Warning", System.StringComparison.InvariantCulture)) &&
                    x.MigrationId == recordId)
                .Count();
        }

        public long GetSessionRecordId(string sessionId)
        {
            long recordId = Context.MigrationStatus.Where(x => x.SessionId == sessionId).Select(status => status.Id).FirstOrDefault();
            // Returns a count, not an id: rows of the session's record that are exported or
            // selected, or that ended Failed, Failed_Export_Warning or Cancelled.
            return Context.SettingMigrationStatus.Where(
                x => x.MigrationId == recordId &&
                    (x.Status.Equals("Export", System.StringComparison.InvariantCulture) ||
                    x.Result.Equals("Failed", System.StringComparison.InvariantCulture) ||
                    x.Result.Equals("Failed_Export_Warning", System.StringComparison.InvariantCulture) ||
                    x.Result.Equals("Cancelled", System.StringComparison.InvariantCulture) ||
                    x.Status.Equals("Selected", System.StringComparison.InvariantCulture)))
                .Count();
        }

        public string GetSessionIdById(long recordId)
        {
            // Returns null when no record has this id.
            return Context.MigrationStatus.Where(x => x.Id == recordId).Select(status => status.SessionId).FirstOrDefault();
        }

        public System.Collections.Generic.List<string> GetLatestSettingNames(string sessionId)
        {
            long recordId = Context.MigrationStatus.Where(x => x.SessionId == sessionId).Select(status => status.Id).FirstOrDefault();
            // Lists the setting name of every row for the session's record, duplicates included.
            return Context.SettingMigrationStatus.Where(x => x.MigrationId == recordId).Select(x => x.SettingName).ToList();
        }

        public string ResolveSessionStatus(string sessionId, string settingName, out int errorCode,
                    out string status)
        {
            errorCode = 0;
            long recordId = Context.MigrationStatus.Where(x => x.SessionId == sessionId).Select(x => x.Id).FirstOrDefault();
            // The three queries each take their own first match, so with no matching row status
            // and result come back null and errorCode 0.
            status = Context.SettingMigrationStatus.Where(x => x.MigrationId == recordId && x.SettingName == settingName)
                                    .Select(x => x.Status).FirstOrDefault();
            string result = Context.SettingMigrationStatus.Where(x => x.MigrationId == recordId && x.SettingName == settingName)
                                    .Select(x => x.Result).FirstOrDefault();
            errorCode = Context.SettingMigrationStatus
                .Where(x => x.MigrationId == recordId && x.SettingName == settingName)
                                     .Select(x => x.ErrorCode).FirstOrDefault();
            return result;
        }
    }
}
