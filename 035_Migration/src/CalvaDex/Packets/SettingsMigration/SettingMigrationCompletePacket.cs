/*
 * Carries one completion message string beside the inherited packet fields and formats them as a
 * single comma-separated line.
 */
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Migration;

namespace CalvaDex.Packets.SettingsMigration
{
    [ExcludeFromCodeCoverage]
    public class SettingMigrationCompletePacket : PacketBase
    {
        private string messageComplete;

        public SettingMigrationCompletePacket()
        {
        }
          

        public string MessageComplete
        {
            get { return messageComplete; }
            set { messageComplete = value; }
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // MessageComplete leads the output; when it is null the line starts "MessageComplete:
            // , Module: " since StringBuilder appends nothing for null.
            sb.Append("MessageComplete: ").Append(this.MessageComplete).Append(", ");
            sb.Append("Module: ").Append(this.Module).Append(", ");
            sb.Append("Command: ").Append(this.Command).Append(", ");
            sb.Append("IdempotencyToken: ").Append(this.IdempotencyToken).Append(", ");
            sb.AppendFormat("Time: {0}", this.Time);

            return sb.ToString();
        }
    }
}
