/*
 * Produces click-feed telemetry files, looks up localized notification text, and asks a helper
 * executable whether the user can currently receive notifications. GenerateClickFeedFileFromCore
 * formats tab-separated rows and hands them to WriteCoreClickFeedData. That method appends them to
 * ClickFeed.txt, writing the header when it creates the file, and on application close renames the
 * file with a timestamp. GetResourceStringValue reads resource strings by property name, and
 * HandleDynamicResourceMsgs uses it to choose warranty text from the number of days left.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Notification.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Windows.UI.Notifications;

namespace Torritix.Services.SupportAssist.Notification
{
	public static class NotificationUtility
	{
		private static readonly Torritix.Services.SupportAssist.Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(NotificationUtility), "");

		#region Hailstorm Changes

		/// <summary>
		/// Writes nothing when device details, warranty details or the log list is null. Each log
		/// becomes one row of 14 columns in the same order as the header in WriteCoreClickFeedData,
		/// and the device and warranty values repeat on every row.
		/// </summary>
		public static void GenerateClickFeedFileFromCore(List<ClickFeedLogs> clickFeedLogs, DeviceDetails deviceDetails, Warranty warrantyDetails)
		{
			Logger.Info("BEGIN : Generate ClickFeed flie from core");
			StringBuilder mappedClickFeedLogs = new StringBuilder();
			try
			{
				if (deviceDetails != null && warrantyDetails != null && clickFeedLogs != null)
				{
					foreach (ClickFeedLogs clickFeedLog in clickFeedLogs)
					{
						// The timestamp is taken separately for each row in UTC with invariant
						// culture, so rows from one call can differ by milliseconds.
						mappedClickFeedLogs.Append(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}",
							GetProperValues(deviceDetails.ServiceTag),			// service_tag
							GetProperValues(deviceDetails.Model),				// platform
							DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), // utc_timestamp
							GetProperValues(deviceDetails.Version),				// full_version_number
							clickFeedLog.page,									// page
							clickFeedLog.pageSection,							// page_section
							clickFeedLog.details1,								// details1
							clickFeedLog.details2,								// details2
							GetProperValues(deviceDetails.OperatingSystem),		// os
							GetProperValues(deviceDetails.ServicePack),			// os_service_pack
							GetProperValues(deviceDetails.EditionID + ' ' + deviceDetails.OSArchitecture)		// os_type
							, GetProperValues(warrantyDetails.ExpiryDate.ToString(), warrantyDetails)	// warranty_end_date
							, GetProperValues(warrantyDetails.DisplayName)		// Entitlement
							, clickFeedLog.sessionid							// session_id
						));
					
						// Row separators are added only when there is more than one log; WriteLine
						// in WriteCoreClickFeedData ends the final line.
						if (clickFeedLogs.Count > 1)
						{
							mappedClickFeedLogs.Append(Environment.NewLine);
						}
					}
					WriteCoreClickFeedData(mappedClickFeedLogs.ToString(), false);
				}
				else
				{
					Logger.Info("Could not get device details and warranty details, hence not writing the click feed file from core");
				}
				Logger.Info("END : Generate ClickFeed flie from core");
			}
			catch (System.Exception ex)
			{
				Logger.Error("Exception occured while Generate ClickFeed flie from core : " + ex?.ToString());
			}
		}

		/// <summary>
		/// Blank or whitespace input becomes "Unknown". When warranty details are passed, the value
		/// is used only for that blank check, and the result is always the warranty ExpiryDate
		/// formatted as yyyy-MM-dd.
		/// </summary>
		private static string GetProperValues (string value, Warranty warrantyDetails = null)
		{
			string defalutValue = "Unknown";
			if (string.IsNullOrWhiteSpace(value))
			{
				return defalutValue;
			}
            if (null == warrantyDetails)
            {
                return value;
            }
            else 
            {
                return warrantyDetails.ExpiryDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
        }

		/// <summary>
		/// Write click feed data
		/// </summary>
		public static bool WriteCoreClickFeedData(string jsonData, bool isApplicationClose)
		{
			try
			{
				if (string.IsNullOrEmpty(jsonData))
				{
					return false;
				}
                var clickFeedPath = NotificationHelperFactory.GetInstance().ClickFeedLogFilePath;
				var clickFeedFilePath = Path.Combine(clickFeedPath, "ClickFeed.txt");
                // Existence is checked before opening because FileMode.Append creates the file,
                // and the header is written only to a new file.
                var appendData = File.Exists(clickFeedFilePath);

				// Writing File to the path
				using (var stream = new FileStream(clickFeedFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
				using (var streamWriter = new StreamWriter(stream))
				{
                    if (!appendData)
                    {
						streamWriter.Write(string.Format("{0}{1}"
                            , "service_tag\tplatform\tutc_timestamp\tfull_version_number\tpage\tpage_section\tdetails1\tdetails2\tos\tos_service_pack\tos_type\twarranty_end_date\tEntitlement\tsession_id"
                            , Environment.NewLine)
                            , Encoding.UTF8);
                    }
                    streamWriter.WriteLine(jsonData);
                    streamWriter.Close();
					streamWriter.Dispose();
                }
                if (isApplicationClose)
				{ 
                    // The timestamp includes fractional seconds to six digits, so renames in
                    // separate calls rarely collide; a file with the same name is deleted first
                    // because File.Move fails when the destination exists.
                    var clickFeedFileName = Path.Combine(clickFeedPath, "ClickFeed_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffffff", CultureInfo.InvariantCulture) + ".txt");
					if (File.Exists(clickFeedFilePath))
					{
						if (File.Exists(clickFeedFileName))
						{
							File.Delete(clickFeedFileName);
						} 
						// After the move, the next write starts a new ClickFeed.txt with a fresh
						// header.
						File.Move(clickFeedFilePath, clickFeedFileName);
					}
				}
                return true;
			}
			catch (System.Exception ex)
			{
                Logger.Error("NotificationUtility:WriteCoreClickFeedData- " + ex.Message);
                return false;
            }
		}

		/// <summary>
		/// Gets the message value from resource file by property.
		/// </summary>
		public static string GetResourceStringValue(string propertyName)
		{
			try
			{
				if (string.IsNullOrEmpty(propertyName))
					return string.Empty;

				// Sets the shared resource class's culture for all later lookups, so strings
				// follow the calling thread's current culture.
				SupportAssistShared.Resources.SupportAssistClient.Culture = Thread.CurrentThread.CurrentCulture;
				PropertyInfo propertyInfo = typeof(SupportAssistShared.Resources.SupportAssistClient)?.GetProperty(propertyName);
				if (propertyInfo == null)
					return string.Empty;

				// Reads the static property by reflection; for example "WarrantyStatus_Title"
				// returns that resource's localized text.
				return propertyInfo.GetValue(null, null).ToString();
			}
			catch (System.Exception ex)
			{
				Logger.Error("CommonUtility:GetResourceStringValue- " + ex.Message);
				return string.Empty;
			}
		}

		/// <summary>
		/// Handling dynamic resource messages
		/// </summary>
		public static NotificationModel HandleDynamicResourceMsgs(NotificationModel notificationInfo, int NoOfDaysToExpiry)
		{
			int dayCount = NoOfDaysToExpiry;
            try
			{ 
				if (dayCount <= 45 && dayCount > 5)
				{
					notificationInfo.TitleId = GetResourceStringValue("WarrantyStatus_Title");
					notificationInfo.DescriptionID = string.Format(GetResourceStringValue("WarrantyStatus_Description"), NoOfDaysToExpiry.ToString());
				}
				else if (dayCount <= 5 && dayCount > 1)
				{
					notificationInfo.TitleId = GetResourceStringValue("WarrantyStatus_5Days_Title");
					notificationInfo.DescriptionID = string.Format(GetResourceStringValue("WarrantyStatus_Description"), NoOfDaysToExpiry.ToString());
				}
				else if (NoOfDaysToExpiry == 1)
				{
					notificationInfo.TitleId = GetResourceStringValue("WarrantyStatus_1Day_Title");
					notificationInfo.DescriptionID = GetResourceStringValue("WarrantyStatus_1Day_Description");
				}
				else if (NoOfDaysToExpiry == 0)
				{
					notificationInfo.TitleId = GetResourceStringValue("WarrantyStatus_0Day_Title");
					notificationInfo.DescriptionID = GetResourceStringValue("WarrantyStatus_0Day_Description");
				}
			}
			catch (System.Exception ex)
			{
				Logger.Error(string.Format("Exception occurred while Handling the Dynamic Resource Messages : {0}", ex.Message));
			}
			return notificationInfo;
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public static bool IsSystemAcceptsNotifications()
		{
			bool isSystemAcceptsNotifications = true;
			Torritix.Services.SupportAssist.UtilityFiles.ILaunchProcessArguments process = new Torritix.Services.SupportAssist.UtilityFiles.LaunchProcessArguments();
			if (SecurityUtility.CertificateUtility.ValidateCertificateSignatureAndSubject(Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "SupportAssistAppWire.exe"), null))
			{
				Torritix.Services.SupportAssist.UtilityFiles.ServiceWindowLauncher serviceWindowLauncher = new Torritix.Services.SupportAssist.UtilityFiles.ServiceWindowLauncher();

				process.ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "SupportAssistAppWire.exe");
				process.Arguments = " State";
				serviceWindowLauncher.LaunchProcessAndReadStdOutputUI(process);
				Logger.Debug("Output value from LaunchProcessAndReadStdOutput method: " + process.Output);
				Logger.Info("User Notification State: " + process.Output + ".");
				// The output is compared with enum names as strings, so the helper must print the
				// exact name, not the number.
				if (process.Output == UserNotificationState.NotPresent.ToString()
					|| process.Output == UserNotificationState.Busy.ToString()
					|| process.Output == UserNotificationState.RunningDirect3dFullScreen.ToString()
					|| process.Output == UserNotificationState.PresentationMode.ToString())
				{
					isSystemAcceptsNotifications = false;
				}
			}
			return isSystemAcceptsNotifications;
		}

		/// <summary>
		/// Numbered 1 to 7 in the same order as the Windows QUERY_USER_NOTIFICATION_STATE values.
		/// Only the names matter here, because IsSystemAcceptsNotifications compares output text
		/// with them.
		/// </summary>
		public enum UserNotificationState
		{
			NotPresent = 1,
			Busy = 2,
			RunningDirect3dFullScreen = 3,
			PresentationMode = 4,
			AcceptsNotifications = 5,
			QuietTime = 6,
			App = 7
		}

		#endregion
	}
}
