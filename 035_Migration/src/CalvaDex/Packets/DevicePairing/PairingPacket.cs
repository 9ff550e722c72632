/*
 * Base packet for device pairing messages that adds a payload type string to the PacketBase
 * fields, and Round3PayloadPacket derives from it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Migration;

namespace CalvaDex.Packets.DevicePairing
{
    [ExcludeFromCodeCoverage]
    public class PairingPacket : PacketBase
    {
        public PairingPacket()
        {
        }

        public string PayloadType { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            // Unlike the other packets, Command is printed first, followed by the payload type and
            // then Module.
            stringBuilder.Append($"Command: {Command}, ");
            stringBuilder.Append($"PayloadType: {PayloadType}, ");
            stringBuilder.Append($"Module: {Module}, ");

            stringBuilder.Append($"IdempotencyToken: {IdempotencyToken}, ");
            stringBuilder.Append($"Time: {Time}");

            return stringBuilder.ToString();
        }
    }
}
