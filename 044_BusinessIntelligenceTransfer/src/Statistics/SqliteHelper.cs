/*
 * Keeps tracking events in a local SQLite file as rows of a BIData table keyed by GUID, using
 * Dapper to bind BIEventData properties to columns by name. WriteEventItemSqliteAsync adds one
 * event, or folds it into the newest row with the same six fields when that row is less than ten
 * minutes before it. WriteEventItemListSqlite inserts rows whose GUID is absent, such as the
 * flattened list from GenerateSqliteDtoListByPayload. MergeSQLiteRecord reads every row oldest
 * first, deletes those over 90 days old or failing the hash check, and groups the rest by version
 * and language into the caller's dictionary. Rows are removed by GUID through
 * DeleteSQLiteRecordByGuid, and each method opens its own connection after installing the native
 * SQLite provider.
 */
using BusinessIntelligence.ProtoBuf;
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLitePCL;

namespace BusinessIntelligenceTransfer.Statistics
{
    public class SqliteHelper
    {
        private const string _className = "SqliteHelper";
        /// <summary>
        /// Connection strings are this prefix plus the raw dbPath, so a path of events.bidb gives
        /// "data source=events.bidb".
        /// </summary>
        private const string _connctPrefix = "data source=";

        #region sql script
        private const string _selectAllBIDataScript = @"SELECT * FROM BIData";

        private const string _deleteBIDataByGuidScript = @"DELETE FROM BIData WHERE GUID IN @Guids";
        private const string _deleteOneBIDataByGuidScript = @"DELETE FROM BIData WHERE GUID = @Guid";
       
        /// <summary>
        /// These six fields define "the same event" for the ten-minute merge; time, versions and
        /// device fields are ignored. Under SQL rules NULL = NULL is not true, so an event with a
        /// null Category or Label never matches a stored row and is always inserted.
        /// </summary>
        private const string _selectSameBIDataScript = @"SELECT * FROM BIData WHERE 
Subject = @Subject 
AND Category = @Category 
AND AppId = @AppId 
AND Action = @Action 
AND Page = @Page 
AND Label = @Label";

        private const string _selectSameBIDataScriptByGuid = @"SELECT * FROM BIData WHERE 
GUID = @GUID";

        private const string _insertBIDataScript = @"INSERT INTO BIData 
(GUID,ClientTime,SN,DeviceUUID,Model,ProductType,CallerAppName,ManufacturingDate,Lang,CallerAppVer,CallerOSVer,CallerServiceVer,Subject,Category,AppId,Action,Page,Label,Count,Reserved,Hash,Ecid)
VALUES (
@GUID,
@ClientTime,
@SN,
@DeviceUUID,
@Model,
@ProductType,
@CallerAppName,
@ManufacturingDate,
@Lang,
@CallerAppVer,
@CallerOSVer,
@CallerServiceVer,
@Subject,
@Category,
@AppId,
@Action,
@Page,
@Label,
@Count,
@Reserved,
@Hash,
@Ecid)";

        /// <summary>
        /// GUID is the primary key, so inserting a GUID that is already stored throws a constraint
        /// error. SQLite does not enforce the VARCHAR lengths, and Ecid defaults to -1, the same as
        /// BIEventData.Ecid.
        /// </summary>
        private const string _createBIDataScript = @"
CREATE TABLE IF NOT EXISTS BIData (
    GUID VARCHAR(70),
    ClientTime DATETIME,
    SN VARCHAR(65),
    DeviceUUID VARCHAR(70),
    Model VARCHAR(64),
    ProductType INTEGER,
    CallerAppName VARCHAR(40),
    ManufacturingDate DATETIME,
    Lang VARCHAR(20),
    CallerAppVer VARCHAR(30),
    CallerOSVer VARCHAR(30),
    CallerServiceVer VARCHAR(30),
    Subject INTEGER,
    Category VARCHAR(1024),
    AppId INTEGER,
    Action INTEGER,
    Page INTEGER,
    Label VARCHAR(256),
    Count INTEGER,
    Reserved VARCHAR(256),
    Hash VARCHAR(800),
    Ecid INTEGER DEFAULT -1,
    CONSTRAINT BIData_PK PRIMARY KEY (GUID)
)";

        private const string _alterBIDataAddEcidScript = @"ALTER TABLE BIData ADD COLUMN Ecid INTEGER default -1";

        private const string _getBIDataTableInfoScript = @"PRAGMA table_info(BIData)";

        #endregion


