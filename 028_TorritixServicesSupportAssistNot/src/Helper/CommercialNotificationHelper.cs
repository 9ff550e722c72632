/*
 * Supplies the click-stream log folder for commercial installs; NotificationHelperFactory returns
 * it when IsCommercial is set.
 */
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.Notification.Helper
{
 public class CommercialNotificationHelper : INotificationHelper
    {
        /// <summary>
        /// The setter lets callers replace this default folder.
        /// </summary>
        public string ClickFeedLogFilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SupportAssistBusinessClient", @"Client", @"Agent", @"logs", @"ClickStream");
    }
}
