/*
 * Carries the parameters of one search request as plain fields on top of PacketBase: level, path,
 * timeout, inclusion list, batch size, permutation id and a depth-size flag. The properties only
 * store and return values with no checks, so any validation must happen where the packet is built
 * or read. ToString flattens the packet into one log line, listing its own fields first and then
 * the inherited Module, Command, IdempotencyToken and Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

using CdmMessaging;
using Migration;

namespace CalvaDex.Packets.DuplicateCheck
{
    [ExcludeFromCodeCoverage]
    public class RequestFileSearchPacket : PacketBase
    {
        private Int32 m_level;
        private string m_path;
        private Int32 m_timeout;
        /// <summary>
        /// Stays null until a list is assigned, because the constructor creates none.
        /// </summary>
        private List<string> m_InclusionList;
        private Int32 m_batchSize;
        private Guid m_permutationId;
        private Boolean m_getDepthSize;

        public RequestFileSearchPacket()
        {
        }

        public Int32 Level
        {
            get { return m_level; }
            set { m_level = value; }
        }

        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        public Int32 Timeout
        {
            get { return m_timeout; }
            set { m_timeout = value; }
        }

        public List<String> InclusionList
        {
            get { return m_InclusionList; }
            // Stores the caller's list reference, so later changes to that list show through this
            // property.
            set { m_InclusionList = value; }
        }

        public Int32 BatchSize
        {
            get { return m_batchSize; }
            set { m_batchSize = value; }
        }

        public Guid PermutationId
        {
            get { return m_permutationId; }
            set { m_permutationId = value; }
        }

        public Boolean GetDepthSize
        {
            get { return m_getDepthSize; }
            set { m_getDepthSize = value; }
        }

        public override string ToString()
        {
            StringBuilder packetToString = new StringBuilder();

            packetToString.Append(String.Format("Level: {0}, ", Level));
            // Wraps the path in "<!" and "!>" so leading or trailing spaces stay visible; a null
            // path prints as "<!!>".
            packetToString.Append(String.Format("Path: <!{0}!>, ", Path));
            packetToString.Append(String.Format("Timeout: {0}, ", Timeout));
            // Logs only the entry count, so null gives "null" and an empty list gives "0".
            packetToString.Append(String.Format("InclusionList: {0}, ", InclusionList != null ? InclusionList.Count.ToString() : "null"));
            packetToString.Append(String.Format("BatchSize: {0}, ", BatchSize));
            packetToString.Append(String.Format("PermutationId: {0}, ", PermutationId));
            packetToString.Append(String.Format("GetDepthSize: {0}, ", GetDepthSize));



            packetToString.Append(String.Format("Module: {0}, ", Module));
            packetToString.Append(String.Format("Command: {0}, ", Command));
            packetToString.Append(String.Format("IdempotencyToken: {0}, ", IdempotencyToken));
            // Only this last entry has no trailing ", " separator.
            packetToString.Append(String.Format("Time: {0}", Time));
            return packetToString.ToString();
        }
    }
}
