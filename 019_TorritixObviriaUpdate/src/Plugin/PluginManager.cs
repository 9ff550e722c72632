using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Plugin
{
    public enum PluginGroup
    {
        Global
    }

    /// <summary>
    /// Loads the plugin assemblies of a group from the service's Plugins/&lt;group&gt; folder.
    /// </summary>
    public sealed class PluginManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginManager));
        private readonly PluginGroup _Group;
        private List<Assembly> _Plugins = new List<Assembly>();

        public PluginManager(PluginGroup group)
        {
            _Group = group;
        }

        public IReadOnlyList<Assembly> Plugins => _Plugins;

        public Task LoadAsync(CancellationToken cancellationToken) => Task.Run(() =>
        {
            var folder = Path.Combine(ServiceCfg.DataPath, "Plugins", _Group.ToString());
            if (!Directory.Exists(folder))
                return;
            _Plugins = Directory.GetFiles(folder, "*.dll")
                .TakeWhile(f => !cancellationToken.IsCancellationRequested)
                .Select(Assembly.LoadFrom)
                .ToList();
            _Logger.Info($"Loaded {_Plugins.Count} {_Group} plugin(s)");
        }, cancellationToken);

        public Task UnloadAsync()
        {
            _Plugins = new List<Assembly>();
            return Task.FromResult(0);
        }
    }
}
