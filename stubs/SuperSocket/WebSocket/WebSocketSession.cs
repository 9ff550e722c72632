// Stand-in for SuperSocket 1.6's WebSocket session (SuperSocket.WebSocket.WebSocketSession), not served by
// NuGet here: one client after the RFC 6455 opening handshake, with text messages in and out, ping/pong and
// the close handshake.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Protocol;

namespace SuperSocket.WebSocket
{
    public class WebSocketSession
    {
        private const string HandshakeGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private const int OpContinuation = 0, OpText = 1, OpBinary = 2, OpClose = 8, OpPing = 9, OpPong = 10;
        private const int CloseWaitMilliseconds = 1000;
        private const int ActiveMilliseconds = 5000;

        private readonly SocketSession transport;
        private readonly int maxRequestLength;
        private readonly object writeLock = new object();
        private int closeSent;
        private CloseReason pendingReason;
        private Timer closeTimer;
        private Timer pingTimer;
        private int lastMessage = Environment.TickCount, lastPing;

        private WebSocketSession(SocketSession transport, int maxRequestLength, string subProtocol)
        {
            this.transport = transport;
            this.maxRequestLength = maxRequestLength;
            SubProtocol = subProtocol;
            SessionID = Guid.NewGuid().ToString();
            transport.Closed += reason =>
            {
                closeTimer?.Dispose();
                pingTimer?.Dispose();
                Closed?.Invoke(reason);
            };
        }

        public string SessionID { get; }

        public IPEndPoint RemoteEndPoint => transport.RemoteEndPoint;

        public ISocketSession SocketSession => transport;

        /// <summary>True from the handshake until a close starts.</summary>
        public bool Connected => closeSent == 0 && !transport.IsClosed;

        /// <summary>The subprotocol agreed in the handshake (the client's first one), or null.</summary>
        internal string SubProtocol { get; }

        internal event Action<CloseReason> Closed;

        /// <summary>Sends one text message; nothing is sent once the session is closing.</summary>
        public void Send(string message)
        {
            if (Connected)
            {
                lastMessage = Environment.TickCount;
                WriteFrame(OpText, Encoding.UTF8.GetBytes(message ?? string.Empty));
            }
        }

        public void Close()
        {
            Close(CloseReason.ServerClosing);
        }

        /// <summary>Sends a close frame and closes the connection when the client answers it (or after a second).</summary>
        public void Close(CloseReason reason)
        {
            if (Interlocked.Exchange(ref closeSent, 1) != 0)
            {
                return;
            }
            pendingReason = reason;
            WriteFrame(OpClose, CloseBody(CloseCode(reason)));
            closeTimer = new Timer(_ => transport.Close(reason), null, CloseWaitMilliseconds, Timeout.Infinite);
            if (transport.IsClosed)
            {
                closeTimer.Dispose();
            }
        }

        /// <summary>
        /// Sends a ping every <paramref name="milliseconds"/> for a few seconds after a message in or out, and every
        /// <paramref name="idleMilliseconds"/> otherwise (skipped while another frame is being written).
        /// Under Mono, SslStream has no BeginRead/BeginWrite of its own, so the base Stream lets a client's
        /// BeginWrite start only after its pending BeginRead ends: a WebSocket4Net client over TLS can send
        /// only after it has received something, and these pings give it that chance. The client's reader often
        /// takes the stream again first, most of all on a busy machine, so a reply needs many chances.
        /// </summary>
        internal void StartPings(int milliseconds, int idleMilliseconds)
        {
            pingTimer = new Timer(_ =>
            {
                int now = Environment.TickCount;
                if (now - lastMessage > ActiveMilliseconds && now - lastPing < idleMilliseconds)
                {
                    return;
                }
                if (Connected && Monitor.TryEnter(writeLock))
                {
                    try { lastPing = now; WriteFrame(OpPing, new byte[0]); }
                    finally { Monitor.Exit(writeLock); }
                }
            }, null, milliseconds, milliseconds);
            if (transport.IsClosed)
            {
                pingTimer.Dispose();
            }
        }

