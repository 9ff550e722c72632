// Stand-in for Katana's static file serving (Microsoft.Owin.StaticFiles and its ContentTypes namespace),
// not served by NuGet here: options, the extension-to-content-type map, and the middleware that serves a
// file under a root folder when its extension has a content type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    public interface IContentTypeProvider
    {
        bool TryGetContentType(string subpath, out string contentType);
    }

    /// <summary>Content types by file extension (".html" ...); files whose extension is not mapped are not served.</summary>
    public class FileExtensionContentTypeProvider : IContentTypeProvider
    {
        public FileExtensionContentTypeProvider()
        {
            Mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".htm", "text/html" },
                { ".html", "text/html" },
                { ".css", "text/css" },
                { ".js", "application/javascript" },
                { ".txt", "text/plain" },
                { ".xml", "text/xml" },
                { ".png", "image/png" },
                { ".jpg", "image/jpeg" },
                { ".jpeg", "image/jpeg" },
                { ".gif", "image/gif" },
                { ".svg", "image/svg+xml" },
                { ".ico", "image/x-icon" },
                { ".woff", "application/font-woff" },
                { ".woff2", "font/woff2" },
                { ".ttf", "application/x-font-ttf" },
                { ".eot", "application/vnd.ms-fontobject" },
            };
        }

        public IDictionary<string, string> Mappings { get; private set; }

        public bool TryGetContentType(string subpath, out string contentType)
        {
            return Mappings.TryGetValue(Path.GetExtension(subpath ?? string.Empty), out contentType);
        }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileOptions
    {
        public IContentTypeProvider ContentTypeProvider { get; set; } = new FileExtensionContentTypeProvider();
    }

    public class FileServerOptions
    {
        /// <summary>Serve index.html/index.htm/default.html/default.htm for a folder's URL.</summary>
        public bool EnableDefaultFiles { get; set; }

        public StaticFileOptions StaticFileOptions { get; } = new StaticFileOptions();
    }

    /// <summary>Serves files under a root folder at the site's root URL; anything else goes on to the next middleware.</summary>
    internal sealed class StaticFileMiddleware : OwinMiddleware
    {
        private static readonly string[] DefaultFiles = { "index.html", "index.htm", "default.html", "default.htm" };
        private readonly string root;
        private readonly bool enableDefaultFiles;
        private readonly IContentTypeProvider contentTypes;

        public StaticFileMiddleware(OwinMiddleware next, string root, bool enableDefaultFiles, IContentTypeProvider contentTypes)
            : base(next)
        {
            this.root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            this.enableDefaultFiles = enableDefaultFiles;
            this.contentTypes = contentTypes ?? new FileExtensionContentTypeProvider();
        }

        public override async Task Invoke(IOwinContext context)
        {
            string urlPath = Uri.UnescapeDataString(context.Request.Uri.AbsolutePath);
            string path = Path.GetFullPath(Path.Combine(root, urlPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar)));
            if (!path.StartsWith(root, StringComparison.Ordinal) && path + Path.DirectorySeparatorChar != root)
            {
                await Next.Invoke(context);
                return;
            }
            if (enableDefaultFiles && Directory.Exists(path))
            {
                if (!urlPath.EndsWith("/", StringComparison.Ordinal))
                {
                    context.Response.Redirect(context.Request.Uri.AbsolutePath + "/" + context.Request.Uri.Query);
                    return;
                }
                foreach (string name in DefaultFiles)
                {
                    if (File.Exists(Path.Combine(path, name)))
                    {
                        path = Path.Combine(path, name);
                        break;
                    }
                }
            }
            string contentType;
            if (!File.Exists(path) || !contentTypes.TryGetContentType(path, out contentType))
            {
                await Next.Invoke(context);
                return;
            }
            byte[] content = File.ReadAllBytes(path);
            context.Response.StatusCode = 200;
            context.Response.ContentType = contentType;
            context.Response.ContentLength = content.Length;
            await context.Response.Body.WriteAsync(content, 0, content.Length);
        }
    }
}

namespace Owin
{
    using Microsoft.Owin.StaticFiles;

    public static class StaticFilesExtensions
    {
        /// <summary>Serves the files of the program's folder (the app base directory) at the site's root.</summary>
        public static IAppBuilder UseFileServer(this IAppBuilder builder, FileServerOptions options)
        {
            return builder.Use(typeof(StaticFileMiddleware), AppDomain.CurrentDomain.BaseDirectory, options.EnableDefaultFiles, options.StaticFileOptions.ContentTypeProvider);
        }

        /// <summary>Serves the files under <paramref name="rootDirectory"/> at the site's root.</summary>
        public static IAppBuilder UseStaticFiles(this IAppBuilder builder, string rootDirectory)
        {
            return builder.Use(typeof(StaticFileMiddleware), rootDirectory, false, null);
        }
    }
}
