using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.Persistence.Helpers
{
    /// <summary>
    /// Names of the values kept in the app-settings table of the app-state store.
    /// </summary>
    public enum EAppSetting
    {
        IsFirstServiceStart,
        IsUpgrade,
        LastNotificationQueueID,
        PushNotification,
        RegAccesToken,
        RegistrationTime,
        idlenotificationtimein,
        LastQueriedEntitlementDate
    }

    /// <summary>
    /// The app-state store: one SQLite database file.
    /// </summary>
    public interface IUnitOfWork
    {
        string DatabasePath { get; }

        /// <summary>
        /// An open connection to the store (schema created on first use); the caller disposes it.
        /// </summary>
        SQLiteConnection OpenConnection();
    }

    /// <summary>
    /// The store's file comes from appSetting "AppStateDatabase" (default: SupportAssistAgent.db under the common application data folder).
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS AppSetting (Name TEXT PRIMARY KEY, Value TEXT, IsEncrypted INTEGER NOT NULL DEFAULT 0);" +
            "CREATE TABLE IF NOT EXISTS Document (Name TEXT PRIMARY KEY, Json TEXT);" +
            "CREATE TABLE IF NOT EXISTS Feature (Name TEXT PRIMARY KEY, IsAvailable INTEGER NOT NULL, AdminOnly INTEGER NOT NULL DEFAULT 0);" +
            "CREATE TABLE IF NOT EXISTS NotificationQueue (QueueId INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, TypeId INTEGER NOT NULL DEFAULT 0," +
            " Priority INTEGER NOT NULL DEFAULT 0, TitleId TEXT, DescriptionID TEXT, SnoozingDuration INTEGER NOT NULL DEFAULT 0," +
            " PersistanceDuration INTEGER NOT NULL DEFAULT 0, IsShownToUser INTEGER NOT NULL DEFAULT 0, IsFromPcDr INTEGER NOT NULL DEFAULT 0," +
            " IsShowTakeOverNotification INTEGER NOT NULL DEFAULT 0, SessionId TEXT, Status INTEGER NOT NULL DEFAULT 0," +
            " RemindLater INTEGER NOT NULL DEFAULT 0, ModifiedDate TEXT);";

        private readonly object _sync = new object();
        private bool _created;

        public UnitOfWork()
            : this(ConfigurationManager.AppSettings["AppStateDatabase"])
        {
        }

        public UnitOfWork(string databasePath)
        {
            DatabasePath = string.IsNullOrEmpty(databasePath)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "SupportAssistAgent", "SupportAssistAgent.db")
                : Environment.ExpandEnvironmentVariables(databasePath);
        }

        public string DatabasePath { get; private set; }

        public SQLiteConnection OpenConnection()
        {
            lock (_sync)
            {
                if (!_created)
                {
                    string folder = Path.GetDirectoryName(Path.GetFullPath(DatabasePath));
                    Directory.CreateDirectory(folder);
                }
                var connection = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3;");
                connection.Open();
                if (!_created)
                {
                    using (var command = new SQLiteCommand(Schema, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                    // The features the notifications ask for (type + "Notification"): each available, none admin-only.
                    foreach (ESupportAssistFeatures feature in Enum.GetValues(typeof(ESupportAssistFeatures)))
                    {
                        if (feature == ESupportAssistFeatures.None) continue;
                        using (var command = new SQLiteCommand("INSERT OR IGNORE INTO Feature (Name, IsAvailable, AdminOnly) VALUES (@name, 1, 0)", connection))
                        {
                            command.Parameters.AddWithValue("@name", feature.ToString());
                            command.ExecuteNonQuery();
                        }
                    }
                    _created = true;
                }
                return connection;
            }
        }
    }
}
