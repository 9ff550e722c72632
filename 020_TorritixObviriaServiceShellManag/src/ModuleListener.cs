/*
 * Supplies a default implementation of every module listener callback in which each does nothing,
 * so subclasses override only the events they care about.
 */
using System;

namespace Torritix.Obviria.ServiceShell.Manager
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain invoke a
    /// listener through a proxy instead of receiving a copy.
    /// </summary>
    public class ModuleListener : MarshalByRefObject, IModuleListener
    {
        public virtual void OnLoad(IServiceManager serviceManager)
        {
            // do nothing
            return;
        }

        public virtual void OnDisableScheduled(IServiceManager serviceManager, DisableScheduledEventArgs args)
        {
            // do nothing
            return;
        }

        public virtual void OnSystemModeChanged(IServiceManager serviceManager, FrameworkCore.ValueChangeEventArgs<SystemMode> args)
        {
            // do nothing
            return;
        }

        public virtual void OnUnload(IServiceManager serviceManager)
        {
            // do nothing
            return;
        }

        public ModuleListener() : base()
        {
        }
    }
}
