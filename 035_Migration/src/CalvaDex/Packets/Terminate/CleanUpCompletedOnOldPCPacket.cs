/*
 * Adds a single StopSent flag to PacketBase, which defaults to false until set. ToString logs only
 * the inherited Module, Command, IdempotencyToken and Time, so log lines from this packet do not
 * show the StopSent value.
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
    public class CleanUpCompletedOnOldPCPacket : PacketBase
    {
        private Boolean m_stopSent;

        public CleanUpCompletedOnOldPCPacket()
        {
        }

        public Boolean StopSent
        {
            get { return m_stopSent; }
            set { m_stopSent = value; }
        }

        /// <summary>
        /// StopSent is not written here, so it has to be read from the property itself.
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
