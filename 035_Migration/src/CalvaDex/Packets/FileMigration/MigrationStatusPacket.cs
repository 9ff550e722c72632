/*
 * Carries a migration status and a progress string as a packet, alongside the inherited Module,
 * Command, IdempotencyToken and Time members. The class is internal and sealed, so only this
 * assembly can use it and nothing can derive from it. ToString renders all six values as one line
 * of text.
 */
using System.Text;

namespace CalvaDex.Packets.FileMigration
{
    using System.Diagnostics.CodeAnalysis;

    using Migration;

    [ExcludeFromCodeCoverage]
    internal sealed class MigrationStatusPacket : PacketBase
    {
        private string _migrationStatus;
        private string _migrationProgress;

        public MigrationStatusPacket()
        {
        }

        public string MigrationStatus
        {
            get
            {
                return this._migrationStatus;
            }

            set
            {
                this._migrationStatus = value;
            }
        }
        public string MigrationProgress
        {
            get
            {
                return this._migrationProgress;
            }

            set
            {
                this._migrationProgress = value;
            }
        }

        public override string ToString()
        {
            var ret = new StringBuilder();
            // Each value is written as "Name: value, " and the last pair has no trailing
            // separator. A null property formats as empty text, so an unset status renders as
            // "MigrationStatus: , ".
            ret.AppendFormat("MigrationStatus: {0}, ", this.MigrationStatus);
            ret.AppendFormat("MigrationProgress: {0}, ", this.MigrationProgress);
            ret.AppendFormat("Module: {0}, ", this.Module);
            ret.AppendFormat("Command: {0}, ", this.Command);
            ret.AppendFormat("IdempotencyToken: {0}, ", this.IdempotencyToken);
            ret.AppendFormat("Time: {0}", this.Time);

            return ret.ToString();
        }
    }
}
