using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// The settings an administrator or user changes, kept in Settings.xml in the service's data
    /// folder.
    /// </summary>
    public static class Settings
    {
        private static XmlFileStorage _Storage;
        private static string _StoragePath;

        private static XmlFileStorage Storage
        {
            get
            {
                var path = Path.Combine(ServiceCfg.DataPath, "Settings.xml");
                if (_Storage == null || _StoragePath != path)
                {
                    _Storage = new XmlFileStorage(path);
                    _StoragePath = path;
                }
                return _Storage;
            }
        }

        public static class General
        {
            public static ConfigValue<string> TelemetryHoldingDirectory =>
                ServiceCfg.Get(Storage, "General", "TelemetryHoldingDirectory", Path.Combine(ServiceCfg.DataPath, "Telemetry"));

            /// <summary>Catalog locations tried in order; "$TORRITIX$" stands for the vendor's catalog.</summary>
            public static string[] CatalogsPath => ServiceCfg.Get(Storage, "General", "CatalogsPath", new[] { "$TORRITIX$" }).Value;

            public static string[] PrecedencePath => ServiceCfg.Get(Storage, "General", "PrecedencePath", new[] { "$TORRITIX$" }).Value;
        }
    }
}
