using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using App.DataTransfer;

namespace App.Registries
{
    /// <summary>Signals between the migration worker's tasks.</summary>
    internal static class MigrationSignals
    {
        /// <summary>Set when an interrupted migration is to be resumed.</summary>
        internal static readonly ManualResetEvent ResumeEvent = new ManualResetEvent(false);
    }

    /// <summary>Flags of data that must survive until the next boot.</summary>
    internal static class DataProtectionSetting
    {
        internal static class PendingReboot
        {
            /// <summary>True once the source side finished and a reboot applies the settings.</summary>
            internal static bool IsRebootPending { get; set; }
        }
    }

    /// <summary>Reports crashes of background work; none is set unless the host sets one.</summary>
    internal sealed class CrashController
    {
        private static readonly ILogger logger = LogManager.Instance.GetLogger(string.Empty);

        internal static CrashController Instance { get; set; }

        internal void ReportCrash(Exception exception)
        {
            logger.Error(typeof(CrashController), "Background task crashed", exception);
        }
    }

    /// <summary>The file side's state of the current migration.</summary>
    internal enum FileMigrationStatus
    {
        None,
        Success,
        MigrationStopRequested,
        SourceControlChannelConnectionLost
    }

    /// <summary>Reads the current migration's state from the CDM database.</summary>
    internal static class MigrationStatusSRCUtility
    {
        internal static FileMigrationStatus GetCurrentMigrationStatus()
        {
            App.DataTransfer.MigrationStatus status = MigrationStatusHelper.GetCurrentMigrationStatus();
            // 035's file transfer ends its run with FileMigrationEnded (FileMigrationNotSelected when no folder was chosen).
            if (status != null && (status.MigrationState == Migration.MigrationStatusCodes.NewPCMigrationStatus.FileMigrationEnded.ToString()
                || status.MigrationState == Migration.MigrationStatusCodes.NewPCMigrationStatus.FileMigrationNotSelected.ToString()))
            {
                return FileMigrationStatus.Success;
            }
            FileMigrationStatus value;
            return status != null && Enum.TryParse(status.MigrationState, out value) ? value : FileMigrationStatus.None;
        }
    }

    /// <summary>Records the pairing of this PC in the CDM database.</summary>
    internal static class DevicePairedUtil
    {
        internal static void UpdatePairing(bool isNewPc)
        {
            MigrationStatusHelper.AddMigrationStatus(isNewPc ? "NewPC" : "OldPC", App.DataTransfer.MigrationInfo.Current.SessionId);
        }
    }

    /// <summary>Finds a data manager process left running without its parent.</summary>
    internal static class ProcessChecker
    {
        internal static bool IsOrphanInstanceRunning()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Any(process => process.Id != current.Id && IsOrphan(process.Id));
        }

        /// <summary>An orphan was re-parented to init (Linux /proc); where /proc is missing none is found.</summary>
        private static bool IsOrphan(int pid)
        {
            try
            {
                string stat = System.IO.File.ReadAllText("/proc/" + pid + "/stat");
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                return fields.Length > 1 && fields[1] == "1";
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}

namespace App.Registries
{
    /// <summary>The file transfer's link state and transferred size as the migration worker reads them.</summary>
    internal static class FileMigration
    {
        internal delegate void FileChannelConnectionLostEventHandler();
        internal delegate void FileChannelConnectionReestablishedEventHandler();

        internal static event FileChannelConnectionLostEventHandler FileChannelConnectivityLost;
        internal static event FileChannelConnectionReestablishedEventHandler FileConnectivityReestablished;

        /// <summary>Stores the transferred size (KB) in the running migration's context.</summary>
        internal static void SetTransferredSize(long size)
        {
            CalvaDexController.MigrationContext.Instance.TransferredSize = size;
        }
    }

    /// <summary>The running migration's completion from its context.</summary>
    internal static class MigrationDataCollector
    {
        /// <summary>Percent of the total transfer size done (0 before the size is known, at most 100).</summary>
        internal static int GetPercentCompletion()
        {
            CalvaDexController.MigrationContext context = CalvaDexController.MigrationContext.Instance;
            if (context.TotalTransferSize <= 0)
            {
                return 0;
            }
            return (int)System.Math.Min(100L, context.TransferredSize * 100L / context.TotalTransferSize);
        }
    }

    /// <summary>Flags of the set-up flow.</summary>
    internal static class Settings
    {
        /// <summary>True while the CDM runs right after a fresh install; cleared once a pre-check passed.</summary>
        internal static bool IsFreshInstallFlow { get; set; }
    }
}
