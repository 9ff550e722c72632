/*
 * Describes how to reach the old PC through an IP address, a hostname and an AddressKind
 * connection method. It mirrors NewPCIPAddressPacket field for field.
 */
using System.Text;

namespace CalvaDex.Packets.FileMigration
{
    using System.Diagnostics.CodeAnalysis;

    using Migration;
    /// <summary>
    /// The attribute applies to the class below despite the blank line between them, which keeps
    /// that class out of code coverage figures.
    /// </summary>
    [ExcludeFromCodeCoverage]

    public class OldPCIPAddressPacket : PacketBase
    {
        private string _IPAddress;
        private string _Hostname;
        /// <summary>
        /// Defaults to the AddressKind value 0 when no connection method is assigned.
        /// </summary>
        private AddressKind _ConnectionMethod;

        public OldPCIPAddressPacket()
        {
            
        }
        public string IPAddress
        {
            get
            {
                return this._IPAddress;
            }

            set
            {
                this._IPAddress = value;
            }
        }
        public string Hostname
        {
            get
            {
                return this._Hostname;
            }

            set
            {
                this._Hostname = value;
            }
        }
        public AddressKind ConnectionMethod
        {
            get
            {
                return this._ConnectionMethod;
            }

            set
            {
                this._ConnectionMethod = value;
            }
        }

        /// <summary>
        /// The output runs ConnectionMethod, Module, Command, IdempotencyToken and then Time. An
        /// unset packet prints the enum's zero value for ConnectionMethod, and IPAddress and
        /// Hostname are left out entirely.
        /// </summary>
        public override string ToString()
        {
            var ret = new StringBuilder();
            ret.AppendFormat("ConnectionMethod: {0}, ", this.ConnectionMethod);
            ret.AppendFormat("Module: {0}, ", this.Module);
            ret.AppendFormat("Command: {0}, ", this.Command);
            ret.AppendFormat("IdempotencyToken: {0}, ", this.IdempotencyToken);
            ret.AppendFormat("Time: {0}", this.Time);

            return ret.ToString();
        }
    }
}
