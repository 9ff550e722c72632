using System;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System.IO;
using System.ServiceProcess;

namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// Settings for the home edition; FactoryHelper also falls back to it for any project type that
    /// is not Commercial or ProManage.
    /// </summary>
    internal class ConsumerHelper : IFactoryHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerHelper));

        /// <summary>
        /// Gets the temporary download path.
        /// </summary>
        public string TemporaryDownloadPath
        {
            // Example: with temp at C:\Windows\Temp this gives
            // C:\Windows\Temp\SupportAssistAgent\AutoUpdate.
            get { return Path.Combine(DirectoryUtility.GetSystemTempFolderPath(), "SupportAssistAgent\\AutoUpdate"); }
        }

        /// <summary>
        /// Gets the log path.
        /// </summary>
        public string LogPath
        {
            get
            {
                return Environment.GetFolderPath(
                          Environment.SpecialFolder.CommonApplicationData).ToString()
                          + "\\SupportAssist\\Client\\Agent\\logs\\ApplicationLogs\\"
                          + "SupportAssistAgent";
            }
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return FactoryConstant.ConsumerFolderName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is consumer.
        /// </summary>
        /// <value>
        ///  Returns boolean value 
        /// </value>
        public bool IsConsumer
        {
            get { return true; }
        }

        /// <summary>
        /// Get the softwarebundles folder type
        /// </summary>
        /// <param name="torritixSoftwareBundle"></param>
        /// <returns></returns>
        public SoftwareBundleProduct[] GetSoftwareBundleProducts(TorritixSoftwareBundle torritixSoftwareBundle)
        {
            // Returns the consumer list as is, which may be null if the bundle has none.
            return torritixSoftwareBundle.ConsumerProducts;
        }

        /// <summary>
        ///  Consumer - N/A
        /// </summary>
        public void DeRegistringDllsAndWmi()
        {
            // N/A for Consumer.
        }

        /// <summary>
        /// Consumer - N/A
        /// </summary>
        public void DeleteACNotification()
        {
            // N/A for Consumer.
        }

        /// <summary>
        /// To delete the auto update task
        /// </summary>
        public void DeleteAutoUpdateTask()
        {
            var serviceWindowLauncher = new ServiceWindowLauncher();
            // Only one task name is removed here; the business edition removes two.
            serviceWindowLauncher.StartProcess(Environment.SystemDirectory, "SCHTASKS.exe", "/delete /tn \"Torritix SupportAssistAgent AutoUpdate\" /f", false, null);
        }

        /// <summary>
        /// Gets the product code.
        /// </summary>
        public string GetProductCode()
        {
            // Home edition product codes, chosen by bitness like the business ones.
            return SystemUtility.Is64Bit ? "{CC611DE8-38C7-4650-968E-B973B254E98C}" :
                "{4F1126A0-E8A5-4970-832B-E1958BED32D1}";
        }

        /// <summary>
        /// Checks weather agent stop successfully or not.
        /// If not, stops the service manually.
        /// </summary>
        /// <param name="deregistered"></param>
        public void CanUnisntallationProceed(string deregistered)
        {
            // Every failure is swallowed and logged, so the caller always goes on with uninstall.
            try
            {
                // If el-pro is deregistered successfully then agent stops before agent otherwise 
                // we need to stop manually.
                if (!string.IsNullOrEmpty(deregistered) && deregistered.ToLower().Contains("success"))
                {
                    // A case-insensitive match of "success" anywhere in the text counts, so text
                    // like "unsuccessful" also returns early. Null or empty text falls through to
                    // a manual stop.
                    return;
                }

                // The service name is the consumer folder name, so both constants must stay the
                // same.
                var serviceController = new ServiceController(FactoryConstant.ConsumerFolderName);
                if (serviceController.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    // An already stopped service is left alone, because Stop on a stopped service
                    // throws.
                    return;
                }

                // Waits at most 2 seconds. On timeout WaitForStatus throws, and the catch only
                // logs it.
                var timeout = TimeSpan.FromMilliseconds(2000);
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error Occured while stopping the service {0}", ex));
            }
        }
    }
}
