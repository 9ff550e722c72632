using System;
using System.Collections.Generic;
using System.Diagnostics;
using Migration;
using Shared;

namespace CalvaDexController
{
    /// <summary>
    /// The running migration's context on the new PC: selected drives, sizes (KB) and file counts
    /// reported by the file transfer, and the time and rate derived from them.
    /// </summary>
    public sealed class MigrationContext
    {
        private static readonly Lazy<MigrationContext> instance = new Lazy<MigrationContext>(() => new MigrationContext());
        private readonly Stopwatch clock = new Stopwatch();

        public static MigrationContext Instance => instance.Value;

        public List<string> SelectedDrives { get; private set; } = new List<string>();
        public long TotalTransferSize { get; set; }
        /// <summary>KB copied so far, as the file transfer counts it (035's statistics).</summary>
        public long TransferredSize
        {
            get { return DriveMigrationStatistics.Instance.CurrentMigrationCompletedTransferSize / 1024; }
            set { DriveMigrationStatistics.Instance.CurrentMigrationCompletedTransferSize = value * 1024; }
        }
        public long FilesCopied { get; set; }
        public long FilesSkipped { get; set; }

        /// <summary>Seconds since the drives were selected (the migration start).</summary>
        public long ElapsedTime => (long)clock.Elapsed.TotalSeconds;

        /// <summary>Seconds left at the current rate; 0 before any data moved.</summary>
        public long RemainingTime
        {
            get
            {
                long rate = GetTransferRate();
                return rate <= 0 ? 0 : Math.Max(0L, TotalTransferSize - TransferredSize) / rate;
            }
        }

        /// <summary>Starts a migration over the given drives.</summary>
        public void SetSelectedDrives(List<string> drives)
        {
            SelectedDrives = drives ?? new List<string>();
            TransferredSize = 0;
            FilesCopied = 0;
            FilesSkipped = 0;
            clock.Restart();
        }

        /// <summary>KB per second since the start.</summary>
        public long GetTransferRate()
        {
            long seconds = ElapsedTime;
            return seconds <= 0 ? 0 : TransferredSize / seconds;
        }
    }

    /// <summary>The migration session: the source drives and the retry count.</summary>
    public sealed class SessionState
    {
        public static SessionState Current { get; private set; } = new SessionState();

        public static int RetryCount { get; set; }

        /// <summary>The old PC's drives, as its drive information reached this PC (035).</summary>
        public List<DriveData> Drives => DriveChecks.OldPCDrives;

        /// <summary>Starts a new session (after a stop).</summary>
        public static void Reset()
        {
            Current = new SessionState();
        }
    }

    /// <summary>Text of a coded error, from the foundation's message table.</summary>
    public static class ErrorMessageLookup
    {
        public static string GetErrorMessage(int errorCode)
        {
            return LocalizedMessages.FormatMessage(errorCode);
        }
    }
}
