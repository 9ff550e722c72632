// Stand-in for the vendor's HTTPS web service hosts (heartbeat, MyAccount, account SOAP service, remote-command API,
// file upload): a small HTTP/1.1 server over TLS on 127.0.0.1 that hands each request to TssRoutes.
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

namespace TssWebServices
{
    public class HttpRequestData
    {
        public string Method;
        public string Path;
        public string Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }

        public string BodyText => Encoding.UTF8.GetString(Body);
    }

    public class HttpResponseData
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public string Body = string.Empty;
    }

    public class HttpsServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;
        private readonly Func<HttpRequestData, HttpResponseData> _handler;
        private volatile bool _running;
        private readonly System.Collections.Concurrent.ConcurrentDictionary<TcpClient, bool> _clients = new System.Collections.Concurrent.ConcurrentDictionary<TcpClient, bool>();

        public HttpsServer(X509Certificate2 certificate, int port, Func<HttpRequestData, HttpResponseData> handler)
        {
            _certificate = certificate;
            _handler = handler;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public string BaseUrl => "https://127.0.0.1:" + Port;

        public void Start()
        {
            _listener.Start();
            _running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TssWebServices" }.Start();
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            _clients[client] = true;
            using (client)
            using (var ssl = new SslStream(client.GetStream(), false))
            {
                try
                {
                    ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    while (_running)
                    {
                        HttpRequestData request = ReadRequest(ssl);
                        if (request == null) return;
                        HttpResponseData response;
                        try { response = _handler(request); }
                        catch (Exception ex) { response = new HttpResponseData { Status = 500, ContentType = "text/plain", Body = ex.Message }; }
                        byte[] body = Encoding.UTF8.GetBytes(response.Body ?? string.Empty);
                        string head = "HTTP/1.1 " + response.Status + " " + (response.Status < 400 ? "OK" : "Error") + "\r\n" +
                                      "Content-Type: " + response.ContentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: keep-alive\r\n\r\n";
                        byte[] headBytes = Encoding.ASCII.GetBytes(head);
                        ssl.Write(headBytes, 0, headBytes.Length);
                        ssl.Write(body, 0, body.Length);
                        ssl.Flush();
                    }
                }
                catch (Exception)
                {
                    // connection closed or broken: nothing to answer
                }
                finally
                {
                    _clients.TryRemove(client, out _);
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n') return line.ToString().TrimEnd('\r');
                line.Append((char)b);
            }
            return line.Length == 0 ? null : line.ToString();
        }

        private static HttpRequestData ReadRequest(Stream stream)
        {
            string first = ReadLine(stream);
            if (string.IsNullOrEmpty(first)) return null;
            string[] parts = first.Split(' ');
            var request = new HttpRequestData { Method = parts[0] };
            string target = parts.Length > 1 ? parts[1] : "/";
            int q = target.IndexOf('?');
            request.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            request.Query = q < 0 ? string.Empty : target.Substring(q + 1);
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if (string.Equals(request.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
                stream.Flush();
            }
            var body = new MemoryStream();
            if (string.Equals(request.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                {
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream))) { }
            }
            else if (request.Header("Content-Length") != null)
            {
                Copy(stream, body, int.Parse(request.Header("Content-Length")));
            }
            request.Body = body.ToArray();
            return request;
        }

        private static void Copy(Stream from, Stream to, int count)
        {
            byte[] buffer = new byte[8192];
            while (count > 0)
            {
                int read = from.Read(buffer, 0, Math.Min(buffer.Length, count));
                if (read <= 0) throw new EndOfStreamException();
                to.Write(buffer, 0, read);
                count -= read;
            }
        }

        public void Dispose()
        {
            _running = false;
            _listener.Stop();
            // open keep-alive connections end with the server (a client's next request must not reach this instance)
            foreach (TcpClient client in _clients.Keys)
                client.Close();
        }
    }
}
