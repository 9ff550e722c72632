/*
 * Holds the reply to a search as plain fields on top of PacketBase: the level, the list of
 * FileRecord entries found, a permutation id and a level size stored as long. The properties store
 * and return values with no checks. ToString writes one log line with its own fields first and the
 * inherited Module, Command, IdempotencyToken and Time last.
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
    public class ResponseFileSearchPacket : PacketBase
    {
        private Int32 m_level;
        /// <summary>
        /// Null until assigned, because the constructor creates no list.
        /// </summary>
        private List<FileRecord> m_filesInfo;
        private Guid m_permutationId;
        private long m_levelSize;

        public ResponseFileSearchPacket()
        {
        }

        public int Level
        {
            get { return m_level; }
            set { m_level = value; }
        }

        public List<FileRecord> FilesInfo
        {
            get { return m_filesInfo; }
            set { m_filesInfo = value; }
        }
        
        public Guid PermutationId
        {
            get { return m_permutationId; }
            set { m_permutationId = value; }
        }

        public long LevelSize
        {
            get { return m_levelSize; }
            set { m_levelSize = value; }
        }

        public override string ToString()
        {
            StringBuilder packetToString = new StringBuilder();
            packetToString.Append(String.Format("Level: {0}, ", Level));
            
            // Prints only the record count, not the records, so null shows as "null" and an empty
            // list shows as "0".
            packetToString.Append(String.Format("FilesInfo: {0}, ", FilesInfo != null ? FilesInfo.Count.ToString() : "null"));
            packetToString.Append(String.Format("PermutationId: {0}, ", PermutationId.ToString()));
            packetToString.Append(String.Format("LevelSize: {0}, ", LevelSize));



            packetToString.Append(String.Format("Module: {0}, ", Module));
            packetToString.Append(String.Format("Command: {0}, ", Command));
            packetToString.Append(String.Format("IdempotencyToken: {0}, ", IdempotencyToken));
            // Only this final entry lacks the trailing ", ".
            packetToString.Append(String.Format("Time: {0}", Time));
            return packetToString.ToString();
        }
    }
}
