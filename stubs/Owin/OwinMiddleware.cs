// Stand-in for Katana's OwinMiddleware, IOwinContext, IOwinRequest and IOwinResponse (Microsoft.Owin), not
// served by NuGet here: one pipeline step and the request/response it handles, over HttpListener.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }
    }

    public interface IOwinRequest
    {
        Uri Uri { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ContentType { get; set; }

        long? ContentLength { get; set; }

        Stream Body { get; }

        /// <summary>Answers 302 with a Location header.</summary>
        void Redirect(string location);
    }

    internal sealed class OwinContext : IOwinContext, IOwinRequest, IOwinResponse
    {
        private readonly HttpListenerContext context;

        public OwinContext(HttpListenerContext context)
        {
            this.context = context;
        }

        public IOwinRequest Request => this;

        public IOwinResponse Response => this;

        public Uri Uri => context.Request.Url;

        public int StatusCode
        {
            get { return context.Response.StatusCode; }
            set { context.Response.StatusCode = value; }
        }

        public string ContentType
        {
            get { return context.Response.ContentType; }
            set { context.Response.ContentType = value; }
        }

        public long? ContentLength
        {
            get { return context.Response.ContentLength64; }
            set { context.Response.ContentLength64 = value ?? 0; }
        }

        public Stream Body => context.Response.OutputStream;

        public void Redirect(string location)
        {
            context.Response.Redirect(location);
        }
    }
}
