/*
 * Looks up file transfer result records by path or by parent within one migration run. Path
 * lookups use the run id held in MigrationInfo.Current. Session lookups first resolve the session
 * id to a MigrationStatus Id, then match records whose MigrationId equals it. Each query reads
 * through the Context created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.DataTransfer {
    public sealed class MigrationHistoryContext : Repository<FileTransferResult> {

        public MigrationHistoryContext() {
            // Set is taken from this same Context, so both refer to one context instance.
            Context = new MigrationContext();
            Set = Context.Set<FileTransferResult>();
        }

        public long FindIdByPath(
            string path
        ) {
            // The run id is read on each call, so the result follows whichever run is current at
            // that moment.
            long scopeId = MigrationInfo.Current.MigrationId;
            // Returns 0 when no record for the path exists in this run.
            return Context.Set<FileTransferResult>()
                .Where(ftr => ftr.Path.Equals(path, StringComparison.InvariantCulture)
                    && ftr.MigrationId == scopeId)
                .Select(ftr => ftr.Id)
                .FirstOrDefault();
        }

        public long GetLatestIdBySession(
            string path,
            string sessionId
        ) {
            // If no status row has this session id, resultId is 0, and the next query matches only
            // records whose MigrationId is 0.
            long resultId = Context.Set<MigrationStatus>()
                .Where(x => x.SessionId == sessionId)
                .Select(status => status.Id)
                .FirstOrDefault();
            return Context.Set<FileTransferResult>()
                .Where(ftr => ftr.Path.Equals(path, StringComparison.InvariantCulture)
                    && ftr.MigrationId == resultId)
                .Select(ftr => ftr.Id)
                .FirstOrDefault();
        }

        public FileTransferResult FindByPath(
            string path
        ) {
            long scopeId = MigrationInfo.Current.MigrationId;
            // Unlike FindIdByPath, this returns the whole record, or null if none matches.
            return Context.Set<FileTransferResult>()
                .FirstOrDefault(ftr => ftr.Path.Equals(path, StringComparison.InvariantCulture)
                    && ftr.MigrationId == scopeId);
        }

        public List<FileTransferResult> GetRecordsForParent(
            long parentId,
            string sessionId
        ) {
            long resultId = Context.Set<MigrationStatus>()
                .Where(ftr => ftr.SessionId == sessionId)
                .Select(ftr => ftr.Id)
                .FirstOrDefault();
            // Only records flagged IsReplaced are returned.
            return Context.Set<FileTransferResult>()
                .Where(ftr => ftr.MigrationId == resultId
                    && ftr.Parent == parentId
                    && ftr.IsReplaced)
                .ToList();
        }

        public List<FileTransferResult> GetActiveRecordsForParent(
            long parentId,
            string sessionId
        ) {
            long resultId = Context.Set<MigrationStatus>()
                .Where(ftr => ftr.SessionId == sessionId)
                .Select(ftr => ftr.Id)
                .FirstOrDefault();
            // A record counts when it is skipped or its ErrorCode is one of the seven listed
            // values; if none match, an empty list comes back.
            return Context.Set<FileTransferResult>()
                .Where(ftr => ftr.MigrationId == resultId
                    && ftr.Parent == parentId
                    && (ftr.IsSkipped
                        || ftr.ErrorCode == 2951
                        || ftr.ErrorCode == 2950
                        || ftr.ErrorCode == 2949
                        || ftr.ErrorCode == 2948
                        || ftr.ErrorCode == 2946
                        || ftr.ErrorCode == 2947
                        || ftr.ErrorCode == 2956))
                .ToList();
        }

        public List<FileTransferResult> GetRecordsByResultId(
            long resultId
        ) {
            // Takes a run id directly, with no session lookup, and returns every record in that
            // run.
            return Context.Set<FileTransferResult>()
                .Where(ftr => ftr.MigrationId == resultId)
                .ToList();
        }
    }
}
