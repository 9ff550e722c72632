/*
 * Chooses the click-stream log location by returning the commercial or the consumer helper, based
 * on the IsCommercial application setting.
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
    public class NotificationHelperFactory
    {
        /// <summary>
        /// Each call builds a new helper, so a path set on one result does not carry over to later
        /// ones.
        /// </summary>
        public static INotificationHelper GetInstance()
        {
            if (ApplicationConfiguration.AppSettings.IsCommercial)
            {
                return new CommercialNotificationHelper();                
            }
            else
            {
                // Reached whenever IsCommercial is false.
                return new ConsumerNotificationHelper();
            }
        }
    }
}
