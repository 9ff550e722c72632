/*
 * A request packet with no fields of its own that carries only the PacketBase fields, which
 * ToString joins into one comma-separated line ending with Time.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Migration;

namespace CalvaDex.Packets.Compatibility
{
    [ExcludeFromCodeCoverage]
    public class GetUserProfile : PacketBase
    {
        public GetUserProfile()
        {
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append($"Module: {Module}, ");
            stringBuilder.Append($"Command: {Command}, ");

            stringBuilder.Append($"IdempotencyToken: {IdempotencyToken}, ");
            stringBuilder.Append($"Time: {Time}");

            return stringBuilder.ToString();
        }
    }
}
