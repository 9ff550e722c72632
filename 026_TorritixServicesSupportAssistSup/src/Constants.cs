namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    using System.Net;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// Process-wide settings shared by the downloader and the entry point; they are plain statics
    /// with no locking. The network flag, proxy and proxy type are those of UtilityFiles.ApplicationConstant,
    /// which the downloader reads (manual = systemproxy, userproxy = userproxy there).
    /// </summary>
    public static class Constants
    {/// <summary>
        /// Gets or sets a value indicating whether is not network available.
        /// </summary>
        public static bool IsNoNetworkAvailable { get => ApplicationConstant.IsNoNetworkAvailable; set => ApplicationConstant.IsNoNetworkAvailable = value; }

        /// <summary>
        /// Gets or sets Proxy.
        /// </summary>
        public static WebProxy Proxy { get => ApplicationConstant.Proxy as WebProxy; set => ApplicationConstant.Proxy = value; }

        /// <summary>
        /// Gets or sets Proxy Type.
        /// </summary>
        public static EProxyType ProxyType { get => (EProxyType)ApplicationConstant.ProxyType; set => ApplicationConstant.ProxyType = (UtilityFiles.EProxyType)value; }

        /// <summary>
        /// Gets or sets ftp Server Path.
        /// </summary>
        public static string FtpServerPath { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether IsUserProxy.
        /// </summary>
        public static bool IsUserProxy { get; set; }

        /// <summary>
        /// Proxy Type.
        /// </summary>
        public enum EProxyType
        {
            /// <summary>
            /// None
            /// </summary>
            none,

            /// <summary>
            /// Manual
            /// </summary>
            manual,

            /// <summary>
            /// User Proxy
            /// </summary>
            userproxy,
        }

        /// <summary>
        /// Default location of the installer log file; nothing shown here reads or changes it.
        /// </summary>
        public static string LogFilePath { get; set; } = @"C:\Windows\Temp\SupportAssistAgent\Installer.txt";
    }
}
