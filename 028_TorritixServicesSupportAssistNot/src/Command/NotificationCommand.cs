using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.Principal;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.Notification.Helper;
using Unity;
using Microsoft.Win32;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Windows.UI.Notifications;

namespace Torritix.Services.SupportAssist.Notification.Command
{
 /// <summary>
 /// Queues notifications and shows them either by launching SupportAssistAppWire.exe (toast path)
 /// or as a tooltip window, depending on edition and Windows build.
 /// </summary>
 public class NotificationCommand : BaseNotification, ICommand
 {
  #region PackageDetails
  /// <summary>
  /// Package family name used to look up the companion app; packageId adds the "!App" entry point,
  /// which toast history is keyed on.
  /// </summary>
  private const string packageName = "TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2";
  private const string packageId = "TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2!App";
  #endregion PackageDetails

  #region Constructor
  /// <summary>
  /// Dependencies resolve from the Unity container only when not already set, so a value assigned
  /// earlier is left in place.
  /// </summary>
  public NotificationCommand()
  {
   if(ServiceWindowLauncher == null)
   {
    ServiceWindowLauncher = NotificationUnityResolver.UnityContainer.Resolve<IServiceWindowLauncher>();
   }

   if(WebApiClient == null)
   {
    WebApiClient = NotificationUnityResolver.UnityContainer.Resolve<IWebApiClient>();
   }

   if(DataAccessObj == null)
   {
    DataAccessObj = NotificationUnityResolver.UnityContainer.Resolve<DataAccessLayer.IDataAccess>();
   }
  }
  #endregion

  /// <summary>
  /// Method to push new notification into notification queue
  /// </summary>
  /// <param name="notificationType"></param>
  public void CreateNotification(string notificationType)
  {


   NotificationModel _notificationInfo = null;
   // The notification is saved to the queue before any display attempt, so one that fails
   // preconditions stays queued for a later pass such as a session unlock.
   _notificationInfo = DataAccessObj.SaveNotificationQueue(notificationType, isTomorrowRemindLater: false);
   if(_notificationInfo == null)
   {
     Logger.Error("Save failed in Notification Queue.");
     return;
   }
   ProcessNotificationBasedOnWindowsVersion(_notificationInfo, isClickFeedRequired: true);
  }

