/*
 * Holds two strings, OldPCDrive and AppDataPath, as unchecked get/set properties, and ToString
 * renders them with the inherited header fields as a single comma-separated line.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using DcAssistantSystem.Text;
using Migration;

namespace CalvaDex.Packets.MigrationInfo
{
    [ExcludeFromCodeCoverage]
    public class EstimateTransferSpeedInfoPacket : PacketBase
    {
        public EstimateTransferSpeedInfoPacket()
            : base()
        {

        }

        private string _OldPCDrive;
        private string _AppDataPath;
        public string OldPCDrive
        {
            get { return _OldPCDrive; }
            set { _OldPCDrive = value; }
        }

        public string AppDataPath
        {
            get { return _AppDataPath; }
            set { _AppDataPath = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = DcAssistantSystem.Text.StringBuilderExtension.GetStringBuilder(1);
            sb.Append("OldPCDrive: " + this.OldPCDrive + ", ");
            // AppDataPath is written under the label TestFilePath, so log searches must use that
            // label; the <! and !> markers keep spaces or commas inside the path distinguishable.
            sb.Append("TestFilePath: <!" + this.AppDataPath + "!>, ");
            sb.Append("Module: " + this.Module + ", ");
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("IdempotencyToken: " + this.IdempotencyToken + ", ");
            sb.Append(string.Format("Time: {0}", this.Time.ToString()));
            return sb.ToStringAndClear();
        }
    }
}
