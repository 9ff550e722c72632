using System.Globalization;
using System.Resources;

namespace Torritix.Services.SupportAssist.SupportAssistShared.Resources
{
    /// <summary>
    /// Strongly typed access to the client's string resources (SupportAssistClient.resx); the
    /// notification code reads the properties by name through reflection.
    /// </summary>
    public class SupportAssistClient
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("Torritix.Services.SupportAssist.SupportAssistShared.Resources.SupportAssistClient", typeof(SupportAssistClient).Assembly);
                }
                return resourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string WarrantyStatusTitle => ResourceManager.GetString("WarrantyStatusTitle", Culture);
        public static string WarrantyStatusDescription => ResourceManager.GetString("WarrantyStatusDescription", Culture);
        public static string WarrantyStatus_Title => ResourceManager.GetString("WarrantyStatus_Title", Culture);
        public static string WarrantyStatus_5Days_Title => ResourceManager.GetString("WarrantyStatus_5Days_Title", Culture);
        public static string WarrantyStatus_Description => ResourceManager.GetString("WarrantyStatus_Description", Culture);
        public static string WarrantyStatus_1Day_Title => ResourceManager.GetString("WarrantyStatus_1Day_Title", Culture);
        public static string WarrantyStatus_1Day_Description => ResourceManager.GetString("WarrantyStatus_1Day_Description", Culture);
        public static string WarrantyStatus_0Day_Title => ResourceManager.GetString("WarrantyStatus_0Day_Title", Culture);
        public static string WarrantyStatus_0Day_Description => ResourceManager.GetString("WarrantyStatus_0Day_Description", Culture);
        public static string DriverOutdatedTitle => ResourceManager.GetString("DriverOutdatedTitle", Culture);
        public static string DriverOutdatedDescription => ResourceManager.GetString("DriverOutdatedDescription", Culture);
        public static string ScanDownloadInstallTitle => ResourceManager.GetString("ScanDownloadInstallTitle", Culture);
        public static string ScanDownloadInstallDescription => ResourceManager.GetString("ScanDownloadInstallDescription", Culture);
        public static string DeviceInprogressTitle => ResourceManager.GetString("DeviceInprogressTitle", Culture);
        public static string DeviceInprogressDescription => ResourceManager.GetString("DeviceInprogressDescription", Culture);
        public static string TorritixAppOutageTitle => ResourceManager.GetString("TorritixAppOutageTitle", Culture);
        public static string TorritixAppOutageDescription => ResourceManager.GetString("TorritixAppOutageDescription", Culture);
    }
}
