using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// The agent's app-state: app settings, device details, warranty, tokens, cases and alerts, and the notification queue.
    /// </summary>
    public interface IDataAccess
    {
        string GetAppSettingValue(EAppSetting setting);
        void SaveAppSettingValue(EAppSetting setting, string value, bool isEncrypted = false);

        DeviceDetails GetDeviceDetails();
        void SaveDeviceDetails(DeviceDetails deviceDetails);
        Warranty GetWarranty();
        void SaveWarranty(Warranty warranty);
        MyAccountToken GetTokens();
        void SaveTokens(MyAccountToken tokens);
        string GetInstalledVersion();
        string GetInstallationDir();

        List<CaseDetails> GetCaseInformationforWMI();
        List<Alert> GetAlertDetailsforWMICase(string caseId);
        List<Alert> GetAlertInformationforWMI();

        bool IsSAFeatureAvailable(ESupportAssistFeatures feature);
        bool IsBehaviourAvailable(ESupportAssistFeatures feature, bool isUserAdmin);
        void GetSystemInfo(out string sku, out string edition, out string buildNumber, out string osVersion);
        EOS GetSystemOSDetail(string osVersion);

        NotificationModel SaveNotificationQueue(string notificationType, bool isTomorrowRemindLater);
        bool UpdateNotificatinQueueStatus(long queueId, ENotificationStatus status, bool isToRemindLater, bool isShownToUser);
        NotificationModel GetNotificationQueueById(long queueId);
        long GetNotificationQueueIdByName(string name);
        NotificationModel DeleteNotificationFromQueue(int queueId);
        IEnumerable<NotificationModel> GetAllValidAndNotShownNotificationQueue();
    }

    /// <summary>
    /// IDataAccess over the SQLite app-state store; values saved as encrypted use the given key provider.
    /// </summary>
    public class DataAccess : IDataAccess
    {
        private const string NotificationColumns = "QueueId, Name, TypeId, Priority, TitleId, DescriptionID, SnoozingDuration, PersistanceDuration, IsShownToUser, IsFromPcDr, IsShowTakeOverNotification, SessionId, ModifiedDate";
        private readonly IKeyProvider _keyProvider;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IEncryptionDecryption _encryption = new EncryptionDecryption();

        public DataAccess(IKeyProvider keyProvider)
            : this(keyProvider, new UnitOfWork())
        {
        }

        public DataAccess(IKeyProvider keyProvider, IUnitOfWork unitOfWork)
        {
            _keyProvider = keyProvider;
            _unitOfWork = unitOfWork;
        }

        public string GetAppSettingValue(EAppSetting setting)
        {
            using (var connection = _unitOfWork.OpenConnection())
            using (var command = new SQLiteCommand("SELECT Value, IsEncrypted FROM AppSetting WHERE Name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", setting.ToString());
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read() || reader.IsDBNull(0)) return null;
                    string value = reader.GetString(0);
                    return reader.GetInt64(1) != 0 ? _encryption.DecryptString(value, _keyProvider) : value;
                }
            }
        }

        public void SaveAppSettingValue(EAppSetting setting, string value, bool isEncrypted = false)
        {
            string stored = isEncrypted && value != null ? _encryption.EncryptString(value, _keyProvider) : value;
            Execute("INSERT OR REPLACE INTO AppSetting (Name, Value, IsEncrypted) VALUES (@name, @value, @encrypted)",
                ("@name", setting.ToString()), ("@value", stored), ("@encrypted", isEncrypted ? 1 : 0));
        }

        public DeviceDetails GetDeviceDetails() => GetDocument<DeviceDetails>(nameof(DeviceDetails));
        public void SaveDeviceDetails(DeviceDetails deviceDetails) => SaveDocument(nameof(DeviceDetails), deviceDetails);
        public Warranty GetWarranty() => GetDocument<Warranty>(nameof(Warranty));
        public void SaveWarranty(Warranty warranty) => SaveDocument(nameof(Warranty), warranty);

        /// <summary>
        /// Tokens are kept encrypted.
        /// </summary>
        public MyAccountToken GetTokens()
        {
            string encrypted = GetDocument<string>(nameof(MyAccountToken));
            return encrypted == null ? null : JsonConvert.DeserializeObject<MyAccountToken>(_encryption.DecryptString(encrypted, _keyProvider));
        }

        public void SaveTokens(MyAccountToken tokens)
        {
            SaveDocument(nameof(MyAccountToken), tokens == null ? null : _encryption.EncryptString(JsonConvert.SerializeObject(tokens), _keyProvider));
        }

        /// <summary>
        /// Version of the installed agent (this assembly's version).
        /// </summary>
        public string GetInstalledVersion()
        {
            return typeof(DataAccess).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The agent's install folder: registry value "InstallDir" under the edition key, else the running program's folder.
        /// </summary>
        public string GetInstallationDir()
        {
            string installDir = UtilityFiles.BootstrapperUtility.GetPropertyValue(FactoryHelper.FactoryConstant.RegistrySAAKey, Repository.RegistryConstants.InstallDir);
            return string.IsNullOrEmpty(installDir) ? AppDomain.CurrentDomain.BaseDirectory : installDir;
        }

        public List<CaseDetails> GetCaseInformationforWMI() => GetDocument<List<CaseDetails>>("Cases") ?? new List<CaseDetails>();

        public List<Alert> GetAlertDetailsforWMICase(string caseId) => GetDocument<List<Alert>>("CaseAlerts_" + caseId) ?? new List<Alert>();

        public List<Alert> GetAlertInformationforWMI() => GetDocument<List<Alert>>("Alerts") ?? new List<Alert>();

        public bool IsSAFeatureAvailable(ESupportAssistFeatures feature)
        {
            return IsBehaviourAvailable(feature, true);
        }

        /// <summary>
        /// A feature is available when the store marks it so; an admin-only feature needs an admin user.
        /// </summary>
        public bool IsBehaviourAvailable(ESupportAssistFeatures feature, bool isUserAdmin)
        {
            using (var connection = _unitOfWork.OpenConnection())
            using (var command = new SQLiteCommand("SELECT IsAvailable, AdminOnly FROM Feature WHERE Name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", feature.ToString());
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read() && reader.GetInt64(0) != 0 && (reader.GetInt64(1) == 0 || isUserAdmin);
                }
            }
        }

        public void GetSystemInfo(out string sku, out string edition, out string buildNumber, out string osVersion)
        {
            DeviceDetails device = GetDeviceDetails();
            Version version = Environment.OSVersion.Version;
            sku = device?.OperatingSystem ?? Environment.OSVersion.VersionString;
            edition = device?.EditionID ?? string.Empty;
            buildNumber = version.Build.ToString(CultureInfo.InvariantCulture);
            osVersion = device?.osVersion ?? version.ToString();
        }

        public EOS GetSystemOSDetail(string osVersion)
        {
            Version version;
            if (string.IsNullOrEmpty(osVersion) || !Version.TryParse(osVersion, out version)) return EOS.OTHER;
            if (version.Major == 10) return EOS.WIN_10;
            if (version.Major == 6 && version.Minor == 1) return EOS.WIN_7;
            if (version.Major == 6 && (version.Minor == 2 || version.Minor == 3)) return EOS.WIN_8;
            return EOS.OTHER;
        }

        /// <summary>
        /// Queues a notification of the given type (title and description resource ids are the type name with
        /// "Title"/"Description"); a pending one of the same type is returned instead of a second entry.
        /// </summary>
        public NotificationModel SaveNotificationQueue(string notificationType, bool isTomorrowRemindLater)
        {
            long existing = GetNotificationQueueIdByName(notificationType);
            if (existing > 0)
            {
                return GetNotificationQueueById(existing);
            }
            DateTime modified = isTomorrowRemindLater ? DateTime.Now.Date.AddDays(1) : DateTime.Now;
            using (var connection = _unitOfWork.OpenConnection())
            using (var command = new SQLiteCommand("INSERT INTO NotificationQueue (Name, TitleId, DescriptionID, Status, RemindLater, ModifiedDate, SessionId) " +
                "VALUES (@name, @title, @description, @status, @remind, @modified, @session); SELECT last_insert_rowid();", connection))
            {
                command.Parameters.AddWithValue("@name", notificationType);
                command.Parameters.AddWithValue("@title", notificationType + "Title");
                command.Parameters.AddWithValue("@description", notificationType + "Description");
                command.Parameters.AddWithValue("@status", (int)ENotificationStatus.Submitted);
                command.Parameters.AddWithValue("@remind", isTomorrowRemindLater ? 1 : 0);
                command.Parameters.AddWithValue("@modified", modified.ToString("o", CultureInfo.InvariantCulture));
                command.Parameters.AddWithValue("@session", Guid.NewGuid().ToString());
                long id = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
                return GetNotificationQueueById(id);
            }
        }

        public bool UpdateNotificatinQueueStatus(long queueId, ENotificationStatus status, bool isToRemindLater, bool isShownToUser)
        {
            return Execute("UPDATE NotificationQueue SET Status = @status, RemindLater = @remind, IsShownToUser = @shown, ModifiedDate = @modified WHERE QueueId = @id",
                ("@status", (int)status), ("@remind", isToRemindLater ? 1 : 0), ("@shown", isShownToUser ? 1 : 0),
                ("@modified", DateTime.Now.ToString("o", CultureInfo.InvariantCulture)), ("@id", queueId)) > 0;
        }

        public NotificationModel GetNotificationQueueById(long queueId)
        {
            List<NotificationModel> found = QueryNotifications("WHERE QueueId = @id", ("@id", queueId));
            return found.Count == 0 ? null : found[0];
        }

        /// <summary>
        /// Id of the pending (not deleted) entry of that name; 0 when there is none.
        /// </summary>
        public long GetNotificationQueueIdByName(string name)
        {
            List<NotificationModel> found = QueryNotifications("WHERE Name = @name AND Status <> @deleted ORDER BY QueueId DESC",
                ("@name", name), ("@deleted", (int)ENotificationStatus.Deleted));
            return found.Count == 0 ? 0 : found[0].QueueId;
        }

        public NotificationModel DeleteNotificationFromQueue(int queueId)
        {
            NotificationModel model = GetNotificationQueueById(queueId);
            if (model != null)
            {
                Execute("DELETE FROM NotificationQueue WHERE QueueId = @id", ("@id", (long)queueId));
            }
            return model;
        }

        /// <summary>
        /// Entries still to be shown: submitted, not yet shown, and not put off to a later day; by priority.
        /// </summary>
        public IEnumerable<NotificationModel> GetAllValidAndNotShownNotificationQueue()
        {
            List<NotificationModel> all = QueryNotifications("WHERE Status = @submitted AND IsShownToUser = 0 ORDER BY Priority, QueueId",
                ("@submitted", (int)ENotificationStatus.Submitted));
            return all.FindAll(n => n.ModifiedDate <= DateTime.Now);
        }

        private List<NotificationModel> QueryNotifications(string where, params (string, object)[] parameters)
        {
            var result = new List<NotificationModel>();
            using (var connection = _unitOfWork.OpenConnection())
            using (var command = new SQLiteCommand("SELECT " + NotificationColumns + " FROM NotificationQueue " + where, connection))
            {
                foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new NotificationModel
                        {
                            QueueId = reader.GetInt64(0),
                            Name = reader.GetString(1),
                            TypeId = reader.GetInt32(2),
                            Priority = reader.GetInt32(3),
                            TitleId = reader.IsDBNull(4) ? null : reader.GetString(4),
                            DescriptionID = reader.IsDBNull(5) ? null : reader.GetString(5),
                            SnoozingDuration = reader.GetInt32(6),
                            PersistanceDuration = reader.GetInt32(7),
                            IsShownToUser = reader.GetInt64(8) != 0,
                            IsFromPcDr = reader.GetInt64(9) != 0,
                            IsShowTakeOverNotification = reader.GetInt64(10) != 0,
                            SessionId = reader.IsDBNull(11) ? null : reader.GetString(11),
                            ModifiedDate = reader.IsDBNull(12) ? DateTime.MinValue : DateTime.Parse(reader.GetString(12), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                        });
                    }
                }
            }
            return result;
        }

        private T GetDocument<T>(string name)
        {
            using (var connection = _unitOfWork.OpenConnection())
            using (var command = new SQLiteCommand("SELECT Json FROM Document WHERE Name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", name);
                object json = command.ExecuteScalar();
                return json == null || json is DBNull ? default(T) : JsonConvert.DeserializeObject<T>((string)json);
            }
        }

        private void SaveDocument(string name, object value)
        {
            Execute("INSERT OR REPLACE INTO Document (Name, Json) VALUES (@name, @json)", ("@name", name), ("@json", JsonConvert.SerializeObject(value)));
        }

        private int Execute(string sql, params (string, object)[] parameters)
        {
            using (var connection = _unitOfWork.OpenConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
                return command.ExecuteNonQuery();
            }
        }
    }
}
