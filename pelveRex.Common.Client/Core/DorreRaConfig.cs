using System.Configuration;

namespace pelveRex.Common.Client.Core
{
    /// <summary>
    /// Where the driver catalogs are downloaded from and where driver files are offered. Both come
    /// from the appSettings keys "DorreRa.Url" and "DorreRa.DriversDownloadLocation"; without them
    /// they point at the catalog stand-in on this machine.
    /// </summary>
    public static class DorreRaConfig
    {
        /// <summary>
        /// Base address of the catalog server; catalog paths are appended to it.
        /// </summary>
        public static string Url { get; set; } = ConfigurationManager.AppSettings["DorreRa.Url"] ?? "http://127.0.0.1:8650/catalog/";

        /// <summary>
        /// Format string of a driver file's download link; {0} is the file name.
        /// </summary>
        public static string DriversDownloadLocation { get; set; } = ConfigurationManager.AppSettings["DorreRa.DriversDownloadLocation"] ?? "http://127.0.0.1:8650/downloads/{0}";
    }
}
