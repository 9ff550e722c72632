/*
 * Holds a compatibility reply made of the source-side preparation state and any error details,
 * plus the PacketBase fields, and ToString renders them as one log line.
 */
using MimeLio.MigrationInfo.Out;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using CdmMessaging.Error;
using Migration;

#pragma warning disable SA1402, SA1649

namespace CalvaDex.Packets.Compatibility
{
    [ExcludeFromCodeCoverage]
    public class CompatibilityResponse : PacketBase
    {
        public CompatibilityResponse()
        {
        }

        public PreparingOnSource PreparingOnSource { get; set; }

        public CdmMessaging.Error.Details ErrorDetails { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // Without the fallback, an unset object would print as an empty string, so the literal
            // "null" makes its absence explicit in the log; the same holds for ErrorDetails.
            stringBuilder.Append($"PreparingOnSource: {PreparingOnSource?.ToString() ?? "null"}, ");
            stringBuilder.Append($"ErrorDetails: {ErrorDetails?.ToString() ?? "null"}, ");

            stringBuilder.Append($"Module: {Module}, ");
            stringBuilder.Append($"Command: {Command}, ");

            stringBuilder.Append($"IdempotencyToken: {IdempotencyToken}, ");
            stringBuilder.Append($"Time: {Time}");

            return stringBuilder.ToString();
        }
    }
}
