/*
 * Carries a drive listing between the two ends of a migration: a list of drive data, a
 * string-keyed map of first-level file records, a purpose string, a flag named
 * IsSetDriveLevel1Contents and a list of home-location exclusions. Every value is a plain get/set
 * property over a private field with no checks, so any reference may be null. ToString joins the
 * drive list, the map, the purpose, the flag and the inherited Module, Command, IdempotencyToken
 * and Time into one comma-separated line.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using DcAssistantSystem.Text;
using Migration;

namespace CalvaDex.Packets.MigrationInfo
{
    [ExcludeFromCodeCoverage]
    public class DriveInfoPacket : PacketBase
    {
        public DriveInfoPacket()
            : base()
        {

        }
        private List<DriveData> _DrivesInformation;
        /// <summary>
        /// Each key maps to its own list of FileRecord entries; nothing in this class keeps this
        /// map and IsSetDriveLevel1Contents in step, so callers set both.
        /// </summary>
        private Dictionary<string, List<FileRecord>> _DrivesLevel1Contents;
        private string _Purpose;
        private bool _IsSetDriveLevel1Contents;
        private List<string> _UserHomeLocationSystemExclusions;
        public List<DriveData> DrivesInformation
        {
            get { return _DrivesInformation; }
            set { _DrivesInformation = value; }
        }

        public Dictionary<string, List<FileRecord>> DrivesLevel1Contents
        {
            get { return _DrivesLevel1Contents; }
            set { _DrivesLevel1Contents = value; }
        }
        public string Purpose
        {
            get { return _Purpose; }
            set { _Purpose = value; }
        }

        public bool IsSetDriveLevel1Contents
        {
            get { return _IsSetDriveLevel1Contents; }
            set { _IsSetDriveLevel1Contents = value; }
        }

        public List<string> UserHomeLocationSystemExclusions
        {
            get { return _UserHomeLocationSystemExclusions; }
            set { _UserHomeLocationSystemExclusions = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = DcAssistantSystem.Text.StringBuilderExtension.GetStringBuilder(1);
            // The null-conditional with ?? prints the word null for an unset list instead of
            // throwing, while a set list is shortened through its summary extension.
            sb.Append("DrivesInformation: " + (DrivesInformation?.ToSummaryString() ?? "null") + ", ");
            sb.Append("DrivesLevel1Contents: " + (DrivesLevel1Contents?.ToSummaryText() ?? "null") + ", ");
            sb.Append("Purpose: " + this.Purpose + ", ");
            sb.Append(string.Format("IsSetDriveLevel1Contents: {0}, ", this.IsSetDriveLevel1Contents));
            sb.Append("Module: " + this.Module + ", ");
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("IdempotencyToken: " + this.IdempotencyToken + ", ");
            sb.Append(string.Format("Time: {0}", this.Time.ToString()));
            return sb.ToStringAndClear();
        }
    }
}
