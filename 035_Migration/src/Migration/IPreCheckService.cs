/*
 * Declares the pre-migration checking contract: eligibility, readiness and pending-migration
 * queries, message and record lookups, and a forced or normal pre-check run. Several members take
 * another IPreCheckService or an IProcessWatcher as arguments, so each call supplies these
 * collaborators.
 */
using System.Collections.Generic;

namespace Migration
{
    public interface IPreCheckService
    {
        bool IsEligible(string id);

        bool EvaluateChain(bool value, IPreCheckService service);

        AdminStatus CreateCheckResult(IPreCheckService service);

        bool HasPendingMigration(string key);

        bool IsReady();

        List<string> GetPreCheckMessages(IProcessWatcher watcher, IPreCheckService service, bool includeAll = true);

        OsInfo GetStatusSummary();

        List<ProcessInfo> QueryRecords(int count, bool flag, string filter, AdminStatus status, IProcessWatcher watcher);

        bool ConfirmPcChange(bool confirmed);

        MimeLio.PreCheck.Out.MigrationResponse RunPreCheck(bool force);

        string ResolveAlias(string name, string defaultValue);
    }
}
