/*
 * Defines a packet with no fields of its own, so its text form carries only the inherited Module,
 * Command, IdempotencyToken and Time values.
 */
using System.Text;
using Migration;





namespace CalvaDex.Packets.MigrationInfo
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class EstimateTransferSpeedRequestPacket : PacketBase
    {
        #region Constructor

        public EstimateTransferSpeedRequestPacket()
        {
            return;
        }

        #endregion

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append(string.Concat("Module: ", Module, ", "));
            builder.Append(string.Concat("Command: ", Command, ", "));
            builder.Append(string.Concat("IdempotencyToken: ", IdempotencyToken, ", "));
            // Time goes last with no trailing separator; a null Time is formatted as an empty
            // string, and a null in the Concat calls above likewise prints as nothing.
            builder.Append(string.Format("Time: {0}", Time));

            return builder.ToString();

        }

    }
}
