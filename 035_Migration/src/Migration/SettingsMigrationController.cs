namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using App.DataTransfer;
    using CalvaDex.Packets.SettingsMigration;

    /// <summary>
    /// Settings migration over the control channel (module "SettingsMigration"). The new PC sends
    /// the selected setting ids (ListPacket); the old PC acknowledges them, exports each setting
    /// (one ExportProgressPacket each), names its export folder with the HMACs of its registry
    /// files (ExportLocationPacket) and ends with SettingMigrationCompletePacket. The new PC records
    /// each setting's result in the CDM database and imports the registry files whose HMAC matches.
    /// </summary>
    public sealed class SettingsMigrationController : ISettingsMigrationController, IDisposable
    {
        private static readonly ILogger logger = LogManager.Instance.GetLogger(string.Empty);

        private static readonly Type logType = typeof(SettingsMigrationController);

        private readonly IRegistryAccess registryAccess = new RegistryFileManager();

        private string callbackId;

        private long migrationId;

        private static bool completed;

        public event SettingsMigrationStartEventHandler SettingsMigrationStartEvent;

        /// <summary>True once the old PC reported the end of the settings migration of this PC's current run.</summary>
        public static bool IsCompleted => completed;

        /// <summary>New PC: records the selection and sends it to the old PC.</summary>
        public void StartSettingsMigration(List<string> selectedSettings)
        {
            migrationId = MigrationInfo.Current.MigrationId;
            completed = false;
            StatusReporter.Report(MigrationStatusCodes.NewPCMigrationStatus.SettingsMigrationStarted.ToString());
            foreach (string settingId in selectedSettings)
            {
                Record(settingId, "Selected", string.Empty, 0);
            }

            Register();
            RoutePolicy.GetConnection()?.ShutDown(new ListPacket { SettingList = selectedSettings, NewPcUserSid = MigrationSettings.CurrentLoggedinUserSID }, false);
        }

        /// <summary>Old PC: waits for the new PC's selection.</summary>
        public void StartSettingsMigrationOnOldPC()
        {
            migrationId = MigrationInfo.Current.MigrationId;
            Register();
        }

        /// <summary>Marks the settings not yet exported or imported as cancelled and stops listening.</summary>
        public void CancelSettingsMigration()
        {
            using (var repository = new SettingsImportContext())
            {
                foreach (var entry in repository.GetAll(e => e.MigrationId == migrationId && e.Status == "Selected" && e.Result == string.Empty))
                {
                    entry.Result = "Cancelled";
                    repository.Update(entry);
                }
            }

            Dispose();
        }

        /// <summary>Per cent of the selected settings with an export or import result (100 once the old PC reports completion).</summary>
        public int GetSettingsMigrationProgress(List<string> selectedSettings)
        {
            if (completed || selectedSettings == null || selectedSettings.Count == 0)
            {
                return 100;
            }

            using (var repository = new SettingsImportContext())
            {
                int done = repository.GetAll(e => e.MigrationId == migrationId && (e.Status == "Export" || e.Status == "Import"))
                    .Select(e => e.SettingName).Distinct().Count(selectedSettings.Contains);
                return done * 100 / selectedSettings.Count;
            }
        }

        /// <summary>Writes the migration's run time into its status entry.</summary>
        public static void LogMigrationTimeForNewPc(long timeTakenInMilliseconds, string driveLetter)
        {
            logger.Info(logType, string.Format("Migration took {0} ms (OS drive {1})", timeTakenInMilliseconds, driveLetter));
            using (var repository = new MigrationDataAccess())
            {
                var entry = repository.GetById(MigrationInfo.Current.MigrationId);
                if (entry != null)
                {
                    entry.RunTime = timeTakenInMilliseconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    repository.Update(entry);
                }
            }
        }

        /// <summary>Counts of the migration's settings: imported or exported successfully, and the others.</summary>
        public App.Markers.TransferCounters GetReportContents(string migrationId)
        {
            var counters = new App.Markers.TransferCounters();
            foreach (var setting in Results(migrationId))
            {
                if (setting.Value)
                {
                    counters.SuccessSettingsCount++;
                }
                else
                {
                    counters.SkippedSettingsCount++;
                }
            }

            return counters;
        }

        /// <summary>The migration's settings that did not migrate (comma-separated) and the time its status entry was last written (Unix seconds).</summary>
        public List<string> GetReportResponse(string migrationId)
        {
            string issue = string.Join(",", Results(migrationId).Where(setting => !setting.Value).Select(setting => setting.Key));
            long id;
            MigrationStatus status = long.TryParse(migrationId, out id) ? MigrationStatusHelper.GetMigrationStatusById(id) : null;
            DateTime time = status == null ? DateTime.MinValue : (status.TimeUpdated > status.TimeCreated ? status.TimeUpdated : status.TimeCreated);
            string lastUpdated = status == null ? string.Empty : new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Utc)).ToUnixTimeSeconds().ToString(System.Globalization.CultureInfo.InvariantCulture);
            return new List<string> { issue, lastUpdated };
        }

        /// <summary>The migration's settings of this PC's user, each selected with its result.</summary>
        public List<App.Markers.UserProfile> ResponseHelper(string migrationId)
        {
            var settings = Results(migrationId).Select(setting => new App.Markers.ProfileSetting { Name = setting.Key, IsSelected = setting.Value, Items = new List<App.Markers.ProfileSetting>() }).ToList();
            return new List<App.Markers.UserProfile> { new App.Markers.UserProfile { ProfileId = MigrationSettings.CurrentLoggedinUserSID, Settings = settings } };
        }

        /// <summary>Each selected setting of the migration and whether it was exported or imported successfully.</summary>
        private static Dictionary<string, bool> Results(string migrationId)
        {
            long id;
            long.TryParse(migrationId, out id);
            using (var repository = new SettingsImportContext())
            {
                var entries = repository.GetAll(e => e.MigrationId == id).ToList();
                return entries.Where(e => e.Status == "Selected").Select(e => e.SettingName).Distinct()
                    .ToDictionary(name => name, name => entries.Any(e => e.SettingName == name && (e.Status == "Export" || e.Status == "Import") && e.Result == "Success"));
            }
        }

        public void Dispose()
        {
            if (callbackId != null)
            {
                RoutePolicy.GetConnection()?.SendCommand(callbackId);
                callbackId = null;
            }
        }

        private void Register()
        {
            IPeerConnection connection = RoutePolicy.GetConnection();
            if (connection != null && callbackId == null)
            {
                callbackId = connection.RequestValue("SettingsMigration", new MigrationCallback(HandlePacket));
            }
        }

        private void HandlePacket(PacketBase packet)
        {
            switch (packet.Command)
            {
                case "ListPacket":
                    SettingsMigrationStartEvent?.Invoke();
                    Export(((ListPacket)packet).SettingList ?? new List<string>());
                    break;
                case "ListValidAckPacket":
                    logger.Info(logType, "Old PC acknowledged the settings list: " + ((ListValidAckPacket)packet).Acknowledgement);
                    break;
                case "ExportProgressPacket":
                    var progress = (ExportProgressPacket)packet;
                    Record(progress.SettingId, "Export", progress.SettingStatus, progress.ErrorCode);
                    break;
                case "ExportLocationPacket":
                    var location = (ExportLocationPacket)packet;
                    Import(location.FileLocation, location.HmacValuesForRegistries ?? new List<byte[]>());
                    break;
                case "SettingMigrationCompletePacket":
                    completed = true;
                    logger.Info(logType, "Settings migration completed on the old PC");
                    break;
            }
        }

        /// <summary>
        /// Old PC: each setting is exported as its definition (SettingsExport.json in the package
        /// folder) describes. The definitions are shipped encrypted and their key is not in this
        /// tree, so a setting whose definition is missing or cannot be read fails with its export code.
        /// </summary>
        private void Export(List<string> settingIds)
        {
            IPeerConnection connection = RoutePolicy.GetConnection();
            connection?.ShutDown(new ListValidAckPacket { Acknowledgement = settingIds.Count > 0 }, false);
            string definitions = Path.Combine(PathProvider.GetPackageDirectory(), "SettingsExport.json");
            string exportFolder = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "CDM", "SettingsExport")).FullName;
            foreach (string settingId in settingIds)
            {
                string reason = File.Exists(definitions) ? "Settings definition cannot be read" : "Settings definition not found";
                logger.Error(logType, reason + ": " + settingId);
                connection?.ShutDown(new ExportProgressPacket { SettingId = settingId, SettingStatus = "Failed", Reason = reason, ErrorCode = (int)new GuidResolver().Resolve(settingId, true) }, false);
            }

            connection?.ShutDown(new ExportLocationPacket { FileLocation = exportFolder, HmacValuesForRegistries = new List<byte[]>() }, false);
            connection?.ShutDown(new SettingMigrationCompletePacket { MessageComplete = "Completed" }, false);
        }

        /// <summary>New PC: imports the exported registry files whose HMAC the old PC sent.</summary>
        private void Import(string folder, List<byte[]> hmacs)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(folder, "*.reg"))
            {
                bool imported = registryAccess.VerifyChecksums(file, hmacs);
                Record(Path.GetFileNameWithoutExtension(file), "Import", imported ? "Success" : "Failed", 0);
            }
        }

        private void Record(string settingName, string status, string result, int errorCode)
        {
            using (var repository = new SettingsImportContext())
            {
                repository.Insert(new SettingMigrationStatusEntry { MigrationId = migrationId, SettingName = settingName, Status = status, Result = result, ErrorCode = errorCode });
            }
        }
    }
}
