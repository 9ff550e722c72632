using System;
using System.Collections.Generic;
using System.Configuration;
using Newtonsoft.Json;
using Shared;

namespace CdmUtilities
{
    /// <summary>Reads a CDM message text into the path dictionary the router reads.</summary>
    public static class JsonHelper
    {
        public static Dictionary<object, object> Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<object, object>>(json, new ObjectDictionaryConverter());
        }
    }

    public enum SettingsSection
    {
        Application
    }

    /// <summary>Settings of the CDM controller: CdmController.dll.config, then the program's own config.</summary>
    public static class SettingsReader
    {
        private static readonly ILogger logger = LogManager.Instance.GetLogger(null);

        /// <summary>One reader or writer of CdmController.dll.config at a time (status threads write it while messages read it).</summary>
        internal static readonly object Gate = new object();

        public static string GetValue(SettingsSection section, string key, bool log)
        {
            KeyValueConfigurationElement setting;
            lock (Gate)
            {
                setting = ConfigurationManager.OpenExeConfiguration(typeof(SettingsReader).Assembly.Location).AppSettings.Settings[key];
            }
            var value = setting != null ? setting.Value : ConfigurationManager.AppSettings[key];
            if (log)
            {
                logger.FormatDebug(typeof(SettingsReader), "Setting {0}.{1} = {2}", section, key, value);
            }
            return value;
        }
    }

    /// <summary>Writes a controller setting into CdmController.dll.config.</summary>
    public static class AppSettings
    {
        public static void UpdateAppSetting(string key, bool? value)
        {
            lock (SettingsReader.Gate)
            {
                var config = ConfigurationManager.OpenExeConfiguration(typeof(AppSettings).Assembly.Location);
                var settings = config.AppSettings.Settings;
                if (settings[key] == null)
                    settings.Add(key, Convert.ToString(value));
                else
                    settings[key].Value = Convert.ToString(value);
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
    }

    /// <summary>Puts the last reported status into the log pattern (log4net property "MigrationStatus").</summary>
    public static class LogConfigUpdater
    {
        public static void UpdatePattern(string status)
        {
            log4net.GlobalContext.Properties["MigrationStatus"] = status;
        }
    }

    public static class CdmConstants
    {
        public enum CommonMigrationStatus
        {
            NETWORK_STATUS,
            BATTERY_STATUS
        }
    }
}
