// Stand-in for the native TelemetryDotNetStatic library (not here): the SQLite database and record
// buffer provider, the telemetry object and the library's entry points. Pushed records are kept in
// the local SQLite file; none are uploaded.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Common;

namespace Telemetry
{
    /// <summary>
    /// One SQLite file holds the settings (system id, data upload) and the stored records.
    /// </summary>
    public class SQLiteDatabaseAndRecordBufferProvider : IDatabaseProvider, IRecordBufferProvider
    {
        readonly string connectionString;
        readonly object gate = new object();

        SQLiteDatabaseAndRecordBufferProvider(string path)
        {
            connectionString = $"Data Source={path};";
        }

        /// <summary>
        /// Opens or creates the file. A given system id replaces the stored one; with none, the
        /// stored one is kept or a new one made. The data upload setting starts at defaultOptIn
        /// only in a new file.
        /// </summary>
        public static SQLiteDatabaseAndRecordBufferProvider create(string path, optionalString systemId, bool defaultOptIn)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var provider = new SQLiteDatabaseAndRecordBufferProvider(path);
            provider.Execute("create table if not exists settings (key TEXT primary key, value TEXT)");
            provider.Execute("create table if not exists records (id INTEGER primary key autoincrement, utcTimestamp INTEGER, kind TEXT, content TEXT)");
            if (systemId != null && systemId.hasValue)
                provider.Write("systemId", systemId.value);
            else if (provider.Read("systemId") == null)
                provider.Write("systemId", Guid.NewGuid().ToString());
            if (provider.Read("dataUploadEnabled") == null)
                provider.Write("dataUploadEnabled", defaultOptIn.ToString());
            return provider;
        }

        public bool setDataUploadEnabled(bool enabled)
        {
            Write("dataUploadEnabled", enabled.ToString());
            return true;
        }

        public bool dataUploadEnabled() { return bool.TryParse(Read("dataUploadEnabled"), out bool b) && b; }

        public string systemId() { return Read("systemId"); }

        public void storeRecords(IList<StoredRecord> records)
        {
            lock (gate)
            using (var c = Open())
            using (var tx = c.BeginTransaction())
            {
                foreach (var r in records)
                {
                    using (var cmd = new SQLiteCommand("insert into records (utcTimestamp, kind, content) values (@t, @k, @c)", c, tx))
                    {
                        cmd.Parameters.AddWithValue("@t", (long)r.UtcTimestamp);
                        cmd.Parameters.AddWithValue("@k", r.Kind);
                        cmd.Parameters.AddWithValue("@c", r.Content.ToString(Newtonsoft.Json.Formatting.None));
                        cmd.ExecuteNonQuery();
                    }
                }
                tx.Commit();
            }
        }

        SQLiteConnection Open()
        {
            var c = new SQLiteConnection(connectionString);
            c.Open();
            return c;
        }

        void Execute(string sql)
        {
            lock (gate)
            using (var c = Open())
            using (var cmd = new SQLiteCommand(sql, c))
                cmd.ExecuteNonQuery();
        }

        void Write(string key, string value)
        {
            lock (gate)
            using (var c = Open())
            using (var cmd = new SQLiteCommand("insert or replace into settings (key, value) values (@k, @v)", c))
            {
                cmd.Parameters.AddWithValue("@k", key);
                cmd.Parameters.AddWithValue("@v", value);
                cmd.ExecuteNonQuery();
            }
        }

        string Read(string key)
        {
            lock (gate)
            using (var c = Open())
            using (var cmd = new SQLiteCommand("select value from settings where key = @k", c))
            {
                cmd.Parameters.AddWithValue("@k", key);
                return cmd.ExecuteScalar() as string;
            }
        }
    }

    public interface ITelemetry
    {
        void pushRecord(InstallUninstall record);
        void pushRecord(ExceptionRecord record);
        void shutdown();
    }

    /// <summary>
    /// Caches pushed records and hands them to the record buffer once the configured store
    /// threshold has passed since the last store, and at shutdown. Records pushed after shutdown
    /// are dropped.
    /// </summary>
    class TelemetryImpl : ITelemetry
    {
        readonly IConfiguration configuration;
        readonly IRecordBufferProvider buffer;
        readonly List<StoredRecord> cached = new List<StoredRecord>();
        DateTime lastStore = DateTime.UtcNow;
        bool stopped;

        public TelemetryImpl(IConfiguration configuration, IRecordBufferProvider buffer)
        {
            this.configuration = configuration;
            this.buffer = buffer;
        }

        public void pushRecord(InstallUninstall record) { Push(record); }
        public void pushRecord(ExceptionRecord record) { Push(record); }

        void Push(RecordBase record)
        {
            lock (cached)
            {
                if (stopped)
                    return;
                cached.Add(record.ToStored());
                var threshold = configuration.storeCachedThresholdTime().value;
                if (threshold.HasValue && DateTime.UtcNow - lastStore >= threshold.Value)
                    Store();
            }
        }

        void Store()
        {
            if (cached.Count == 0)
                return;
            buffer.storeRecords(cached);
            TelemetryDotNetStatic.Log($"Stored {cached.Count} record(s)");
            cached.Clear();
            lastStore = DateTime.UtcNow;
        }

        public void shutdown()
        {
            lock (cached)
            {
                if (stopped)
                    return;
                Store();
                stopped = true;
            }
        }
    }

    public static class TelemetryDotNetStatic
    {
        static string logFile;

        /// <summary>The library writes its own log under the given folder.</summary>
        public static void enableLogging(string directory)
        {
            Directory.CreateDirectory(directory);
            logFile = Path.Combine(directory, "telemetry.log");
        }

        internal static void Log(string line)
        {
            var file = logFile;
            if (file != null)
                File.AppendAllText(file, $"{DateTime.UtcNow:O} {line}{Environment.NewLine}");
        }

        public static ITelemetry createTelemetry(IConfiguration configuration, IOutOfBandProvider outOfBand, IGlobalDataProvider global, IUploadProvider upload, IDatabaseProvider database, IRecordBufferProvider recordBuffer)
        {
            return new TelemetryImpl(configuration, recordBuffer);
        }
    }
}
