/*
 * Wraps a single free-form Request string in a packet, alongside the inherited Module, Command,
 * IdempotencyToken and Time.
 */
using System.Text;

namespace CalvaDex.Packets.FileMigration
{
    using System.Diagnostics.CodeAnalysis;

    using Migration;

    /// <summary>
    /// The attribute still binds to the class across the blank line.
    /// </summary>
    [ExcludeFromCodeCoverage]

    public class RequestIPAddressPacket : PacketBase
    {
        private string _Request;

        public RequestIPAddressPacket()
        {
            
        }
        public string Request
        {
            get
            {
                return this._Request;
            }

            set
            {
                this._Request = value;
            }
        }

        public override string ToString()
        {
            var ret = new StringBuilder();
            // Request leads the output. A null Request renders as "Request: , " because formatting
            // treats null arguments as empty.
            ret.AppendFormat("Request: {0}, ", this.Request);
            ret.AppendFormat("Module: {0}, ", this.Module);
            ret.AppendFormat("Command: {0}, ", this.Command);
            ret.AppendFormat("IdempotencyToken: {0}, ", this.IdempotencyToken);
            ret.AppendFormat("Time: {0}", this.Time);

            return ret.ToString();
        }
    }
}
