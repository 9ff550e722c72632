/*
 * Collects BI record files from local folders and uploads them one file at a time through
 * AbiHandler. There are two entry points. SendBIAllReportAsync reads track-ID/folder pairs from
 * the BIConfig registry key and uploads each folder's .abi and .bidb files. SendBIReportAsync
 * scans two caller-given folders, renames day-old .rcd files to .abi, and deletes .abi files that
 * are too large or too old. Both first run ManageDataCollection, whose result becomes the
 * IsDisabled flag on every file sent. A static one-slot semaphore lets only one upload batch run
 * at a time across all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TellaVik.Statistics.ControlConfig;
using BusinessIntelligenceTransfer.Statistics;
using BusinessIntelligenceTransfer.Uploader;
using Microsoft.Win32;

namespace BusinessIntelligenceTransfer
{
    /// <summary>
    /// Upload BI data
    /// </summary>
    public sealed class BIUploadManager : IDisposable
    {
        #region VARIABLES
        /// <summary>
        /// Set by SendBIReportAsync. It is also the config directory UploadBIByFileList loads from
        /// and saves to, for the files of both folders.
        /// </summary>
        private string _uapBISource;
        private string _desktopBISource;
        private string _clientSerialNumber;
        /// <summary>
        /// Rebuilt by GetAllAbiFileList on each SendBIReportAsync call and then read by the upload
        /// step.
        /// </summary>
        private List<string> _uploadFileList;
        /// <summary>
        /// With a count of 1, only one upload batch holds the semaphore at any moment.
        /// </summary>
        private const int _maxConcurrency = 1;
        /// <summary>
        /// Static, so every BIUploadManager shares this one semaphore, and no single manager
        /// disposes it.
        /// </summary>
        private static readonly SemaphoreSlim _concurrencySemaphore = new SemaphoreSlim(_maxConcurrency, _maxConcurrency);
        /// <summary>
        /// .rcd files are only renamed here, never uploaded. Once their last write is more than a
        /// day old they become .abi files.
        /// </summary>
        private const string RCD = ".rcd";
        private const string ABI = ".abi";
        private const string _className = "BIUploadManager";
        private bool _isDebugBI;
        /// <summary>
        /// Set by ManageDataCollection at the start of each Send call. It is true when the current
        /// month's data-collection files exceed the size limit, and it is forwarded to the handler
        /// as BIFileInfo.IsDisabled.
        /// </summary>
        private bool _isDisable;
        #endregion // VARIABLES

        /// <summary>
        /// init.
        /// </summary>
        /// <param name="clientSerialNumber"> The serial number of the device.</param>
        /// <param name="isDebugBI">          use debug BI flow </param>
        public BIUploadManager(string clientSerialNumber, bool isDebugBI = false)
        {
            _uapBISource = string.Empty;
            _desktopBISource = string.Empty;
            // Used as the key when loading and saving the upload config, and copied into every
            // BIFileInfo.
            _clientSerialNumber = clientSerialNumber;
            _uploadFileList = new List<string>();
            _ = new ConcurrentStack<BIUploadStatus>();
            _isDebugBI = isDebugBI;
        }

        /// <summary>
        /// Get All of TrackIDs and their corresponding records path(s).
        /// </summary>
        /// <returns> a dictionary contain trackid and record path mapping </returns>
        public Dictionary<string, string> GetAllTrackIdAndPath()
        {
            // Each subkey of BIConfig contributes one entry: its "trackid" value maps to its
            // "folder" value. A missing BIConfig key yields an empty map. A failure outside the
            // per-subkey loop yields null.
            Dictionary<string, string> rtRecordPathMap = new Dictionary<string, string>();

            try
            {
                // The 64-bit registry view makes a 32-bit process read the same keys as a 64-bit
                // one.
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey subKey = localKey.OpenSubKey(@"SOFTWARE\BRIVERIA\BIConfig");

                if (subKey != null)
                {
                    string[] subKeyNames = subKey.GetSubKeyNames();

                    foreach (string subKeyName in subKeyNames)
                    {
                        try
                        {
                            RegistryKey euSubKey = localKey.OpenSubKey(@"SOFTWARE\BRIVERIA\BIConfig\" + subKeyName);
                            // If a value is missing or not a string, `as` yields null. The
                            // ToString call below then throws, so the inner catch logs the error
                            // and skips that subkey.
                            string folderPath = euSubKey.GetValue("folder") as string;
                            string TrackId = euSubKey.GetValue("trackid") as string;

                            string tempFolderPath = folderPath.ToString();
                            string tempTrackId = TrackId.ToString();

                            // A track ID already in the map makes Add throw. The first subkey's
                            // folder is kept and the later one is logged and skipped.
                            rtRecordPathMap.Add(tempTrackId, tempFolderPath);
                        }
                        catch (Exception ex)
                        {
                            BILog.LogCritical(_className, "[GetAllTrackIdAndPath] exception: " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Callers treat the null result as failure and return Fail without uploading
                // anything.
                rtRecordPathMap.Clear();
                rtRecordPathMap = null;
            }

            return rtRecordPathMap;
        }

        /// <summary>
        /// Initialize BI data and do upload.
        /// </summary>
        /// <returns> Run status </returns>
        public async Task<BIUploadStatus> SendBIAllReportAsync()
        {
            // Stays Fail unless some folder had files to upload. When several folders are
            // uploaded, the value returned is whichever assignment ran last.
            BIUploadStatus funcRunStatus = BIUploadStatus.Fail;
            // Passing false selects the Apps data-collection folder for housekeeping.
            _isDisable = ManageDataCollection(false);

            return await Task.Run(async () =>
            {
                // 1. Get all of TrackIds and their corresponding records path(s) in registry dictionary
                Dictionary<string, string> rtRecordPathMap = GetAllTrackIdAndPath();
                // An empty map adds no tasks, so WhenAll finishes at once and Fail is returned.
                if (rtRecordPathMap == null)
                {
                    return funcRunStatus;
                }

                List<Task> uploadTasks = new List<Task>();
                foreach (KeyValuePair<string, string> pathPair in rtRecordPathMap)
                {
                    // These tasks are collected and awaited below before the status is returned.
                    uploadTasks.Add(Task.Run(async () =>
                    {
                        try
                        {
                            // Because the semaphore has a single slot, the per-folder tasks upload
                            // one after another, in the order they acquire it.
                            await _concurrencySemaphore.WaitAsync();

                            string fnTrackId = pathPair.Key;
                            string fnBISourcePath = pathPair.Value;
                            // A null list means the folder had nothing to upload or the scan
                            // failed. funcRunStatus is then left unchanged for this folder.
                            List<string> fnUploadList = GetAllAbiFileListByPath(fnBISourcePath);

                            if (fnUploadList != null)
                            {
                                funcRunStatus = await UploadBIByFileList(fnUploadList, fnBISourcePath, fnTrackId);
                            }
                        }
                        catch (Exception ex)
                        {
                            BILog.LogCritical(_className, "[SendBIAllReportAsync] Exception: " + ex.ToString());
                        }
                        finally
                        {
                            // Released in finally so that an exception during one folder's upload
                            // does not block the remaining folders or later Send calls.
                            _concurrencySemaphore.Release();
                        }
                    }));
                }

                await Task.WhenAll(uploadTasks);
                return funcRunStatus;
            });
        }
        #region PUBLIC METHODS

        /// <summary>
        /// Initialize BI data and do upload.
        /// EN: Each application should ensure that BusinessIntelligenceUploader.Init() is called prior to this.
        /// </summary>
        /// <param name="UapBISource">     The source BI data is located.</param>
        /// <param name="DesktopBISource"> The source BI data from destop app is located.</param>
        /// <returns> Run status </returns>
        public async Task<BIUploadStatus> SendBIReportAsync(string UapBISource, string DesktopBISource)
        {
            BIUploadStatus funcRunStatus = BIUploadStatus.Fail;

            // Both folders are required. If either is null or empty, PathFail is returned before
            // any disk or registry work.
            if (string.IsNullOrEmpty(UapBISource) == true || string.IsNullOrEmpty(DesktopBISource) == true)
            {
                return BIUploadStatus.PathFail;
            }

            // Passing true picks the MyBRIVERIA data-collection folder.
            _isDisable = ManageDataCollection(true);

            return await Task.Run(async () =>
            {
                // Assigned before the scan because GetAllAbiFileList reads these fields rather
                // than taking parameters.
                _uapBISource = UapBISource;
                _desktopBISource = DesktopBISource;

                funcRunStatus = GetAllAbiFileList();

                // NoRecords and Fail are returned directly. In that case no config is loaded or
                // saved.
                if (funcRunStatus != BIUploadStatus.Success)
                {
                    return funcRunStatus;
                }

                // This task is awaited, so the value returned below is the status of the upload.
                await Task.Run(async () =>
                {
                    try
                    {
                        await _concurrencySemaphore.WaitAsync();
                        // Files from both folders are uploaded under the config stored in the UAP
                        // folder, with an empty track ID.
                        funcRunStatus = await UploadBIByFileList(_uploadFileList, _uapBISource);
                    }
                    catch (Exception ex)
                    {
                        BILog.LogCritical(_className, "[SendBIReportAsync] exception: " + ex.ToString());
                    }
                    finally
                    {
                        _concurrencySemaphore.Release();
                    }
                });

                return funcRunStatus;
            });
        }
        #endregion // PUBLIC METHODS

        /// <summary>
        /// The shared static _concurrencySemaphore is left for the other instances.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The semaphore is static and shared by every instance, so it is not disposed here.
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Loads the config for configDir, falling back to defaults when loading fails. If the
        /// upload period allows, each file is handed in turn to a fresh AbiHandler that shares the
        /// config. The config is saved whether or not anything was sent. The result is the last
        /// file's status, or Fail if the period check fails or the list is empty.
        /// </summary>
        private async Task<BIUploadStatus> UploadBIByFileList(List<string> recordList, string configDir, String trackId = "")
        {
            BIUploadStatus funcRunStatus = BIUploadStatus.Fail;

            // 3. Load config. Every bidb files ref to the same config, need to reload for each trackId.
            ConfigUtils configUtils = new ConfigUtils();
            if (!configUtils.LoadConfig(configDir, _clientSerialNumber))
            {
                configUtils.ResetConfig();
            }

            // 4-1. Check config upload period.
            if (configUtils.CheckUploadPeriod())
            {
                foreach (string file in recordList)
                {
                    // A new handler pair is made for each file, so no handler state carries over
                    // between files.
                    SqliteDataHandler sqliteDataHandler = new SqliteDataHandler(null);
                    AbiHandler abiHandler = new AbiHandler(sqliteDataHandler);

                    abiHandler.SetConfigUtils(configUtils);

                    BIFileInfo fnBIFileInfo = new BIFileInfo
                    {
                        FilePath = file,
                        ClientSerialNumber = _clientSerialNumber,
                        IsDebugBI = _isDebugBI,
                        TrackID = trackId,
                        IsDisabled = _isDisable
                    };

                    // Files are awaited one after another, and each result overwrites the previous
                    // one.
                    funcRunStatus = await abiHandler.Handle(fnBIFileInfo);
                }
                // RecordLastBIServer ignores any value other than the WW and CN server types.
                CommonUtils.RecordLastBIServer(PayloadUploader.LastBIServer);
            }

            // Runs even when the period check blocks the upload, so any config reset above is
            // stored too.
            configUtils.SaveConfig(configDir, _clientSerialNumber);
            return funcRunStatus;
        }

        /// <summary>
        /// Deletion errors are swallowed. The result is true either way, and callers ignore it.
        /// </summary>
        private bool RemoveFile(FileInfo fnInfo)
        {
            try
            {
                fnInfo.Delete();
            }
            catch
            {

            }

            return true;
        }

        /// <summary>
        /// Returns Success when at least one file is queued in _uploadFileList. It returns
        /// NoRecords when nothing survives and Fail when the scan throws. Folders that are reparse
        /// points are neither renamed nor scanned.
        /// </summary>
        private BIUploadStatus GetAllAbiFileList()
        {
            BIUploadStatus subFuncStatus = BIUploadStatus.NoRecords;

            try
            {
                List<string> fnAllAbiFileList = new List<string>();
                _uploadFileList.Clear();

                // 1. Collect All ABI and BIDB files
                List<string> tmpFileList = new List<string>();
                if (Directory.Exists(_uapBISource) && !CommonUtils.IsSymbolicDir(_uapBISource))
                {
                    // The assignment replaces the list. The desktop folder's files are then
                    // appended to it.
                    tmpFileList = Directory.GetFiles(_uapBISource, "*" + RCD).ToList();
                }

                if (Directory.Exists(_desktopBISource) && !CommonUtils.IsSymbolicDir(_desktopBISource))
                {
                    tmpFileList.AddRange(Directory.GetFiles(_desktopBISource, "*" + RCD).ToList());
                }

                foreach (string file in tmpFileList)
                {
                    DateTime tmpLastWriteTime = File.GetLastWriteTimeUtc(file);

                    // Uses the last write time in UTC. A file last written 25 hours ago is
                    // renamed, and one written 23 hours ago is left as .rcd.
                    if (tmpLastWriteTime.AddDays(1.0) < DateTime.UtcNow)
                    {
                        // File.Move throws if the target .abi name already exists. That throw ends
                        // the whole scan in the outer catch with Fail.
                        File.Move(file, file.Replace(RCD, ABI));
                    }
                }

                if (Directory.Exists(_uapBISource))
                {
                    // Folders that are reparse points are not scanned at all, and the .rcd rename
                    // above skips them as well.
                    if (!CommonUtils.IsSymbolicDir(_uapBISource))
                    {
                        fnAllAbiFileList.AddRange(Directory.GetFiles(_uapBISource, "*" + ABI).ToList());
                        fnAllAbiFileList.AddRange(Directory.GetFiles(_uapBISource, "*.bidb").ToList());
                    }
                    else
                    {
                        BILog.Log(_className, "[GetAllAbiFileList] Detect Symbolic directory. Do nothing.", true);
                    }
                }

                if (Directory.Exists(_desktopBISource))
                {
                    if (!CommonUtils.IsSymbolicDir(_desktopBISource))
                    {
                        fnAllAbiFileList.AddRange(Directory.GetFiles(_desktopBISource, "*" + ABI).ToList());
                        fnAllAbiFileList.AddRange(Directory.GetFiles(_desktopBISource, "*.bidb").ToList());
                    }
                    else
                    {
                        BILog.Log(_className, "[GetAllAbiFileList] Detect Symbolic directory. Do nothing.", true);
                    }
                }

                // Neither folder held any .abi or .bidb file.
                if (fnAllAbiFileList.Count == 0)
                {
                    return BIUploadStatus.NoRecords;
                }

                // 2. Filter Abi & BIDB file that >= 50MB or Aging over 180d and Move filename end with abi to uploadlist
                foreach (string fileName in fnAllAbiFileList)
                {
                    // .bidb files are queued as they are, without the size or age checks.
                    if (fileName.Contains(".bidb"))
                    {
                        _uploadFileList.Add(fileName);
                    }
                    else
                    {
                        try
                        {
                            FileInfo tmpFileInfo = new FileInfo(fileName);
                            // 52428800 is 50 × 1024 × 1024 bytes, i.e. 50 MiB. A file of exactly
                            // that size is deleted rather than uploaded.
                            if (tmpFileInfo.Length >= 52428800)
                            {
                                RemoveFile(tmpFileInfo);
                                continue;
                            }

                            // Compared in local time. A file last written 181 days ago is deleted,
                            // and one written 179 days ago is queued.
                            if (DateTime.Now > tmpFileInfo.LastWriteTime.AddDays(180.0))
                            {
                                RemoveFile(tmpFileInfo);
                                continue;
                            }

                            // Any error while reading a file's size or time silently drops that
                            // file from the list.
                            _uploadFileList.Add(fileName);
                        }
                        catch (Exception)
                        {

                        }
                    }


                }

                subFuncStatus = _uploadFileList.Count <= 0 ? BIUploadStatus.NoRecords : BIUploadStatus.Success;
            }
            catch (Exception ex)
            {
                // Any exception before this point gives Fail. _uploadFileList may then hold a
                // partial list.
                BILog.LogCritical(_className, "[GetAllAbiFileList] exception: " + ex.ToString());
                subFuncStatus = BIUploadStatus.Fail;
            }

            return subFuncStatus;
        }

        /// <summary>
        /// Returns the surviving .abi files followed by every .bidb file, with the same 50 MiB and
        /// 180-day deletion rules applied to .abi files only. It returns null when nothing is left
        /// or the scan throws, and an empty list for a reparse-point folder.
        /// </summary>
        private List<string> GetAllAbiFileListByPath(string path)
        {
            List<string> fallAbiAndBIDBFileList = new List<string>();

            List<string> fallAbiFileList = new List<string>();

            List<string> tmpAbiFileList = new List<string>();

            try
            {
                if (Directory.Exists(path))
                {
                    if (CommonUtils.IsSymbolicDir(path))
                    {
                        BILog.Log(_className, "[GetAllAbiFileListByPath] Detect Symbolic directory. Do nothing.", true);
                        // The empty, non-null list makes the caller still run UploadBIByFileList.
                        // That loads and saves the config, sends nothing, and returns Fail.
                        return fallAbiAndBIDBFileList;
                    }

                    tmpAbiFileList = Directory.GetFiles(path, "*.abi").ToList();
                }

                if (tmpAbiFileList.Count > 0)
                {
                    // Filter Abi file that >= 50MB or Aging over 180d and Move filename end with abi to uploadlist
                    foreach (string fileName in tmpAbiFileList)
                    {
                        try
                        {
                            FileInfo tmpFileInfo = new FileInfo(fileName);
                            if (tmpFileInfo.Length >= 52428800)
                            {
                                RemoveFile(tmpFileInfo);
                                continue;
                            }

                            if (DateTime.Now > tmpFileInfo.LastWriteTime.AddDays(180.0))
                            {
                                RemoveFile(tmpFileInfo);
                                continue;
                            }

                            fallAbiFileList.Add(fileName);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                if (Directory.Exists(path))
                {
                    // Reuses tmpAbiFileList for the .bidb listing. When the folder does not exist
                    // it stays empty from above.
                    tmpAbiFileList = Directory.GetFiles(path, "*.bidb").ToList();
                }

                if (tmpAbiFileList.Count > 0)
                {
                    fallAbiFileList.AddRange(tmpAbiFileList);
                }

                if (fallAbiFileList.Count <= 0)
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                BILog.LogCritical(_className, "[GetAllAbiFileListByPath] exception: " + ex.ToString());
                fallAbiFileList = null;
            }

            return fallAbiFileList;
        }

        /// <summary>
        /// Makes sure the data-collection folder exists. Unless that folder is a reparse point, it
        /// zips .db files from earlier months, deletes expired zips, and returns true when this
        /// month's .db files exceed the size limit. Exceptions from the folder creation or size
        /// check are not caught here, so they fault the caller's returned task.
        /// </summary>
        private bool ManageDataCollection(bool isMyBRIVERIA)
        {
            bool isDisabled = false;
            // 1. Prepare data collection root path
            CommonUtils.CheckCreateDataCollectionPath(isMyBRIVERIA);

            // 2. Get target data collection path
            string targetPath = CommonUtils.GetDataCollectionPath(isMyBRIVERIA);
            if (CommonUtils.IsSymbolicDir(targetPath))
            {
                BILog.Log("BusinessIntelligenceUploader", "[ManageDataCollection] Detect Symbolic directory. Do nothing.", true);
                // A reparse-point folder skips all housekeeping, and the upload stays enabled.
                return isDisabled;
            }

            // 3. Find previous db-files in this month and to compress it into zip file 
            string curYearMonth = DateTime.UtcNow.ToString("yyyyMM");
            CommonUtils.CompressOldDbFile(targetPath, curYearMonth);

            // 4. Delete expired zip file
            CommonUtils.DeleteExpiredZipFile(targetPath);

            // 5. App check current total db file size and add error code
            if (CommonUtils.CheckCollectionSize(targetPath) == false)
            {
                isDisabled = true;
                BILog.Log(_className, "[ManageDataCollection]DataCollection over limit, disable BI upload.", true);
            }

            return isDisabled;
        }
    }
}
