using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using App.DataTransfer;
using App.Markers;

namespace CalvaDexController
{
    /// <summary>Reads migration records of the CDM database.</summary>
    public sealed class MigrationRecordReader : IDisposable
    {
        /// <summary>The id of the stored migration, or "" when there is none.</summary>
        public string GetMigrationId(long migrationId)
        {
            MigrationStatus status = MigrationStatusHelper.GetMigrationStatusById(migrationId);
            return status == null ? string.Empty : status.Id.ToString(CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The file part of a migration's report, from the stored file counts and sizes.</summary>
    public sealed class ReportGenerator : IDisposable
    {
        private readonly FileRecordRepository files = new FileRecordRepository();

        public TransferSummary GetReportContents(string migrationId)
        {
            var summary = new TransferSummary();
            long id;
            if (!long.TryParse(migrationId, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                return summary;
            }
            MigrationFileCount count = files.FindByMigrationId(id);
            if (count != null)
            {
                summary.SuccessFileCount = count.SuccessFilesCount;
                summary.SkippedFileCount = count.SkippedFilesCount;
                summary.FileBackedUpOrReplacedCount = count.BackedupFilesCount;
                summary.AlreadyExistingFileCount = count.AlreadyExistingFilesCount;
            }
            MigrationStatus status = MigrationStatusHelper.GetMigrationStatusById(id);
            if (status != null)
            {
                using (var sizes = new TransferSizeCalculator())
                {
                    summary.DataTransferredInBytes = sizes.GetDataTransferedSize2(status.SessionId);
                    summary.AlreadyExistingDataInBytes = sizes.GetAlreadyExistingDataSize2(status.SessionId);
                }
            }
            return summary;
        }

        public void Dispose()
        {
            files.Dispose();
        }
    }

    /// <summary>Builds the detailed report of a migration.</summary>
    public interface IDetailedReportGenerator
    {
        List<FileMigrationReport> ResponseHelper(List<string> selection, string migrationId);
    }

    /// <summary>The detailed report: per selected folder, the files the transfer recorded as copied, skipped or replaced.</summary>
    public sealed class DetailedReportGenerator : IDetailedReportGenerator, IDisposable
    {
        private readonly MigrationHistoryContext records = new MigrationHistoryContext();

        public List<FileMigrationReport> ResponseHelper(List<string> selection, string migrationId)
        {
            long id;
            long.TryParse(migrationId, NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
            List<FileTransferResult> files = records.GetAll(record => record.MigrationId == id && record.Entity == "File").ToList();
            return (selection ?? new List<string>()).Select(root =>
            {
                List<FileTransferResult> inRoot = files.Where(file => file.Path.StartsWith(root, StringComparison.OrdinalIgnoreCase)).ToList();
                return new FileMigrationReport
                {
                    RootDirectory = root,
                    SkippedFiles = inRoot.Where(file => file.IsSkipped).Select(file => new FileEntry { File = file.Path, SizeInBytes = file.SkippedSize }).ToList(),
                    BackedUpFiles = inRoot.Where(file => file.IsReplaced).Select(file => new FileEntry { File = file.Path, SizeInBytes = file.ReplacedSize }).ToList(),
                    SuccessFiles = inRoot.Where(file => !file.IsSkipped && !file.IsReplaced).Select(file => new FileEntry { File = file.Path }).ToList(),
                };
            }).ToList();
        }

        public void Dispose()
        {
            records.Dispose();
        }
    }

    /// <summary>A user account of this PC as the detailed report lists it.</summary>
    public sealed class UserAccountRecord
    {
        public string SID { get; set; }
        public string Name { get; set; }
        public string ProfilePath { get; set; }
        public bool HasData { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>Collects the user accounts of this PC from the compatibility step's profiles.</summary>
    public static class DataCollector
    {
        public static List<UserAccountRecord> GetUserAccountsCollection()
        {
            return CompatibilityMigrator.Instance.GetUserProfiles().Select(profile => new UserAccountRecord
            {
                SID = profile.Id,
                Name = profile.UserName,
                ProfilePath = profile.UserHomeLocation,
                HasData = !string.IsNullOrEmpty(profile.UserHomeLocation) && Directory.Exists(profile.UserHomeLocation),
                IsSelected = profile.LoggedinUser,
            }).ToList();
        }
    }
}
