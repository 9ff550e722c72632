using Newtonsoft.Json.Linq;
using SolveZa.Helper;
using SolveZa.Manager;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace MelleTro.Tests
{
    /// <summary>
    /// The program's request handling on a loopback port, as Program.StartListener joins it; this test
    /// process is the calling "browser".
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        public const string Origin = "https://www.vendor.example";
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("melletro-tests-key");
        private readonly HttpListener listener = new HttpListener();
        public readonly HttpClient Client = new HttpClient();
        public readonly string TraceLog = Path.Combine(Path.GetTempPath(), $"melletro-trace-{Guid.NewGuid():N}.log");
        public readonly string SelfExe;
        public string BaseUrl { get; }

        [DllImport("libc")]
        private static extern IntPtr readlink(string path, byte[] buf, IntPtr size);

        public LocalServer()
        {
            Environment.SetEnvironmentVariable("ALU_TRACE_LOG", TraceLog);
            // this machine's verification key, beside the native stand-in
            File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(typeof(RequestManager).Assembly.Location), "ASHWTestWin32.key"), Key);
            byte[] buf = new byte[4096];
            SelfExe = Encoding.UTF8.GetString(buf, 0, (int)readlink("/proc/self/exe", buf, (IntPtr)buf.Length));
            ProcessHelper.TrustedExecutables.Add(SelfExe);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    Task.Run(() => RequestManager.Instance.ProcessRequest(context));
                }
            });
        }

        public static string Sign(string command, string expires, string mode = "2")
        {
            using (var h = new HMACSHA256(Key))
            {
                byte[] mac = h.ComputeHash(Encoding.UTF8.GetBytes($"MyBRIVERIA|{command}|{expires}|{mode}"));
                return BitConverter.ToString(mac).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string Expires(TimeSpan fromNow) => DateTimeOffset.UtcNow.Add(fromNow).ToUnixTimeSeconds().ToString();

        public async Task<HttpResponseMessage> Send(HttpMethod method, string path, string body = null, string origin = Origin, string query = null)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path + (query == null ? "" : "?" + query));
            request.Headers.ConnectionClose = true; // a refused request leaves its body unread on the connection
            if (origin != null) request.Headers.Add("Origin", origin);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            return await Client.SendAsync(request);
        }

        /// <summary>Sends with a fresh valid token and returns the reply body.</summary>
        public async Task<JObject> Call(HttpMethod method, string service, string command, object body = null)
        {
            string expires = Expires(TimeSpan.FromMinutes(10));
            var response = await Send(method, $"web/{service}/{command}", body == null ? null : JObject.FromObject(body).ToString(),
                query: $"expires={expires}&signature={Sign(command, expires)}");
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        public Task<JObject> Inspect(object body) => Call(HttpMethod.Post, "Diagnosis", "Inspect", body);

        public void Dispose()
        {
            listener.Close();
            Client.Dispose();
            try { File.Delete(TraceLog); } catch (IOException) { }
        }
    }
}
