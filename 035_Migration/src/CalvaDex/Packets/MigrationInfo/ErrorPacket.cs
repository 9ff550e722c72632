/*
 * Reports an error as an integer code plus free-text details, both unchecked get/set properties,
 * and ToString writes them ahead of the inherited header fields in one line.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using DcAssistantSystem.Text;
using Migration;

namespace CalvaDex.Packets.MigrationInfo
{
    [ExcludeFromCodeCoverage]
    public class ErrorPacket : PacketBase
    {
        public ErrorPacket()
            : base()
        {
        }

        private int _ErrorCode;
        private string _ErrorDetails;
        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public string ErrorDetails
        {
            get { return _ErrorDetails; }
            set { _ErrorDetails = value; }
        }


        public override string ToString()
        {
            StringBuilder sb = DcAssistantSystem.Text.StringBuilderExtension.GetStringBuilder(1);
            sb.Append(string.Format("ErrorCode: {0}, ", this.ErrorCode.ToString()));
            // The <! and !> markers bracket the details so their start and end stay visible even
            // when the text holds commas or is empty; a null value yields <!!>.
            sb.Append("ErrorDetails: <!" + this.ErrorDetails + "!> , ");
            sb.Append("Module: " + this.Module + ", ");
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("IdempotencyToken: " + this.IdempotencyToken + ", ");
            sb.Append(string.Format("Time: {0}", this.Time.ToString()));
            return sb.ToStringAndClear();
        }
    }
}
