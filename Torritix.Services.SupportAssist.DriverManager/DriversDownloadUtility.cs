using Torritix.Services.SupportAssist.Notification;

namespace Torritix.Services.SupportAssist.DriverManager
{
    // Registered by the agent's containers (040, 011) with the shared notification manager.
    public interface IDriversDownloadUtility
    {
    }

    public class DriversDownloadUtility : IDriversDownloadUtility
    {
        public DriversDownloadUtility(INotificationManager notificationManager)
        {
            NotificationManager = notificationManager;
        }

        protected INotificationManager NotificationManager { get; private set; }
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
