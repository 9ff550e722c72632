using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Small conversions used by several parts.
    /// </summary>
    public static class ExtensionUtility
    {
        public static DateTime ConvertToSystemDateTimeFromUnixTimeStamp(long unixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp).ToLocalTime();
        }

        public static SecureString ToSecureString(string value)
        {
            var secure = new SecureString();
            foreach (char c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string SecureStrToString(SecureString value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>
        /// URL-decodes a value (proxy addresses arrive encoded).
        /// </summary>
        public static string ToDecodedString(string value)
        {
            return string.IsNullOrEmpty(value) ? value : WebUtility.UrlDecode(value);
        }

        /// <summary>
        /// "DOMAIN\user" gives "DOMAIN"; a name without a domain gives an empty string.
        /// </summary>
        public static string GetProxyDomain(string proxyUserName)
        {
            if (string.IsNullOrEmpty(proxyUserName)) return string.Empty;
            int index = proxyUserName.IndexOf('\\');
            return index > 0 ? proxyUserName.Substring(0, index) : string.Empty;
        }

        /// <summary>
        /// "DOMAIN\user" gives "user"; a name without a domain is returned as it is.
        /// </summary>
        public static string GetProxyUserName(string proxyUserName)
        {
            if (string.IsNullOrEmpty(proxyUserName)) return string.Empty;
            int index = proxyUserName.IndexOf('\\');
            return index >= 0 ? proxyUserName.Substring(index + 1) : proxyUserName;
        }
    }

    /// <summary>
    /// Folder helpers.
    /// </summary>
    public static class DirectoryUtility
    {
        /// <summary>
        /// The system temp folder (%SystemRoot%\Temp on Windows; the environment's temp folder elsewhere).
        /// </summary>
        public static string GetSystemTempFolderPath()
        {
            string windir = Environment.GetEnvironmentVariable("SystemRoot");
            if (!string.IsNullOrEmpty(windir) && Directory.Exists(Path.Combine(windir, "Temp")))
            {
                return Path.Combine(windir, "Temp");
            }
            return Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
        }

        public static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }

    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileUtility
    {
        public static byte[] GetByteStream(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }
    }

    /// <summary>
    /// Operating system facts.
    /// </summary>
    public static class SystemUtility
    {
        public static bool Is64Bit
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// True on Windows 10 and later (the systems with app packages).
        /// </summary>
        public static bool IsUWPOS()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 10;
        }
    }
}
