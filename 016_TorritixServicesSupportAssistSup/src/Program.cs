using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistUninstaller
{
    /// <summary>
    /// Entry point. It relaunches from the temp folder, ensures a single instance, waits for
    /// Windows Installer, then uninstalls.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Main method of the executible
        /// </summary>
        /// <param name="args">Query for SupportAssist.exe</param>
        public static void Main(string[] args)
        {
            string strQuery = string.Empty;
            // Only the first argument is read. "silent" in any letter case marks an appx-triggered
            // run and is passed on to the relaunched copy.
            if (args != null && args.Length >= 1)
            {
                if (args[0].ToString().ToLower() == "silent")
                {
                    Utility.WriteLog("Process triggered due to APPX Unisntallation");
                    Utility.isAppxTriggered = true;
                    strQuery = "silent";
                }
            }

            // Running from temp lets the uninstall delete the original install folder without
            // locking this executable.
            string exeLocation = Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString();
            //should not try to copy if the tool is already running from the system temp folder
            if (!exeLocation.Contains(DirectoryUtility.GetSystemTempFolderPath()))
            {
                // If the copy fails, execution goes on from the original location instead of
                // exiting.
                if (CopyFilesRecursively(exeLocation))
                {
                    string newExecutablePath = Path.Combine(DirectoryUtility.GetSystemTempFolderPath(), Utility.UnInstallFolderName, "SupportAssistUnInstaller.exe");
                    ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                    launcher.StartProcess(null, newExecutablePath, strQuery);
                    // The original process exits so that only the temp copy continues. That copy
                    // skips this branch because its path contains the temp folder.
                    Environment.Exit(0);
                }
            }

            //Mutex has to be taken inside Uninstaller to make it work in case of APPX triggered uninstallation as well
            string assemblyGuid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();
            // The mutex name comes from the assembly GUID, so every copy of this tool shares one
            // system-wide name. The doubled braces give for example "Global\{<guid>}".
            string mutexName = string.Format(CultureInfo.InvariantCulture, "Global\\{{{0}}}", assemblyGuid);
            bool createdMutex;
            // The first instance creates and owns the mutex. A second concurrent instance gets
            // createdMutex false and exits.
            Mutex uninstallMutex = new Mutex(true, mutexName, out createdMutex);
            if (!createdMutex)
            {
                Utility.WriteLog("Uninstallation Mutex not acquired hence exiting");
                Utility.DisposeMutex(uninstallMutex);
                Environment.Exit(0);
            }
            // The handlers are attached after the single-instance check, so failures before this
            // point are not logged.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            //Acquiring MSIEXEC mutex handle to wait for SA installation to be completed
            if (Utility.IsMsiexecMutexAcquired(Utility.isAppxTriggered))
            {
                Utility.WriteLog("Uninstallation Triggered");
                UninstallActions fullPackage = new UninstallActions();
                fullPackage.Uninstall();
            }
            else
            {
                Utility.WriteLog("Uninstallation Aborted as MSIEXEC handle couldnt be obtained");
                MessageBox.Show("If you're already installing another application, you'll need to wait for that installation to finish before trying again.", "We weren't able to uninstall SupportAssist", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // The flag is cleared before release, but the process exits immediately afterwards
            // anyway.
            Utility.isAppxTriggered = false;

            // Dispose of the Mutex
            Utility.DisposeMutex(uninstallMutex);

            Environment.Exit(0);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Utility.WriteLog(string.Format("Unhandled exception caught with exception details {0}", Convert.ToString(e.ExceptionObject)));
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Utility.WriteLog(string.Format("Unhandled exception caught. Message : {0}. Stack trace : {1}", e.Exception.Message, e.Exception.StackTrace));
        }

        /// <summary>
        /// Copying the contents of the Uninstall folder at the current location to the Uninstall folder in the system temp folder
        /// </summary>
        /// <param name="exeLocation">Location of the Executable</param>
        /// <returns>is copy success or not</returns>
        private static bool CopyFilesRecursively(string exeLocation)
        {
            try
            {
                // Windows.winmd is first copied into the local Uninstall subfolder, so that it
                // travels with the other files to temp.
                string sourceWinmdPath = Path.Combine(exeLocation, Utility.WinmdFileName);
                string destinationWinPath = Path.Combine(exeLocation, "Uninstall");
                File.Copy(sourceWinmdPath, Path.Combine(destinationWinPath, Utility.WinmdFileName), true);

                string destination = Path.Combine(DirectoryUtility.GetSystemTempFolderPath(), Utility.UnInstallFolderName);
                // This check comes after the File.Copy into the same folder. A missing folder
                // therefore throws inside the try block and returns false without reaching it.
                if (!Directory.Exists(destinationWinPath))
                {
                    return false;
                }

                // A folder left in the shared temp folder is removed, so that only freshly copied
                // files are present for the relaunched copy.
                if (Directory.Exists(destination))
                {
                    Directory.Delete(destination, true);
                }
                Directory.CreateDirectory(destination);

                // Only top-level files are copied. Subfolders are ignored, despite the method
                // name.
                string[] listFiles = Directory.GetFiles(destinationWinPath);

                foreach (string filePath in listFiles)
                {
                    // Existing temp files are overwritten, so leftovers from an earlier run are
                    // replaced.
                    File.Copy(filePath, Path.Combine(destination, Path.GetFileName(filePath)), true);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("Exception caught while copying files: " + ex.Message);
                return false;
            }
            return true;
        }
    }
}
