/*
 * Carries a single acknowledgement flag on top of the inherited packet fields and formats them as
 * one comma-separated line.
 */
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Migration;

namespace CalvaDex.Packets.Transport
{
    [ExcludeFromCodeCoverage]
    public class AckPacket : PacketBase
    {
        /// <summary>
        /// Starts true, so a freshly constructed packet is an acknowledgement unless IsAck is set
        /// to false; ToString then shows "IsAck: True, ".
        /// </summary>
        private bool ack = true;

        public AckPacket()
        {
        }
          

        public bool IsAck
        {
            get { return ack; }
            set { ack = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("IsAck: {0}, ", this.IsAck);
            sb.Append("Module: ").Append(this.Module).Append(", ");
            sb.Append("Command: ").Append(this.Command).Append(", ");
            sb.Append("IdempotencyToken: ").Append(this.IdempotencyToken).Append(", ");
            sb.AppendFormat("Time: {0}", this.Time);

            return sb.ToString();
        }
    }
}
