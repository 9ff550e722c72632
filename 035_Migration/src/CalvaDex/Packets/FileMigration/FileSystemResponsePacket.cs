/*
 * Answers a file system request with a file count plus the PacketBase fields, and ToString renders
 * them as one log line ending with Time.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Migration;

namespace CalvaDex.Packets.FileMigration
{
    [ExcludeFromCodeCoverage]
    public class FileSystemResponsePacket : PacketBase
    {
        public FileSystemResponsePacket()
        {
        }

        /// <summary>
        /// Because this is an int, an unset count reads as zero and cannot be told apart from a
        /// real count of zero files.
        /// </summary>
        public int FileCount { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendFormat("FileCount: {0}, ", FileCount);

            stringBuilder.Append($"Module: {Module}, ");
            stringBuilder.Append($"Command: {Command}, ");

            stringBuilder.Append($"IdempotencyToken: {IdempotencyToken}, ");
            stringBuilder.Append($"Time: {Time}");

            return stringBuilder.ToString();
        }
    }
}