        /// <summary>Answers the opening handshake read from the transport; null (after a 400 reply) when it is not a WebSocket request.</summary>
        internal static WebSocketSession Accept(SocketSession transport, int maxRequestLength)
        {
            HttpRequestHead head = HttpRequestHead.Read(transport.Stream, 16 * 1024);
            if (head == null)
            {
                return null;
            }
            string key = head.GetHeader("Sec-WebSocket-Key");
            string upgrade = head.GetHeader("Upgrade");
            if (head.Method != "GET" || string.IsNullOrEmpty(key) || upgrade == null || upgrade.IndexOf("websocket", StringComparison.OrdinalIgnoreCase) < 0)
            {
                WriteHead(transport.Stream, "HTTP/1.1 400 Bad Request\r\nConnection: close\r\n\r\n");
                return null;
            }
            if (head.GetHeader("Sec-WebSocket-Version") != "13")
            {
                WriteHead(transport.Stream, "HTTP/1.1 426 Upgrade Required\r\nSec-WebSocket-Version: 13\r\nConnection: close\r\n\r\n");
                return null;
            }
            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key.Trim() + HandshakeGuid)));
            }
            string offered = head.GetHeader("Sec-WebSocket-Protocol");
            string subProtocol = string.IsNullOrEmpty(offered) ? null : offered.Split(',')[0].Trim();
            var response = new StringBuilder("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n");
            response.Append("Sec-WebSocket-Accept: ").Append(accept).Append("\r\n");
            if (subProtocol != null)
            {
                response.Append("Sec-WebSocket-Protocol: ").Append(subProtocol).Append("\r\n");
            }
            WriteHead(transport.Stream, response.Append("\r\n").ToString());
            return new WebSocketSession(transport, maxRequestLength, subProtocol);
        }

        /// <summary>Reads frames until the connection ends, handing each whole text message to <paramref name="onText"/>.</summary>
        internal void ReceiveLoop(Action<string> onText)
        {
            var message = new MemoryStream();
            int messageOpcode = -1;
            try
            {
                byte[] head = new byte[2];
                while (ReadExactly(head, 2))
                {
                    bool fin = (head[0] & 0x80) != 0;
                    int opcode = head[0] & 0x0F;
                    bool masked = (head[1] & 0x80) != 0;
                    long length = head[1] & 0x7F;
                    if (length >= 126)
                    {
                        byte[] ext = new byte[length == 126 ? 2 : 8];
                        if (!ReadExactly(ext, ext.Length)) break;
                        length = 0;
                        foreach (byte b in ext) length = (length << 8) | b;
                    }
                    byte[] mask = new byte[4];
                    if (!masked || length < 0 || (opcode >= OpClose && (length > 125 || !fin)))
                    {
                        Fail(1002);
                        return;
                    }
                    if (!ReadExactly(mask, 4)) break;
                    if (opcode < OpClose && (length > int.MaxValue || (maxRequestLength > 0 && message.Length + length > maxRequestLength)))
                    {
                        Fail(1009);
                        return;
                    }
                    byte[] payload = new byte[length];
                    if (!ReadExactly(payload, payload.Length)) break;
                    for (int i = 0; i < payload.Length; i++) payload[i] ^= mask[i % 4];

                    switch (opcode)
                    {
                        case OpContinuation:
                        case OpText:
                        case OpBinary:
                            if ((opcode == OpContinuation) != (messageOpcode >= 0))
                            {
                                Fail(1002);
                                return;
                            }
                            if (opcode != OpContinuation) messageOpcode = opcode;
                            message.Write(payload, 0, payload.Length);
                            if (fin)
                            {
                                lastMessage = Environment.TickCount;
                                // Binary messages have no receiver in this server and are dropped.
                                if (messageOpcode == OpText) onText(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                                message.SetLength(0);
                                messageOpcode = -1;
                            }
                            break;
                        case OpClose:
                            if (Interlocked.Exchange(ref closeSent, 1) == 0)
                            {
                                WriteFrame(OpClose, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0]);
                                transport.Close(CloseReason.ClientClosing);
                            }
                            else
                            {
                                transport.Close(pendingReason);
                            }
                            return;
                        case OpPing:
                            WriteFrame(OpPong, payload);
                            break;
                        case OpPong:
                            break;
                        default:
                            Fail(1002);
                            return;
                    }
                }
            }
            catch (Exception)
            {
                // The connection broke or was closed under the reader.
            }
            transport.Close(closeSent != 0 ? pendingReason : CloseReason.SocketError);
        }

        private void Fail(ushort code)
        {
            Interlocked.Exchange(ref closeSent, 1);
            WriteFrame(OpClose, CloseBody(code));
            transport.Close(CloseReason.ProtocolError);
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = transport.Stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void WriteFrame(int opcode, byte[] payload)
        {
            var frame = new MemoryStream(payload.Length + 10);
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(127);
                for (int shift = 56; shift >= 0; shift -= 8) frame.WriteByte((byte)((long)payload.Length >> shift));
            }
            frame.Write(payload, 0, payload.Length);
            try
            {
                lock (writeLock)
                {
                    transport.Stream.Write(frame.GetBuffer(), 0, (int)frame.Length);
                    transport.Stream.Flush();
                }
            }
            catch (Exception)
            {
                transport.Close(closeSent != 0 ? pendingReason : CloseReason.SocketError);
            }
        }

        private static ushort CloseCode(CloseReason reason)
        {
            switch (reason)
            {
                case CloseReason.ServerShutdown: return 1001;
                case CloseReason.ProtocolError: return 1002;
                case CloseReason.InternalError: return 1011;
                default: return 1000;
            }
        }

        private static byte[] CloseBody(ushort code)
        {
            return new[] { (byte)(code >> 8), (byte)code };
        }

        private static void WriteHead(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
