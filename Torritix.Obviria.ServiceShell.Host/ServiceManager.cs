using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Manager;

namespace Torritix.Obviria.ServiceShell.Host
{
    /// <summary>
    /// The service shell's manager: loads the module listeners of the configured module assemblies
    /// and tells them when the service loads, is about to be disabled, changes system mode and
    /// unloads.
    /// </summary>
    public sealed class ServiceManager : IServiceManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceManager));
        private readonly List<IModuleListener> _Listeners = new List<IModuleListener>();
        private SystemMode _SystemMode = SystemMode.NonS;

        public bool IsDisabling { get; private set; }

        /// <summary>
        /// Creates every public module listener class of each named assembly and calls its OnLoad.
        /// </summary>
        public void Load(IEnumerable<string> moduleAssemblies)
        {
            foreach (var name in moduleAssemblies.Where(n => !string.IsNullOrWhiteSpace(n)))
            {
                var assembly = Assembly.Load(name.Trim());
                foreach (var type in assembly.GetExportedTypes()
                    .Where(t => typeof(IModuleListener).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                {
                    var listener = (IModuleListener) Activator.CreateInstance(type);
                    listener.OnLoad(this);
                    _Listeners.Add(listener);
                    _Logger.Info($"Loaded module listener {type.FullName}");
                }
            }
        }

        /// <summary>
        /// Asks every listener whether the service may be disabled; any listener can cancel.
        /// </summary>
        public bool ScheduleDisable()
        {
            if (IsDisabling)
                return true;
            var args = new DisableScheduledEventArgs();
            foreach (var listener in _Listeners)
                listener.OnDisableScheduled(this, args);
            IsDisabling = !args.Cancel;
            return IsDisabling;
        }

        public void ChangeSystemMode(SystemMode mode)
        {
            if (mode == _SystemMode)
                return;
            var args = new ValueChangeEventArgs<SystemMode>(_SystemMode, mode);
            _SystemMode = mode;
            foreach (var listener in _Listeners)
                listener.OnSystemModeChanged(this, args);
        }

        public void Unload()
        {
            foreach (var listener in Enumerable.Reverse(_Listeners))
            {
                try
                {
                    listener.OnUnload(this);
                }
                catch (Exception e)
                {
                    _Logger.Error($"Module listener {listener.GetType().FullName} failed to unload", e);
                }
            }
            _Listeners.Clear();
        }
    }
}
