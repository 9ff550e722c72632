using SolveZa.Manager;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace SolveZa.Helper
{
    /// <summary>
    /// Finds the local process that owns the peer end of a loopback TCP connection. The kernel's
    /// connection table (/proc/net/tcp) gives the socket inode of the peer's end, and the process
    /// whose file descriptors hold that socket is the owner.
    /// </summary>
    public class TcpConnectionHelper
    {
        private const string className = nameof(TcpConnectionHelper);
        private static Lazy<TcpConnectionHelper> lazyInstance = new Lazy<TcpConnectionHelper>();
        public static TcpConnectionHelper Instance => lazyInstance.Value;

        private const string ConnectionTable = "/proc/net/tcp";
        private const string ProcRoot = "/proc";

        /// <summary>
        /// remote and local are the endpoints as this server sees them; the peer's socket has them the
        /// other way round. Returns null when no such connection or owner is found.
        /// </summary>
        public uint? FindProcessID(IPEndPoint remote, IPEndPoint local)
        {
            try
            {
                string peerLocal = ToProcAddress(remote), peerRemote = ToProcAddress(local);
                foreach (string line in File.ReadAllLines(ConnectionTable).Skip(1))
                {
                    string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length > 9 && f[1] == peerLocal && f[2] == peerRemote)
                    {
                        return FindSocketOwner(f[9]);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return null;
        }

        /// <summary>IPv4 address as the kernel prints it (host byte order, hex) and port in hex.</summary>
        private static string ToProcAddress(IPEndPoint ep)
        {
            byte[] b = ep.Address.MapToIPv4().GetAddressBytes();
            uint host = BitConverter.IsLittleEndian
                ? (uint)(b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24)
                : (uint)(b[3] | b[2] << 8 | b[1] << 16 | b[0] << 24);
            return host.ToString("X8") + ":" + ep.Port.ToString("X4");
        }

        private uint? FindSocketOwner(string inode)
        {
            string target = "socket:[" + inode + "]";
            foreach (string dir in Directory.EnumerateDirectories(ProcRoot))
            {
                if (!uint.TryParse(Path.GetFileName(dir), NumberStyles.None, CultureInfo.InvariantCulture, out uint pid))
                    continue;
                try
                {
                    foreach (string fd in Directory.EnumerateFileSystemEntries(Path.Combine(dir, "fd")))
                    {
                        if (NativeLink.Read(fd) == target)
                            return pid;
                    }
                }
                catch (Exception)
                {
                    // a process that ended or is not ours to read
                }
            }
            return null;
        }
    }
}
