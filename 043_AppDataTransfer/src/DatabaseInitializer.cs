/*
 * Prepares a local SQLite database once per process and keeps it at the newest schema version
 * embedded in the assembly. Initialize takes a semaphore and, while setup has not yet succeeded,
 * runs DBInit. DBInit builds the connection string from a roaming or local app-data folder,
 * creates the database from embedded script 1 if the file is absent, then runs every embedded
 * numbered script above the stored version, in ascending order. Failures are logged, kept in a
 * shared field and rethrown to the caller. Setup stays unmarked after a failure, so a later call
 * tries again.
 */
using System;
using Shared;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace App.DataTransfer
{
    public static class DatabaseInitializer
    {
        #region Member Variables

        /// <summary>
        /// Set only from DBInit's result and only while holding _lock; once true, later Initialize
        /// calls skip setup entirely.
        /// </summary>
        private static bool _isDBSetup = false;
        /// <summary>
        /// Carries the exception caught in DBInit back to Initialize, which rethrows it; cleared
        /// before each attempt so an earlier failure is not rethrown.
        /// </summary>
        private static Exception _exception = null;

        private static readonly ILogger _Log = LogManager.Instance.GetLogger(TemplateBank.Title);
        private static readonly Type _logType = typeof(DatabaseInitializer);
        /// <summary>
        /// Copied from the Initialize argument before DBInit runs; SetupConnectionString reads it
        /// to choose the folder.
        /// </summary>
        private static bool _isNewPc = false;
        /// <summary>
        /// Count of one, so concurrent Initialize calls run setup one at a time, and a waiting
        /// caller sees the first caller's result in _isDBSetup.
        /// </summary>
        private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        #endregion

        public static void Initialize(bool isNewPc)
        {
            _Log.Info(_logType, "Calling DBInit: isNewPc-" + isNewPc.ToString());
            _lock.Wait();
            try
            {
                if (_isDBSetup == false)
                {
                    _isNewPc = isNewPc;
                    _exception = null;
                    _isDBSetup = DBInit();

                    _Log.Info(_logType, "Triggering DBInit: " + _isDBSetup.ToString());

                    // DBInit catches its exception to return false, so it is rethrown here, inside
                    // the try, where the finally still releases the lock.
                    if (_exception != null)
                        throw _exception;
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        private static bool DBInit()
        {
            try
            {
                _Log.Info(_logType, "BEGIN DBInit() isNewPc-" + _isNewPc.ToString());
                // OpenConnection, used by both the create and upgrade steps, reads the connection
                // string set here, so this must come first.
                SetupConnectionString();
                CreateTheDBIfNeeded();

                // Runs even right after creation, so a database built from script 1 is brought up
                // to the latest script in the same call.
                UpgradeVersionIfRequired();

                _Log.Info(_logType, "END DBInit()");
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat(_logType, "Failed to Initialize the Local DB: {0}", ex.ToString());
                _exception = ex;

                return false;
            }

            return true;
        }

        private static void SetupConnectionString()
        {
            string pathStart;

            if (_isNewPc == true)
                pathStart = SystemHelper.GetUserRoamingAppDataPath();
            else
                pathStart = SystemHelper.GetLocalAppDataPath();

            string pathFinish = Path.Combine(pathStart, "CDM.db");

            StorageHelper.CreateDirectoryIfNotExists(pathStart);

            // Both strings get the same value; OpenConnection reads only stringCdmDB.
            CdmDB.stringCdmDB = @"Data Source=" + pathFinish + @";provider=System.Data.SQLite;";
            CdmDB.stringCdmDBWithoutRefCount = @"Data Source=" + pathFinish + @";provider=System.Data.SQLite;";
        }

        private static void CreateTheDBIfNeeded()
        {
            // An existing file is left as is; its schema is handled only by the upgrade step.
            if (SystemHelper.PathExists(CdmDB.NAME) == true)
            {
                _Log.Info(_logType, "DB already exists, skipping DB creation.");
                return;
            }

            _Log.Info(_logType, "DB does not exist, creating the DB.");

            string dbPathDir = CdmDB.PATH;

            if (SystemHelper.PathExists(dbPathDir) == false)
            {
                DirectoryInfo dirInfo = SystemHelper.DirectoryCreateDirectory(dbPathDir);
            }

            SystemHelper.FileCreate(CdmDB.NAME);

            // Script 1 is read whole and sent as one command, so it may hold many statements.
            using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("CdmDatabase.Scripts.1.sql")))
            {
                String line = sr.ReadToEnd();

                using (SQLiteConnection cnn = OpenConnection())
                {
                    cnn.Open();
                    using (SQLiteCommand command = new SQLiteCommand(line, cnn))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }

            _Log.InfoFormat(_logType, "DB created successfully at: <{0}>", CdmDB.NAME);
        }

        /// <summary>
        /// Returns an unopened connection; callers must call Open and dispose it.
        /// </summary>
        public static SQLiteConnection OpenConnection()
        {
            return new SQLiteConnection(CdmDB.stringCdmDB);
        }

        private static void UpgradeVersionIfRequired()
        {
            _Log.Info(_logType, "BEGIN UpgradeVersionIfRequired()");

            List<Version> localVersionValue = GetLocalDbVersions();
            // Exactly one version row is required; zero rows or several abort setup with a
            // translated user message.
            if (localVersionValue.Count == 1)
            {
                long localVersion = Convert.ToInt64(localVersionValue.First());
                _Log.InfoFormat(_logType, "Current DB Version: {0}", localVersion);

                // Versions come from resource names, not file contents; see GetAllScriptVersions.
                SortedSet<long> databaseVersions = GetAllScriptVersions(Assembly.GetExecutingAssembly().GetManifestResourceNames());

                SortedSet<long> scriptsNeedingApply = GetVersionsNeedingUpgrade(localVersion, databaseVersions);

                _Log.InfoFormat(_logType, "Newly Available Versions for upgrade are :[{0}]", string.Join(", ", scriptsNeedingApply.ToArray()));

                // SortedSet enumerates ascending, so scripts run in version order; if one throws,
                // the loop ends and later scripts are not run, while earlier ones stay applied.
                foreach (var script in scriptsNeedingApply)
                {
                    _Log.InfoFormat(_logType, "Trying upgrade to version {0}", script);

                    using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("CdmDatabase.Scripts." + script + ".sql")))
                    {
                        ExecuteScript(sr.ReadToEnd());
                    }

                    _Log.InfoFormat(_logType, "Upgrade successful to version {0}", script);
                }
            }
            else
            {
                _Log.Error(_logType, "Version table of Local DB is corrupted.");
                throw new Exception(TranslateStrings.Get("TranslateMessageBrokenDBError", TranslateContext.UserMessageMap));
            }

            _Log.Info(_logType, "END UpgradeVersionIfRequired()");
        }

        /// <summary>
        /// Each script uses its own connection, opened and closed around a single command.
        /// </summary>
        private static void ExecuteScript(string sql)
        {
            using (SQLiteConnection connectionOpen = OpenConnection())
            {
                connectionOpen.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connectionOpen))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private static SortedSet<long> GetVersionsNeedingUpgrade(long localVersion, SortedSet<long> databaseVersions)
        {
            // Keeps versions strictly above the local one: local 2 with scripts {1, 2, 3, 4} gives
            // {3, 4}.
            return new SortedSet<long>(databaseVersions.Where(x => x > localVersion).ToArray());
        }

        private static SortedSet<long> GetAllScriptVersions(string[] resourceNames)
        {
            SortedSet<long> databaseVersions = new SortedSet<long>();

            // Strips ".sql", splits on dots and parses the last segment:
            // "CdmDatabase.Scripts.3.sql" gives 3. Every manifest resource is parsed this way, so
            // any name whose last segment is not an integer throws and fails setup; duplicates
            // collapse in the set.
            Array.ForEach(resourceNames, c => databaseVersions.Add(Convert.ToInt64(c.Replace(".sql", string.Empty).Split('.').Last(), CultureInfo.InvariantCulture)));

            _Log.InfoFormat(_logType, "All Script Versions are:[{0}]", string.Join(", ", databaseVersions.ToArray()));

            return databaseVersions;
        }

        private static List<Version> GetLocalDbVersions()
        {
            // The store is disposed once the list has been returned.
            using (VersionMigrationStore store = new VersionMigrationStore())
            {
                return store.GetList();
            }
        }

        public static void ApplySetting(string specialAction, bool? isNewPC)
        {
            SpecialActionType actionType;

            // Strings that do not parse as a SpecialActionType are ignored without error, and
            // isNewPC is passed through unchanged, null included.
            if (Enum.TryParse(specialAction, out actionType))
            {
                if (actionType == SpecialActionType.TriggerAnonymous)
                    MigrationStatusHelper.EnsureMigrationStatusEntry(isNewPC);
            }
        }
    }
}
