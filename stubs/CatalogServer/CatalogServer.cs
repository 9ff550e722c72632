// Stand-in for the vendor's driver catalog server (DorreRaConfig.Url): serves the files of a
// catalog folder over HTTP at http://127.0.0.1:{port}/catalog/, e.g. catalog/Products.xml and
// catalog/{product}/{driver logic version}/Drivers.xml and Devices.xml.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Stubs.CatalogServer
{
    public sealed class CatalogServer : IDisposable
    {
        private readonly string _folder;
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public CatalogServer(string folder, int port)
        {
            _folder = Path.GetFullPath(folder);
            Url = string.Format("http://127.0.0.1:{0}/catalog/", port);
            _listener.Prefixes.Add(Url);
        }

        /// <summary>
        /// The address to give DorreRaConfig.Url.
        /// </summary>
        public string Url { get; }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    // One request per connection: a client must not keep a pooled connection to a server that a
                    // later instance on the same port replaces.
                    response.KeepAlive = false;
                    var relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring("/catalog/".Length));
                    var path = Path.GetFullPath(Path.Combine(_folder, relative));
                    if (!path.StartsWith(_folder + Path.DirectorySeparatorChar) || !File.Exists(path))
                    {
                        response.StatusCode = 404;
                        continue;
                    }

                    var body = File.ReadAllBytes(path);
                    response.ContentType = path.EndsWith(".xml") ? "text/xml" : "application/octet-stream";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// CatalogServer.exe [port] [catalog folder]: defaults 8650 and the catalog folder beside the exe.
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8650;
            var folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog");
            using (var server = new CatalogServer(folder, port))
            {
                server.Start();
                Console.WriteLine("Serving {0} at {1}; press Enter or end the process to stop.", folder, server.Url);
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
