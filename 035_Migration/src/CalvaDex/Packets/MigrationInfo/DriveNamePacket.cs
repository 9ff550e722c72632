/*
 * Carries a list of drive data and a string named OldPCLoggedInUserLocation, each as an unchecked
 * get/set property. ToString prints the drive list through its summary extension, or null when
 * unset, followed by the inherited Module, Command, IdempotencyToken and Time.
 */
using System.Collections.Generic;
using DcAssistantSystem.Text;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Migration;

namespace CalvaDex.Packets.MigrationInfo
{
    [ExcludeFromCodeCoverage]
    public class DriveNamePacket : PacketBase
    {
        public DriveNamePacket()
            : base()
        {
        }

        private List<DriveData> _DrivesInformation;
        private string _OldPCLoggedInUserLocation;
        public List<DriveData> DrivesInformation
        {
            get { return _DrivesInformation; }
            set { _DrivesInformation = value; }
        }

        public string OldPCLoggedInUserLocation
        {
            get { return _OldPCLoggedInUserLocation; }
            set { _OldPCLoggedInUserLocation = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = DcAssistantSystem.Text.StringBuilderExtension.GetStringBuilder(1);
            // Of this class's own data only the drive list is rendered; an unset list shows as
            // null rather than throwing.
            sb.Append("DrivesInformation: " + (DrivesInformation?.ToSummaryString() ?? "null") + ", ");
            sb.Append("Module: " + this.Module + ", ");
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("IdempotencyToken: " + this.IdempotencyToken + ", ");
            sb.Append(string.Format("Time: {0}", this.Time.ToString()));
            return sb.ToStringAndClear();
        }
    }
}
