// Stand-in for the Windows Service Control Manager (System.ServiceProcess.ServiceController, which throws
// NotImplementedException under Mono) behind 014's ISystemServiceController: a service is a program run by
// mono-service with a lock file holding its process id (mono-service -l:<lock file>).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Torritix.Services.SupportAssist.SystemDetailsProvider.Stubs
{
    public class MonoServiceController : ISystemServiceController
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly string _lockFolder;
        private readonly Func<string, string> _executableOf;

        /// <summary>
        /// lockFolder: where the services' lock files (&lt;name&gt;.lock) are; executableOf: the service exe of a
        /// name (null when it cannot be started from here).
        /// </summary>
        public MonoServiceController(string lockFolder, Func<string, string> executableOf)
        {
            _lockFolder = lockFolder;
            _executableOf = executableOf;
        }

        public MonoServiceController()
            : this(Path.GetTempPath(), name => null)
        {
        }

        public string LockFile(string serviceName) => Path.Combine(_lockFolder, serviceName + ".lock");

        /// <summary>
        /// True when the service's process (the pid in its lock file) is alive.
        /// </summary>
        public bool IsRunning(string serviceName)
        {
            return RunningProcess(serviceName) != null;
        }

        public bool StartService(string serviceName)
        {
            if (IsRunning(serviceName)) return true;
            string exe = _executableOf(serviceName);
            if (string.IsNullOrEmpty(exe) || !File.Exists(exe)) return false;
            var info = new ProcessStartInfo("mono-service", string.Format("-l:\"{0}\" -n:{1} \"{2}\"", LockFile(serviceName), serviceName, exe))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process.Start(info))
            {
            }
            DateTime end = DateTime.UtcNow + Timeout;
            while (DateTime.UtcNow < end)
            {
                if (IsRunning(serviceName)) return true;
                Thread.Sleep(200);
            }
            return false;
        }

        public bool StopService(string serviceName)
        {
            Process process = RunningProcess(serviceName);
            if (process == null) return true;
            using (Process kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + process.Id) { UseShellExecute = false }))
            {
                kill.WaitForExit();
            }
            return process.WaitForExit((int)Timeout.TotalMilliseconds);
        }

        private Process RunningProcess(string serviceName)
        {
            try
            {
                string file = LockFile(serviceName);
                int pid;
                if (!File.Exists(file) || !int.TryParse(File.ReadAllText(file).Trim(), out pid)) return null;
                Process process = Process.GetProcessById(pid);
                return process.HasExited ? null : process;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
