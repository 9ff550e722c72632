using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Installer.PostAction
{
    /// <summary>
    /// Marks a public static method as a post-install step; a higher order runs earlier.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    class PostInstallActionAttribute : Attribute
    {
        public PostInstallActionAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }

    class PostAction
    {
        private static Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private static IEnumerable<MethodInfo> CollectPostInstallActions()
        {
            Log.Trace("CollectPostInstallActions");
            var actions =
                PreAction.PreAction.LoadableTypes()
                .SelectMany(t => t.GetMethods())
                .Where(m => m.GetCustomAttributes(typeof(PostInstallActionAttribute), false).Length > 0)
                .OrderByDescending(m => ((PostInstallActionAttribute)m.GetCustomAttribute(typeof(PostInstallActionAttribute))).Order)
                .ToList();

            TelemetryHelper.pushTelemetryInstallRecord("post_install_action_discovery", string.Format("Found {0} actions", actions.Count()));
            Log.Info("Found {0} post-install ordered actions to perform, ordered by priority:", actions.Count());
            foreach (var action in actions)
            {
                Log.Info("  PostAction: '{0}'", action.Name);
            }
            return actions;
        }

        /// <summary>
        /// Stops at the first step that returns false; each step is static and takes the install
        /// directory.
        /// </summary>
        public static bool RunPostInstallActions(string installDirectory)
        {
            Log.Trace("RunPostInstallActions");
            return CollectPostInstallActions().All(f => { return (bool)f.Invoke(null, new object[] { installDirectory }); });
        }
    }
}
