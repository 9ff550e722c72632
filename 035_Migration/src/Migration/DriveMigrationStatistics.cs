using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using App.DataTransfer;

namespace Migration
{
    /// <summary>
    /// Running figures of the file transfer (bytes done, speed and ETA inputs) and the per-drive
    /// sizes written into the database's real-time statistics (RealTimeTransferStatistics).
    /// </summary>
    public sealed class DriveMigrationStatistics
    {
        private static readonly Lazy<DriveMigrationStatistics> instance = new Lazy<DriveMigrationStatistics>(() => new DriveMigrationStatistics());
        private readonly ConcurrentDictionary<string, long[]> drives = new ConcurrentDictionary<string, long[]>();

        public static DriveMigrationStatistics Instance { get { return instance.Value; } }

        public long PendingTransferSize { get; set; }
        public long UnaccountedTransferSize { get; set; }
        public long ReservedTransferSize { get; set; }
        public long PartialTransferSize { get; set; }
        public long AggregatedCompletedTransferSize { get; set; }
        public long CurrentMigrationTotalTransferSize { get; set; }
        public long CurrentMigrationCompletedTransferSize { get; set; }
        public long QueuedTransferSize { get; set; }

        /// <summary>A drive ("C:/") whose sizes are counted.</summary>
        public void Register(string drive, long fileMigrationItemId)
        {
            drives.TryAdd(drive, new long[2]);
        }

        /// <summary>Status 1 (copied) adds to the drive's completed bytes, 4 (already there) to its existing bytes.</summary>
        public void Update(string drive, long size, int status)
        {
            long[] sizes = drives.GetOrAdd(drive, d => new long[2]);
            if (status == 1)
            {
                sizes[0] += size;
                CurrentMigrationCompletedTransferSize += size;
            }
            else if (status == 4)
            {
                sizes[1] += size;
            }
        }

        /// <summary>Writes each drive's sizes into the database.</summary>
        public void Close()
        {
            long migrationId = MigrationInfo.Current.MigrationId;
            using (var store = new TransferSizeCalculator())
            {
                foreach (KeyValuePair<string, long[]> drive in drives)
                {
                    RealTimeTransferStatistic row = store.GetAll(r => r.MigrationId == migrationId && r.Drive == drive.Key).FirstOrDefault();
                    bool isNew = row == null;
                    row = row ?? new RealTimeTransferStatistic { MigrationId = migrationId, Drive = drive.Key };
                    row.CompletedTransferSizePerDrive = drive.Value[0];
                    row.AlreadyExistingSizePerDrive = drive.Value[1];
                    if (isNew)
                    {
                        store.Insert(row);
                    }
                    else
                    {
                        store.Update(row);
                    }
                }
            }
        }

        /// <summary>Copy status of a first-level folder or file of an old PC drive (MigrationSettings.DriveContentsCopyStatus).</summary>
        public void UpdateLevel1ContentsCopyStatus(string drive, string path, OptionKind status, bool isFile)
        {
            lock (drives)
            {
                var all = MigrationSettings.DriveContentsCopyStatus ?? (MigrationSettings.DriveContentsCopyStatus = new Dictionary<string, List<CopyRecord>>());
                List<CopyRecord> records;
                if (!all.TryGetValue(drive, out records))
                {
                    all[drive] = records = new List<CopyRecord>();
                }

                string windowsPath = drive.TrimEnd('\\', '/') + "\\" + path.Replace("/", "\\").TrimEnd('\\');
                CopyRecord record = records.FirstOrDefault(r => r.Path != null && r.Path.TrimEnd('\\') == windowsPath);
                if (record == null)
                {
                    record = new CopyRecord(windowsPath, status);
                    records.Add(record);
                }

                record.CopyStatus = status;
            }
        }

        public void UpdateFileTransferStats()
        {
            AggregatedCompletedTransferSize = CurrentMigrationCompletedTransferSize;
        }

        /// <summary>
        /// Resets the counters and rates of the ended transfer. The size it copied stays: the
        /// migration's status and report read it after the transfer (025's migration context),
        /// and the next migration's start sets it to 0.
        /// </summary>
        public void CleanupStatistics()
        {
            drives.Clear();
            PendingTransferSize = UnaccountedTransferSize = ReservedTransferSize = PartialTransferSize = 0;
            AggregatedCompletedTransferSize = CurrentMigrationTotalTransferSize = QueuedTransferSize = 0;
        }
    }
}
