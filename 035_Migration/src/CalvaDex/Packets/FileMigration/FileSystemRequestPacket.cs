/*
 * Requests information for one directory path, carrying the path alongside the PacketBase fields
 * and logging them as one comma-separated line.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Migration;

namespace CalvaDex.Packets.FileMigration
{
    [ExcludeFromCodeCoverage]
    public class FileSystemRequestPacket : PacketBase
    {
        public FileSystemRequestPacket()
        {
        }

        public string DirectoryPath { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            // AppendFormat places the path between <! and !> markers, as UserProfilePacket does
            // for its picture path, and a null path prints as an empty string between them.
            stringBuilder.AppendFormat("DirectoryPath: <!{0}!>, ", DirectoryPath);

            stringBuilder.Append($"Module: {Module}, ");
            stringBuilder.Append($"Command: {Command}, ");

            stringBuilder.Append($"IdempotencyToken: {IdempotencyToken}, ");
            stringBuilder.Append($"Time: {Time}");

            return stringBuilder.ToString();
        }
    }
}
