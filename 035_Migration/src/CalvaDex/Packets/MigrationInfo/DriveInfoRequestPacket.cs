/*
 * Asks the other side for drive information, carrying a SendContent flag and a purpose string;
 * ToString renders both together with the inherited header fields as one comma-separated line.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using DcAssistantSystem.Text;
using Migration;

namespace CalvaDex.Packets.MigrationInfo
{
    [ExcludeFromCodeCoverage]
    public class DriveInfoRequestPacket : PacketBase
    {
        public DriveInfoRequestPacket()
            : base()
        {

        }

        /// <summary>
        /// Defaults to false; this class stores the flag but never acts on it.
        /// </summary>
        private bool _SendContent;
        private string _Purpose;
        public bool SendContent
        {
            get { return _SendContent; }
            set { _SendContent = value; }
        }

        public string Purpose
        {
            get { return _Purpose; }
            set { _Purpose = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = DcAssistantSystem.Text.StringBuilderExtension.GetStringBuilder(1);
            sb.Append(string.Format("SendContent: {0}, ", this.SendContent.ToString()));
            // A null Purpose concatenates as an empty string, giving "Purpose: , " rather than an
            // exception.
            sb.Append("Purpose: " + this.Purpose + ", ");
            sb.Append("Module: " + this.Module + ", ");
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("IdempotencyToken: " + this.IdempotencyToken + ", ");
            sb.Append(string.Format("Time: {0}", this.Time.ToString()));
            return sb.ToStringAndClear();
        }
    }
}
