/*
 * Carries an integer error code and a message text alongside the inherited packet fields, and
 * renders them as one comma-separated line.
 */
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Migration;

namespace CalvaDex.Packets.Error
{
    [ExcludeFromCodeCoverage]
    public class ErrorDetails : PacketBase
    {
        private int errorCode;

        private string message;

        public ErrorDetails()
        {
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("ErrorCode: {0}, ", this.ErrorCode);
            // The <! and !> markers set off where the message starts and ends, so a message
            // containing ", " stays distinguishable from the field separators; a null message
            // yields "<!!>".
            sb.Append("Message: <!").Append( this.Message ).Append("!>, ");
            sb.Append("Module: ").Append(this.Module).Append(", ");
            sb.Append("Command: ").Append(this.Command).Append(", ");
            sb.Append("IdempotencyToken: ").Append(this.IdempotencyToken).Append(", ");
            sb.AppendFormat("Time: {0}", this.Time);

            return sb.ToString();
        }


    }
}
