// Stand-in for the vendor's HTTPS file hosts (the servers the download manager 026 fetches files from):
// serves the files of one folder over HTTPS on 127.0.0.1, whole (200) or by byte range (206, "Accept-Ranges: bytes").
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace FileServer
{
    public sealed class HttpsFileServer : IDisposable
    {
        private readonly string _root;
        private readonly X509Certificate2 _certificate;
        private readonly TcpListener _listener;

        /// <param name="root">Folder whose files are served (URL path = path below it).</param>
        /// <param name="certificate">Server certificate with its private key.</param>
        /// <param name="port">Port on 127.0.0.1 (0: any free port).</param>
        public HttpsFileServer(string root, X509Certificate2 certificate, int port = 0)
        {
            _root = Path.GetFullPath(root);
            _certificate = certificate;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>When false the server ignores Range headers and sends no Accept-Ranges (always the whole file).</summary>
        public bool AcceptRanges { get; set; } = true;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "FileServer accept" }.Start();
        }

        public void Dispose() => _listener.Stop();

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    string[] lines = ReadHead(ssl).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] requestLine = lines[0].Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0) headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                    }
                    Respond(ssl, requestLine[0], requestLine.Length > 1 ? requestLine[1] : "/", headers);
                }
                catch (Exception)
                {
                    // the client went away (or the download was stopped): nothing to answer
                }
            }
        }

        private void Respond(Stream stream, string method, string target, IDictionary<string, string> headers)
        {
            string relative = Uri.UnescapeDataString(target.Split('?')[0]).TrimStart('/');
            string path = Path.GetFullPath(Path.Combine(_root, relative));
            if ((method != "GET" && method != "HEAD") || !path.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(path))
            {
                WriteHead(stream, method != "GET" && method != "HEAD" ? "405 Method Not Allowed" : "404 Not Found", 0, null);
                return;
            }

            using (var file = File.OpenRead(path))
            {
                long length = file.Length, start = 0, end = length - 1;
                string contentRange = null;
                string range;
                if (AcceptRanges && headers.TryGetValue("Range", out range) && range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) && !range.Contains(","))
                {
                    string[] bounds = range.Substring(6).Split('-');
                    if (bounds[0].Length == 0)
                    {
                        start = Math.Max(0, length - long.Parse(bounds[1])); // suffix range: the last n bytes
                    }
                    else
                    {
                        start = long.Parse(bounds[0]);
                        // a last position past the end means "to the end" (RFC 7233 2.1)
                        if (bounds[1].Length > 0) end = Math.Min(end, long.Parse(bounds[1]));
                    }
                    if (start >= length || start > end)
                    {
                        WriteHead(stream, "416 Range Not Satisfiable", 0, "Content-Range: bytes */" + length);
                        return;
                    }
                    contentRange = string.Format("Content-Range: bytes {0}-{1}/{2}", start, end, length);
                }

                WriteHead(stream, contentRange == null ? "200 OK" : "206 Partial Content", end - start + 1, contentRange);
                if (method == "HEAD") return;
                file.Position = start;
                var buffer = new byte[65536];
                long left = end - start + 1;
                int read;
                while (left > 0 && (read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                {
                    stream.Write(buffer, 0, read);
                    left -= read;
                }
                stream.Flush();
            }
        }

        private void WriteHead(Stream stream, string status, long contentLength, string extraHeader)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(status).Append("\r\n");
            head.Append("Content-Type: application/octet-stream\r\n");
            head.Append("Content-Length: ").Append(contentLength).Append("\r\n");
            if (AcceptRanges) head.Append("Accept-Ranges: bytes\r\n");
            if (extraHeader != null) head.Append(extraHeader).Append("\r\n");
            head.Append("Connection: close\r\n\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = stream.ReadByte();
                if (b < 0 || head.Length > 65536) throw new IOException("incomplete request");
                head.Append((char)b);
            }
            return head.ToString(0, head.Length - 4);
        }
    }
}
