// Stand-in for part of SuperSocket 1.6's protocol layer (SuperSocket.SocketBase.Protocol), not served by
// NuGet here: reads the request line and headers of an HTTP request (the WebSocket opening handshake).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SuperSocket.SocketBase.Protocol
{
    public sealed class HttpRequestHead
    {
        public string Method { get; private set; }

        public string Path { get; private set; }

        /// <summary>Header values by name (names compared without case; repeated headers joined with ", ").</summary>
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string GetHeader(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Reads up to the blank line that ends the head; null when the stream ends first or the head is malformed or longer than <paramref name="maxLength"/>.</summary>
        public static HttpRequestHead Read(Stream stream, int maxLength)
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0 || bytes.Count >= maxLength)
                {
                    return null;
                }
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                {
                    break;
                }
            }
            string[] lines = Encoding.UTF8.GetString(bytes.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] requestLine = lines.Length > 0 ? lines[0].Split(' ') : new string[0];
            if (requestLine.Length < 3)
            {
                return null;
            }
            var head = new HttpRequestHead { Method = requestLine[0], Path = requestLine[1] };
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon <= 0)
                {
                    return null;
                }
                string name = lines[i].Substring(0, colon).Trim();
                string value = lines[i].Substring(colon + 1).Trim();
                string earlier;
                head.Headers[name] = head.Headers.TryGetValue(name, out earlier) ? earlier + ", " + value : value;
            }
            return head;
        }
    }
}
