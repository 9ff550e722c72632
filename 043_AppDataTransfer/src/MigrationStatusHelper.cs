using System;
using Shared;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace App.DataTransfer
{
    /// <summary>
    /// Static helper for MigrationStatus.
    /// </summary>
    public static class MigrationStatusHelper
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(TemplateBank.Title);

        /// <summary>
        /// Type passed to the logger.
        /// </summary>
        private static readonly Type LogType = typeof(MigrationStatusHelper);

        /// <summary>
        /// Resturn the migration entry for the given Id.
        /// </summary>
        /// <param name="migrationId">the key.</param>
        /// <returns>null or entry.</returns>
        public static MigrationStatus GetMigrationStatusById(long migrationId)
        {
            try
            {
                using (MigrationDataAccess _mda = new MigrationDataAccess())
                {
                    return _mda.GetById(migrationId);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat(LogType, "Error getting MigrationStatus for id:{0}, error: {1} ", migrationId, ex);
                throw;
            }
        }

        /// <summary>
        /// Resturn the migration entry for the given sessionId
        /// </summary>
        /// <param name="sessionId">the key.</param>
        /// <returns>null or entry.</returns>
        public static MigrationStatus GetMigrationStatusBySessionId(string sessionId)
        {
            try
            {
                using (MigrationDataAccess _mda = new MigrationDataAccess())
                {
                    // Matches on SessionId with an ordinal, case-sensitive culture compare; when
                    // several entries share the session, only the first one returned is used.
                    return _mda.GetAll(m => m.SessionId.Equals(sessionId, StringComparison.InvariantCulture), null, "")
                        .FirstOrDefault();
                }
             }
            catch(Exception ex)
            {
                Logger.ErrorFormat(LogType, "Error getting MigrationStatus for sessionId:{0}, error: {1} ", sessionId, ex);
                throw;
            }
            
        }
        /// <summary>
        /// Resturn the migration entry for the current migration Id.
        /// </summary>
        /// <returns>null or entry.</returns>
        public static MigrationStatus GetCurrentMigrationStatus()
        {
            // Depends on MigrationInfo.Current already holding a MigrationId; with 0 the lookup is
            // by key 0.
            return GetMigrationStatusById(MigrationInfo.Current.MigrationId);
        }

        /// <summary>
        /// Trying to Set the SessionId in OldPC. If the migration entry already has a different session id,
        /// throws exception.
        /// </summary>
        /// <param name="sessionId"></param>
        public static void SetSessionIdInOldPC(string sessionId)
        {
            try
            {
                Logger.DebugFormat(LogType, "Trying to SetSessionIdInOldPC: {0}", sessionId);
                if (String.IsNullOrEmpty(sessionId))
                {
                    throw new ArgumentNullException("sessionId");
                }
                //get the current status entry 
                MigrationStatus _mse = GetCurrentMigrationStatus();
                if (_mse == null)
                    throw new Exception("migrationStatus entry is null for the OldPC.");

                // An empty stored session id may be claimed by any incoming id; a stored one must
                // match exactly, so calling again with the same id succeeds.
                if (!String.IsNullOrEmpty(_mse.SessionId))
                {
                    // if incoming sessionid doesn't match with whats matchine in db
                    // then throw exception, may be the things are corrupt.
                    if (_mse.SessionId != sessionId) {
                        throw new Exception("invalid state found for sessionID in OldPC. Current sessionId:" + _mse.SessionId);
                    }
                }

                //update the entry.
                using (MigrationDataAccess _mda = new MigrationDataAccess())
                {
                    // The entity was loaded by a different data access instance, so it goes
                    // through Update on this one instead of being tracked.
                    _mse.SessionId = sessionId;
                    _mda.Update(_mse);
                    // The context copy is set only after the update returns, so a failed save
                    // leaves the in-memory session id unchanged.
                    MigrationInfo.Current.SessionId = sessionId;
                    Logger.Debug(LogType, "SetSessionIdInOldPC is successful.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "Error setting SessionIdInOldPC for sessionId:" + sessionId, ex);
                throw;
            }
        }

        /// <summary>
        /// Store entry in the db for a given component, role and sessionid. 
        /// </summary>
        /// <param name="role">specifies the role, expected values are OldPC/NewPC/Called by FileCopy etc</param>
        /// <param name="sessionId">corresponding sessionid</param>
        public static void AddMigrationStatus(string role, string sessionId)
        {
            try
            {
                // The session id is not checked here; an OldPC entry is created with an empty one
                // and filled in later by SetSessionIdInOldPC.
                if (String.IsNullOrEmpty(role))
                {
                    throw new ArgumentNullException("role");
                }
                using (MigrationDataAccess _mda = new MigrationDataAccess())
                {
                    //Add Migration entry
                    MigrationStatus _mse = new MigrationStatus();
                    _mse.Role = role;
                    _mse.MigrationState = MigrationState.Init.ToString();
                    _mse.SessionId = sessionId;
                    // Insert returns the stored entity, which carries the generated MigrationId
                    // read below.
                    _mse = _mda.Insert(_mse);
                    Logger.Info(LogType, string.Format("Migration Id : {0}", _mse.Id));
                    //save to current context
                    MigrationInfo.Current.MigrationId = _mse.Id;
                    MigrationInfo.Current.SessionId = sessionId;
                    Logger.Info(LogType, string.Format("Migration Id from Context: {0}", MigrationInfo.Current.MigrationId));
                }

            }//end try
            catch (Exception ex)
            {
                // The original exception is logged here and replaced, so callers see only the
                // error code.
                Logger.ErrorFormat(LogType, "Error occured in db: {0}", ex);
                //we need to throw an exception here as some operations things might go wrong.
                throw new CdmCoreAPIException(ErrorCodes.DB_ERROR_FAILED_TO_ADD_MIGRATIONSTATUS, false);
            }

        }

        /// <summary>
        /// This function will check whether the migration id is set or not, if not then
        /// Message with component Migration called for the first time, so create migration
        /// status entry for the same.
        /// </summary>
        /// <param name="isFirstSyncRequest"></param>
        public static void EnsureMigrationStatusEntry(Boolean? isFirstSyncRequest)
        {
            //Note: this function should be called inside a context,
            //so that Value gets filled in.
            if (MigrationInfo.Current.MigrationId == 0L)
            {
                // A null flag means the request is not a sync request, and no entry is created.
                if (isFirstSyncRequest.HasValue)
                {
                    Logger.Debug(LogType, "Message with component Migration called for the first time, trying to add MigrationStatus entry.");
                    // Only the NewPC side creates a session id; the OldPC entry starts with an
                    // empty one and gets its id from the new computer.
                    var sessionId = (isFirstSyncRequest.Value) ? Guid.NewGuid().ToString() : "";
                    //Add migration status.
                    AddMigrationStatus(isFirstSyncRequest.Value ? MigrationRoles.NewPC.ToString() : MigrationRoles.OldPC.ToString(), sessionId);
                    Logger.DebugFormat(LogType, "MigrationStatus entry added successfully with id:{0}", MigrationInfo.Current.MigrationId);
                }
            }
        }

        /// <summary>
        /// Used for Auditing the migration status from OldPC.
        /// </summary>
        /// <param name="newStatus">New status</param>
        public static void AuditMigrationStatus(string newStatus)
        {
            try
            {
                using (MigrationContext _cdcc = new MigrationContext())
                {
                    // When no entry exists for the current MigrationId, Find returns null, and
                    // setting the audit fields fails, which ends in the audit error code.
                    var entry = _cdcc.MigrationStatus.Find(MigrationInfo.Current.MigrationId);
                    entry.AuditStatus = newStatus;
                    entry.AuditSource = AuditSources.Default;
                    // The entry's audit fields and the audit row are written in one SaveChanges,
                    // so both are saved or neither is.
                    _cdcc.MigrationStatusAudit.Add(new MigrationStatusAudit() { MigrationId = MigrationInfo.Current.MigrationId, Status = newStatus });
                    int rowAffected = _cdcc.SaveChanges();
                }//end using
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat(LogType, "Failed to audit migration status: {0}", ex);
                throw new CdmCoreAPIException(ErrorCodes.DB_ERROR_FAILED_AUDIT_MIGRATIONSTATUS, false);
            }
        }


        /// <summary>
        /// Used for Updating the migration status
        /// </summary>
        /// <param name="status">migration status</param>
        public static void UpdateMigrationStatus(string status)
        {
            try
            {
                using (MigrationDataAccess _mda = new MigrationDataAccess())
                {
                    // The null-conditional only guards this log line; the next line still
                    // dereferences Current.
                    Logger.Info(LogType, string.Format("CdmDatabaseContext.Current.MigrationId  is  {0}", MigrationInfo.Current?.MigrationId));
                    var entry = _mda.GetById(MigrationInfo.Current.MigrationId);
                    // A missing entry is skipped without an error, so the status update silently
                    // does nothing.
                    if (entry != null)
                    {
                        entry.MigrationState = status;
                        _mda.Update(entry);
                    }
                }//end using
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat(LogType, "Failed to update migrationState status: {0} error: {1}.", status, ex);
                throw new CdmCoreAPIException(ErrorCodes.DB_ERROR_FAILED_UPDATE_MIGRATIONSTATUS, false);
            }

        }
    }//end of class

}//end of namespace
