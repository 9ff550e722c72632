/*
 * Abstracts where click-stream logs are written. NotificationHelperFactory picks the commercial or
 * the consumer implementation, and the two differ only in their default folder under common
 * application data.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Microsoft.Win32;

using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Windows.UI.Notifications;
using System.Security.Principal;
using System.Security;
namespace Torritix.Services.SupportAssist.Notification.Helper
{
    public interface INotificationHelper
    {
        string ClickFeedLogFilePath { get; set; }
    }
}
