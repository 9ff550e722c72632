/*
 * Supplies the consumer click-stream log folder; NotificationHelperFactory returns it when
 * IsCommercial is false.
 */
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.Notification.Helper
{
 public class ConsumerNotificationHelper : INotificationHelper
 {
  /// <summary>
  /// The setter lets callers replace this default folder.
  /// </summary>
  public string ClickFeedLogFilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SupportAssist", @"Client", @"Agent", @"logs", @"ClickStream");

 }
}
