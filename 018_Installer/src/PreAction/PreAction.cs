/*
 * Finds every public method in this assembly marked with PreInstallAction, sorts them from highest
 * to lowest priority, and invokes them in turn with the install directory. Each method must be
 * static, take one string and return bool. The run stops at the first action that returns false.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Installer.PreAction
{
    /// <summary>
    /// Priority sets the run order, and larger values run earlier.
    /// </summary>
    class PreInstallAction : Attribute
    {
        public PreInstallAction(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; private set; }
    }

    class PreAction
    {
        private static Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The types of this assembly that load here: where the UI framework is absent (Mono), App
        /// and MainWindow cannot load and are left out.
        /// </summary>
        internal static IEnumerable<Type> LoadableTypes()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static IEnumerable<MethodInfo> CollectPreInstallActions()
        {
            Log.Trace("CollectPreInstallActions");
            // ToList fixes the order once, so counting and logging do not repeat the reflection
            // scan. For example, priorities 1 and 8 run as 8 then 1, while equal priorities keep
            // the order in which the types and methods were listed.
            var actions =
                LoadableTypes()
                .SelectMany(t => t.GetMethods())
                .Where(m => m.GetCustomAttributes(typeof(PreInstallAction), false).Length > 0)
                .OrderByDescending(m => ((PreInstallAction)m.GetCustomAttribute(typeof(PreInstallAction))).Priority)
                .ToList();

            TelemetryHelper.pushTelemetryInstallRecord("pre_install_action_discovery", string.Format("Found {0} actions", actions.Count()));
            Log.Info("Found {0} pre-install ordered actions to perform, ordered by priority:", actions.Count());
            foreach (var action in actions)
            {
                Log.Info("  PreAction: '{0}'", action.Name);
            }
            return actions;
        }

        public static bool RunPreInstallActions(string installDirectory)
        {
            Log.Trace("RunPreInstallActions");
            return CollectPreInstallActions().All(f => { return (bool)f.Invoke(null, new object[] { installDirectory }); });
        }
    }
}
