/*
 * Outgoing migration status message holding the current task, the migration id, a per-profile
 * settings progress list and common-file transfer progress. ToString reads the two progress values
 * through their virtual properties and formats them into one log line, printing "null" when either
 * is missing.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;

namespace MimeLio.Migration.Out
{
    [ExcludeFromCodeCoverage]
    public class Status : MessageBase
    {
        private string _currentTask;
        private string _migrationId;
        private List<ProfileStatus> _settingsMigrationProgress;
        private TransferProgressInfo _commonFileProgress;

        public Status () {}

        public override string Command => "Status";
        public override string MessageID => "Migration";

        public string CurrentTask
        {
            get {return _currentTask;}
            set {_currentTask = value;}
        }

        public string MigrationId
        {
            get {return _migrationId;}
            set {_migrationId = value;}
        }
        /// <summary>
        /// Unlike CurrentTask and MigrationId, both progress properties are virtual. Because
        /// ToString reads them through the properties, a subclass's override is what gets logged.
        /// </summary>
        public virtual List<ProfileStatus> SettingMigrationProgress
        {
            get {return _settingsMigrationProgress;}
            set {_settingsMigrationProgress = value;}
        }

        public virtual TransferProgressInfo CommonFileProgress
        {
            get {return _commonFileProgress;}
            set {_commonFileProgress = value;}
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"Command: {Command}, ");
            sb.Append($"MessageID: {MessageID}, ");
            sb.Append($"CurrentTask: {CurrentTask}, ");
            sb.Append($"MigrationId: {MigrationId}, ");
            // The getter is read once into a local, so the null check and the formatting both see
            // the same list even if an override returns a different value on each call.
            List<ProfileStatus> settingProgress = SettingMigrationProgress;
            // A null list yields null and then "null". Otherwise LogListFormatter joins the
            // entries, and the ?? also turns a null result from it into "null".
            sb.Append($"SettingMigrationProgress: {(settingProgress == null ? null : LogListFormatter.ToJoinedString(settingProgress)) ?? "null"}, ");
            sb.Append($"CommonFileProgress: {CommonFileProgress?.ToString() ?? "null"}, ");
            sb.Append($"Component: {Component}, ");
            sb.Append($"NewPC: {NewPC}, ");
            sb.Append($"JobID: {JobID}");

            return sb.ToString();
        }
    }
}
