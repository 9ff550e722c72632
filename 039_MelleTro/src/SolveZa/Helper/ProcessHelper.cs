using SolveZa.Manager;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolveZa.Helper
{
    /// <summary>
    /// Decides whether a peer process may use the local server. On Windows this is a check of the
    /// peer executable's code signature; here the peer's executable (/proc/PID/exe) must be one of
    /// the executables this machine's setting "TrustedPeerExecutables" names (';'-separated full
    /// paths), and it must be owned by root and not writable by group or others, so that no user can
    /// have replaced it.
    /// </summary>
    public static class ProcessHelper
    {
        private const string className = nameof(ProcessHelper);

        /// <summary>Full paths of the trusted peer executables, from the setting.</summary>
        public static readonly List<string> TrustedExecutables =
            (ConfigurationManager.AppSettings["TrustedPeerExecutables"] ?? "")
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();

        public static bool VerifySignature(int pid)
        {
            try
            {
                string exe = NativeLink.Read($"/proc/{pid}/exe");
                if (string.IsNullOrEmpty(exe))
                {
                    LogManager.WriteLine(className, $"No executable for [{pid}]");
                    return false;
                }
                exe = Path.GetFullPath(exe);
                if (!TrustedExecutables.Any(t => string.Equals(Path.GetFullPath(t), exe, StringComparison.Ordinal)))
                {
                    LogManager.WriteLine(className, $"[{exe}] is not trusted");
                    return false;
                }
                if (stat(exe, out var st) != 0 || st.Uid != 0 || (st.Mode & 0x12) != 0) // S_IWGRP | S_IWOTH
                {
                    LogManager.WriteLine(className, $"[{exe}] is not a protected system file");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>Owner and mode bits of a file (glibc x86_64 struct stat: st_mode at 24, st_uid at 28).</summary>
        private static int stat(string path, out (uint Mode, uint Uid) info)
        {
            byte[] buf = new byte[256];
            info = (0, 0);
            int rc;
            try { rc = stat_import(path, buf); }
            catch (EntryPointNotFoundException) { rc = __xstat(1, path, buf); } // glibc before 2.33
            if (rc != 0) return rc;
            info = (BitConverter.ToUInt32(buf, 24), BitConverter.ToUInt32(buf, 28));
            return 0;
        }

        [DllImport("libc", EntryPoint = "stat")]
        private static extern int stat_import(string path, byte[] buf);

        [DllImport("libc")]
        private static extern int __xstat(int ver, string path, byte[] buf);
    }
}
