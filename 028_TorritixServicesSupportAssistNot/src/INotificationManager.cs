using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Notification.Command;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.Notification
{
 /// <summary>
 /// Manager-level notification operations; the shown command class implements ICommand rather than
 /// this interface.
 /// </summary>
 public interface INotificationManager
 {
  /// <summary>
  /// pcdrNotificationName defaults to empty, so callers that do not come from PC Doctor can leave
  /// it out.
  /// </summary>
  void PushNotification(string type, string pcdrNotificationName = "");

  /// <summary>
  /// Deletes the Notification from the NotificationBrokerTable
  /// </summary>
  void DeleteNotification(int queueId);
  /// <summary>
  /// Deletes the Notification from the NotificationBrokerTable
  /// </summary>
  void DeleteNotification(string name);

  /// <summary>
  /// Delete the notifications which are going to uninstall
  /// </summary>
  void DeleteNotificationWhileUninstall();

  /// <summary>
  /// EvenHandler called when Session Change Event Occurs
  /// </summary>
  void ShowNotificationsOnSessionChange();

  /// <summary>
  /// Fetch the notification from DB and process the highest priority one
  /// </summary>
  void ShowNotificationsOnRestart(NotificationModel model, bool isClickFeedRequired = true);

  /// <summary>
  /// Method to check whether appx package exists
  /// </summary>
  /// <returns></returns>
  bool IsAppxExist();



 }
}
