using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;
using pelveRex.Common.Client.Core;
using pelveRex.Common.Client.Service;
using pelveRex.Common.Client.Service.Core;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.Notification;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Xunit;

namespace pelveRex.Common.Client.Drivers.Tests
{
    [Collection("catalog")]
    public class MasterTests
    {
        /// <summary>The notification manager as the drivers download utility sees it: records what it is asked.</summary>
        private sealed class RecordingNotificationManager : INotificationManager
        {
            public string Pushed, Deleted;
            public void PushNotification(string type, string pcdrNotificationName = "") => Pushed = type;
            public void DeleteNotification(int queueId) { }
            public void DeleteNotification(string name) => Deleted = name;
            public void DeleteNotificationWhileUninstall() { }
            public void ShowNotificationsOnSessionChange() { }
            public void ShowNotificationsOnRestart(NotificationModel model, bool isClickFeedRequired = true) { }
            public bool IsAppxExist() => false;
        }

        [Fact]
        public void Main_ScansThisPcAgainstTheCatalogLogsTheResultAndNotifiesOutdatedDrivers()
        {
            // The agent's registration (011/040) of the drivers download utility, in the container the DSD resolves from.
            var notifications = new RecordingNotificationManager();
            var container = new UnityContainer();
            container.RegisterType<IDriversDownloadUtility, DriversDownloadUtility>(new ContainerControlledLifetimeManager(), new InjectionConstructor(notifications));
            DependencyResolver.Container = container;
            ServiceTagInformation.ServiceTag = "TST1234";
            SystemInventory.BiosSystemId = "0A7F";
            DSDLogger.LogFile = Path.Combine(Path.GetTempPath(), "dsd-test-" + Guid.NewGuid().ToString("N"), "DSD.log");
            new Thread(() => DSDLogger.Instance.LoggerMonitor()).Start();

            try
            {
                Master.Main(WindowsIdentity.GetCurrent());
            }
            finally
            {
                DependencyResolver.Container = null;
            }

            var log = "";
            var clock = Stopwatch.StartNew();
            while (!log.Contains("Driver updates found") && !log.Contains("Driver scan failed") && clock.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(50);
                log = File.Exists(DSDLogger.LogFile) ? File.ReadAllText(DSDLogger.LogFile) : "";
            }
            Assert.Contains("service tag 'TST1234', system id '0A7F'", log);
            Assert.Contains("Scan validated: product 'vm01', scan enabled True, driver logic version 2", log);
            Assert.Contains("Driver updates found: ", log);
            Assert.False(CustomApplicationContext.IsDisposed);
            // This PC's scan finds updates or none: the user is told of outdated drivers, or that notification is withdrawn.
            bool outdated = !log.Contains("Driver updates found: 0");
            Assert.Equal(outdated ? ENotificationName.DriverOutdated.ToString() : null, notifications.Pushed);
            Assert.Equal(outdated ? null : ENotificationName.DriverOutdated.ToString(), notifications.Deleted);
        }
    }
}
