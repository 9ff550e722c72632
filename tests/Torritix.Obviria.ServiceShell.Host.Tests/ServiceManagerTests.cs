using System.Collections.Generic;
using Torritix.Obviria.ServiceShell.Manager;
using Xunit;

namespace Torritix.Obviria.ServiceShell.Host.Tests
{
    /// <summary>
    /// A module listener as a module assembly ships it: it overrides the hooks it needs.
    /// </summary>
    public sealed class RecordingModule : ModuleListener
    {
        public static readonly List<string> Calls = new List<string>();
        public static bool KeepRunning;

        public override void OnLoad(IServiceManager serviceManager) => Calls.Add("load");

        public override void OnDisableScheduled(IServiceManager serviceManager, DisableScheduledEventArgs args)
        {
            Calls.Add("disable");
            args.Cancel = KeepRunning;
        }

        public override void OnSystemModeChanged(IServiceManager serviceManager, FrameworkCore.ValueChangeEventArgs<SystemMode> args) =>
            Calls.Add($"mode {args.OldValue}->{args.NewValue}");

        public override void OnUnload(IServiceManager serviceManager) => Calls.Add("unload");
    }

    public class ServiceManagerTests
    {
        [Fact]
        public void ManagerLoadsModulesAndCallsTheirHooks()
        {
            RecordingModule.Calls.Clear();
            var manager = new ServiceManager();
            manager.Load(new[] { typeof(RecordingModule).Assembly.GetName().Name });
            Assert.Equal(new[] { "load" }, RecordingModule.Calls);

            RecordingModule.KeepRunning = true;
            Assert.False(manager.ScheduleDisable());
            Assert.False(manager.IsDisabling);
            RecordingModule.KeepRunning = false;
            Assert.True(manager.ScheduleDisable());
            Assert.True(manager.IsDisabling);

            manager.ChangeSystemMode(SystemMode.S);
            manager.Unload();
            Assert.Equal(new[] { "load", "disable", "disable", "mode NonS->S", "unload" }, RecordingModule.Calls);
        }
    }
}
