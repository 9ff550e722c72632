/*
 * Carries one text value, Hello, on top of the packet fields inherited from PacketBase, and
 * renders all of them as a single comma-separated line for logging or inspection.
 */
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Migration;

namespace CalvaDex.Packets.Demo
{
    [ExcludeFromCodeCoverage]
    public class MyDemoPacket : PacketBase
    {
        private string hello;

        public MyDemoPacket()
        {
        }

        public string Hello
        {
            get { return hello; }
            set { hello = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // A null Hello appends nothing, so the output then reads "Hello: , Module: ..." rather
            // than failing.
            sb.Append("Hello: ").Append(this.Hello).Append(", ");
            sb.Append("Module: ").Append(this.Module).Append(", ");
            sb.Append("Command: ").Append(this.Command).Append(", ");
            sb.Append("IdempotencyToken: ").Append(this.IdempotencyToken).Append(", ");
            sb.AppendFormat("Time: {0}", this.Time);

            return sb.ToString();
        }

    }
}
