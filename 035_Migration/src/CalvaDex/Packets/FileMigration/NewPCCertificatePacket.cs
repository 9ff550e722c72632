/*
 * Holds a certificate string and an IP address for the new PC in a packet derived from PacketBase.
 * Both are plain get/set properties with no validation, so each stays null until it is assigned.
 */
using System.Text;

namespace CalvaDex.Packets.FileMigration
{
    using System.Diagnostics.CodeAnalysis;

    using Migration;

    [ExcludeFromCodeCoverage]
    public class NewPCCertificatePacket : PacketBase
    {
        private string _Certificate;

        private string _IPAddress;

        public NewPCCertificatePacket()
        {
        }

        public string Certificate
        {
            get
            {
                return this._Certificate;
            }

            set
            {
                this._Certificate = value;
            }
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

        /// <summary>
        /// The text holds only the inherited Module, Command, IdempotencyToken and Time.
        /// Certificate and IPAddress are never written, so the certificate contents do not appear
        /// anywhere this string is printed.
        /// </summary>
        public override string ToString()
        {
            var ret = new StringBuilder();
            ret.AppendFormat("Module: {0}, ", this.Module);
            ret.AppendFormat("Command: {0}, ", this.Command);
            ret.AppendFormat("IdempotencyToken: {0}, ", this.IdempotencyToken);
            ret.AppendFormat("Time: {0}", this.Time);

            return ret.ToString();
        }
    }
}
