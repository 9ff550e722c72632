/*
 * A packet with no fields of its own, so only its type and the inherited PacketBase values
 * distinguish it. ToString logs just Module, Command, IdempotencyToken and Time, each followed by
 * ", " except the last.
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
    public class AckTerminatedOnOldPCPacket : PacketBase
    {
        public AckTerminatedOnOldPCPacket()
        {
        }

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
