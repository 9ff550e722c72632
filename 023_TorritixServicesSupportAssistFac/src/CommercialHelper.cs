using System;
using System.ServiceProcess;
using System.Reflection;
using System.Web.Script.Serialization;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.IO;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.Logger;


namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// Settings for the business edition, used when FactoryHelper resolves the project type as
    /// Commercial.
    /// </summary>
    public class CommercialHelper : IFactoryHelper
    {
        /// <summary>
        ///  SA for Business Log
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialHelper));

        /// <summary>
        /// Gets the temporary download path.
        /// </summary>
        public string TemporaryDownloadPath
        {
            // Business download folder under the system temp folder, so it never overlaps the home
            // edition's AutoUpdate folder.
            get { return Path.Combine(DirectoryUtility.GetSystemTempFolderPath(), "SupportAssistBusinessClient\\AutoUpdate"); }
        }

        /// <summary>
        /// Gets the log path.
        /// </summary>
        public string LogPath
        {
            get
            {
                // Logs live under CommonApplicationData, so the path is the same for every user on
                // the machine.
                return Environment.GetFolderPath(
                          Environment.SpecialFolder.CommonApplicationData).ToString()
                          + "\\SupportAssistBusinessClient\\Client\\Agent\\logs\\ApplicationLogs\\"
                          + "SupportAssistAgent";
            }
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public string ApplicationName
        {
            // This name also feeds the registry keys and bin path built in FactoryConstant.
            get { return FactoryConstant.CommercialFolderName; }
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
            return torritixSoftwareBundle.CommercialProducts;
        }

        /// <summary>
        /// Removing DLL's Registery and delete WMI class if same is installed
        /// </summary>
        public void DeRegistringDllsAndWmi()
        {
            // The script is expected next to the running assembly; if it is missing, PowerShell
            // starts and the failure is not seen here.
            string powerShellScriptPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DeRegisterDll.ps1");
            // Fire and forget: the process is not awaited and its exit code is not read, so
            // uninstall goes on while the script may still run.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "-NoProfile -WindowStyle Hidden -ExecutionPolicy unrestricted -file \"" + powerShellScriptPath + "\"",
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }

        /// <summary>
        /// To delete the user notification for Sa BC
        /// </summary>
        public void DeleteACNotification()
        {
            // Declared outside the try so the finally block can close a pipe that was opened
            // before a send failed.
            CommunicationPipeClientHelper communicationPipeClientHelper = null;
            try
            {
                Logger.Info("Delete AC Notification");
                communicationPipeClientHelper = new CommunicationPipeClientHelper();
                ClientRequest clientRequest = new ClientRequest();
                clientRequest.RequestType = "DeleteACNotification";
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                // The request is sent as JSON, so the receiving side must parse the same
                // RequestType string.
                communicationPipeClientHelper.SendRequest(jsSerializer.Serialize(clientRequest).ToString());
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed notification delete never stops uninstall.
                Logger.Error(string.Format("Error Occured while Deletion of Notification {0}", ex));
            }
            finally
            {
                if (communicationPipeClientHelper != null)
                {
                    communicationPipeClientHelper.ClosePipe();
                }
            }
        }

        /// <summary>
        /// To delete the auto update task
        /// </summary>
        public void DeleteAutoUpdateTask()
        {
            var serviceWindowLauncher = new ServiceWindowLauncher();
            // Both tasks are removed because a business install may carry the business task and
            // the agent task; /f skips the confirmation prompt.
            serviceWindowLauncher.StartProcess(Environment.SystemDirectory, "SCHTASKS.exe", "/delete /tn \"Torritix SupportAssist for Business Client AutoUpdate\" /f", false, null);
            // This second call runs SCHTASKS.exe with the same arguments style as the line
            // above.
            serviceWindowLauncher.StartProcess(Environment.SystemDirectory, "SCHTASKS.exe", "/delete /tn \"Torritix SupportAssistAgent AutoUpdate\" /f", false, null);
        }

        /// <summary>
        /// Gets the product code.
        /// </summary>
        public string GetProductCode()
        {
            // The product code depends on the machine's bitness, not on the process's.
            return SystemUtility.Is64Bit ? "{BEFB7C21-0497-47C1-91D5-4BCBE38437FD}" :
                "{EC169803-9347-40D4-99A2-130FE7B6AC4E}";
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
