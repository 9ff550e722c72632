/*
 * A packet that adds no fields to PacketBase, so only its type and the inherited values carry
 * meaning. ToString logs Module, Command, IdempotencyToken and Time in that order.
 */
using System;
using System.Linq;
using System.Text;

using System.Diagnostics.CodeAnalysis;

using CdmMessaging;
using Migration;


namespace CalvaDex.Packets.Terminate
{
    [ExcludeFromCodeCoverage]
    public class TerminatedOnOldPCPacket : PacketBase
    {
        public TerminatedOnOldPCPacket()
        {
        }

        /// <summary>
        /// Lists the four base fields with ", " between them and none after Time.
        /// </summary>
        public override string ToString()
        {
            StringBuilder packetToString = new StringBuilder();
            packetToString.Append(String.Format("Module: {0}, ", Module));
            packetToString.Append(String.Format("Command: {0}, ", Command));
            packetToString.Append(String.Format("IdempotencyToken: {0}, ", IdempotencyToken));
            packetToString.Append(String.Format("Time: {0}", Time));
            return packetToString.ToString();
        }
    }
}
