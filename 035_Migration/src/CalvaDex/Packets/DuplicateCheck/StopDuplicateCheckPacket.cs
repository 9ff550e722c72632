/*
 * An internal, sealed packet that carries only a permutation id on top of PacketBase. It can be
 * built with a given id or with none. Its ToString puts the id between Command and
 * IdempotencyToken, not before the base fields as the search packets do.
 */
using System;
using System.Linq;
using System.Text;

using System.Diagnostics.CodeAnalysis;

using CdmMessaging;
using Migration;

namespace CalvaDex.Packets.DuplicateCheck
{
    [ExcludeFromCodeCoverage]
    sealed class StopDuplicateCheckPacket : PacketBase
    {
        private Guid m_permutationId;
        /// <summary>
        /// Sets the id through the property, not the field.
        /// </summary>
        public StopDuplicateCheckPacket(Guid permutationId)
        {
            this.PermutationId = permutationId;
        }

        public StopDuplicateCheckPacket()
        {
           // Explicitly assigns the value the Guid field would already hold by default.
           this.PermutationId = Guid.Empty;
        }

        public Guid PermutationId
        {
            get { return m_permutationId; }
            set { m_permutationId = value; }
        }

        public override string ToString()
        {
            StringBuilder packetToString = new StringBuilder();
            packetToString.Append(String.Format("Module: {0}, ", Module));
            packetToString.Append(String.Format("Command: {0}, ", Command));
            packetToString.Append(String.Format("PermutationId: {0}, ", PermutationId));
            packetToString.Append(String.Format("IdempotencyToken: {0}, ", IdempotencyToken));
            packetToString.Append(String.Format("Time: {0}", Time));
            return packetToString.ToString();
        }
    }
}
