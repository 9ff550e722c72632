/*
 * Signals the end of a migration through two flags, MigrationCompleted and StopSent, both plain
 * get/set properties that default to false. ToString renders the completion flag followed by the
 * inherited header fields.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using DcAssistantSystem.Text;
using Migration;

namespace CalvaDex.Packets.Terminate
{
    [ExcludeFromCodeCoverage]
    public class MigrationCompletedPacket : PacketBase
    {
        public MigrationCompletedPacket()
            : base()
        {
        }

        private bool _MigrationCompleted;
        private bool _StopSent;
        public bool MigrationCompleted
        {
            get { return _MigrationCompleted; }
            set { _MigrationCompleted = value; }
        }

        public bool StopSent
        {
            get { return _StopSent; }
            set { _StopSent = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = DcAssistantSystem.Text.StringBuilderExtension.GetStringBuilder(1);
            // bool.ToString yields True or False, so the line starts, for example,
            // "MigrationCompleted: True, Module: ".
            sb.Append(string.Format("MigrationCompleted: {0}, ", this.MigrationCompleted.ToString()));
            sb.Append("Module: " + this.Module + ", ");
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("IdempotencyToken: " + this.IdempotencyToken + ", ");
            sb.Append(string.Format("Time: {0}", this.Time.ToString()));
            return sb.ToStringAndClear();
        }
    }
}
