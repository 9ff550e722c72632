/*
 * Holds a log line together with a log type and a key string, plus the inherited packet fields,
 * and turns them into a one-line comma-separated summary.
 */
using Migration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace CalvaDex.Packets.Logger
{
    [ExcludeFromCodeCoverage]
    public class LogMessage : PacketBase
    {
        private string line;
        private string newPCLoggerKey;
        private string logType;

        public LogMessage()
        {
        }

        public string Line
        {
            get { return line; }
            set { line = value; }
        }

        public string NewPCLoggerKey
        {
            get { return newPCLoggerKey; }
            set { newPCLoggerKey = value; }
        }

        public string LogType
        {
            get { return logType; }
            set { logType = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // NewPCLoggerKey is not part of the output, so the summary shows only Line, LogType
            // and the inherited fields; null values leave their label followed by nothing.
            sb.Append("Line: ").Append(this.Line).Append(", ");
            sb.Append("LogType: ").Append(this.LogType).Append(", ");
            sb.Append("Module: ").Append(this.Module).Append(", ");
            sb.Append("Command: ").Append(this.Command).Append(", ");
            sb.Append("IdempotencyToken: ").Append(this.IdempotencyToken).Append(", ");
            sb.AppendFormat("Time: {0}", this.Time);

            return sb.ToString();
        }
    }
}
