using System.Diagnostics.CodeAnalysis;
using System.Text;
using Migration;

#pragma warning disable CA1020

namespace CalvaDex.Packets.MigrationStop
{
    /// <summary>
    /// Packet for MigrationStop execution
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MigrationStoppedPacket : PacketBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStoppedPacket" /> class.
        /// </summary>
        public MigrationStoppedPacket()
        {
        }

        /// <summary>
        /// Overrides ToString method
        /// </summary>
        /// <returns>Packet Information in string format</returns>
        public override string ToString()
        {
            // Stop notice has no payload, so only the shared header fields are written.
            var stringBuilder = new StringBuilder();

            stringBuilder.Append($"Module: {Module}, ");
            stringBuilder.Append($"Command: {Command}, ");

            stringBuilder.Append($"IdempotencyToken: {IdempotencyToken}, ");
            // Time is last and has no trailing separator.
            stringBuilder.Append($"Time: {Time}");

            return stringBuilder.ToString();
        }
    }
}
