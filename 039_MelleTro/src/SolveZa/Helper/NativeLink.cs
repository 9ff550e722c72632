using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SolveZa.Helper
{
    /// <summary>readlink(2) from the C library, for /proc links (fd and exe).</summary>
    internal static class NativeLink
    {
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buf, IntPtr size);

        public static string Read(string path)
        {
            byte[] buf = new byte[4096];
            long n = readlink(path, buf, (IntPtr)buf.Length).ToInt64();
            return n < 0 ? null : Encoding.UTF8.GetString(buf, 0, (int)n);
        }
    }
}
