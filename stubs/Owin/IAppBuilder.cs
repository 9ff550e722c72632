// Stand-in for OWIN's IAppBuilder (namespace Owin), not served by NuGet here: the pipeline that a Startup's
// Configuration method fills; built by WebApp.Start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Host values; "host.Addresses" lists the listening address as a Dictionary&lt;string, object&gt; (scheme, host, port, path).</summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware: a type derived from <see cref="OwinMiddleware"/>, created with the next middleware and <paramref name="args"/>.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        private readonly List<Func<OwinMiddleware, OwinMiddleware>> stages = new List<Func<OwinMiddleware, OwinMiddleware>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            if (type == null || !typeof(OwinMiddleware).IsAssignableFrom(type))
            {
                throw new ArgumentException("Only OwinMiddleware types can be used.", nameof(middleware));
            }
            stages.Add(next => (OwinMiddleware)Activator.CreateInstance(type, new object[] { next }.Concat(args ?? new object[0]).ToArray()));
            return this;
        }

        /// <summary>Chains the middlewares in the order they were added, ending in a 404 answer.</summary>
        internal OwinMiddleware Build()
        {
            OwinMiddleware next = new NotFound();
            for (int i = stages.Count - 1; i >= 0; i--)
            {
                next = stages[i](next);
            }
            return next;
        }

        private sealed class NotFound : OwinMiddleware
        {
            public NotFound() : base(null)
            {
            }

            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            }
        }
    }
}
