using System;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Unity;
using Torritix.Services.SupportAssist.Notification.Helper;
using Torritix.Services.SupportAssist.Notification.Command;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using System.Diagnostics;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Windows.UI.Notifications;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.Notification
{
    /// <summary>
    /// Entry point for pushing, deleting and replaying notifications. Each push builds a new
    /// NotificationCommand and stores it in requiredCommand. The other methods create one lazily
    /// only if none exists yet, so they reuse the command from the most recent push.
    /// </summary>
    public class NotificationManager : INotificationManager
    {
        #region Global Variables
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(NotificationManager), "");
        /// <summary>
        /// Shared by every method below. It is assigned without locking, so concurrent callers may
        /// each create their own command.
        /// </summary>
        private Notification.Command.ICommand requiredCommand = null;
        #endregion

        /// <summary>
        /// Gets or sets the Notification Data Access object.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccessObj { get; set; }

        /// <summary>
        /// Pushes a notification of the given type if it is available and enabled.
        /// </summary>
        public void PushNotification(string type, string pcdrNotificationName = "")
        {
            try
            {
                // The feature check runs only when type plus "Notification" names an
                // ESupportAssistFeatures value; any other type skips it and goes straight to the
                // settings check.
                if (Enum.TryParse(type + "Notification", out ESupportAssistFeatures feature)
                    && !DataAccessObj.IsSAFeatureAvailable(feature))
                {
                    Logger.Info(feature.ToString() + " Notification featuer is not available so it will be dropped.");
                    return;
                }
                var enabled = DataAccessObj.GetAppSettingValue(EAppSetting.PushNotification);
                // A missing PushNotification setting counts as enabled.
                if (string.IsNullOrEmpty(enabled))
                {
                    enabled = "TRUE";
                }
                // Outage and in-progress notifications are pushed even when the user has turned
                // notifications off. For other types, a setting that is neither "true" nor "false"
                // makes Convert.ToBoolean throw, and the catch below drops the push.
                if (type == ENotificationName.TorritixAppOutage.ToString() ||
                    type == ENotificationName.DeviceInprogress.ToString() ||
                    Convert.ToBoolean(enabled.ToLower()))  // true or false
                {
                    Logger.Info("PushNotification for NotificationType : " + type);
                    requiredCommand = new Notification.Command.NotificationCommand();
                    // A non-empty pcdrNotificationName replaces the type as the name the command
                    // creates.
                    requiredCommand.CreateNotification(string.IsNullOrEmpty(pcdrNotificationName) ? type : pcdrNotificationName);
                }
                else
                {
                    Logger.Info("Notifications are disabled.");
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message.
                Logger.Info("Exception-PushNotification : " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Deletes the notification from the queue and removes it from ToastNotificationManager.History
        /// </summary>
        /// <param name="queueId">Id of the notification present in NotificationQueue</param>
        public void DeleteNotification(int queueId)
        {
            try
            {
                // The queue row is removed first; a null result, meaning nothing was deleted, ends
                // the call before any OS lookup.
                NotificationModel notificationData = DataAccessObj.DeleteNotificationFromQueue(queueId);

                if (notificationData == null) { return; }

                string sku = "", edition = "", buildNumber = "", osVersion = "";
                DataAccessObj.GetSystemInfo(out sku, out edition, out buildNumber, out osVersion);
                EOS osType = DataAccessObj.GetSystemOSDetail(osVersion);
                // Toast history is cleared only on Windows 10; on other versions only the queue
                // row is removed.
                if (osType == EOS.WIN_10)
                {
                    RemoveToastNotification(notificationData, queueId);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("NotificationManager:DeleteNotification- " + queueId.ToString() + " " + ex.Message);
            }
        }

        private void RemoveToastNotification(NotificationModel notificationData, int queueId)
        {
            Logger.Info("Removing Toast Notification : " + notificationData.Name);
            ToastNotificationHistory toastHistory = ToastNotificationManager.History;
            // The toast is matched by the queue id as tag and the notification's TypeId as group.
            if (toastHistory != null)
                toastHistory.Remove(queueId.ToString(), notificationData.TypeId.ToString(), "TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2!App");
        }

        /// <summary>
        /// Deletes the notification with the given name from the queue and removes it from ToastNotificationManager.History
        /// </summary>
        /// <param name="name">name of the notification</param>
        public void DeleteNotification(string name)
        {
            try
            {
                long queueId = DataAccessObj.GetNotificationQueueIdByName(name);
                // Convert.ToInt32 throws OverflowException for ids outside int range; the catch
                // logs it with the name.
                DeleteNotification(Convert.ToInt32(queueId));
            }
            catch (Exception ex)
            {
                Logger.Info("NotificationManager:DeleteNotification- " + name + " " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the notification for Uninstall.
        /// </summary>
        public void DeleteNotificationWhileUninstall()
        {
            if (null == requiredCommand)
            {
                requiredCommand = new Notification.Command.NotificationCommand();
            }
#pragma warning disable S4136 // On purpose to invoke method with same name method overload.
            // Blocks until the command's asynchronous cleanup finishes, so uninstall does not
            // continue while it is still running.
            requiredCommand.DeleteNotificationWhileUninstall().Wait();
#pragma warning restore S4136 //Overload not grouped together
        }

		/// <summary>
		/// Shows the notifications on session change of Windows 10 Devices.
		/// </summary>
		public void ShowNotificationsOnSessionChange()
        {
            if (null == requiredCommand)
            {
                requiredCommand = new Notification.Command.NotificationCommand();
            }
            requiredCommand.ShowNotificationsOnSessionChange();
        }
		/// <summary>
		///Show the notifications on System Restart for Downgrade Scenarios
		/// </summary>
		/// <param name="model">Notification Model</param>
		/// <param name="isClickFeedRequired">Click Feed is required</param>
		public void ShowNotificationsOnRestart(NotificationModel model, bool isClickFeedRequired = true)
        {
            if (null == requiredCommand)
            {
                requiredCommand = new Notification.Command.NotificationCommand();
            }
            requiredCommand.ProcessNotificationBasedOnWindowsVersion(model, isClickFeedRequired);
        }

        /// <summary>
        /// Check whether the preliminary files are there for showing notification
        /// </summary>
        public bool IsAppxExist()
        {
            if (null == requiredCommand)
            {
                requiredCommand = new Notification.Command.NotificationCommand();
            }
            // Returns the command's result for IsAppxInstalationRequired with false as its
            // argument.
            return requiredCommand.IsAppxInstalationRequired(false);
        }
    }
}
