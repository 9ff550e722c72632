using System.Collections.Generic;
using System.Net;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Process-wide constants and shared state of the agent and its helpers.
    /// </summary>
    public static class ApplicationConstant
    {
        /// <summary>
        /// User agent sent with every web request.
        /// </summary>
        public const string UserAgentValue = "SupportAssistAgent";

        /// <summary>
        /// Manufacturer name prefix -> code that prefixes the serial number of a machine not made by Torritix.
        /// </summary>
        public static readonly Dictionary<string, string> NonTorritixManufacturerList = new Dictionary<string, string>
        {
            { "LENOVO", "LNV" },
            { "HP", "HP" }
        };

        public static IWebProxy Proxy { get; set; }

        public static EProxyType ProxyType { get; set; }

        public static bool IsNoNetworkAvailable { get; set; }

        public static bool IsFullPackageInstalled { get; set; }

        public static bool isBootstrapperLoaded { get; set; }

        /// <summary>
        /// Port of the agent's web-socket server, chosen when it starts.
        /// </summary>
        public static int WebSocketPort { get; set; }
    }
}
