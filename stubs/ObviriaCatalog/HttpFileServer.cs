// Stands in for the vendor's download server (and, with RecordPosts, its telemetry endpoint):
// serves the files of a folder over HTTP on this machine only and keeps the bodies posted to it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.ObviriaCatalog
{
    public sealed class HttpFileServer : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _Folder;

        /// <param name="prefix">e.g. http://127.0.0.1:8732/catalog/</param>
        /// <param name="folder">The folder whose files are served; null serves nothing.</param>
        public HttpFileServer(string prefix, string folder)
        {
            Prefix = prefix;
            _Folder = folder;
            _Listener.Prefixes.Add(prefix);
            _Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Prefix { get; }

        /// <summary>Bodies of the POST requests received, in order.</summary>
        public ConcurrentQueue<string> Posts { get; } = new ConcurrentQueue<string>();

        private void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Handle(context)) { IsBackground = true }.Start();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                if (context.Request.HttpMethod == "POST")
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        Posts.Enqueue(reader.ReadToEnd());
                    context.Response.StatusCode = 204;
                    return;
                }
                var relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(new Uri(Prefix).AbsolutePath.Length));
                var path = _Folder == null ? null : Path.GetFullPath(Path.Combine(_Folder, relative));
                if (path == null || !path.StartsWith(Path.GetFullPath(_Folder)) || !File.Exists(path))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                var bytes = File.ReadAllBytes(path);
                context.Response.ContentLength64 = bytes.Length;
                // Files named slow* are sent a little every 100 ms (long downloads for cancel tests).
                var slow = Path.GetFileName(path).StartsWith("slow");
                for (int offset = 0; offset < bytes.Length; offset += slow ? 16 : bytes.Length)
                {
                    context.Response.OutputStream.Write(bytes, offset, Math.Min(slow ? 16 : bytes.Length, bytes.Length - offset));
                    if (slow)
                    {
                        context.Response.OutputStream.Flush();
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            _Listener.Stop();
            _Listener.Close();
        }
    }
}
