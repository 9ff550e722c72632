using System;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Produces a service for one use; disposing the returned handle ends that use.
    /// </summary>
    public interface IServiceFactory
    {
        IDisposable Create<T>(out T service) where T : class;
    }
}
