/*
 * Decides whether a queued notification may be shown while the desktop UI is running, then starts
 * that UI in notify mode with the notification's text on the command line. IsValidForNotification
 * inspects each running UI process through WMI and records the accepted queue id in the
 * LastNotificationQueueID app setting, which later calls compare against.
 * NotifyMessageUsingSupportAssist checks the UI executable's signature, resolves resource strings
 * through GetResourceValues, builds quoted arguments with EscapeArgument and launches the process.
 * The Dependency properties are injected by Unity, and NotificationUnityResolver.UnityContainer
 * must already be set before notifying.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;

namespace Torritix.Services.SupportAssist.Notification.Command
{
    public abstract class BaseNotification
    {
        /// <summary>
        /// Gets or sets the Web api Client object.
        /// </summary>
        [Dependency]
        public IWebApiClient WebApiClient { get; set; }

        /// <summary>
        /// Gets or sets the WFEManager object.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the Data Access object.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccessObj { get; set; }

        /// <summary>
        /// Gets or sets the Service window launcher object.
        /// </summary>
        [Dependency]
        public UtilityFiles.IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        /// <summary>
        /// Gets or sets the Launch Process Arguments object.
        /// </summary>
        [Dependency]
        public UtilityFiles.ILaunchProcessArguments LaunchProcessArguments { get; set; }

        /// <summary>
        /// Gets or sets the NotificationManager object.
        /// </summary>
        [Dependency]
        public Notification.INotificationManager NotificationManager { get; set; }

        /// <summary>
        /// Static, so one logger is shared by every derived notification class.
        /// </summary>
        protected static readonly ILogger Logger = LogManager.GetLogger(typeof(BaseNotification), "");

        /// <summary>
        /// Whether to push notification in case of processing notification type
        /// </summary>
        /// <param name="queueModel">NotificationQueueModel</param>
        /// <returns>returns true if notification is valid else returns false</returns>
        public bool IsValidForNotification(NotificationModel queueModel)
        {
            // A null model is rejected before any process or settings lookup.
            if (queueModel == null)
                return false;

            bool isNotificationNeeded = false;

            // Matches processes by name only, so every running UI instance is checked, whatever
            // mode it was started in.
            Process[] notifyMode = Process.GetProcessesByName("SupportAssistUI");
            long NotificationQueueId;

            if ((notifyMode.Length) > 0)
            {
                foreach (Process uiProcess in notifyMode)
                {
                    // WMI is queried for the full command line, which is how notify mode
                    // ("command=notify") is told apart from other modes.
                    string query = "SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + uiProcess.Id;
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                    {
                        Logger.Info("PreWin10 Notification : UI Exists");
                        foreach (ManagementObject item in searcher.Get())
                        {
                            Logger.Info("PreWin10 Notification :" + item["CommandLine"].ToString().ToLower());
                            if (item["CommandLine"].ToString().ToLower().Contains("command=notify"))
                            {
                                var tempQueueId = DataAccessObj.GetAppSettingValue(EAppSetting.LastNotificationQueueID);
                                // A missing or unparsable setting leaves NotificationQueueId at 0,
                                // which the next check treats as no previous notification.
                                long.TryParse(tempQueueId, out NotificationQueueId);
                                // With no recorded notification, the incoming one is accepted at
                                // once and the method returns without checking the remaining UI
                                // processes.
                                if (NotificationQueueId <= 0)
                                {
                                    DataAccessObj.SaveAppSettingValue(EAppSetting.LastNotificationQueueID, queueModel.QueueId.ToString(), false);
                                    return true;
                                }
                                NotificationModel savedModel = DataAccessObj.GetNotificationQueueById(NotificationQueueId);
                                // The incoming notification takes over only when its Priority is
                                // not greater than the shown one's; for example 2 against 3
                                // replaces it, while 4 against 3 falls to the else branch and is
                                // not shown. A saved id with no queue row also lands in the else
                                // branch.
                                if (savedModel != null && queueModel.Priority <= savedModel.Priority)
                                {
                                    isNotificationNeeded = true;
                                    DataAccessObj.SaveAppSettingValue(EAppSetting.LastNotificationQueueID, queueModel.QueueId.ToString(), false);
                                    Logger.Info("Killing Notification :" + item["CommandLine"].ToString().ToLower());
                                    if (item["CommandLine"].ToString().ToLower().Contains("command=notify"))
                                    {
                                        // The notify-mode UI is terminated so the new notification
                                        // can be launched in its place.
                                        uiProcess.Kill();
                                    }
                                    break;
                                }
                                else
                                {
                                    Logger.Info("High priority notification is already running.");
                                    Logger.Info("SupportAssist is running in Notify Mode");
                                }
                            }
                            else
                            {
                                Logger.Info("PreWin10 Notification :: SupportAssist is running other than Notify Mode");
                                // A UI running in any other mode does not block the notification;
                                // the new id is still recorded.
                                DataAccessObj.SaveAppSettingValue(EAppSetting.LastNotificationQueueID, queueModel.QueueId.ToString(), false);
                                isNotificationNeeded = true;
                            }
                        }
                    }
                }
            }
            else
            {
                Logger.Info("PreWin10 Notification :: SupportAssist UI is not running");
                isNotificationNeeded = true;
                // No UI is running, so nothing is displaced and the notification is always
                // accepted.
                DataAccessObj.SaveAppSettingValue(EAppSetting.LastNotificationQueueID, queueModel.QueueId.ToString(), false);
            }
            return isNotificationNeeded;
        }

        /// <summary>
        /// Notify message using SupportAssist
        /// </summary>
        /// <param name="notificationModel">The notification Model.</param>
		public void NotifyMessageUsingSupportAssist(NotificationModel notificationModel, bool isTakeOverNotificationRequired)
        {
            try
            {
                // The UI executable is expected beside this assembly; if its certificate check
                // fails, nothing is launched and nothing is logged.
                string appPath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "SupportAssistUI.exe");
                if (SecurityUtility.CertificateUtility.ValidateCertificateSignatureAndSubject(appPath, null))
                {
                    notificationModel = GetResourceValues(notificationModel);
					// A fresh arguments object is resolved from the static container on each call,
					// replacing the injected one, so ExePath and Arguments from an earlier launch
					// are not reused.
					LaunchProcessArguments = NotificationUnityResolver.UnityContainer.Resolve<ILaunchProcessArguments>();
					LaunchProcessArguments.ExePath = appPath;
                    // QueueID carries the queue id joined to the takeover flag, for example 17 and
                    // true give "17_True". A title longer than 48 characters is cut to its first
                    // 45 plus "...", so a 60-character title becomes exactly 48.
                    LaunchProcessArguments.Arguments = string.Format(" \"Command=Notify\" \"QueueID={0}\" \"TitleId={1}\" \"DescriptionID={2}\" \"SnoozingDuration={3}\" \"PersistanceDuration={4}\" \"IsShownToUser={5}\"",
						notificationModel.QueueId.ToString() + "_" + isTakeOverNotificationRequired.ToString(),
                        EscapeArgument(notificationModel.TitleId.Length <= 48 ? notificationModel.TitleId : notificationModel.TitleId.Substring((0), (45)) + "..."),
                        EscapeArgument(notificationModel.DescriptionID),
                        notificationModel.SnoozingDuration, notificationModel.PersistanceDuration, notificationModel.IsShownToUser);
                    ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad resource or launch error, is logged and swallowed,
                // so callers get no signal that notifying failed.
                Logger.Info("Error : Failed to notify message, " + ex.Message);
            }
        }

        /// <summary>
        /// Escapes text for a double-quoted Windows command-line argument. Backslashes before a
        /// quote are doubled and the quote is escaped, so a"b becomes a\"b. Trailing backslashes
        /// are doubled so they do not escape the closing quote, so ab\ becomes ab\\. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            string escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            return Regex.Replace(escaped, "(\\\\+)$", "$1$1");
        }

        /// <summary>
        /// Turns resource ids on the model into display text and returns the same model instance.
        /// Models from the PcDr source keep their text as given. Warranty models get day-dependent
        /// text. All others look up TitleId and DescriptionID as resource names.
        /// </summary>
        protected NotificationModel GetResourceValues(NotificationModel _notificationInfo)
        {
            if (_notificationInfo.IsFromPcDr)
            {
                _notificationInfo.TitleId = _notificationInfo.TitleId;
                _notificationInfo.DescriptionID = _notificationInfo.DescriptionID;
            }
            else if (_notificationInfo.Name != String.Empty && Enum.IsDefined(typeof(ENotificationName), _notificationInfo.Name)
                && (ENotificationName)Enum.Parse(typeof(ENotificationName), _notificationInfo.Name) == ENotificationName.WarrantyStatus)
            {
                Warranty warrantyInfo = DataAccessObj.GetWarranty();
                ISupportAssistHelper supportAssistHelper = NotificationUnityResolver.UnityContainer.Resolve<ISupportAssistHelper>();
                DateTime longestWarrantyExpiryDate = supportAssistHelper.GetLongestWarrantyExpiryDate(warrantyInfo);
                // Days to expiry are counted from dates only, ignoring time of day; an expiry 30
                // days from today yields 30, and a past expiry yields a negative number.
                int NoOfDaysToExpiry = Convert.ToInt32((longestWarrantyExpiryDate.Date - DateTime.Now.Date).TotalDays);
                _notificationInfo = NotificationUtility.HandleDynamicResourceMsgs(_notificationInfo, NoOfDaysToExpiry);
            }
            else
            {
                if (_notificationInfo.Name.Contains(ENotificationName.DriverOutdated.ToString()))
                {
                    // For driver notifications, the text after the first underscore in the name
                    // fills the title's placeholder; for example "DriverOutdated_Audio" supplies
                    // "Audio".
                    _notificationInfo.TitleId = string.Format(NotificationUtility.GetResourceStringValue(_notificationInfo.TitleId), _notificationInfo.Name.Split('_')[1]);
                }
                else
                {
                    _notificationInfo.TitleId = NotificationUtility.GetResourceStringValue(_notificationInfo.TitleId);
                }
                _notificationInfo.DescriptionID = NotificationUtility.GetResourceStringValue(_notificationInfo.DescriptionID);
            }
            return _notificationInfo;
        }
    }
}