  /// <summary>
  /// Method validates notification and shows notification which is eligible
  /// </summary>
  /// <param name="_notificationModel"></param>
  public void ProcessNotificationBasedOnWindowsVersion(NotificationModel _notificationInfo, bool isClickFeedRequired = true)
  {
   // When preconditions fail the queue row is left untouched, so the notification can be retried
   // later.
   if(!PreConditionsCheck(_notificationInfo)) return;

   try
   {
    bool takeoverStatus = _notificationInfo.IsShowTakeOverNotification;
    // The toast path is used only on consumer editions (neither commercial nor Promanage) on
    // Windows 10 build 16299 or later; every other combination falls to the tooltip path.
    if(!ApplicationConfiguration.AppSettings.IsCommercial && !ApplicationConfiguration.AppSettings.IsPromanage && Environment.OSVersion.Version.Major >= 10 && Environment.OSVersion.Version.Build >= 16299)
    {
     // From Win1 Fall Creator Update (version 1709), Tooltip Notification is deprecated.
     // SupportAssist should use UWP toast for Win10 machines.
     // For older Win10 versions, SupportAssist will continue to use Tooltip Notification.

     Logger.Info("Launch UWP toast Notification");

     // The launcher executable is started only when its signature and subject validate; if not,
     // nothing is shown and the queue status is not changed.
     if(CertificateUtility.ValidateCertificateSignatureAndSubject(Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "SupportAssistAppWire.exe"), null))
     {
      //Check idle time to restrict the notification if it is active
      string idleTimeValue = DataAccessObj.GetAppSettingValue(EAppSetting.idlenotificationtimein);
      Logger.Debug("idleTimeValue from configuration: " + idleTimeValue);

      // Shows only when the system is not idle by the configured threshold; an idle system leaves
      // the item Submitted so it can be shown later.
      if(!CommonUtility.IsSystemIdle(idleTimeValue))
      {
       _notificationInfo = GetResourceValues(_notificationInfo);

       // QueueID is sent as "<id>_<takeover>", for example "42_True", so the launched app receives
       // the takeover flag inside the same argument.
       string notificationDetails = string.Format(" \"QueueID={0}\" \"TitleId={1}\" \"DescriptionID={2}\" \"SnoozingDuration={3}\" \"PersistanceDuration={4}\" \"IsShownToUser={5}\" \"Name={6}\" \"SessionId={7}\" \"ModifiedDate={8}\" \"TypeId={9}\"", (_notificationInfo.QueueId + "_" + takeoverStatus.ToString()), _notificationInfo.TitleId, _notificationInfo.DescriptionID, _notificationInfo.SnoozingDuration, _notificationInfo.PersistanceDuration, _notificationInfo.IsShownToUser, _notificationInfo.Name, _notificationInfo.SessionId, _notificationInfo.ModifiedDate, _notificationInfo.TypeId);

       Logger.Debug("Notification details: " + notificationDetails);

       ServiceWindowLauncher.LaunchUwpApp(Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "SupportAssistAppWire.exe"), " " + notificationDetails);

       // The shown state is recorded after the launch call, so an exception from the launch skips
       // this update.
       UpdateDBNotificationShown(_notificationInfo);

       if(isClickFeedRequired)
       {
        WriteNotificationActionToLog(_notificationInfo);
       }
      }
      else
      {
       DataAccessObj.UpdateNotificatinQueueStatus(_notificationInfo.QueueId, ENotificationStatus.Submitted, false, false);

      }
     }

    }
    else
    {
     // Launch tooltip Notification
     Logger.Info("Launch tooltip Notification");
     // The tooltip path also checks priority, so a lower-priority tooltip is skipped while a
     // higher one is running.
     bool isValidForProcess = IsValidForNotification(_notificationInfo);
     Logger.Info(string.Format("IsValid Notification according to priority: " + isValidForProcess.ToString()));
     if(isValidForProcess)
     {
      NotifyMessageUsingSupportAssist(_notificationInfo, takeoverStatus);
      UpdateDBNotificationShown(_notificationInfo);
      if(isClickFeedRequired)
      {
       WriteNotificationActionToLog(_notificationInfo);
      }
     }
     else
     {
      Logger.Info("High priority notification is already running.");
     }
    }
   }
   catch(Exception exception)
   {
    Logger.Error("Error occurred while Processing Notification Based On Windows Version: " + exception.Message);
   }
  }

  /// <summary>
  /// Function to update the SQLite DB
  /// </summary>
  /// <param name="_notificationInfo"></param>
  private bool UpdateDBNotificationShown(NotificationModel _notificationInfo)
  {
   // A PersistanceDuration of 1 or more marks the row Submitted with no remind-later; 0 or a
   // negative value marks it Show with remind-later set.
   ENotificationStatus notificationStatus = (_notificationInfo.PersistanceDuration >= 1) ? ENotificationStatus.Submitted : ENotificationStatus.Show;
   bool isToRemindLater = (_notificationInfo.PersistanceDuration >= 1) ? false : true;
   bool dbUpdated = DataAccessObj.UpdateNotificatinQueueStatus(_notificationInfo.QueueId, notificationStatus, isToRemindLater, true);

   if(!dbUpdated)
   {
    Logger.Info(string.Format("Db update is not succeeded for notification QueueId {0}", _notificationInfo.QueueId));
   }
   return dbUpdated;
  }

  /// <summary>
  /// Function to perform precondition checks before processing each notification
  /// </summary>
  /// <param name="notificationModel">object containing all the details of the notification</param>
  /// <returns>bool indiacting whether to process the notification or queue it</returns>
  private bool PreConditionsCheck(NotificationModel notificationModel)
  {
   if(!NotificationUtility.IsSystemAcceptsNotifications())
   {
    Logger.Debug("PreconditionCheck returned false due to system state");
    return false;
   }

   bool isUserAdmin = ServiceWindowLauncher.CheckAdminPrivilegesForCurrentUser();
   Logger.Debug("is user admin? : " + isUserAdmin.ToString());

   // Any name containing ScanDownloadInstall is reduced to that base name, and PC Doctor items map
   // to "Pcdr", so the feature enum name can be built as name + "Notification".
   string notificationName = (notificationModel.Name.Contains(ENotificationName.ScanDownloadInstall.ToString())) ? ENotificationName.ScanDownloadInstall.ToString() : notificationModel.Name;

   if(notificationModel.IsFromPcDr)
   {
    notificationName = "Pcdr";
   }

   ESupportAssistFeatures requiredSupportAssistFeature;
   // A name with no matching ESupportAssistFeatures member fails to parse and blocks the
   // notification, the same as a missing behaviour.
   bool isParse = Enum.TryParse<ESupportAssistFeatures>(notificationName + "Notification", out requiredSupportAssistFeature);

   if(isParse && DataAccessObj.IsBehaviourAvailable(requiredSupportAssistFeature, isUserAdmin))
   {
    Logger.Info("Processing notification type :" + notificationModel.Name);
    return true;
   }

   Logger.Info("Notification is Queued as behaviour for " + notificationModel.Name + " is not available for current user.");
   return false;
  }
  #region Click Stream

  /// <summary>
  /// Method to write notification action in log file in format
  /// </summary>
  /// <param name="_notificationInfo"></param>
  public void WriteNotificationActionToLog(NotificationModel _notificationInfo)
  {
   Logger.Info("BEGIN : Writting ActionLogs for Notification.");
   if(_notificationInfo != null)
   {
    List<ClickFeedLogs> click = new List<ClickFeedLogs>();
    click.Add(new ClickFeedLogs
    {
     page = "ToastNotification",
     pageSection = _notificationInfo.Name,
     details1 = "shown",
     details2 = "Notification",
     sessionid = _notificationInfo.SessionId
    });

    DeviceDetails deviceDetails = DataAccessObj.GetDeviceDetails();
    Warranty warrantyDetails = DataAccessObj.GetWarranty();
    NotificationUtility.GenerateClickFeedFileFromCore(click, deviceDetails, warrantyDetails);
   }
  }

  #endregion

  /// <summary>
  /// Call to this method when session is Unlocked
  /// </summary>
  public void ShowNotificationsOnSessionChange()
  {
   //Notification db operation from serialize queue based on priority
   IEnumerable<NotificationModel> notificationModelSet = DataAccessObj.GetAllValidAndNotShownNotificationQueue();

   if(notificationModelSet != null)
   {
    foreach(var notification in notificationModelSet)
    {
     ProcessNotificationBasedOnWindowsVersion(notification);
    }
   }
  }

  /// <summary>
  /// Failures are logged and swallowed so an uninstall does not stop on a notification cleanup
  /// error.
  /// </summary>
  public async Task DeleteNotificationWhileUninstall()
  {
   Logger.Info("DeleteNotificationWhileUninstall");
   try
   {
    //This will clear the notifications of toast notification Manager
    if(Environment.OSVersion.Version.Major >= 10 && Environment.OSVersion.Version.Build >= 16299 &&
     !ApplicationConfiguration.AppSettings.IsCommercial)
    {
     ToastNotificationManager.History.Clear(packageId);
    }
    //This will clear the notification during Uninstall which is invoked from MSI.
    //Only Applicable to WIN 8.1 and Older versions.
    //From Win1 Fall Creator Update (version 1709), Tooltip Notification is deprecated.
    //Code will kill SupportAssistUI only if it is Notification Window.
    else
    {
     // Only SupportAssistUI processes whose command line contains "command=notify" are killed, so
     // other instances of the UI keep running.
     Process[] process = Process.GetProcessesByName("SupportAssistUI");

     if(process.Length != 0)
     {
      Logger.Info("Killing existing PreWin10 Notification");
      foreach(var item in process)
      {
       using(
       ManagementObjectSearcher commandLineSearcher =
        new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + item.Id.ToString()))
       {
        Logger.Info("PreWin10 Notification : UI Exists");
        foreach(ManagementObject commandLineObject in commandLineSearcher.Get())
        {
         Logger.Info("PreWin10 Notification :" + commandLineObject["CommandLine"].ToString().ToLower());
         if(commandLineObject["CommandLine"].ToString().ToLower().Contains("command=notify"))
         {
          Logger.Info("Killing Notification :" + commandLineObject["CommandLine"].ToString().ToLower());
          item.Kill();
          break;
         }
        }
       }

      }
     }
    }
   }
   catch(Exception exception)
   {
    Logger.Info("NotificationManager:DeleteNotificationWhileUninstall- " + exception.Message);
   }
  }

  /// <summary>
  /// Method to get the package info for the specified package
  /// </summary>
  /// <returns>
  /// Return true if package does not exists.
  /// Else returns false-->Previous version of app is already installed
  /// </returns>
  public bool IsAppxInstalationRequired(bool IsFromEsupport)
  {
   try
   {
    Logger.Info("Checking for IsAppxInstalationRequired");

    bool IsAppxInstallNeeded = false;
    //This function will return true, only if ,package not available or
    //Any other error occurs in process of checking

    //From Win1 Fall Creator Update (version 1709), Tooltip Notification is deprecated.
    //From Win1 Fall Creator Update (version 1709), Appx need not be installed as we have SupportAssistAppWire.exe
    if(Environment.OSVersion.Version.Major < 10 || Environment.OSVersion.Version.Build < 16299)
    {
     return IsAppxInstallNeeded;
    }

    /* If application is not having admin privilege but launched by Esupport, then giving it a try to install the appx 
        using self signed cer.
     */
    if(!(ServiceWindowLauncher.CheckAdminPrivilegesForCurrentUser()) && !(IsFromEsupport))
    {
     Logger.Info("Package cannot be installed : Non-Admin User");
     return IsAppxInstallNeeded;
    }

    PackageManager packageMgr = new PackageManager();

    // Find package
    var pkgs = packageMgr.FindPackages(packageName);

    // Check if found package is not null
    if(pkgs != null)
    {
     foreach(Package pkg in pkgs)
     {
      String packageFullName = pkg.Id.FullName;
      // Find all app users        
      foreach(PackageUserInformation userInformation in packageMgr.FindUsers(packageFullName))
      {
       // Search for current user
       if(userInformation.UserSecurityId == WindowsIdentity.GetCurrent().User.ToString())
       {
        if(userInformation.InstallState == PackageInstallState.Installed)
        {
         Logger.Info("Package is already installed");
         return IsAppxInstallNeeded;
        }
       }
      }

     }

     IsAppxInstallNeeded = true;
    }
    else
    {
     Logger.Info("No appx Package is found");
     IsAppxInstallNeeded = true;
    }

    Logger.Info("Appx installation required : " + IsAppxInstallNeeded.ToString());
    return IsAppxInstallNeeded;
   }
   catch(Exception ex)
   {
    Logger.Error("IsAppxInstalationRequired Failed: " + ex.StackTrace);
    // An error counts as install required, so a failed check leads to installing rather than
    // skipping.
    return true;
   }
  }




 }
}
