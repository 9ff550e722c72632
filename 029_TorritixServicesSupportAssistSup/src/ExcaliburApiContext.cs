/*
 * Declares fourteen named values with default numbering, so the first, IsInstantRestoreEnabled, is
 * 0 and the last, ResetInstantRestore, is 13.
 */
namespace Torritix.Services.SupportAssist.SupportAssistExcalibur
{
    public enum ExcaliburApiContext
    {
        IsInstantRestoreEnabled,
        EnableInstantRestore,
        GetMinimumSnapshotsSpaceQuota,
        GetRecommendedSnapshotsSpaceQuota,
        GetMaximumSnapshotsSpaceQuota,
        GetSnapshotsUsedSpace,
        GetSnapshotsCount,
        GetSnapshotsSpaceQuota,
        SetSnapshotsSpaceQuota,
        ApplySnapshot,
        GetApplySnapshotResult,
        ApplyOSReset,
        GetServiceVersion,
        ResetInstantRestore
    }
}
