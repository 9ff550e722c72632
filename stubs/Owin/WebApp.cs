// Stand-in for Katana's self-host entry (Microsoft.Owin.Hosting.WebApp), not served by NuGet here: hosts a
// Startup's pipeline on an http URL through HttpListener until disposed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Microsoft.Owin;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>Creates <typeparamref name="TStartup"/>, calls its Configuration(IAppBuilder) and listens on <paramref name="url"/>.</summary>
        public static IDisposable Start<TStartup>(string url) where TStartup : new()
        {
            object startup = new TStartup();
            var configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) });
            if (configuration == null)
            {
                throw new MissingMethodException(typeof(TStartup).FullName, "Configuration(IAppBuilder)");
            }
            return Start(url, app => configuration.Invoke(startup, new object[] { app }));
        }

        /// <summary>Fills a pipeline with <paramref name="startup"/> and listens on <paramref name="url"/> (for example "http://127.0.0.1:8080").</summary>
        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            var uri = new Uri(url);
            var builder = new AppBuilder();
            builder.Properties["host.Addresses"] = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    { "scheme", uri.Scheme },
                    { "host", uri.Host },
                    { "port", uri.Port.ToString() },
                    { "path", uri.AbsolutePath.TrimEnd('/') },
                }
            };
            startup(builder);
            return new Host(url.TrimEnd('/') + "/", builder.Build());
        }

        private sealed class Host : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly OwinMiddleware pipeline;

            public Host(string prefix, OwinMiddleware pipeline)
            {
                this.pipeline = pipeline;
                listener.Prefixes.Add(prefix);
                listener.Start();
                new Thread(Listen) { IsBackground = true, Name = "WebApp " + prefix }.Start();
            }

            private void Listen()
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return; // listener stopped
                    }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }

            private void Handle(HttpListenerContext context)
            {
                try
                {
                    pipeline.Invoke(new OwinContext(context)).Wait();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("WebApp: request " + context.Request.Url + " failed: " + ex);
                    try { context.Response.StatusCode = 500; } catch (Exception) { }
                }
                try { context.Response.Close(); } catch (Exception) { }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
