using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BusinessIntelligence.ProtoBuf;
using BusinessIntelligenceTransfer.Statistics;
using BusinessIntelligenceTransfer.Uploader;

namespace TellaVik.Statistics.ControlConfig
{
    /// <summary>
    /// Keeps the server's control settings in the data folder (file bicontrol.cfg, JSON encrypted
    /// with the device serial number) and applies them to uploads.
    /// </summary>
    public class ConfigUtils
    {
        public const string ConfigFileName = "bicontrol.cfg";

        public ControlCodeDto ControlConfig { get; private set; } = new ControlCodeDto();

        public bool LoadConfig(string configDir, string sn)
        {
            try
            {
                string file = Path.Combine(configDir, ConfigFileName);
                if (!File.Exists(file))
                {
                    return false;
                }

                string json = new AesDesktopEncryptDecrypt(sn).Decrypt(File.ReadAllText(file));
                ControlCodeDto config = JsonSerializer.DeserializeJSon<ControlCodeDto>(json);
                if (config == null)
                {
                    return false;
                }

                ControlConfig = config;
                return true;
            }
            catch (Exception ex)
            {
                BILog.LogCritical("ConfigUtils", "[LoadConfig] exception: " + ex.ToString());
            }

            return false;
        }

        public void ResetConfig()
        {
            ControlConfig = new ControlCodeDto();
        }

        public bool SaveConfig(string configDir, string sn)
        {
            try
            {
                if (!Directory.Exists(configDir))
                {
                    return false;
                }

                string text = new AesDesktopEncryptDecrypt(sn).Encrypt(JsonSerializer.ToJSON(ControlConfig));
                File.WriteAllText(Path.Combine(configDir, ConfigFileName), text);
                return true;
            }
            catch (Exception ex)
            {
                BILog.LogCritical("ConfigUtils", "[SaveConfig] exception: " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// True when the upload period has passed since the last run; that run's time is then
        /// recorded as now.
        /// </summary>
        public bool CheckUploadPeriod()
        {
            DateTime now = DateTime.UtcNow;
            if (now < new DateTime(ControlConfig.LastUploadTicks, DateTimeKind.Utc).AddHours(ControlConfig.UploadPeriodHours))
            {
                return false;
            }

            ControlConfig.LastUploadTicks = now.Ticks;
            return true;
        }

        /// <summary>
        /// Applies a server answer that carries a newer version; the local upload time stays.
        /// </summary>
        public void UpdateConfig(ControlCodeDto newConfig)
        {
            if (newConfig == null || newConfig.ConfigVersion <= ControlConfig.ConfigVersion)
            {
                return;
            }

            newConfig.LastUploadTicks = ControlConfig.LastUploadTicks;
            ControlConfig = newConfig;
        }

        /// <summary>
        /// Drops the events of blocked subjects, and the groups left with no event.
        /// </summary>
        public void FilterBlacklist(Dictionary<BITrackingEventConfigSet, BITrackingEventConfigSet> payload)
        {
            if (ControlConfig.BlockedSubjects == null || ControlConfig.BlockedSubjects.Count == 0)
            {
                return;
            }

            foreach (var pair in payload.ToList())
            {
                pair.Value.Client_Events.RemoveAll(e => ControlConfig.BlockedSubjects.Contains(e.EventSubject));
                if (pair.Value.Client_Events.Count == 0)
                {
                    payload.Remove(pair.Key);
                }
            }
        }

        public bool ValidateBIByConfig(string trackId, string model)
        {
            return !(ControlConfig.BlockedTrackIds?.Contains(trackId) ?? false)
                && !(ControlConfig.BlockedModels?.Contains(model) ?? false);
        }

        /// <summary>
        /// The configuration a report was made under (its version), sent in Code2.
        /// </summary>
        public string GetConfigFlag()
        {
            return ControlConfig.ConfigVersion.ToString();
        }

        /// <summary>
        /// The server's control flag, stamped on each event of this device.
        /// </summary>
        public string GetControlFlag(string sn)
        {
            return ControlConfig.ControlFlag ?? string.Empty;
        }
    }
}
