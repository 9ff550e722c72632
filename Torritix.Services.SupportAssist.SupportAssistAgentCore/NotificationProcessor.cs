using System.Linq;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Notification;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public interface INotificationProcessor
    {
        void PushNotification(string type);

        void DeleteNotification(string name);

        void ShowNotificationsOnSessionChange();

        void ShowNotificationsOnRestart();

        void DeleteNotificationWhileUninstall();
    }

    /// <summary>
    /// The agent's entry to the notification manager: push/delete, re-show on session change and after a restart,
    /// removal on uninstall.
    /// </summary>
    public class NotificationProcessor : INotificationProcessor
    {
        [Dependency]
        public INotificationManager NotificationManager { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        public void PushNotification(string type) => NotificationManager.PushNotification(type);

        public void DeleteNotification(string name) => NotificationManager.DeleteNotification(name);

        public void ShowNotificationsOnSessionChange() => NotificationManager.ShowNotificationsOnSessionChange();

        public void ShowNotificationsOnRestart()
        {
            var model = DataAccess.GetAllValidAndNotShownNotificationQueue().FirstOrDefault();
            if (model != null)
            {
                NotificationManager.ShowNotificationsOnRestart(model);
            }
        }

        public void DeleteNotificationWhileUninstall() => NotificationManager.DeleteNotificationWhileUninstall();
    }

    public interface IAppxHelper
    {
        bool IsAppxExist();
    }

    public class AppxHelper : IAppxHelper
    {
        [Dependency]
        public INotificationManager NotificationManager { get; set; }

        public bool IsAppxExist() => NotificationManager.IsAppxExist();
    }
}
