/*
 * Runs the uninstall steps in a fixed order once Program.Main holds the uninstall mutex.
 * Server-side cleanup runs first, but only when a full, commercial or Promanage package is
 * detected. Then come DLL and WMI deregistration, AC notification removal, auto-update task
 * removal and shortcut cleanup, and last an msiexec removal by product code. Most product-specific
 * work is handed to the FactoryHelper singleton. Utility.isAppxTriggered, set from the silent
 * argument, decides whether the Appx package is removed and whether msiexec is waited for.
 * Failures are written to the log through Utility.WriteLog and are never shown to the user.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Web.Script.Serialization;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.AppxPackageUtilities;

namespace Torritix.Services.SupportAssist.SupportAssistUninstaller
{
    /// <summary>
    /// UninstallActions class
    /// </summary>
    public class UninstallActions
    {
        /// <summary>
        /// Uninstall method
        /// </summary>
        public void Uninstall()
        {
            // DeRegistringDllsAndWmi, DeleteACNotification and DoServerSideProcess catch their own
            // exceptions. So only the auto-update task deletion, the shortcut removal or the
            // product-code step can land here. An exception from either of the first two skips the
            // msiexec step entirely, and only the stack trace is logged, not the message.
            try
            {
                // Server-side deregistration is attempted only when one of the three package kinds
                // is found; the local cleanup below runs in every case.
                if ((BootstrapperUtility.IsFullPackageInstalled()) || BootstrapperUtility.IsCommercialPackageInstalled() || (BootstrapperUtility.IsPromanagePackageInstalled()))
                {
                    DoServerSideProcess();
                }

                DeRegistringDllsAndWmi();
                DeleteACNotification();

                Utility.WriteLog("Deleting AutoUpdate Task");
                // Delete AutoUpdate Task
                FactoryHelper.FactoryHelper.GetInstance().DeleteAutoUpdateTask();

                // remove Windows Desktop Icons on uninstall
                RemoveIconOnUninstall();

                // This is logged before the MSI product removal is started on the next line, so it
                // does not mean msiexec has run.
                Utility.WriteLog("Successfully Uninstalled");

                UninstallThroughProductCode();
            }
            catch (Exception ex)
            {
                Utility.WriteLog("Error Occurred while un-installing Application : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Do the server side Processing
        /// de-register and remove/update Appx package if any
        /// </summary>
        private void DoServerSideProcess()
        {
            // Deregistration always comes first. The Appx removal is skipped when the run came
            // from an Appx uninstall (isAppxTriggered) or on a non-UWP OS, and even then only
            // consumer builds remove it. Any exception is logged in full and ends only this step,
            // so Uninstall goes on with the local cleanup.
            try
            {
                //de-register SupportAssist
                DeRegisterClient();

                //Check for Windwos OS a) to remove UWP or.b) Bootstrapper component
                if (!Utility.isAppxTriggered && SystemUtility.IsUWPOS())
                {
                    Utility.WriteLog("Removing Installed Appx Package");
                    if (FactoryHelper.FactoryHelper.GetInstance().IsConsumer)
                    {
                        //This is done only for Consumer version as Commenrcial bootstrapper doesnt support appx
                        IAppxDeploymentUtility appxDeploymentUtility = new AppxDeploymentUtility();
                        appxDeploymentUtility.UnInstallAppxPackage();
                    }
                }
            }
            catch (Exception e)
            {
                Utility.WriteLog("Error Occured while processing ServerSideProcess : " + e.ToString());
            }
        }
        /// <summary>
        /// DeRegistringDllsAndWmi method
        /// </summary>
        public void DeRegistringDllsAndWmi()
        {
            try
            {
                Utility.WriteLog("Starting DeRegitering Dll & Wmi");
                FactoryHelper.FactoryHelper.GetInstance().DeRegistringDllsAndWmi();
            }
            catch (Exception ex)
            {
                Utility.WriteLog(string.Format("Error Occured while DeRegitering Dll & Wmi : {0}", ex));
            }
        }

        /// <summary>
        /// DeleteACNotification method
        /// </summary>
        public void DeleteACNotification()
        {
            try
            {
                Utility.WriteLog("Delete AC Notification");
                FactoryHelper.FactoryHelper.GetInstance().DeleteACNotification();
            }
            catch (Exception ex)
            {
                Utility.WriteLog(string.Format("Error Occured while Deletion of Notification : {0}", ex));
            }
        }

        /// <summary>
        /// DeRegisterClient method
        /// </summary>
        public void DeRegisterClient()
        {
            // Sends a JSON request with RequestType DeRegisterWithPhomeServer over the
            // communication pipe. If creating the pipe or sending the request throws, result is
            // reset to empty.
            string result = string.Empty;

            Utility.WriteLog("De-Register Client");

            CommunicationPipeClientHelper pipeClient = null;
            try
            {
                pipeClient = new CommunicationPipeClientHelper();
                ClientRequest clientRequest = new ClientRequest() { RequestType = "DeRegisterWithPhomeServer" };
                JavaScriptSerializer javaSerializer = new JavaScriptSerializer();
                result = pipeClient.SendRequest(javaSerializer.Serialize(clientRequest).ToString());

            }
            catch (Exception ex)
            {
                result = string.Empty;
                Utility.WriteLog(string.Format("Error Occured while DeRegitering Client : {0}", ex));
            }
            finally
            {
                // The pipe is closed even when SendRequest throws; the null check covers a failure
                // in the constructor itself.
                if (pipeClient != null)
                {
                    pipeClient.ClosePipe();
                }
            }

            // Runs after the finally block whether or not the pipe exchange worked, so it receives
            // either the pipe reply or an empty string.
            FactoryHelper.FactoryHelper.GetInstance().CanUnisntallationProceed(result);
        }

        /// <summary>
        /// Uninstalling the product through productcode
        /// </summary>
        private void UninstallThroughProductCode()
        {
            // An empty product code returns without logging, while a non-GUID code is logged and
            // dropped. So only a parseable GUID ever reaches the registry lookup and the msiexec
            // command line.
            string productCode = FactoryHelper.FactoryHelper.GetInstance().GetProductCode();
            if (productCode == String.Empty)
            {
                return;
            }
            Guid parsedProductCode;
            if (!Guid.TryParse(productCode, out parsedProductCode))
            {
                Utility.WriteLog("Product code is not a valid product code");
                return;
            }
            RegistryKey rKey = BootstrapperUtility.GetBaseRegistryValue();

            if (rKey != null)
            {
                // The product's entry is looked up under the Uninstall key of the base registry
                // key from BootstrapperUtility. If the entry is missing, msiexec is not started.
                string UninstallRegKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + productCode;

                if (rKey.OpenSubKey(UninstallRegKey) != null)
                {

                    // When this check fails, msiexec is skipped with no log entry.
                    if (IsMsiexecMutexAcquired())
                    {
                        ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                        // /x removes the product by its code. /qb!- shows only a basic progress UI
                        // with no cancel button and no closing dialog. /norestart suppresses a
                        // reboot.
                        launcher.StartProcess(Environment.SystemDirectory, "msiexec.exe", "/x " + productCode + " /qb!-" + " /norestart");
                    }
                }
                else
                {
                    Utility.WriteLog("Product code uninstall registry entry not available");
                }
            }
            else
            {
                Utility.WriteLog("Base Reg value not accessible");
            }
        }

        /// <summary>
        /// Only an Appx-triggered run waits. For a normal run this returns true at once without
        /// touching the MSI mutex. An Appx run passes true to Utility.IsMsiexecMutexAcquired, which
        /// then blocks until the Windows Installer mutex is free.
        /// </summary>
        private bool IsMsiexecMutexAcquired()
        {
            // Wait for MSIEXEC handle only on execution of appx trigger
            if (!Utility.isAppxTriggered || Utility.IsMsiexecMutexAcquired(Utility.isAppxTriggered))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Remove Iciond on un-installation
        /// </summary>
        private void RemoveIconOnUninstall()
        {
            // Remove shortcut from the Windows desktop - Common Desktop
            Utility.WriteLog("Remove Icons On Un-install and Remove Desktop Shortcut");
            // Each shortcut is checked with File.Exists before deletion, so a missing file is
            // simply skipped. An I/O or access error from File.Delete is not caught here: it
            // reaches Uninstall's catch and skips the product-code step.
            string commonDesktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory);
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (File.Exists(Path.Combine(commonDesktopPath, "SupportAssist.lnk")))
            {
                File.Delete(Path.Combine(commonDesktopPath, "SupportAssist.lnk"));

            }
            if (File.Exists(Path.Combine(desktopPath, "SupportAssist.lnk")))
            {
                File.Delete(Path.Combine(desktopPath, "SupportAssist.lnk"));
            }

            //remove pinned application from TaskBar
            Utility.WriteLog("Remove Pinned Shortcut from TaskBar");
            string pinnedPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar");
            // Both the plain pinned-taskbar folder and its Torritix subfolder are checked for the
            // pin.
            string pinnedPathWin10 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar\\Torritix");
            if (File.Exists(Path.Combine(pinnedPath, "SupportAssistUI.lnk")))
            {
                File.Delete(Path.Combine(pinnedPath, "SupportAssistUI.lnk"));
            }
            if (File.Exists(Path.Combine(pinnedPathWin10, "SupportAssistUI.lnk")))
            {
                File.Delete(Path.Combine(pinnedPathWin10, "SupportAssistUI.lnk"));
            }

            //remove StartMenu entry
            Utility.WriteLog("Remove StartMenu Shortcut");
            string startMenuFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + "\\Torritix";
            // The Cyberel Start Menu folder is cleaned as well as the Torritix one. Only the
            // shortcut is deleted, and the folder itself stays.
            string oldFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + "\\Cyberel";
            if (File.Exists(Path.Combine(startMenuFolder, "SupportAssist.lnk")))
            {
                File.Delete(Path.Combine(startMenuFolder, "SupportAssist.lnk"));
            }
            if (File.Exists(Path.Combine(oldFolder, "SupportAssist.lnk")))
            {
                File.Delete(Path.Combine(oldFolder, "SupportAssist.lnk"));
            }
        }
    }
}
