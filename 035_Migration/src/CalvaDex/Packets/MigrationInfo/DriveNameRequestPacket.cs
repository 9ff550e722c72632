/*
 * A request packet with no data of its own: ToString prints only the inherited Module, Command,
 * IdempotencyToken and Time as one comma-separated line.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using DcAssistantSystem.Text;
using Migration;

namespace CalvaDex.Packets.MigrationInfo
{
    [ExcludeFromCodeCoverage]
    public class DriveNameRequestPacket : PacketBase
    {
        public DriveNameRequestPacket()
            : base()
        {
        }

        public override string ToString()
        {
            StringBuilder sb = DcAssistantSystem.Text.StringBuilderExtension.GetStringBuilder(1);
            sb.Append("Module: " + this.Module + ", ");
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("IdempotencyToken: " + this.IdempotencyToken + ", ");
            // Time is appended last, so the line ends without a trailing comma.
            sb.Append(string.Format("Time: {0}", this.Time.ToString()));
            return sb.ToStringAndClear();
        }
    }
}
