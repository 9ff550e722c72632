using System;
using System.IO;
using System.Text;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    /// <summary>
    /// Messages on the byte-mode pipe: a 4-byte little-endian length, then the UTF-8 bytes.
    /// </summary>
    internal static class PipeFraming
    {
        public const string DefaultPipeName = "SupportAssistAgentCommunicationPipe";

        public static byte[] Frame(byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 4];
            Buffer.BlockCopy(BitConverter.GetBytes(payload.Length), 0, frame, 0, 4);
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            return frame;
        }

        public static byte[] Frame(string message)
        {
            return Frame(Encoding.UTF8.GetBytes(message ?? string.Empty));
        }

        /// <summary>
        /// Reads one message; null when the other end closed the pipe.
        /// </summary>
        public static string Read(Stream stream)
        {
            byte[] header = ReadExactly(stream, 4);
            if (header == null) return null;
            int length = BitConverter.ToInt32(header, 0);
            if (length < 0) throw new InvalidDataException("Negative message length");
            byte[] payload = ReadExactly(stream, length);
            if (payload == null) return null;
            return Encoding.UTF8.GetString(payload);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0) return null;
                offset += read;
            }
            return buffer;
        }
    }
}
