// Stand-in for the Windows shell commands the pre-checks run (netsh advfirewall, net localgroup
// administrators, netstat -a -n -o): answers them in their Windows output format from this machine.
// Firewall: this machine has no Windows firewall profiles; each profile reports AllowInbound,AllowOutbound
// and "set" commands answer "Ok.". Administrators: members of the groups root/sudo/wheel/admin and root.
// Ports: the listening TCP and the UDP sockets of /proc/net with the owning process (from /proc/<pid>/fd).
// Every other member is PreCheckService's own. Chosen with the setting PreCheckShellRunner
// (= Migration.LocalShellRunner, CalvaDex).
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;

    public sealed class LocalShellRunner : IPreCheckService
    {
        private readonly PreCheckService service = new PreCheckService();

        public string ResolveAlias(string name, string arguments)
        {
            string command = Path.GetFileName(name.Replace('\\', '/')).ToLowerInvariant();
            string args = (arguments ?? string.Empty).Trim();
            if (command == "netsh.exe" && args.StartsWith("advfirewall show", StringComparison.OrdinalIgnoreCase))
            {
                var sb = new StringBuilder();
                foreach (var profile in new[] { "Domain", "Private", "Public" })
                {
                    sb.Append("\r\n" + profile + " Profile Settings: \r\n");
                    sb.Append("----------------------------------------------------------------------\r\n");
                    sb.Append("State                                 ON\r\n");
                    sb.Append("Firewall Policy                       AllowInbound,AllowOutbound\r\n");
                }

                return sb.Append("Ok.\r\n").ToString();
            }

            if (command == "netsh.exe")
            {
                return "Ok.\r\n";
            }

            if (command == "net.exe" && args.StartsWith("localgroup", StringComparison.OrdinalIgnoreCase))
            {
                return "Alias name     administrators\r\n\r\nMembers\r\n\r\n"
                       + "-------------------------------------------------------------------------------\r\n"
                       + string.Join("\r\n", Administrators()) + "\r\nThe command completed successfully.\r\n";
            }

            if (command == "netstat.exe")
            {
                return Netstat();
            }

            return string.Empty;
        }

        private static IEnumerable<string> Administrators()
        {
            var members = new List<string> { "root" };
            foreach (var line in File.ReadAllLines("/etc/group"))
            {
                var fields = line.Split(':');
                if (fields.Length == 4 && new[] { "root", "sudo", "wheel", "admin" }.Contains(fields[0]))
                {
                    members.AddRange(fields[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }

            return members.Distinct();
        }

        private static string Netstat()
        {
            var owners = SocketOwners();
            var sb = new StringBuilder("\r\nActive Connections\r\n\r\n  Proto  Local Address          Foreign Address        State           PID\r\n");
            foreach (var table in new[] { "tcp", "tcp6", "udp", "udp6" })
            {
                string path = "/proc/net/" + table;
                if (!File.Exists(path))
                {
                    continue;
                }

                foreach (var line in File.ReadAllLines(path).Skip(1))
                {
                    var f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    bool tcp = table.StartsWith("tcp");
                    if (f.Length < 10 || (tcp && f[3] != "0A"))
                    {
                        continue;
                    }

                    int pid;
                    owners.TryGetValue(f[9], out pid);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  {0}    {1}    {2}    {3}    {4}\r\n",
                        tcp ? "TCP" : "UDP", Address(f[1]), tcp ? Address(f[2]) : "*:*", tcp ? "LISTENING" : string.Empty, pid);
                }
            }

            return sb.ToString();
        }

        private static string Address(string hex)
        {
            var parts = hex.Split(':');
            int port = int.Parse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (parts[0].Length == 8)
            {
                var ip = new IPAddress(BitConverter.GetBytes(uint.Parse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
                return ip + ":" + port.ToString(CultureInfo.InvariantCulture);
            }

            return "[" + parts[0] + "]:" + port.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Socket inode -> owning process id, from the links in /proc/[pid]/fd.</summary>
        private static Dictionary<string, int> SocketOwners()
        {
            var owners = new Dictionary<string, int>();
            var buffer = new byte[256];
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid))
                {
                    continue;
                }

                string[] fds;
                try
                {
                    fds = Directory.GetFiles(dir + "/fd");
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (var fd in fds)
                {
                    int n = readlink(fd, buffer, buffer.Length);
                    string target = n > 0 ? Encoding.ASCII.GetString(buffer, 0, n) : string.Empty;
                    if (target.StartsWith("socket:[", StringComparison.Ordinal))
                    {
                        owners[target.Substring(8, target.Length - 9)] = pid;
                    }
                }
            }

            return owners;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        public bool IsEligible(string id) { return service.IsEligible(id); }

        public bool EvaluateChain(bool value, IPreCheckService caller) { return service.EvaluateChain(value, caller); }

        public AdminStatus CreateCheckResult(IPreCheckService caller) { return service.CreateCheckResult(caller); }

        public bool HasPendingMigration(string key) { return service.HasPendingMigration(key); }

        public bool IsReady() { return service.IsReady(); }

        public List<string> GetPreCheckMessages(IProcessWatcher watcher, IPreCheckService caller, bool includeAll = true) { return service.GetPreCheckMessages(watcher, caller, includeAll); }

        public OsInfo GetStatusSummary() { return service.GetStatusSummary(); }

        public List<ProcessInfo> QueryRecords(int count, bool flag, string filter, AdminStatus status, IProcessWatcher watcher) { return service.QueryRecords(count, flag, filter, status, watcher); }

        public bool ConfirmPcChange(bool confirmed) { return service.ConfirmPcChange(confirmed); }

        public MimeLio.PreCheck.Out.MigrationResponse RunPreCheck(bool force) { return service.RunPreCheck(force); }
    }
}
