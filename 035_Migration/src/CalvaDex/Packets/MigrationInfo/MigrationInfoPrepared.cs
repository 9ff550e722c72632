/*
 * Packet whose only own value is a Purpose string that starts as MigrationInfo and can be
 * overwritten; it adds no ToString override.
 */
using System.Diagnostics.CodeAnalysis;
using Migration;

namespace CalvaDex.Packets.MigrationInfo
{
    [ExcludeFromCodeCoverage]
    public class MigrationInfoPrepared : PacketBase
    {
        public MigrationInfoPrepared()
            : base()
        {
        }

        private string _Purpose = "MigrationInfo";
        public string Purpose
        {
            get { return _Purpose; }
            set { _Purpose = value; }
        }
    }
}
