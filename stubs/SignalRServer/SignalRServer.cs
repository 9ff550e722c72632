// Stand-in for the vendor's SignalR 2 server that 001 (the browser helper) connects to as a
// persistent connection (Microsoft.AspNet.SignalR.Client `new Connection(url, "uid=<id>")`).
// Microsoft.AspNet.SignalR.Core is not served, so this speaks the persistent-connection transport
// itself over HttpListener on 127.0.0.1: negotiate, connect/reconnect (server-sent events or long
// polling), start, send, poll, ping and abort under the base path /signalr. A test or an operator
// relays a string to the client connected with a given uid (SendToClient); what clients send back
// is queued in ReceivedFromClients.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace Stubs.SignalRServer
{
    /// <summary>One string a client sent with Connection.Send.</summary>
    public sealed class ClientMessage
    {
        public ClientMessage(string uid, string data) { Uid = uid; Data = data; }
        public string Uid { get; }
        public string Data { get; }
        public override string ToString() => Uid + ": " + Data;
    }

    public sealed class SignalRServer : IDisposable
    {
        private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan LongPollWait = TimeSpan.FromSeconds(30);

        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, ClientConnection> _connections = new ConcurrentDictionary<string, ClientConnection>();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly Thread _thread;

        private SignalRServer(int port)
        {
            Url = $"http://127.0.0.1:{port}/signalr";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "SignalRServer" };
            _thread.Start();
        }

        /// <summary>Starts listening on http://127.0.0.1:{port}/signalr.</summary>
        public static SignalRServer Start(int port) => new SignalRServer(port);

        /// <summary>The URL a client passes to `new Connection(url, "uid=...")`.</summary>
        public string Url { get; }

        /// <summary>What connected clients sent (Connection.Send), in arrival order.</summary>
        public BlockingCollection<ClientMessage> ReceivedFromClients { get; } = new BlockingCollection<ClientMessage>();

        /// <summary>The uids of the clients connected now.</summary>
        public IReadOnlyList<string> ConnectedClients =>
            _connections.Values.Where(c => c.Connected).Select(c => c.Uid).ToList();

        /// <summary>Waits until a client with this uid has its transport connected.</summary>
        public bool WaitForClient(string uid, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (!ConnectedClients.Contains(uid))
            {
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Sends a string to every connection of the client with this uid (its Received event gets
        /// it as sent). Returns false when no such client is connected.
        /// </summary>
        public bool SendToClient(string uid, string message)
        {
            var targets = _connections.Values.Where(c => c.Uid == uid && !c.Aborted).ToList();
            foreach (var c in targets) c.Outgoing.Add(message);
            return targets.Count > 0;
        }

        public void Dispose()
        {
            _stop.Cancel();
            foreach (var c in _connections.Values) c.Abort();
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void Listen()
        {
            while (!_stop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; } // listener stopped
                // Each request runs on its own thread: a server-sent-events response stays open.
                new Thread(() => Handle(context)) { IsBackground = true }.Start();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath.TrimEnd('/');
                string verb = path.Substring(path.LastIndexOf('/') + 1);
                var query = request.QueryString;
                ClientConnection connection = null;
                string token = query["connectionToken"];
                if (token != null) _connections.TryGetValue(token, out connection);

                switch (verb)
                {
                    case "negotiate":
                        WriteJson(response, Negotiate(path.Substring(0, path.Length - verb.Length - 1), query));
                        return;
                    case "ping":
                        WriteJson(response, new { Response = "pong" });
                        return;
                }

                if (connection == null || connection.Aborted)
                {
                    response.StatusCode = 400;
                    response.Close();
                    return;
                }

                switch (verb)
                {
                    case "connect":
                    case "reconnect":
                        if (query["transport"] == "serverSentEvents") ServerSentEvents(connection, response, verb == "connect");
                        else if (verb == "connect") WriteJson(response, connection.Next(true, new string[0]));
                        else LongPoll(connection, response);
                        return;
                    case "poll":
                        LongPoll(connection, response);
                        return;
                    case "start":
                        WriteJson(response, new { Response = "started" });
                        return;
                    case "send":
                        string body;
                        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                        string data = HttpUtility.ParseQueryString(body)["data"];
                        if (data != null) ReceivedFromClients.Add(new ClientMessage(connection.Uid, data));
                        response.Close(); // an empty reply: the client hands a non-empty one to Received
                        return;
                    case "abort":
                        connection.Abort();
                        _connections.TryRemove(token, out _);
                        response.Close();
                        return;
                    default:
                        response.StatusCode = 404;
                        response.Close();
                        return;
                }
            }
            catch (Exception)
            {
                try { response.Abort(); } catch (Exception) { }
            }
        }

        private object Negotiate(string basePath, System.Collections.Specialized.NameValueCollection query)
        {
            var connection = new ClientConnection(query["uid"]);
            _connections[connection.Token] = connection;
            return new
            {
                Url = basePath,
                ConnectionToken = connection.Token,
                ConnectionId = connection.Id,
                KeepAliveTimeout = KeepAliveInterval.TotalSeconds * 2,
                DisconnectTimeout = 30.0,
                ConnectionTimeout = LongPollWait.TotalSeconds + 80,
                TryWebSockets = false,
                ProtocolVersion = query["clientProtocol"] ?? "1.5",
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0
            };
        }

        private void ServerSentEvents(ClientConnection connection, HttpListenerResponse response, bool initial)
        {
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            response.Headers["Cache-Control"] = "no-cache";
            var stream = response.OutputStream;
            connection.Connected = true;
            try
            {
                WriteEvent(stream, "initialized");
                if (initial) WriteEvent(stream, JsonConvert.SerializeObject(connection.Next(true, new string[0])));
                while (!connection.Aborted && !_stop.IsCancellationRequested)
                {
                    // Keep-alive frames ({}) tell the client the connection lives while nothing is sent.
                    string[] messages = connection.Take(KeepAliveInterval, _stop.Token);
                    if (connection.Aborted) break;
                    WriteEvent(stream, messages.Length == 0 ? "{}" : JsonConvert.SerializeObject(connection.Next(false, messages)));
                }
            }
            catch (Exception) { } // the client went away
            finally
            {
                connection.Connected = false;
                try { response.Close(); } catch (Exception) { }
            }
        }

        private void LongPoll(ClientConnection connection, HttpListenerResponse response)
        {
            connection.Connected = true;
            string[] messages = connection.Take(LongPollWait, _stop.Token);
            WriteJson(response, connection.Next(false, messages));
        }

        private static void WriteEvent(Stream stream, string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            response.ContentType = "application/json; charset=UTF-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private sealed class ClientConnection
        {
            private int _messageId;

            public ClientConnection(string uid)
            {
                Uid = uid;
                Id = Guid.NewGuid().ToString();
                Token = Guid.NewGuid().ToString("N") + ":" + Id;
            }

            public string Uid { get; }
            public string Id { get; }
            public string Token { get; }
            public volatile bool Connected;
            public volatile bool Aborted;
            public BlockingCollection<string> Outgoing { get; } = new BlockingCollection<string>();

            /// <summary>A persistent response: cursor C, S=1 on the first (initialize) frame, messages M.</summary>
            public Dictionary<string, object> Next(bool initialize, string[] messages)
            {
                var frame = new Dictionary<string, object> { ["C"] = "d-" + Interlocked.Increment(ref _messageId), ["M"] = messages };
                if (initialize) frame["S"] = 1;
                return frame;
            }

            /// <summary>Waits up to `wait` for a message, then takes whatever else is queued.</summary>
            public string[] Take(TimeSpan wait, CancellationToken stop)
            {
                var taken = new List<string>();
                try
                {
                    if (Outgoing.TryTake(out string first, (int)wait.TotalMilliseconds, stop)) taken.Add(first);
                }
                catch (OperationCanceledException) { }
                while (Outgoing.TryTake(out string more)) taken.Add(more);
                return taken.Where(m => m != null).ToArray();
            }

            public void Abort()
            {
                Aborted = true;
                Outgoing.Add(null); // wakes a waiting transport; Take drops it
            }
        }
    }
}