        public const string BIDB = ".bidb";
        /// <summary>
        /// Only MergeSQLiteRecord reads this, to fetch the control flag for a serial number; the
        /// static methods need no instance.
        /// </summary>
        private TellaVik.Statistics.ControlConfig.ConfigUtils _configUtils;

        public SqliteHelper(TellaVik.Statistics.ControlConfig.ConfigUtils configUtils)
        {
            _configUtils = configUtils;
        }       

        /// <summary>
        /// Appends the file's valid events to statisticsContainer and returns Success if the
        /// container ends up non-empty, NoRecords if it is empty, or Fail on any exception, which
        /// is logged. The count includes entries the caller put in beforehand, so a pre-filled
        /// dictionary yields Success even when the file held no valid rows. A file without a BIData
        /// table makes the SELECT throw, and the result is Fail.
        /// </summary>
        public BIUploadStatus MergeSQLiteRecord(Dictionary<BITrackingEventConfigSet, BITrackingEventConfigSet> statisticsContainer, string dbPath, string sn)
        {
            BIUploadStatus result = BIUploadStatus.Fail;
            try
            {
                using (SqliteConnection connection = new SqliteConnection(_connctPrefix + dbPath))
                {
                    // SetProvider installs the bundled e_sqlite3 native library for SQLitePCL and
                    // must run before Open; every method here repeats it so none depends on
                    // another having run first.
                    raw.SetProvider(new SQLite3Provider_e_sqlite3());
                    connection.Open();

                    // read from sqlite and sorting by ClientTime
                    List<BIEventData> queryResult = connection.Query<BIEventData>(_selectAllBIDataScript).OrderBy(b => b.ClientTime).ToList();

                    // Fetched once per call; it replaces each kept event's Reserved value in
                    // memory only, while the stored row keeps its old value.
                    string controlFlag = _configUtils.GetControlFlag(sn);

                    foreach (BIEventData biEvent in queryResult)
                    {
                        // Verify Hash
                        // remove old logdata;
                        if (!VerifyClientTime(biEvent.ClientTime) || !VerifyHashData(biEvent.Hash, biEvent, sn))
                        {
                            connection.Execute(_deleteOneBIDataByGuidScript, new { Guid = biEvent.GUID });
                            continue;
                        }

                        biEvent.Reserved = controlFlag;

                        //add to statistics container
                        BITrackingEventConfigSet groupConfig = new BITrackingEventConfigSet()
                        {
                            Service_Version = biEvent.CallerServiceVer,
                            CallerOSVersion = biEvent.CallerOSVer,
                            UI_Language = biEvent.Lang,
                            UAP_Version = biEvent.CallerAppVer
                        };

                        BITrackingEventDataSet eachEvent = new BITrackingEventDataSet()
                        {
                            EventSubject = biEvent.Subject,
                            EventPage = biEvent.Page,
                            EventAction = biEvent.Action,
                            EventAppID = biEvent.AppId,
                            EventCategory = biEvent.Category,
                            EventLabel = biEvent.Label,
                            EventCount = biEvent.Count,
                            EventClientTime = biEvent.ClientTime,
                            Reserved = biEvent.Reserved,
                            GUID = biEvent.GUID,
                            Ecid = biEvent.Ecid
                        };

                        // Grouping relies on BITrackingEventConfigSet equality: events share an
                        // entry only if that type compares keys by the four version and language
                        // fields set above. The key carries those fields, while the stored value
                        // is a fresh set that holds only the events.
                        if (!statisticsContainer.ContainsKey(groupConfig))
                        {
                            BITrackingEventConfigSet eventSet = new BITrackingEventConfigSet();
                            eventSet.Client_Events.Add(eachEvent);
                            statisticsContainer.Add(groupConfig, eventSet);
                        }
                        else
                        {
                            statisticsContainer[groupConfig].Client_Events.Add(eachEvent);
                        }
                    }
                }

                if (statisticsContainer.Count > 0)
                {
                    result = BIUploadStatus.Success;
                }
                else
                {
                    result = BIUploadStatus.NoRecords;
                }
            }
            catch (Exception ex)
            {
                BILog.LogCritical(_className, "[MergeSQLiteRecord] exception: " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Flattens an upload payload back into one row per event, the reverse of the grouping in
        /// MergeSQLiteRecord. Group fields supply the versions and language, and payload-level
        /// fields supply device, model, product type and serial number. Hash is set to the literal
        /// "n/a" rather than an encrypted digest.
        /// </summary>
        public static List<BIEventData> GenerateSqliteDtoListByPayload(BITrackingClientReportData uploadPayload)
        {
            List<BIEventData> result = new List<BIEventData>();
            foreach (BITrackingEventConfigSet config in uploadPayload.BITrackingEventGroups)
            {
                foreach (BITrackingEventDataSet eventData in config.Client_Events)
                {
                    BIEventData item = new BIEventData()
                    {
                        GUID = eventData.GUID,
                        Subject = eventData.EventSubject,
                        Page = eventData.EventPage,
                        Action = eventData.EventAction,
                        AppId = eventData.EventAppID,
                        Category = eventData.EventCategory,
                        ClientTime = eventData.EventClientTime,
                        Count = eventData.EventCount,
                        Ecid = eventData.Ecid,
                        Label = eventData.EventLabel,
                        Reserved = eventData.Reserved,
                        CallerOSVer = config.CallerOSVersion,
                        CallerServiceVer = config.Service_Version,
                        CallerAppVer = config.UAP_Version,
                        Lang = config.UI_Language,
                        ProductType = uploadPayload.Client_DeviceProductType,
                        ManufacturingDate = uploadPayload.Client_ManufacturingDate,
                        Model = uploadPayload.Client_DeviceModel,
                        DeviceUUID = uploadPayload.Client_RandomUUID,
                        CallerAppName = uploadPayload.Client_CallerAppName,
                        SN = uploadPayload.SerialNumber,
                        Hash = "n/a"
                    };

                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so callers get no signal that the delete failed.
        /// </summary>
        public static void DeleteSQLiteRecordByGuid(List<string> guidList, string dbPath)
        {
            try
            {
                using (SqliteConnection connection = new SqliteConnection(_connctPrefix + dbPath))
                {
                    raw.SetProvider(new SQLite3Provider_e_sqlite3());
                    connection.Open();

                    connection.Execute(_deleteBIDataByGuidScript, new { Guids = guidList });
                }
            }
            catch (Exception ex)
            {
                BILog.LogCritical(_className, "[DeleteSQLiteRecordByGuid] exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs synchronously and returns the status directly. A null data returns Success without
        /// opening the file. Fail comes only from a caught exception, for example a primary key
        /// violation on insert.
        /// </summary>
        public static BIUploadStatus WriteEventItemSqliteAsync(BIEventData data, string dbPath)
        {
            BIUploadStatus result = BIUploadStatus.Success;
            try
            {
                using (SqliteConnection connection = new SqliteConnection(_connctPrefix + dbPath))
                {
                    if (data == null)
                    {
                        return result;
                    }
                    
                    raw.SetProvider(new SQLite3Provider_e_sqlite3());
                    connection.Open();

                    // Creates the table on the first write to a new file; IF NOT EXISTS makes it a
                    // no-op afterwards.
                    connection.Execute(_createBIDataScript);

                    List<BIEventData> querResult = connection.Query<BIEventData>(_selectSameBIDataScript,
                                                                                   new
                                                                                   {
                                                                                       Subject = data.Subject,
                                                                                       Category = data.Category,
                                                                                       AppId = data.AppId,
                                                                                       Action = data.Action,
                                                                                       Page = data.Page,
                                                                                       Label = data.Label
                                                                                   }).OrderByDescending(b => b.ClientTime).ToList();

                    // If the newest matching row is less than ten minutes before data.ClientTime,
                    // its Count rises by one and data itself is dropped, including data.Count. The
                    // stored ClientTime is not updated, so the window runs from the first event:
                    // matches at 0, 6 and 12 minutes leave one row with Count 2 and a new row for
                    // the third. An event older than the newest match gives a negative difference
                    // and is merged too.
                    if (querResult.Count() > 0 && (data.ClientTime - querResult[0].ClientTime) < TimeSpan.FromMinutes(10))
                    {
                        connection.Execute("UPDATE BIData SET Count = @Count WHERE GUID = @GUID", new { Count = querResult[0].Count + 1, GUID = querResult[0].GUID });
                        return result;
                    }
                    
                    connection.Execute(_insertBIDataScript, data);
                }
            }
            catch (Exception ex)
            {
                result = BIUploadStatus.Fail;
                BILog.LogCritical(_className, "[WriteEventItemSqliteAsync] Exception :" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Inserts each non-null item whose GUID is not yet stored, with no ten-minute merge, so
        /// writing the same list twice adds nothing the second time. Each insert is its own
        /// statement with no transaction, so rows written before an exception stay in the file, and
        /// the method returns false. A null or empty list returns true without opening the file.
        /// </summary>
        public static bool WriteEventItemListSqlite(List<BIEventData> dataList, string dbPath)
        {
            bool result = true;
            try
            {
                if (dataList == null || dataList.Count <= 0)
                {
                    return result;
                }

                using (SqliteConnection connection = new SqliteConnection(_connctPrefix + dbPath))
                {
                    raw.SetProvider(new SQLite3Provider_e_sqlite3());
                    connection.Open();

                    connection.Execute(_createBIDataScript);

                    foreach (var data in dataList)
                    {
                        if (data != null)
                        {
                            if (connection.Query<BIEventData>(_selectSameBIDataScriptByGuid,
                                                                new
                                                                {
                                                                    GUID = data.GUID
                                                                }).ToList().Count() <= 0)
                            {
                                connection.Execute(_insertBIDataScript, data);
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                result = false;
                BILog.LogCritical(_className, "[WriteEventItemSqliteAsync] Exception :" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns true even when the delete itself fails, because DeleteSQLiteRecordByGuid
        /// swallows its exceptions; false comes only from an exception here, such as a null element
        /// making x.GUID throw.
        /// </summary>
        public static bool DeleteEventItemListSqlite(List<BIEventData> dataList, string dbPath)
        {
            bool result = true;
            try
            {
                if (dataList == null || dataList.Count <= 0)
                {
                    return result;
                }

                DeleteSQLiteRecordByGuid(dataList.Select(x => x.GUID).ToList(), dbPath);
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the text Subject;Page;Action;AppId;Category;Label;ClientTime;CallerAppVer; with
        /// a trailing semicolon and compares it with the stored hash decrypted under a key built
        /// from the serial number. For example, Subject 104, Page 501, Action 5, AppId 3, Category
        /// c, Label l and version v give 104;501;5;3;c;l;&lt;time&gt;;v; where the time carries
        /// milliseconds, so a ClientTime that lost its milliseconds no longer matches. A null,
        /// empty or whitespace hash fails at once.
        /// </summary>
        private bool VerifyHashData(string hash, BIEventData biData, string sn)
        {
            bool result = false;

            if (string.IsNullOrWhiteSpace(hash))
            {
                return result;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append(biData.Subject);
            builder.Append(";");

            builder.Append(biData.Page);
            builder.Append(";");

            builder.Append(biData.Action);
            builder.Append(";");

            builder.Append(biData.AppId);
            builder.Append(";");

            builder.Append(biData.Category);
            builder.Append(";");

            builder.Append(biData.Label);
            builder.Append(";");

            builder.Append(biData.ClientTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            builder.Append(";");

            builder.Append(biData.CallerAppVer);
            builder.Append(";");

            AesDesktopEncryptDecrypt decrypt = new AesDesktopEncryptDecrypt(sn);

            result = decrypt.Decrypt(hash).Equals(builder.ToString());

            return result;
        }

        /// <summary>
        /// Accepts times up to 90 days before now: an event 91 days old returns false and
        /// MergeSQLiteRecord deletes it, while at exactly 90 days the strict &gt; keeps it. Times
        /// in the future always pass.
        /// </summary>
        private bool VerifyClientTime(DateTime clientTime)
        {
            if (DateTime.UtcNow > clientTime + TimeSpan.FromDays(90))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// One BIData row. Property names equal the column names, so Dapper maps query results and
    /// insert parameters by name. SN defaults to "n/a" and Ecid to -1, which matches the column
    /// default.
    /// </summary>
    public class BIEventData
    {
        public string GUID { get; set; }
        public DateTime ClientTime { get; set; }
        public string SN { get; set; } = "n/a";
        public string DeviceUUID { get; set; }
        public string Model { get; set; }
        public int ProductType { get; set; }
        public string CallerAppName { get; set; }
        public DateTime ManufacturingDate { get; set; }
        public string Lang { get; set; }
        public string CallerAppVer { get; set; }
        public string CallerServiceVer { get; set; }
        public string CallerOSVer { get; set; }
        public int Subject { get; set; }
        public string Category { get; set; }
        public int AppId { get; set; }
        public int Action { get; set; }
        public int Page { get; set; }
        public int Count { get; set; }
        public string Label { get; set; }
        public string Reserved { get; set; }
        public string Hash { get; set; }
        public int Ecid { get; set; } = -1;
    }
}
