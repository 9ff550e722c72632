/*
 * Holds host name, manufacturer, model and session id strings on top of the inherited packet
 * fields; each value is set and read unchecked, and ToString gives a comma-separated summary.
 */
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Migration;

namespace CalvaDex.Packets.FetchSystemInfo
{
    [ExcludeFromCodeCoverage]
    public class SystemInformationPacket : PacketBase
    {
        private string hostname;
        private string manufacturer;
        private string model;
        private string sessionId;

        public SystemInformationPacket()
        {
        }
          

        public string Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }

        public string Manufacturer
        {
            get { return manufacturer; }
            set { manufacturer = value; }
        }

        public string Model
        {
            get { return model; }
            set { model = value; }
        }

        public string SessionId
        {
            get { return sessionId; }
            set { sessionId = value; }
        }
       
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Only SessionId and the inherited fields appear in the string; Hostname, Manufacturer
            // and Model are left out, so they do not show up in this summary.
            sb.Append("SessionId: ").Append(this.SessionId).Append(", ");
            sb.Append("Module: ").Append(this.Module).Append(", ");
            sb.Append("Command: ").Append(this.Command).Append(", ");
            sb.Append("IdempotencyToken: ").Append(this.IdempotencyToken).Append(", ");
            // Time goes through AppendFormat with no format provider, so its text follows the
            // current culture's conventions.
            sb.AppendFormat("Time: {0}", this.Time);

            return sb.ToString();
        }
    }
}
