using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// The ProManage edition: most uninstall steps do nothing and the data lookups return empty
    /// values.
    /// </summary>
    public class ProManageHelper : IFactoryHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ProManageHelper));

        /// <summary>
        /// Gets the temporary download path.
        /// </summary>
        public string TemporaryDownloadPath
        {
            // The folder name contains a space, so callers passing this path on a command line
            // must quote it.
            get { return Path.Combine(DirectoryUtility.GetSystemTempFolderPath(), "SupportAssist ProManage\\AutoUpdate"); }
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
                          + "\\SupportAssist ProManage\\Client\\Agent\\logs\\ApplicationLogs\\"
                          + "SupportAssistAgent";
            }
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public string ApplicationName
        {
            // This returns the root folder constant, because FactoryConstant has no separate
            // ProManage folder name.
            get { return FactoryConstant.ProManageApplicationRootFolder; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is consumer.
        /// </summary>
        /// <value>
        ///  Returns boolean value 
        /// </value>
        public bool IsConsumer
        {
            get { return false; }
        }

        /// <summary>
        /// Get the softwarebundles folder type
        /// </summary>
        /// <param name="torritixSoftwareBundle"></param>
        /// <returns></returns>
        public SoftwareBundleProduct[] GetSoftwareBundleProducts(TorritixSoftwareBundle torritixSoftwareBundle)
        {
            // Always null, so callers must handle a null result before going through it.
            return null;
        }

        /// <summary>
        /// Removing DLL's Registery and delete WMI class if same is installed
        /// </summary>
        public void DeRegistringDllsAndWmi()
        {
            // N/A
        }

        /// <summary>
        /// To delete the user notification for Sa BC
        /// </summary>
        public void DeleteACNotification()
        {
            // N/A
        }

        /// <summary>
        /// To delete the auto update task
        /// </summary>
        public void DeleteAutoUpdateTask()
        {
            // N/A
        }

        /// <summary>
        /// Gets the product code.
        /// </summary>
        public string GetProductCode()
        {
            // Always empty, so a product code lookup finds nothing for this edition.
            return string.Empty;
        }

        /// <summary>
        /// Checks weather agent stop successfully or not.
        /// If not, stops the service manually.
        /// </summary>
        /// <param name="deregistered"></param>
        public void CanUnisntallationProceed(string deregistered)
        {
            // mandatory to avoid exception.
        }
    }
}
