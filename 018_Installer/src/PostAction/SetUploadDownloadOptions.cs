/*
 * Ensures that the app data and datastore directories exist, creates appstate.db with an AppState
 * table if it is missing, and then stores the download and upload permissions as key/value rows in
 * that table. A datastore directory that is still missing, or a database that cannot be created,
 * makes the action return false. Any other exception is logged, sent to telemetry, and still
 * returns true. Each write opens its own connection and uses insert-or-replace, so running the
 * action again overwrites the two rows instead of adding more.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;

using NLog;

using Common;

namespace Installer.PostAction
{
    internal static class SetUploadDownloadOptions
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        [PostInstallActionAttribute(order: 5)]
        public static bool ActionSetUploadDownloadOptions(string installDirectory)
        {
            Log.Info("ActionSetUploadDownloadOptions");
            try
            {
                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_set_upload_download_options", "Started");
                string appDataDirectory  = TelemetryHelper.appDataDirectory();
                string dataStoreDirectory = Path.Combine(appDataDirectory, "datastore");

                string appstateDb = Path.Combine(dataStoreDirectory, "appstate.db");

                // TryCreateDirectory returns false both when the directory already exists and when
                // creation fails, so its result is ignored here and the Exists check below decides
                // whether to go on.
                TryCreateDirectory(appDataDirectory);
                TryCreateDirectory(dataStoreDirectory);

                if (!Directory.Exists(dataStoreDirectory))
                {
                    return false; // Error when attempting to create the directory
                }

                if (!File.Exists(appstateDb))
                {
                    Log.Info("New appstate DB does not yet exist.  Creating file at '" + appstateDb + "'");
                    // An existing appstate.db is reused as it is; the table and index are only
                    // created for a new file.
                    if (!CreateNewAppstateDb(appstateDb))
                    {
                        TelemetryHelper.pushTelemetryInstallRecord(
                            "failure_post_install_action_set_upload_download_options",
                            "Failure creating appstate.db");
                        return false;
                    }
                }

                // Each value is stored in its string form. The bool returned by WriteAppstateValue
                // is ignored, so a failed write is only logged and the action still returns true.
                WriteAppstateValue(appstateDb, "phobos.download", string.Format("{0}", InstallOptions.DownloadsAllowed));
                WriteAppstateValue(appstateDb, "phobos.upload", string.Format("{0}", InstallOptions.UploadsAllowed));

                return true;
            } catch (Exception e)
            {
                string msg = "Failed to set the upload and download permissions in appstate.db";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, optionalString.makeOptional(msg));
                // Unlike the early returns above, an unexpected exception still reports success.
                return true; // Don't fail the install because of this
            }
        }

        /// <summary>
        /// Returns true only when this call created the directory. It returns false when the
        /// directory already existed or when creation threw, and in the second case the error is
        /// also logged and sent to telemetry.
        /// </summary>
        private static bool TryCreateDirectory(string path)
        {
            try
            {
                // Client could have a unexpected form of tamperung with security rights on the folder such that even
                // SYSTEM can't write - thus, these exceptions
                if (Directory.Exists(path))
                {
                    // We didn't create the directory
                    return false;
                }
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception e)
            {
                string msg = "Failed to create the directory '" + path + "'";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, optionalString.makeOptional(msg));
            }
            return false;
        }

        /////////////////////////////////////////
        // Appstate manipulation
        //
        private static bool CreateNewAppstateDb(string dbPath)
        {
            try
            {
                using (var db = new SQLiteConnection($"Data Source={(dbPath)};New=True;Version=3;"))
                {
                    db.Open();
                    using (var command = new SQLiteCommand("create table `AppState` (`key` TEXT, `data` TEXT, `filterGroup` TEXT, `dateTime` TEXT)", db))
                    {
                        command.ExecuteNonQuery();
                    }

                    // The unique index on key is what lets "insert or replace" in
                    // WriteAppstateValue replace the row with the same key instead of adding a
                    // duplicate.
                    using (var command = new SQLiteCommand("create unique index `AppState-key` on `AppState` (`key`)", db))
                    {
                        command.ExecuteNonQuery();
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                string msg = "Failed to create new appstate database while assigning upload/download permissions";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, optionalString.makeOptional(msg));
            }

            return false; // Failure
        }

        private class AppstateValue
        {
            /// <summary>
            /// Gives the standard UTC offset in minutes with an explicit sign, so UTC+1 gives "+60"
            /// and UTC-5 gives "-300". BaseUtcOffset leaves out daylight saving.
            /// </summary>
            public static string TzOffsetStr
            {
                get
                {
                    int diff = (int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
                    if (diff >= 0)
                    {
                        return string.Format("+{0}", diff);
                    }
                    else
                    {
                        return string.Format("{0}", diff);
                    }
                }
            }

            public string Key = "";
            public string Value = "";
            public string Filter = "";
            /// <summary>
            /// Set when the object is built: fourteen digits from year to second, a dot, six
            /// fractional digits, then the offset, for example "...153000.250000+60".
            /// </summary>
            public string Timestamp = string.Concat(DateTime.Now.ToString("yyyyMMddHHmmss.ffffff"), TzOffsetStr);
        }

        private static bool WriteAppstateValue(string db, AppstateValue setting)
        {
            try
            {
                using (var dbConn = new SQLiteConnection($"Data Source={db};"))
                {
                    dbConn.Open();
                    // The values are matched to the columns by position (key, data, filterGroup,
                    // dateTime). The lowercase table name works because SQLite compares
                    // identifiers without regard to case.
                    using (var command = new SQLiteCommand("insert or replace into appstate values (@key, @value, @filter, @timestamp)", dbConn))
                    {
                        command.Parameters.AddWithValue("@key", setting.Key);
                        command.Parameters.AddWithValue("@value", setting.Value);
                        command.Parameters.AddWithValue("@filter", setting.Filter);
                        command.Parameters.AddWithValue("@timestamp", setting.Timestamp);
                        command.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                string msg = "Failed to write appstate setting: " + setting.Key;
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, optionalString.makeOptional(msg));
            }

            return false;
        }

        /// <summary>
        /// Leaves Filter empty and uses the timestamp taken when the AppstateValue was constructed.
        /// </summary>
        private static bool WriteAppstateValue(string db, string key, string value)
        {
            var setting = new AppstateValue();
            setting.Key = key;
            setting.Value = value;
            return WriteAppstateValue(db, setting);
        }
    }
}
