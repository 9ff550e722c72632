/*
 * Outgoing migration report message that carries reboot status and reason, migration identity,
 * timing, and settings and file transfer results as plain settable properties. ToString turns the
 * identity and the field-backed properties into a single comma-separated log line, ending with the
 * inherited Component, NewPC and JobID.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;

namespace MimeLio.Migration.Out
{
    [ExcludeFromCodeCoverage]
    public class ReportResponse : MessageBase
    {
        /// <summary>
        /// Backing fields start at language defaults: false, null or zero until a caller sets them.
        /// </summary>
        private bool _rebootRequired;
        private string _reasonForRebootKey;
        private string _reasonForRebootValue;
        private string _migrationId;
        /// <summary>
        /// If it is never set, MigrationOccured stays DateTime.MinValue, and ToString prints that
        /// value.
        /// </summary>
        private DateTime _migrationOccured;
        private string _migratedFrom;
        private long _timeElapsedInSeconds;
        private TransferCounters _userSettings;
        private TransferSummary _commonFiles;

        public ReportResponse () {}

        /// <summary>
        /// Command and MessageID together identify this message type; every message in this
        /// namespace shares the MessageID "Migration", so only Command tells them apart.
        /// </summary>
        public override string Command => "ReportResponse";
        public override string MessageID => "Migration";

        public bool RebootRequired
        {
            get { return _rebootRequired; }
            set { _rebootRequired = value; }
        }

        public string ReasonForRebootKey
        {
            get { return _reasonForRebootKey; }
            set { _reasonForRebootKey = value; }
        }

        public string ReasonForRebootValue
        {
            get { return _reasonForRebootValue; }
            set { _reasonForRebootValue = value; }
        }

        public string MigrationId
        {
            get { return _migrationId; }
            set { _migrationId = value; }
        }

        public DateTime MigrationOccured
        {
            get { return _migrationOccured; }
            set { _migrationOccured = value; }
        }

        public string MigratedFrom
        {
            get { return _migratedFrom; }
            set { _migratedFrom = value; }
        }

        public long TimeElapsedInSeconds
        {
            get { return _timeElapsedInSeconds; }
            set { _timeElapsedInSeconds = value; }
        }

        public TransferCounters UserSettings
        {
            get { return _userSettings; }
            set { _userSettings = value; }
        }

        public TransferSummary CommonFiles
        {
            get { return _commonFiles; }
            set { _commonFiles = value; }
        }

        /// <summary>
        /// These four auto-properties are not written by ToString, so they never appear in the log
        /// line.
        /// </summary>
        public bool IsReportRendered { get; set; }

        public string Issue { get; set; }

        public int PercentComplete { get; set; }

        public long LastUpdatedTime { get; set; }

        /// <summary>
        /// Builds "Name: value" pairs joined by ", " in a fixed order: Command and MessageID first,
        /// then report fields, then the inherited fields.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"Command: {Command}, ");
            sb.Append($"MessageID: {MessageID}, ");
            sb.Append($"RebootRequired: {RebootRequired}, ");
            sb.Append($"ReasonForRebootKey: {ReasonForRebootKey}, ");
            sb.Append($"ReasonForRebootValue: {ReasonForRebootValue}, ");
            sb.Append($"MigrationId: {MigrationId}, ");
            sb.Append($"MigrationOccured: {MigrationOccured}, ");
            // The <# #> markers make an empty or space-padded MigratedFrom visible; a null value
            // prints as "<##>".
            sb.Append($"MigratedFrom: <#{MigratedFrom}#>, ");
            sb.Append($"TimeElapsedInSeconds: {TimeElapsedInSeconds}, ");
            // A null UserSettings or CommonFiles prints the word null; otherwise that object's own
            // ToString is embedded.
            sb.Append($"UserSettings: {UserSettings?.ToString() ?? "null"}, ");
            sb.Append($"CommonFiles: {CommonFiles?.ToString() ?? "null"}, ");
            sb.Append($"Component: {Component}, ");
            sb.Append($"NewPC: {NewPC}, ");
            sb.Append($"JobID: {JobID}");

            return sb.ToString();
        }


    }
}
