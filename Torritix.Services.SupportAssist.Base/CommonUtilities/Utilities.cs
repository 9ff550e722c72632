using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Services.SupportAssist.CommonUtilities
{
    /// <summary>
    /// JSON (data contract) deserialization.
    /// </summary>
    public static class ObjectSerializeDeserializeUtility
    {
        public static T ReadToObject<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }

    /// <summary>
    /// SHA-256 checksums of text, as lower-case hex.
    /// </summary>
    public static class ChecksumValidatorUtility
    {
        public static string GetCheckSumValue(string data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty));
                var text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        public static bool VerifyData(string computedChecksum, string expectedChecksum)
        {
            return !string.IsNullOrEmpty(expectedChecksum) && string.Equals(computedChecksum, expectedChecksum, StringComparison.OrdinalIgnoreCase);
        }
    }

    public interface IProcessUtil
    {
        Process GetParentProcess(IntPtr handle);
    }

    /// <summary>
    /// Finds the parent of a process (NtQueryInformationProcess on Windows, /proc elsewhere).
    /// </summary>
    public class ProcessUtil : IProcessUtil
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessBasicInformation
        {
            public IntPtr Reserved1;
            public IntPtr PebBaseAddress;
            public IntPtr Reserved2_0;
            public IntPtr Reserved2_1;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

        public Process GetParentProcess(IntPtr handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var info = new ProcessBasicInformation();
                int returnLength;
                int status = NtQueryInformationProcess(handle, 0, ref info, Marshal.SizeOf(info), out returnLength);
                if (status != 0) throw new InvalidOperationException("NtQueryInformationProcess failed: " + status);
                return Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32());
            }

            // Elsewhere the process is found by its handle (Mono hands out one handle per process) and its parent is
            // read from /proc.
            int pid = -1;
            foreach (Process candidate in Process.GetProcesses())
            {
                try
                {
                    if (candidate.Handle == handle)
                    {
                        pid = candidate.Id;
                        break;
                    }
                }
                catch (Exception)
                {
                    // A process that ended or cannot be opened is not the one asked for.
                }
            }
            if (pid < 0) throw new ArgumentException("No process has this handle", nameof(handle));
            string stat = File.ReadAllText("/proc/" + pid + "/stat");
            string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            return Process.GetProcessById(int.Parse(fields[1]));
        }
    }

    /// <summary>
    /// Machine helpers of the agent.
    /// </summary>
    public static class CommonUtility
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LastInputInfo
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LastInputInfo info);

        /// <summary>
        /// True when no user input came for at least idleTimeInMinutes minutes; false when unknown.
        /// </summary>
        public static bool IsSystemIdle(string idleTimeInMinutes)
        {
            try
            {
                int minutes;
                if (!int.TryParse(idleTimeInMinutes, out minutes)) return false;
                var info = new LastInputInfo { cbSize = (uint)Marshal.SizeOf(typeof(LastInputInfo)) };
                if (!GetLastInputInfo(ref info)) return false;
                uint idleMilliseconds = (uint)Environment.TickCount - info.dwTime;
                return idleMilliseconds >= minutes * 60000u;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The first port from startPort on (at most range ports) that nothing listens on; 0 when none is free.
        /// </summary>
        public static int GetFreeAvailablePort(int startPort, int range)
        {
            var used = new System.Collections.Generic.HashSet<int>();
            foreach (IPEndPoint endPoint in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
            {
                used.Add(endPoint.Port);
            }
            for (int port = startPort; port < startPort + range && port <= IPEndPoint.MaxPort; port++)
            {
                if (used.Contains(port)) continue;
                try
                {
                    var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Parses enum names, ignoring case.
    /// </summary>
    public static class EnumUtility<T> where T : struct
    {
        public static T Parse(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}

namespace Torritix.Services.SupportAssist.CommonUtilities
{
    /// <summary>
    /// Matching of alerts against policies.
    /// </summary>
    public static class ValidationUtility
    {
        /// <summary>
        /// An alert matches a policy when source and trap id are equal (ignoring case) and the event id is equal
        /// or the policy names none.
        /// </summary>
        public static bool IsValidAlert(string alertEventSource, string alertEventId, string alertTrapId, string policyEventSource, string policyEventId, string policyTrapId)
        {
            return string.Equals(alertEventSource, policyEventSource, StringComparison.OrdinalIgnoreCase)
                && string.Equals(alertTrapId, policyTrapId, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(policyEventId) || string.Equals(alertEventId, policyEventId, StringComparison.OrdinalIgnoreCase));
        }
    }
}
