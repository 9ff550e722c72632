using System;
using System.Configuration;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The service's own settings, kept in ServiceCfg.xml in the service's data folder (setting
    /// "Obviria.DataPath" of the host's .config, else the common application data folder).
    /// </summary>
    public static class ServiceCfg
    {
        private static string _DataPath;
        private static XmlFileStorage _Storage;
        private static readonly object _Sync = new object();

        public static string DataPath
        {
            get
            {
                lock (_Sync)
                {
                    if (_DataPath == null)
                        DataPath = ConfigurationManager.AppSettings["Obviria.DataPath"] ??
                            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "Obviria");
                    return _DataPath;
                }
            }
            set
            {
                lock (_Sync)
                {
                    Directory.CreateDirectory(value);
                    _DataPath = value;
                    _Storage = new XmlFileStorage(Path.Combine(value, "ServiceCfg.xml"));
                }
            }
        }

        internal static XmlFileStorage Storage
        {
            get
            {
                lock (_Sync)
                {
                    if (_Storage == null)
                        DataPath = DataPath;
                    return _Storage;
                }
            }
        }

        internal static ConfigValue<T> Get<T>(XmlFileStorage storage, string group, string property, T defaultValue) =>
            storage.TryGetValue(group, property, out T value) ? new ConfigValue<T>(value) : new ConfigValue<T>(defaultValue, true);

        private static ConfigValue<T> Get<T>(string group, string property, T defaultValue) => Get(Storage, group, property, defaultValue);

        public static class ApplicationData
        {
            public static string ActivityLogPathName => Path.Combine(DataPath, "ActivityLog.xml");

            public static string TempPath
            {
                get
                {
                    var path = Path.Combine(DataPath, "Temp");
                    Directory.CreateDirectory(path);
                    return path;
                }
            }
        }

        public static class Applicability
        {
            public static ConfigValue<TimeSpan> CacheTimeoutPeriod => Get("Applicability", "CacheTimeoutPeriod", TimeSpan.FromMinutes(30));
        }

        public static class Catalog
        {
            /// <summary>Folders the index catalog is looked up in, tried in order.</summary>
            public static string[] FolderUrls => Get("Catalog", "FolderUrls", new[] { "http://127.0.0.1:8732/catalog/" }).Value;

            /// <summary>The certificate (DER or PEM file) whose key signs the catalogs this machine trusts.</summary>
            public static ConfigValue<string> TrustedSignerCertificate =>
                Get("Catalog", "TrustedSignerCertificate", Path.Combine(DataPath, "TrustedSigner.cer"));
        }

        public static class Inventory
        {
            /// <summary>This machine's system id; empty reads it from the firmware tables.</summary>
            public static ConfigValue<string> SystemId => Get("Inventory", "SystemId", string.Empty);
        }

        public static class Eventing
        {
            public static ConfigValue<int> RingId
            {
                get => Get("Eventing", "RingId", -1);
                set => Storage.SetValue("Eventing", "RingId", value.Value);
            }

            public static ConfigValue<string> ClientApps
            {
                get => Get("Eventing", "ClientApps", string.Empty);
                set => Storage.SetValue("Eventing", "ClientApps", value.Value);
            }

            /// <summary>Where telemetry events are posted.</summary>
            public static ConfigValue<string> TelemetryUrl => Get("Eventing", "TelemetryUrl", "http://127.0.0.1:8733/telemetry/");
        }

        public static class Settings
        {
            public static ConfigValue<int> InstallDelayInDays => Get("Settings", "InstallDelayInDays", 0);
        }
    }
}
