/*
 * Exposes whether a disable is underway and a call that schedules one.
 */
namespace Torritix.Obviria.ServiceShell.Manager
{
    public interface IServiceManager
    {
        bool IsDisabling { get; }

        bool ScheduleDisable();
    }
}
