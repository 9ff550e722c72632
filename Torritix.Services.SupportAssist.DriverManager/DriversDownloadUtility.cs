using Torritix.Services.SupportAssist.Notification;

namespace Torritix.Services.SupportAssist.DriverManager
{
    // Registered by the agent's containers (040, 011) with the shared notification manager.
    public interface IDriversDownloadUtility
    {
        void NotifyDriversOutdated();

        void RemoveDriversOutdatedNotification();
    }

    public class DriversDownloadUtility : IDriversDownloadUtility
    {
        public DriversDownloadUtility(INotificationManager notificationManager)
        {
            NotificationManager = notificationManager;
        }

        protected INotificationManager NotificationManager { get; private set; }

        public void NotifyDriversOutdated()
        {
            NotificationManager.PushNotification(Torritix.Services.SupportAssist.DomainModel.ENotificationName.DriverOutdated.ToString());
        }

        public void RemoveDriversOutdatedNotification()
        {
            NotificationManager.DeleteNotification(Torritix.Services.SupportAssist.DomainModel.ENotificationName.DriverOutdated.ToString());
        }
    }
}

namespace Torritix.Services.SupportAssist.DriverManager
{
    public class CommercialDriversDownloadUtility : DriversDownloadUtility
    {
        public CommercialDriversDownloadUtility(INotificationManager notificationManager) : base(notificationManager)
        {
        }
    }
}
