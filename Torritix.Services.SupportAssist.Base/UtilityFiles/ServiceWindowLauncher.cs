using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Executable, arguments and captured output of a process run by the launcher.
    /// </summary>
    public interface ILaunchProcessArguments
    {
        string ExePath { get; set; }
        string Arguments { get; set; }
        string Output { get; set; }
    }

    public class LaunchProcessArguments : ILaunchProcessArguments
    {
        public string ExePath { get; set; }
        public string Arguments { get; set; }
        public string Output { get; set; }
    }

    /// <summary>
    /// Starts processes for the service (in the user's session on Windows).
    /// </summary>
    public interface IServiceWindowLauncher
    {
        bool StartProcess(string workingDirectory, string fileName, string arguments, bool waitForExit = false, WindowsIdentity identity = null);
        bool CheckAdminPrivilegesForCurrentUser();
        bool LaunchUwpApp(string exePath, string arguments);
        void LaunchProcessAndReadStdOutputUI(ILaunchProcessArguments process);
        WindowsIdentity GetImpersonatedIdentity(bool isActiveUser = false);
    }

    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceWindowLauncher));

        /// <summary>
        /// Starts fileName (under workingDirectory when given); false when it cannot be started.
        /// </summary>
        public bool StartProcess(string workingDirectory, string fileName, string arguments, bool waitForExit = false, WindowsIdentity identity = null)
        {
            try
            {
                string path = string.IsNullOrEmpty(workingDirectory) ? fileName : Path.Combine(workingDirectory, fileName);
                var startInfo = new ProcessStartInfo(path, arguments ?? string.Empty)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                if (!string.IsNullOrEmpty(workingDirectory))
                {
                    startInfo.WorkingDirectory = workingDirectory;
                }
                using (Process process = Process.Start(startInfo))
                {
                    if (waitForExit && process != null)
                    {
                        process.WaitForExit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to start process {0}", fileName), ex);
                return false;
            }
        }

        public bool CheckAdminPrivilegesForCurrentUser()
        {
            try
            {
                WindowsIdentity identity = GetImpersonatedIdentity(true) ?? WindowsIdentity.GetCurrent();
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to check admin privileges", ex);
                return false;
            }
        }

        public bool LaunchUwpApp(string exePath, string arguments)
        {
            return StartProcess(null, exePath, arguments);
        }

        /// <summary>
        /// Runs the process, waits for it and keeps its trimmed standard output in Output.
        /// </summary>
        public void LaunchProcessAndReadStdOutputUI(ILaunchProcessArguments process)
        {
            try
            {
                var startInfo = new ProcessStartInfo(process.ExePath, process.Arguments ?? string.Empty)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                using (Process running = Process.Start(startInfo))
                {
                    process.Output = running.StandardOutput.ReadToEnd().Trim();
                    running.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to run {0}", process.ExePath), ex);
            }
        }

        /// <summary>
        /// Identity of the logged-on user; null when it cannot be had (a service without a user session).
        /// </summary>
        public WindowsIdentity GetImpersonatedIdentity(bool isActiveUser = false)
        {
            try
            {
                return WindowsIdentity.GetCurrent();
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get the user identity", ex);
                return null;
            }
        }
    }
}
