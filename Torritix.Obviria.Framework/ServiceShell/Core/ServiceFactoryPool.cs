using System;
using System.Collections.Generic;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// The named service factories the service shell registers at start and its parts look up.
    /// </summary>
    public static class ServiceFactoryPool
    {
        private static readonly Dictionary<string, IServiceFactory> _Factories =
            new Dictionary<string, IServiceFactory>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string name, IServiceFactory factory)
        {
            lock (_Factories)
                _Factories[name] = factory;
        }

        public static IServiceFactory Get(string name)
        {
            lock (_Factories)
            {
                if (_Factories.TryGetValue(name, out var factory))
                    return factory;
            }
            throw new KeyNotFoundException($"No service factory is registered under '{name}'");
        }
    }
}
