/*
 * Carries what is sent along with the old PC's certificate: the certificate string, the OS drive,
 * the logged-in user's home location, a list of NtUser exclusions and a set of antivirus
 * quarantine locations. All five are plain settable properties with no defaults, so each is null
 * until a sender fills it in.
 */
namespace CalvaDex.Packets.FileMigration
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    using Migration;

    [ExcludeFromCodeCoverage]
    public class OldPCCertificatePacket : PacketBase
    {
        private string _Certificate;

        private string _OldPCOSDrive;

        private string _OldPCLoggedInUserHomeLocation;

        /// <summary>
        /// Both collections are stored by reference, because the setters keep the caller's own
        /// instance. Later changes to that list or set show through this packet, and a null value
        /// is kept as it is.
        /// </summary>
        private List<string> _NtUserExclusion;
        /// <summary>
        /// As a HashSet, duplicate locations collapse into one entry. Whether entries that differ
        /// only in letter case count as duplicates depends on the comparer the caller built the set
        /// with.
        /// </summary>
        private HashSet<string> _OldPCAntivirusQuarantineLocation;

        public OldPCCertificatePacket()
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

        public string OldPCOSDrive
        {
            get
            {
                return this._OldPCOSDrive;
            }

            set
            {
                this._OldPCOSDrive = value;
            }
        }

        public string OldPCLoggedInUserHomeLocation
        {
            get
            {
                return this._OldPCLoggedInUserHomeLocation;
            }

            set
            {
                this._OldPCLoggedInUserHomeLocation = value;
            }
        }

        public List<string> NtUserExclusion
        {
            get
            {
                return this._NtUserExclusion;
            }

            set
            {
                this._NtUserExclusion = value;
            }
        }

        public HashSet<string> OldPCAntivirusQuarantineLocation
        {
            get
            {
                return this._OldPCAntivirusQuarantineLocation;
            }

            set
            {
                this._OldPCAntivirusQuarantineLocation = value;
            }
        }

        /// <summary>
        /// The text holds only the inherited fields, so none of the certificate, drive, paths or
        /// collections appear in it.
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
