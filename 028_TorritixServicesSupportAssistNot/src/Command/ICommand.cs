/*
 * Operations NotificationCommand implements to queue, show, replay and clear notifications, and to
 * check whether the appx package needs installing.
 */
using System.Threading.Tasks;
namespace Torritix.Services.SupportAssist.Notification.Command
{
 using Torritix.Services.SupportAssist.DomainModel;

 public interface ICommand
 {

  void CreateNotification(string type);
  void ShowNotificationsOnSessionChange();
  void ProcessNotificationBasedOnWindowsVersion(NotificationModel model, bool isClickFeedRequired = true);
  Task DeleteNotificationWhileUninstall();
  /// <summary>
  /// The false default applies only to calls made through this interface.
  /// </summary>
  bool IsAppxInstalationRequired(bool IsFromEsupport = false);

 }
}
