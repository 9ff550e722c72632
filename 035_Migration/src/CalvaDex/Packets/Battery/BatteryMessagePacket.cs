/*
 * Carries a battery message string on top of the PacketBase fields, and ToString renders all of
 * them as one comma-separated line for logging.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Migration;

namespace CalvaDex.Packets.Battery
{
    [ExcludeFromCodeCoverage]
    public class BatteryMessagePacket : PacketBase
    {
        public BatteryMessagePacket()
        {
        }

        public string BatteryMessage { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // The packet's own field comes first, then the inherited fields in a fixed order, with
            // Time last and no trailing separator.
            stringBuilder.Append($"BatteryMessage: {BatteryMessage}, ");

            stringBuilder.Append($"Module: {Module}, ");
            stringBuilder.Append($"Command: {Command}, ");
            stringBuilder.Append($"IdempotencyToken: {IdempotencyToken}, ");
            stringBuilder.Append($"Time: {Time}");

            return stringBuilder.ToString();
        }
    }
}
