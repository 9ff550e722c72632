using System;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Fixed folders and retry timings read by TransferSpeedEstimator (the test-file copy that
    /// estimates the transfer speed).
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class Constants
    {
        internal static class DDA
        {
            internal static class ProgramDataFolder
            {
                /// <summary>Folder of the log the speed estimate's copy writes (FileChannelClient.StartFolderCopyProcess).</summary>
                internal static readonly string LogsDirectory = RcloneSettings.ClientFolder;
            }

            internal static class CdmRetryConstants
            {
                /// <summary>How long to wait for the copied test file to appear.</summary>
                internal static readonly TimeSpan FileCreatedEventTimeout = TimeSpan.FromSeconds(30);
                /// <summary>Stable speed readings needed before the copy may be stopped.</summary>
                internal const int NumberOfSecondsRCloneIsAllowedToRun = 5;
                /// <summary>Seconds between two speed readings.</summary>
                internal const int DelayTime = 1;
            }
        }
    }
}
