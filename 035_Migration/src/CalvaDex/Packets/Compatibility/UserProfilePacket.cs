/*
 * Reports a user's profile list, locale, profile picture path and count, and two browser-installed
 * flags, and ToString renders most of these with the PacketBase fields as one log line.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Migration;

namespace CalvaDex.Packets.Compatibility
{
    [ExcludeFromCodeCoverage]
    public class UserProfilePacket : PacketBase
    {
        public UserProfilePacket()
        {
        }

        public List<UserProfile> UserProfileDetails { get; set; }

        public string UserLocale { get; set; }

        public string ProfilePicturePath { get; set; }
        
        public int ProfilePictureCount { get; set; }

        public bool IsChromeInstalled { get; set; }

        public bool IsFireFoxInstalled { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // List<T> does not override ToString, so a non-null list prints its type name rather
            // than its items, while a null list prints "null".
            stringBuilder.Append($"UserProfileDetails: {UserProfileDetails?.ToString() ?? "null"}, ");
            // The path is wrapped in <! and !> markers, the same way FileSystemRequestPacket marks
            // its DirectoryPath, and a null path leaves the markers empty.
            stringBuilder.AppendFormat("ProfilePicturePath: <!{0}!>, ", ProfilePicturePath);
            // An unset count keeps its int default, so it prints as 0.
            stringBuilder.AppendFormat("ProfilePictureCount: {0}, ", ProfilePictureCount);
            stringBuilder.AppendFormat("IsChromeInstalled: {0},", IsChromeInstalled);
            stringBuilder.AppendFormat("IsFireFoxInstalled: {0},", IsFireFoxInstalled);

            stringBuilder.Append($"Module: {Module}, ");
            stringBuilder.Append($"Command: {Command}, ");

            stringBuilder.Append($"IdempotencyToken: {IdempotencyToken}, ");
            stringBuilder.Append($"Time: {Time}");

            return stringBuilder.ToString();
        }
    }
}
