/*
 * Callbacks that a module receives, each given the service manager: on load, when a disable is
 * scheduled, on a system mode change, and on unload.
 */
namespace Torritix.Obviria.ServiceShell.Manager
{
    public interface IModuleListener
    {
        void OnLoad(IServiceManager serviceManager);
        void OnDisableScheduled(IServiceManager serviceManager, DisableScheduledEventArgs args);
        void OnSystemModeChanged(IServiceManager serviceManager, FrameworkCore.ValueChangeEventArgs<SystemMode> args);
        void OnUnload(IServiceManager serviceManager);
    }
}
