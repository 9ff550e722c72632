using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// Per-edition settings and uninstall steps. Callers take an implementation from
    /// FactoryHelper.GetInstance instead of creating one.
    /// </summary>
    public interface IFactoryHelper
    {
        /// <summary>
        /// Gets the temporary download path.
        /// </summary>
        string TemporaryDownloadPath { get; }

        /// <summary>
        /// Gets the log path.
        /// </summary>
        string LogPath { get; }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        string ApplicationName { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is consumer.
        /// </summary>
        /// <value>
        ///  Returns boolean value 
        /// </value>
        bool IsConsumer { get; }

        /// <summary>
        /// To delete the auto update task
        /// </summary>
        void DeleteAutoUpdateTask();

        /// <summary>
        /// Gets the product code.
        /// </summary>
        string GetProductCode();

        /// <summary>
        /// Get the softwarebundles folder type
        /// </summary>
        /// <param name="torritixSoftwareBundle"></param>
        /// <returns></returns>
        SoftwareBundleProduct[] GetSoftwareBundleProducts(TorritixSoftwareBundle torritixSoftwareBundle);

        /// <summary>
        /// Removing DLL's Registery and delete WMI class if same is installed
        /// </summary>
        void DeRegistringDllsAndWmi();

        /// <summary>
        /// Checks weather agent stop successfully or not.
        /// If not, stops the service manually.
        /// </summary>
        /// <param name="deregistered"></param>
        void CanUnisntallationProceed(string deregistered);

        /// <summary>
        /// Delete SA Udpate Notification
        /// </summary>
        void DeleteACNotification();
    }

   
}
