using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BusinessIntelligence.ProtoBuf;
using BusinessIntelligenceTransfer.Uploader;
using TellaVik.Statistics.ControlConfig;

namespace BusinessIntelligenceTransfer.Statistics
{
    /// <summary>
    /// Handles .abi record files (a protobuf BITrackingClientReportData written by the apps): groups
    /// their events and uploads them. Other files go to the next handler.
    /// </summary>
    public class AbiHandler : IDataHandler
    {
        private IDataHandler _next;
        private ConfigUtils _configUtils;

        public AbiHandler(IDataHandler next)
        {
            _next = next;
        }

        public void SetNext(IDataHandler next)
        {
            _next = next;
        }

        public void SetConfigUtils(ConfigUtils configUtils)
        {
            _configUtils = configUtils;
            _next?.SetConfigUtils(configUtils);
        }

        public async Task<BIUploadStatus> Handle(BIFileInfo fileInfo)
        {
            if (!fileInfo.FilePath.EndsWith(".abi", StringComparison.OrdinalIgnoreCase))
            {
                return _next == null ? BIUploadStatus.Fail : await _next.Handle(fileInfo);
            }

            return await Task.Run(() =>
            {
                BITrackingClientReportData record = ProtoBuffer.ProtoDeserialize<BITrackingClientReportData>(File.ReadAllBytes(fileInfo.FilePath));
                if (record == null)
                {
                    BILog.LogCritical("AbiHandler", "[Handle] unreadable record: " + fileInfo.FilePath);
                    return BIUploadStatus.Fail;
                }

                var payload = new Dictionary<BITrackingEventConfigSet, BITrackingEventConfigSet>();
                foreach (BITrackingEventConfigSet group in record.BITrackingEventGroups)
                {
                    if (!payload.TryGetValue(group, out BITrackingEventConfigSet eventSet))
                    {
                        eventSet = new BITrackingEventConfigSet();
                        payload.Add(new BITrackingEventConfigSet(group, new List<BITrackingEventDataSet>()), eventSet);
                    }

                    eventSet.Client_Events.AddRange(group.Client_Events);
                }

                using (PayloadUploader uploader = new PayloadUploader(_configUtils, fileInfo.IsDebugBI, 2, fileInfo.IsDisabled))
                {
                    return uploader.SendBIPayLoad(payload, fileInfo.FilePath, fileInfo.TrackID);
                }
            });
        }
    }

    /// <summary>
    /// Handles .bidb SQLite files: merges their checked rows (SqliteHelper) and uploads them.
    /// </summary>
    public class SqliteDataHandler : IDataHandler
    {
        private IDataHandler _next;
        private ConfigUtils _configUtils;

        public SqliteDataHandler(IDataHandler next)
        {
            _next = next;
        }

        public void SetNext(IDataHandler next)
        {
            _next = next;
        }

        public void SetConfigUtils(ConfigUtils configUtils)
        {
            _configUtils = configUtils;
            _next?.SetConfigUtils(configUtils);
        }

        public async Task<BIUploadStatus> Handle(BIFileInfo fileInfo)
        {
            if (!fileInfo.FilePath.EndsWith(SqliteHelper.BIDB, StringComparison.OrdinalIgnoreCase))
            {
                return _next == null ? BIUploadStatus.Fail : await _next.Handle(fileInfo);
            }

            return await Task.Run(() =>
            {
                var payload = new Dictionary<BITrackingEventConfigSet, BITrackingEventConfigSet>();
                BIUploadStatus status = new SqliteHelper(_configUtils).MergeSQLiteRecord(payload, fileInfo.FilePath, fileInfo.ClientSerialNumber);
                if (status != BIUploadStatus.Success)
                {
                    return status;
                }

                using (PayloadUploader uploader = new PayloadUploader(_configUtils, fileInfo.IsDebugBI, 3, fileInfo.IsDisabled))
                {
                    return uploader.SendBIPayLoad(payload, fileInfo.FilePath, fileInfo.TrackID);
                }
            });
        }
    }
}
